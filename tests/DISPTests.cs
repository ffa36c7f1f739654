/*
 * Drives DIS scans through Bridge: the integrity check, a read scan with bad blocks and their
 * recovery, a paused and resumed read scan, and an extended self-test. It also checks how
 * DISContextValues picks the selected drive. Within a test, later requests depend on engine state
 * left by earlier ones: the recovery follows the read scan that found the errors, and the disk
 * info request comes after the recovery.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DISP;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class DISPTests
    {
        /// <summary>
        /// Send deserializes each reply once to test it with done. It then deserializes again every
        /// reply up to and including the first accepted one, so the progress and result replies
        /// come back along with the final reply.
        /// </summary>
        private static List<DISMsg.DISFeatMsg> Send(DISMsg.DISPresMsg.eDISP2FCmd_Type command, uint disk, System.Func<DISMsg.DISFeatMsg, bool> done)
        {
            DISMsg.DISPresMsg request = new DISMsg.DISPresMsg { CMD_TYPE = command, DISK_INDEX = disk };
            return Bridge.Request(DISMsg.DISCommon.GetGUID(), JsonConvert.SerializeObject(request, Formatting.Indented),
                    reply => done(JsonConvert.DeserializeObject<DISMsg.DISFeatMsg>(reply)))
                .Select(JsonConvert.DeserializeObject<DISMsg.DISFeatMsg>).ToList();
        }

        private static bool Is(DISMsg.DISFeatMsg reply, DISMsg.DISFeatMsg.eDISF2PResp_Type type)
        {
            return reply.RESP_TYPE == type;
        }

        [Fact]
        public void ScansEndWithTheirExecReplyAfterProgressAndBadBlocksRecover()
        {
            // The integrity check on disk 0 is collected up to its EXEC_INTEGRITY_CHECK reply. It
            // must include at least one progress reply. Every reply that carries a result must
            // name a block from 0 to 1709, and the last reply must report no error.
            List<DISMsg.DISFeatMsg> shortScan = Send(DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_EXECUTE_INTEGRITY_CHECK, 0,
                reply => Is(reply, DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_EXEC_INTEGRITY_CHECK));
            Assert.Contains(shortScan, reply => Is(reply, DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_PROGRESS));
            Assert.All(shortScan.Where(reply => reply.RESULT != null), reply => Assert.InRange(reply.RESULT.BLK_NO, 0, 1709));
            Assert.Equal(DISMsg.DISFeatMsg.eDIS_ErrType.eDIS_ErrType_NO_ERROR, shortScan.Last().ERR_TYPE);

            // The read scan of disk 1 ends with ERROR. Its error results must name blocks 211 and
            // 1024, in that order.
            List<DISMsg.DISFeatMsg> fullScan = Send(DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_EXECUTE_READSCAN, 1,
                reply => Is(reply, DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_EXEC_READ_SCAN));
            Assert.Equal(DISMsg.DISFeatMsg.eDIS_ErrType.eDIS_ErrType_ERROR, fullScan.Last().ERR_TYPE);
            Assert.Equal(new[] { 211, 1024 }, fullScan.Where(reply => reply.RESULT?.EXEC_RESULT == DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_ERROR).Select(reply => reply.RESULT.BLK_NO));

            // Recovery on the same disk is answered by a single reply. That reply lists the same
            // two blocks the scan just reported.
            DISMsg.DISFeatMsg recovery = Send(DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_RECOVER_READSCAN_ERR, 1, reply => true).Single();
            Assert.Equal(DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_RECOV_READ_SCAN_ERR, recovery.RESP_TYPE);
            Assert.Equal(new[] { 211, 1024 }, recovery.ERR_LIST.Select(block => block.BLK_NO));

            // The disk info afterwards must show that a read scan was executed and mark every
            // listed error block as RECOVERED.
            DISMsg.DISFeatMsg info = Send(DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_REQ_DISK_INFO, 1, reply => true).Single();
            Assert.True(info.DISK_INFO.READ_SCAN_EXECUTED);
            Assert.All(info.DISK_INFO.READ_SCAN_ERR, block => Assert.Equal(DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_RECOVERED, block.EXEC_RESULT));
        }

        [Fact]
        public void PausedFullScanResumesFromTheBlockItReached()
        {
            // This call returns at the first reply with progress above zero, which leaves the read
            // scan on disk 0 running so the pause request has something to pause.
            Send(DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_EXECUTE_READSCAN, 0, reply => reply.PROGRESS > 0);
            DISMsg.DISFeatMsg paused = Send(DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_PAUSE_READSCAN, 0,
                reply => Is(reply, DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_EXEC_READ_SCAN)).Last();
            Assert.Equal(DISMsg.DISFeatMsg.eDIS_ErrType.eDIS_ErrType_PAUSED, paused.ERR_TYPE);

            // The first result after the resume must name a block above 0, which shows the scan
            // picked up where it was paused rather than starting again from block 0.
            List<DISMsg.DISFeatMsg> resumed = Send(DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_RESUME_READSCAN, 0,
                reply => Is(reply, DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_EXEC_READ_SCAN));
            Assert.True(resumed.First(reply => reply.RESULT != null).RESULT.BLK_NO > 0);
            Assert.Equal(DISMsg.DISFeatMsg.eDIS_ErrType.eDIS_ErrType_NO_ERROR, resumed.Last().ERR_TYPE);
        }

        [Fact]
        public void SelfTestEndsWithItsNewLog()
        {
            // The extended self-test on disk 0 is collected up to its EXEC_SELF_TEST reply. That
            // final reply must carry the SELFTEST scan type, and its first log entry must be the
            // extended test with status 0.
            DISMsg.DISFeatMsg result = Send(DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_SMART_SELFTEST_EXTENDED, 0,
                reply => Is(reply, DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_EXEC_SELF_TEST)).Last();

            Assert.Equal(DISMsg.eDIS_ScanType.eDIS_ScanType_SELFTEST, result.SCAN_TYPE);
            Assert.Equal(DISMsg.DISFeatMsg.eDIS_SelfTestOp.eDIS_SelfTestOpType_EXTENDED, result.SELF_TEST_LOG_LIST[0].OPTION);
            Assert.Equal(0u, result.SELF_TEST_LOG_LIST[0].STATUS);
        }

        [Fact]
        public void SelectedDriveFollowsListAndIndex()
        {
            DISContextValues context = new DISContextValues();
            var announced = new List<string>();
            context.PropertyChanged += (sender, e) => announced.Add(e.PropertyName);

            // Assigning the list and then the index each announce SelectedDrive, which gives two
            // announcements. The selected drive comes with three ProgInfo entries.
            context.DriveInfoList = new ObservableCollection<DriveInfo> { new DriveInfo { ModelName = "A" }, new DriveInfo { ModelName = "B" } };
            context.DriveIndex = 1;
            Assert.Equal("B", context.SelectedDrive.ModelName);
            Assert.Equal(2, announced.Count(name => name == "SelectedDrive"));
            Assert.Equal(3, context.SelectedDrive.ProgInfo.Count);

            // Index 2 is past the end of the two-drive list, so SelectedDrive is expected to be
            // null rather than an exception.
            context.DriveIndex = 2;
            Assert.Null(context.SelectedDrive);
        }
    }
}
