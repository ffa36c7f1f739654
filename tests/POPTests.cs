/*
 * Checks the performance-optimization replies over Bridge (TRIM switching, RAPID enabling and the
 * optimization run) and the text StandardPerformanceOptimization gives each result. When last is
 * given, Send waits for a reply of that type and keeps the progress replies before it. Without
 * last, every reply qualifies, and callers use Single() to require exactly one. TRIM and RAPID
 * state carries over between requests, so in each test the order of enable, disable and status or
 * info requests decides what the later replies report.
 */
using System.Collections.Generic;
using System.Linq;
using MagRes;
using Newtonsoft.Json;
using POP;
using Xunit;

namespace Tests
{
    public class POPTests
    {
        /// <summary>
        /// disk defaults to 0 for commands that name no disk. last is nullable so that null can
        /// mean "accept any reply".
        /// </summary>
        private static List<POMsg.POFeatMsg> Send(POMsg.POPresMsg.ePOP2FCmd_Type command, byte disk = 0, POMsg.POFeatMsg.ePOF2PResp_Type? last = null)
        {
            POMsg.POPresMsg message = new POMsg.POPresMsg { PO_CMD_TYPE = command, PO_DISK_INDEX = disk };
            // RESP_TYPE == last is a lifted comparison on a nullable enum. It is reached only when
            // last has a value, because || short-circuits.
            return Bridge.Request(POMsg.POCommon.GetGUID(), JsonConvert.SerializeObject(message, Formatting.Indented),
                    reply => last == null || JsonConvert.DeserializeObject<POMsg.POFeatMsg>(reply).RESP_TYPE == last)
                .Select(JsonConvert.DeserializeObject<POMsg.POFeatMsg>).ToList();
        }

        [Fact]
        public void TrimRequestsSwitchTrimAndTheDriveInfoFollows()
        {
            // Trim disable needs no disk and answers with one TRIM_DISABLED reply. The disk info
            // asked for right after shows the change on disk 1.
            Assert.Equal(POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_TRIM_DISABLED, Send(POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_TRIM_REQ_DISABLE_TRIM).Single().RESP_TYPE);
            Assert.False(Send(POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_REQ_DISK_INFO, 1).Single().TRIM_STATUS);

            // Enabling comes after disabling, so the final state in this test is on, which the
            // following info request confirms.
            Assert.Equal(POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_TRIM_ENABLED, Send(POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_TRIM_REQ_ENABLE_TRIM).Single().RESP_TYPE);
            POMsg.POFeatMsg info = Send(POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_REQ_DISK_INFO, 1).Single();
            Assert.True(info.TRIM_STATUS);
            // The reply echoes the requested disk index in DEVICE_INDEX.
            Assert.Equal(1, info.DEVICE_INDEX);
            // Disk 2 has no volume and gets a NO_VOLUME error in place of disk info.
            Assert.Equal(POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_NO_VOLUME, Send(POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_REQ_DISK_INFO, 2).Single().ERR_TYPE);

            // The TRIM section's visibility reads POStatus, so setting it must announce that section.
            List<string> changed = new List<string>();
            // The handler records every property name raised, so the assert passes whenever
            // IsTrimSupported is among them, whatever else is raised.
            PerformanceOptimizationInfo drive = new PerformanceOptimizationInfo();
            drive.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            drive.POStatus = PerformanceOptimizationInfo.ePerformanceOptimizationStatus.Enabled;
            Assert.Contains("IsTrimSupported", changed);
        }

        [Fact]
        public void RapidEnableAndDisableComeBackAsRapidResults()
        {
            // Disable is sent with the default disk 0 and still answers with a RAPID_RESULT reply,
            // carrying NOT_ENABLED rather than an error.
            POMsg.POFeatMsg disabled = Send(POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_RAPID_DISABLE).Single();
            Assert.Equal(POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_RAPID_RESULT, disabled.RESP_TYPE);
            Assert.Equal(POMsg.POFeatMsg.eRAPIDState.eRAPIDState_NOT_ENABLED, disabled.RAPID_RES_INFO.RAPID_RES_VAL);

            // Enabling disk 1 reports that index and the drive's serial number in the result.
            POMsg.POFeatMsg enabled = Send(POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_RAPID_ENABLE, 1).Single();
            Assert.Equal(POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_RAPID_RESULT, enabled.RESP_TYPE);
            Assert.Equal(POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ENABLED, enabled.RAPID_RES_INFO.RAPID_RES_VAL);
            Assert.Equal(1u, enabled.RAPID_RES_INFO.RAPID_RES_INDEX);
            Assert.Equal("QV5A50000789X", enabled.RAPID_RES_INFO.RAPID_RES_SN);

            // The status request carries no disk and reads ENABLED, because the enable request
            // before it changed the state.
            POMsg.POFeatMsg status = Send(POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_RAPID_STATUS).Single();
            Assert.Equal(POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_RAPID_STATUS, status.RESP_TYPE);
            Assert.Equal(POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ENABLED, status.RAPID_RES_INFO.RAPID_RES_VAL);
        }

        [Fact]
        public void OptimizationReportsProgressThenItsTimeOrFailsWithoutVolume()
        {
            // SUCCESS is named as the final reply, so the progress replies sent before it stay in
            // the list for the Contains check.
            List<POMsg.POFeatMsg> replies = Send(POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_START_PO, 0, POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_SUCCESS);
            Assert.Contains(replies, reply => reply.RESP_TYPE == POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_PROGRESS);
            // The final reply carries the time of the last run as non-empty text.
            Assert.NotEmpty(replies.Last().LAST_PERF_TIME);

            // Without a final type, Single() requires disk 2 to answer with exactly one reply, the
            // error.
            POMsg.POFeatMsg error = Send(POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_START_PO, 2).Single();
            Assert.Equal(POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_ERROR, error.RESP_TYPE);
            // The error type becomes text in two steps: m_errMsgMap gives the result value, and
            // ExtractMessage gives the message for it.
            Assert.Equal("The drive has no volume.", new StandardPerformanceOptimization().ExtractMessage(StandardPerformanceOptimization.m_errMsgMap[error.ERR_TYPE]));
        }

        [Fact]
        public void EveryOptimizationResultHasItsMessage()
        {
            StandardPerformanceOptimization spo = new StandardPerformanceOptimization();

            // Every mapped result must have non-empty text, so a map entry whose result has no
            // message fails here.
            Assert.All(StandardPerformanceOptimization.m_errMsgMap.Values, result => Assert.NotEmpty(spo.ExtractMessage(result)));
            // Success is compared against the IDS_PO_COMPLETED resource looked up by key, so the
            // test does not fix its wording.
            Assert.Equal(ResourceManager.GetString("IDS_PO_COMPLETED"), spo.ExtractMessage(StandardPerformanceOptimization.m_errMsgMap[POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_SUCCESS]));
            Assert.Equal("The drive is locked.", spo.ExtractMessage(StandardPerformanceOptimization.m_errMsgMap[POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_DISK_LOCKED]));
            // The unknown result yields an empty string rather than null or an exception.
            Assert.Equal("", spo.ExtractMessage(eSPO_RESULT.eSPO_RESULT_UNKNOWN));
        }
    }
}
