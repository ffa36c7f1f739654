/*
 * Defines plain message classes with no logic. A request carries a command code, a one-byte disk
 * index and an update flag. A reply carries a response code, a disk index, and optional payloads:
 * drive details with per-partition volume data, or a table of readings. Nothing enforces which
 * payload goes with which code, and unset references stay null.
 */
using System;
using System.Collections.Generic;

namespace DDP
{
    public class DDMsg
    {
        public class DDCommon
        {
            /// <summary>
            /// Returns the same fixed string on every call.
            /// </summary>
            public static String GetGUID()
            {
                return "{53260849-44F7-45A1-9E30-C39CC5A28BC9}";
            }
        }
        public class DDPresMsg
        {
            /// <summary>
            /// Zero is the unknown command, so a request whose DD_CMD_TYPE is never set defaults to
            /// it.
            /// </summary>
            public enum eDDP2FCmd_Type: uint
            {
                eDDP2FCmd_UNKNOWN_CMD = 0,
                eDDP2FCmd_DD_REQ_UPDATE_ONE_INFO = 1,
                eDDP2FCmd_DD_REQ_SMART_INFO = 2,
                eDDP2FCmd_DD_REQ_RELEASE = 3,
            }

            public eDDP2FCmd_Type DD_CMD_TYPE { get; set; }
            /// <summary>
            /// A Byte, so only indexes 0 to 255 can be sent.
            /// </summary>
            public Byte DD_DISK_INDEX { get; set; }
            public bool DD_NEED_UPDATE { get; set; }
        }

        public class DDFeatMsg
        {
            public enum eDDF2PResp_Type: uint
            {
                /// <summary>
                /// Zero is the error code, so a reply whose RESP_TYPE is never set reads as an
                /// error.
                /// </summary>
                eDDF2PResp_ERROR = 0,
                eDDF2PResp_UPDATE_ONE_INFO = 1,
                eDDF2PResp_SMART_INFO = 2,
                eDDF2PResp_RELEASE = 3
            }

            public class DD_RESP_DISK_INFO
            {
                public int PHYSICAL_NO { get; set; }
                public String MODEL { get; set; }
                public String SERIAL { get; set; }
                public String FIRMWARE { get; set; }
                public UInt64 CAPACITY { get; set; }
                public eInterfaceType INTERFACE_TYPE { get; set; }
                public eSATA_Mode INTF_SATA_MODE { get; set; }
                public String INTF_NVME_DRIVER { get; set; }
                public UInt32 INTF_CUR_SPEED { get; set; }
                public UInt32 INTF_MAX_SPEED { get; set; }
                public UInt32 INTF_CUR_LINKWIDTH { get; set; }
                public eHealthStatus HEALTH_STATUS { get; set; }
                public UInt64 TBW { get; set; }
                public int CNT_OF_VOLUME { get; set; }
                public bool IS_SSD { get; set; }
                public bool IS_USB { get; set; }
                public UInt16 TEMPERATURE { get; set; }
                public bool IS_QUAVILOR { get; set; }
                public bool IS_QUAVILOR_OEM { get; set; }
                public bool IS_QUAVILOR_PSSD { get; set; }
                /// <summary>
                /// Nothing ties this list's length to CNT_OF_VOLUME.
                /// </summary>
                public IList<DD_RESP_PART_INFO> PARTITION_VOLUME_MAP { get; set; }
            }

            public class DD_RESP_PART_INFO
            {
                public int PARTITION_NUM { get; set; }
                /// <summary>
                /// Names, letters and file systems are raw bytes; their text encoding is not fixed
                /// here.
                /// </summary>
                public Byte[] VOLUME_NAME { get; set; }
                public Byte[] VOLUME_LETTER  { get; set; }
                public Byte[] FILE_SYSTEM { get; set; }
                public UInt64 TOTAL_SPACE { get; set; }
                public UInt64 FREE_SPACE { get; set; }
            }

            public class SMART_DEVICE_INFO_LIST
            {
                /// <summary>
                /// Both counts are single bytes kept apart from the lists, so they cap at 255 and
                /// nothing keeps them equal to the lists' lengths.
                /// </summary>
                public Byte SMART_ID_COUNT { get; set; }
                public Byte SMART_HEADER_COUNT { get; set; }
                public IList<String> SMART_HEADER_LIST { get; set; }
                /// <summary>
                /// A jagged table: each inner list is a row of strings, and row lengths are not
                /// checked against SMART_HEADER_COUNT.
                /// </summary>
                public IList<IList<String>> SMART_VALUE_LIST { get; set; }
            }

            public eDDF2PResp_Type RESP_TYPE { get; set; }
            public DD_RESP_DISK_INFO BASIC_DISKINFO { get; set; }
            /// <summary>
            /// Nothing here links this index to the request's DD_DISK_INDEX.
            /// </summary>
            public Byte DD_DISK_INDEX { get; set; }
            public SMART_DEVICE_INFO_LIST SMARTINFO { get; set; }
        }
    }
}
