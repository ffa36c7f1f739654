/*
 * Defines the messages exchanged between the benchmark UI and the layer that measures disks.
 * PBPresMsg carries a command from the UI together with the target device. PBFeatMsg carries a
 * response kind in RESP_TYPE plus payload fields, and the receiver reads only the fields that
 * match that kind: progress, remaining time, disk info, results or an error. All payloads are
 * plain settable properties with no validation.
 */
using System;
using System.Collections.ObjectModel;

namespace PBP
{
public class PBMsg
{
    // Contents for PB common
    public class PBCommon
    {
        /// <summary>
        /// Returns the same constant string on every call, so both sides share one fixed
        /// identifier.
        /// </summary>
        public static string GetGUID() { return "{91114E24-AF7D-4A28-BEAC-4476DBED2275}"; }
    }

    // Contents for PB Presentation layer (UI)
    public class PBPresMsg
    {
        //***** From Presentation to Manager/Core *****//
        // command for Presentation to Feature
        public enum ePBP2FCmd_Type : uint
        {
            /// <summary>
            /// Command codes are not contiguous (0, 1, 2, 5), so code that parses raw numbers must
            /// not assume a dense range.
            /// </summary>
            ePBP2FCmd_RELEASE = 0x0,                     /* process termination request                  */
            ePBP2FCmd_REQ_DISK_INFO = 1,                 /* req disk list to PB Feature for Main         */
            ePBP2FCmd_PERFORM_BM = 2,                    /* Start Perf Bench (Sequential & random test   */
            ePBP2FCmd_CANCEL_BM = 5,                     /* Cancel Perf Bench (Sequential & random test  */
            /// <summary>
            /// Having no explicit value, this member follows 5 and takes 6.
            /// </summary>
            ePBP2FCmd_UNKNOWN_CMD                     /* unknown */

        };

        /// <summary>
        /// A freshly created PBPresMsg reads as ePBP2FCmd_RELEASE, since 0 is the default of the
        /// enum.
        /// </summary>
        public ePBP2FCmd_Type PB_CMD_TYPE { get; set; }

        public class PERF_BENCH_DEV_LIST
        {
            public String MODEL { get; set; }
            public String SERIAL_NO { get; set; }
            public uint DEVINDEX { get; set; }
        };

        /// <summary>
        /// Identifies which drive a command targets, by model, serial number and DEVINDEX.
        /// </summary>
        public PERF_BENCH_DEV_LIST PB_DEV_INFO { get; set; }
    }

    // Contents for PB Feature layer (MANAGER)
    public class PBFeatMsg
    {
        //***** From Feature to Presentation *****//
        // Response to PB Presentation (UI)
        public enum ePBF2PResp_Type : uint
        {
            /// <summary>
            /// Response codes skip 2, and ERROR is 0, which is also the value of any unset
            /// RESP_TYPE.
            /// </summary>
            ePBF2PResp_ERROR = 0x0,                        /* error from disk performance layer.       */
            ePBF2PResp_DISKINFO = 1,                       /* disk list information from disk perf     */
            ePBF2PResp_RELEASE = 3,                        /* relase maanager...                       */
            ePBF2PResp_PBRESULT = 4,                       /* BM result from disk perf.                */
            ePBF2PResp_PROGRESS = 5,                       /* BM progress(1%) from disk perf.          */
            ePBF2PResp_READ_ALL_RESULT = 6,                /* read record files result from disk perf. */
            ePBF2PResp_PB_CANCELED = 7,                 /* PB cancel ack from disk perf.                */
            ePBF2PResp_PB_START = 8,                 /* PB start ACK from disk perf.                 */
            ePBF2PResp_PB_STOP = 9,                  /* PB stop has been done from disk perf.        */
            ePBF2PResp_REMAIN_TIME = 10                 /* Remaining time message  from disk perf.                 */
        };

        public ePBF2PResp_Type RESP_TYPE { get; set; }

        // progress status for RESP_PROGRESS_UPDATE
        public byte PROGRESS { get; set; }

        // PB results for Home
        public class PERF_BENCH_RESULT_VAL
        {
            public String MODEL { get; set; }
            public String SERIAL_NO { get; set; }
            /// <summary>
            /// Per-drive flags that travel with the results alongside model and serial number.
            /// </summary>
            public bool IS_QUAVILOR { get; set; }              // flag for QUAVILOR disk
            public bool IS_SSD { get; set; }                  // flag for SSD
            public bool IS_REMOVABLE { get; set; }
            /// <summary>
            /// PB_LATEST holds the most recent run, while PB_RECORD holds the stored history as an
            /// observable collection that WPF bindings can watch.
            /// </summary>
            public PERF_BENCH_RECORD_VAL PB_LATEST { get; set; }    // record info for home
            public ObservableCollection<PERF_BENCH_RECORD_VAL> PB_RECORD { get; set; }
        };

        public class PERF_BENCH_RECORD_VAL
        {
            /// <summary>
            /// Speeds are doubles, so fractional measurements pass through unrounded.
            /// </summary>
            public double SEQ_READ { get; set; }               //Seq Read
            public double SEQ_WRITE { get; set; }               //Seq Write
            public double RAND_READ { get; set; }               //Random Read
            public double RAND_WRITE { get; set; }               //Random Write
            public String PB_RECORD_TIME { get; set; }           //BM Time
        };

        public PERF_BENCH_RESULT_VAL PB_RESULT { get; set; }
        /// <summary>
        /// Write-only shortcut that fills PB_RESULT.PB_LATEST. It first creates PB_RESULT when it
        /// is absent, so in that case MODEL, SERIAL_NO and PB_RECORD stay null and the flags stay
        /// false.
        /// </summary>
        public PERF_BENCH_RECORD_VAL HOME_PB_RESULT
        {
            set
            {
                if (PB_RESULT == null)
                {
                    PB_RESULT = new PERF_BENCH_RESULT_VAL();
                    PB_RESULT.PB_LATEST = new PERF_BENCH_RECORD_VAL();
                }

                // This overwrites any previous latest record, including the instance created just
                // above.
                PB_RESULT.PB_LATEST = value;
            }
        }

        // device perfomance benchmark error type
        public ePBC_ERR_TYPE PB_ERROR_DESC { get; set; }

        // PB Disk List Info for Main
        public class PERF_BENCH_DISK_INFO
        {
            public String MODEL { get; set; }
            public String SERIAL_NO { get; set; }
            public uint DISK_INDEX { get; set; }
            /// <summary>
            /// VOLUME_CNT and DISK_CNT are unsigned counts carried per disk entry, so they can
            /// never be negative.
            /// </summary>
            public uint VOLUME_CNT { get; set; }
            public uint DISK_CNT { get; set; }
            public ePBC_Interface_Type INTERFACE_TYPE { get; set; }

        };

        /// <summary>
        /// Disk list payload used with ePBF2PResp_DISKINFO, holding one disk per message.
        /// </summary>
        public PERF_BENCH_DISK_INFO PB_DEV_INFO { get; set; }

        // Remaining time for PB test (USED RESP_REMAIN_TIME)
        public ulong REMAIN_TIME { get; set; }

        // DISK INDEX when START PB TEST
        public byte DISK_INDEX { get; set; }
    }
}
}
