/*
 * Defines the messages passed between the presentation side and a feature service. POPresMsg
 * carries a command and a target disk index outward. POFeatMsg carries back the response type,
 * error code, progress, disk index, last run time, a volume list, a RAPID result and the TRIM
 * state. The enums take implicit sequential values from zero, so both sides must keep the same
 * member order.
 */
using System;
using System.Collections.Generic;

namespace POP
{
    public class POMsg
    {
        public class POCommon
        {
            /// <summary>
            /// Returns the same constant identifier string on every call, so every caller gets an
            /// identical value.
            /// </summary>
            public static string GetGUID()
            {
                return "{FB16429C-68FC-4D1C-9CF1-9A5FA7EB45EB}";
            }
        }
        public class POPresMsg
        {
            /// <summary>
            /// Values run 0, 1, 2 in declaration order, so inserting a member shifts the number of
            /// every later command.
            /// </summary>
            public enum ePOP2FCmd_Type : uint
            {
                ePOP2FCmd_UNKNOWN_CMD = 0,
                ePOP2FCmd_START_PO,
                ePOP2FCmd_REQ_RELEASE,
                ePOP2FCmd_REQ_DISK_INFO,
                ePOP2FCmd_REQ_LAST_TIME,
                ePOP2FCmd_TRIM_REQ_ENABLE_TRIM,		//used for trim enablement
                ePOP2FCmd_TRIM_REQ_DISABLE_TRIM,    //used for trim disablement
                ePOP2FCmd_RAPID_STATUS,
                ePOP2FCmd_RAPID_ENABLE,
                ePOP2FCmd_RAPID_DISABLE,
                ePOP2FCmd_RAPID_UPDATE,
                ePOP2FCmd_RAPID_UPDATE_DISABLE,
            }

            public ePOP2FCmd_Type PO_CMD_TYPE { get; set; }
            /// <summary>
            /// A byte, so only disk indices 0 to 255 can be addressed.
            /// </summary>
            public byte PO_DISK_INDEX { get; set; }
        }
        /// <summary>
        /// //FeatSvc->Presentation
        /// </summary>
        public class POFeatMsg
        {
            public enum ePOF2PResp_Type : uint
            {
                /// <summary>
                /// ERROR is zero, so a freshly created response reads as an error until RESP_TYPE
                /// is set.
                /// </summary>
                ePOF2PResp_ERROR = 0,
                ePOF2PResp_SUCCESS,
                ePOF2PResp_PROGRESS,
                ePOF2PResp_DISKINFO,
                ePOF2PResp_TRIM_ENABLED,
                ePOF2PResp_TRIM_DISABLED,
                ePOF2PResp_RAPID_RESULT,
                ePOF2PResp_RAPID_STATUS,
            }
            public enum ePOF2PErr_Type : uint
            {
                /// <summary>
                /// SUCCESS is zero, so ERR_TYPE reads as success unless a sender sets it.
                /// </summary>
                ePOF2PErr_SUCCESS = 0,
                ePOF2PErr_UNKNOWN,
                ePOF2PErr_FAIL,
                ePOF2PErr_TIMELIMIT,
                ePOF2PErr_NO_NTFS_VOLUME,
                ePOF2PErr_DYNAMIC_VOLUME,
                ePOF2PErr_NO_VOLUME,
                ePOF2PErr_DISK_LOCKED,
                ePOF2PErr_NO_DISK,
                ePOF2PErr_NO_LOGICAL_VOL,
                ePOF2PErr_COMPLETE_WITH_ERROR,
                ePOF2PErr_DEV_TRIM_NOT_SUPPORTED,
                ePOF2PErr_FAIL_TO_SCAN_DISK_INFO,
            }
            public enum eRAPIDState
            {
                /// <summary>
                /// ERROR is zero, so a new RAPID_INFO reports the error state until RAPID_RES_VAL
                /// is assigned.
                /// </summary>
                eRAPIDState_ERROR = 0,		//Error
                eRAPIDState_NOT_AVAILABLE_SYSTEM,	//RAPID Mode is not available on this PC
                eRAPIDState_NOT_ENABLED,			//Not Enabled
                eRAPIDState_NOT_ENABLED_AND_READY,	//Not Enabled but Ready for enabling!
                eRAPIDState_ENABLED,				//Enabled and ready!
                eRAPIDState_DLL_LOAD_FAILED,
                eRAPIDState_NO_DISK_FOUND,
                eRAPIDState_NEED_UNINSTALL,		//User has to uninstall first!
                eRAPIDState_ENABLE_FAILED,			//Failed to enable
                eRAPIDState_ENABLE_FAILED_NEED_UNINSTALL,	//Failed to enable and need uninstall!
                eRAPIDState_DISK_INFO_FAILED,
                eRAPIDState_ENABLED_NOT_AVAILABLE_SYSTEM,	//RAPID is enabled but not available any more on this PC
            }

            public class RAPID_INFO
            {
                //ePOF2PResp_RAPID_RESULT
                public uint RAPID_RES_INDEX { get; set; }
                public String RAPID_RES_DESC { get; set; }
                public eRAPIDState RAPID_RES_VAL { get; set; }
                public String RAPID_RES_SN { get; set; }
                public uint RAPID_ECODE { get; set; }
            }
            public ePOF2PResp_Type RESP_TYPE { get; set; }
            /// <summary>
            /// A byte, so it holds 0 to 255, while ProgressInformation.Progress is a double.
            /// </summary>
            public byte PROGRESS { get; set; }
            public ePOF2PErr_Type ERR_TYPE { get; set; }
            public byte DEVICE_INDEX { get; set; }
            public String LAST_PERF_TIME { get; set; }

            /// <summary>
            /// Both reference properties start as null on a new message, so readers must check them
            /// before use.
            /// </summary>
            public IList<String> NON_NTFS_VOL_LIST { get; set; }
            public RAPID_INFO RAPID_RES_INFO { get; set; }
            public Boolean TRIM_STATUS { get; set; }

        }
    }
}
