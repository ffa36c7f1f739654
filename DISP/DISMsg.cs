/*
 * Defines the messages between the diagnostic scan page and the scan feature. A request carries a
 * command and a disk index. A reply carries a response code and, by code, the drive's scan
 * information, a scan's progress, one block's result, a scan's end with its error type and
 * self-test log, or the blocks a recovery fixed.
 */
using System;
using System.Collections.Generic;

namespace DISP
{
    /// <summary>
    /// Groups the scan messages' shared enums and the two message shapes as nested types, with no
    /// members of its own.
    /// </summary>
    public class DISMsg
    {
        public class DISCommon
        {
            /// <summary>
            /// Returns a fixed identifier string. The data security page passes its own class's
            /// identifier both when registering for replies and when pushing requests, so both
            /// calls name the same channel.
            /// </summary>
            public static String GetGUID()
            {
                return "{7A1C5E3B-2D4F-4B8A-9C61-0E3F5D2A8B47}";
            }
        }

        /// <summary>
        /// With Json.NET's default settings, which the data security page uses for its messages,
        /// enum members are written as their numbers. These values must therefore match on both
        /// sides, and 0 is what an unset field holds.
        /// </summary>
        public enum eInterfaceType : uint
        {
            eInterface_UNKNOWN = 0,
            eInterface_SATA = 1,
            eInterface_NVMe = 2,
            eInterface_USB = 3
        }

        /// <summary>
        /// Whether the NVMe driver can run the drive's self-test.
        /// </summary>
        public enum eNVMeDriverType : uint
        {
            eDriver_Non_Quavilor = 0,
            eDriver_Quavilor_Not_Support = 1,
            eDriver_Quavilor_Supported = 2
        }

        /// <summary>
        /// There is no member for 0, so a reply that never sets SCAN_TYPE carries a value that
        /// matches none of these.
        /// </summary>
        public enum eDIS_ScanType : uint
        {
            eDIS_ScanType_SHORT = 1,
            eDIS_ScanType_FULL = 2,
            eDIS_ScanType_SELFTEST = 3
        }

        public class DISPresMsg
        {
            /// <summary>
            /// Like the scan type, this starts at 1, so a request whose CMD_TYPE is never set
            /// carries 0 and names no command.
            /// </summary>
            public enum eDISP2FCmd_Type : uint
            {
                eDISP2FCmd_REQ_DISK_INFO = 1,
                eDISP2FCmd_EXECUTE_INTEGRITY_CHECK = 2,
                eDISP2FCmd_EXECUTE_READSCAN = 3,
                eDISP2FCmd_SMART_SELFTEST_SHORT = 4,
                eDISP2FCmd_SMART_SELFTEST_EXTENDED = 5,
                eDISP2FCmd_SCAN_STOP = 6,
                eDISP2FCmd_PAUSE_READSCAN = 7,
                eDISP2FCmd_RESUME_READSCAN = 8,
                eDISP2FCmd_RECOVER_READSCAN_ERR = 9,
                eDISP2FCmd_RECOVER_INTEGRITY_CHECK_ERR = 10
            }

            public eDISP2FCmd_Type CMD_TYPE { get; set; }
            public UInt32 DISK_INDEX { get; set; }
        }

        /// <summary>
        /// One flat shape serves every reply type. A field a reply does not fill keeps its default
        /// after deserializing: null for the message and list properties, and zero for the numbers
        /// and enums.
        /// </summary>
        public class DISFeatMsg
        {
            public enum eDISF2PResp_Type : uint
            {
                eDISF2PResp_DISK_INFO = 1,
                eDISF2PResp_PROGRESS = 2,
                eDISF2PResp_UPDATE_RESULT = 3,
                eDISF2PResp_EXEC_INTEGRITY_CHECK = 4,
                eDISF2PResp_EXEC_READ_SCAN = 5,
                eDISF2PResp_EXEC_SELF_TEST = 6,
                eDISF2PResp_SCAN_STOP = 7,
                eDISF2PResp_RECOV_INTEGRITY_CHECK_ERR = 8,
                eDISF2PResp_RECOV_READ_SCAN_ERR = 9
            }

            /// <summary>
            /// NO_ERROR is 0, so a reply without ERR_TYPE reads as ending without error.
            /// </summary>
            public enum eDIS_ErrType : uint
            {
                eDIS_ErrType_NO_ERROR = 0,
                eDIS_ErrType_STOPPED = 1,
                eDIS_ErrType_PAUSED = 2,
                eDIS_ErrType_ERROR = 3,
                eDIS_ErrType_FAILED = 4
            }

            /// <summary>
            /// SUCCESS is 0, so a new block result, or one whose EXEC_RESULT is missing, counts as
            /// a success.
            /// </summary>
            public enum eDIS_ExecResult : uint
            {
                eDIS_ExecRes_SUCCESS = 0,
                eDIS_ExecRes_PREPARE = 1,
                eDIS_ExecRes_ERROR = 2,
                eDIS_ExecRes_FAILED = 3,
                eDIS_ExecRes_RECOVERED = 4
            }

            /// <summary>
            /// Starts at 1, so a log entry with no OPTION set holds 0, which matches neither
            /// operation.
            /// </summary>
            public enum eDIS_SelfTestOp : uint
            {
                eDIS_SelfTestOpType_SHORT = 1,
                eDIS_SelfTestOpType_EXTENDED = 2
            }

            /// <summary>
            /// One result block of the scan grid.
            /// </summary>
            public class DIS_BLK_RESULT
            {
                public eDIS_ExecResult EXEC_RESULT { get; set; }
                public int BLK_NO { get; set; }
            }

            public class DIS_SELFTEST_LOG
            {
                public eDIS_SelfTestOp OPTION { get; set; }
                public UInt32 STATUS { get; set; }
                public UInt32 POH { get; set; }
                public UInt64 FAILING_LBA { get; set; }
            }

            public class DIS_DISK_INFO
            {
                public UInt32 DISK_INDEX { get; set; }
                public eInterfaceType INTERFACE { get; set; }
                public eNVMeDriverType DRIVER_SUPPORT { get; set; }
                public UInt64 CAPACITY { get; set; }
                public bool AVAIL_VOLUME { get; set; }
                public bool ENOUGH_SPACE { get; set; }
                public bool DISK_LOCKED { get; set; }
                public UInt32 SHORT_EXPECTED_TIME { get; set; }
                public UInt32 EXTENDED_EXPECTED_TIME { get; set; }
                public bool READ_SCAN_EXECUTED { get; set; }
                /// <summary>
                /// Each error list may be null when the reply leaves it out, so a reader checks the
                /// executed flag before it and tests the list for null.
                /// </summary>
                public IList<DIS_BLK_RESULT> READ_SCAN_ERR { get; set; }
                public bool INTEG_CHECK_EXECUTED { get; set; }
                public IList<DIS_BLK_RESULT> INTEG_CHECK_ERR { get; set; }
                public IList<DIS_SELFTEST_LOG> SELF_TEST_LOG_LIST { get; set; }
            }

            public eDISF2PResp_Type RESP_TYPE { get; set; }
            public eDIS_ScanType SCAN_TYPE { get; set; }
            public eDIS_ErrType ERR_TYPE { get; set; }
            /// <summary>
            /// A Byte, so it can only hold 0 to 255.
            /// </summary>
            public Byte PROGRESS { get; set; }
            public DIS_DISK_INFO DISK_INFO { get; set; }
            public DIS_BLK_RESULT RESULT { get; set; }
            public IList<DIS_BLK_RESULT> ERR_LIST { get; set; }
            /// <summary>
            /// Self-test logs appear both here and inside DISK_INFO. They are separate properties,
            /// so a reader takes the one on the level the reply fills.
            /// </summary>
            public IList<DIS_SELFTEST_LOG> SELF_TEST_LOG_LIST { get; set; }
        }
    }
}
