/*
 * Defines data-only message types: a command carrying a command kind and a file path, and a
 * response carrying a response kind plus system and disk data. Callers set and read every value;
 * the types hold no logic.
 */
using System.Collections.Generic;

namespace SCP
{
    public class SCMsg
    {
        public class SCCommon
        {
            /// <summary>
            /// Returns the same fixed string on every call; nothing is generated.
            /// </summary>
            public static string GetGUID()
            {
                return "{5F7F0184-9B27-4241-9726-387F1C165AFB}";
            }
        }

        public class SCPresMsg
        {
            /// <summary>
            /// Members are numbered from 0 in order, so a new SCPresMsg reads eSCP2FCmd_UNKNOWN_CMD
            /// until SC_CMD_TYPE is set.
            /// </summary>
            public enum eSCP2FCmd_Type : uint
            {
                eSCP2FCmd_UNKNOWN_CMD,
                eSCP2FCmd_REQ_SYS_INFO,
                eSCP2FCmd_EXPORT_SYS_INFO,
                eSCP2FCmd_REQ_DISK_INFO,
                eSCP2FCmd_REQ_RELEASE
            }

            public eSCP2FCmd_Type SC_CMD_TYPE { get; set; }
            public string SC_FILE_PATH { get; set; }
        }

        public class SCFeatMsg
        {
            /// <summary>
            /// Also numbered from 0, so an unset RESP_TYPE reads as eSCF2PResp_ERROR.
            /// </summary>
            public enum eSCF2PResp_Type : uint
            {
                eSCF2PResp_ERROR,
                eSCF2PResp_SYS_INFO,
                eSCF2PResp_DISK_INFO,
                eSCF2PResp_RELEASE,
                eSCF2PResp_EXPORT_SUCCESS,
                eSCF2PResp_EXPORT_ERROR
            }

            public class SC_SIMPLE_DISK_INFO
            {
                public uint SIMPLE_DISK_IDX { get; set; }
                public string SIMPLE_DISK_SN { get; set; }
                public string SIMPLE_DISK_MN { get; set; }
            }

            public class SC_DISK_LIST
            {
                public SC_DISK_INFO DISK_INFO { get; set; }
            }

            public eSCF2PResp_Type RESP_TYPE { get; set; }
            public SC_SYSTEM_INFO SYSTEM_INFO { get; set; }
            /// <summary>
            /// Starts as null until assigned; each entry wraps one SC_DISK_INFO.
            /// </summary>
            public IList<SC_DISK_LIST> DISK_LIST { get; set; }
            /// <summary>
            /// Holds a single SC_SIMPLE_DISK_INFO object, not a collection.
            /// </summary>
            public SC_SIMPLE_DISK_INFO SIMPLE_DISK_LIST { get; set; }
        }
    }
}
