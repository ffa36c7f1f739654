/*
 * Exercises the shared UIMPW.Instance, either directly or through Bridge. The tests cover three
 * things: replies are routed by GUID, the blocking-operation start and completion events carry the
 * feature id, and GetDeviceAndFeatInfo raises a system notice and returns the drives and features.
 * Each test that adds an event handler removes it in a finally block, so its handler is not left
 * attached to the shared instance for later tests.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CLI;
using Xunit;

namespace Tests
{
    public class CLITests
    {
        private const string DDGuid = "{53260849-44F7-45A1-9E30-C39CC5A28BC9}";

        [Fact]
        public void ReplyReachesOnlyTheCallbackOfItsGuid()
        {
            // Bridge.Listen attaches a collecting callback for this GUID. Because of it, any reply
            // to the "{}" message pushed next would be recorded, and the final assertion can show
            // that none came.
            const string other = "{00000000-0000-0000-0000-0000000000A1}";
            Bridge.Listen(other);
            UIMPW.Instance.PushMessageP2F(other, "{}");

            // The engine answers in order, so the other GUID's turn is over once this reply is in.
            List<string> replies = Bridge.Request(DDGuid, "{\"DD_CMD_TYPE\":1,\"DD_DISK_INDEX\":1}", reply => true);

            // Bridge.Request with a done condition that accepts every reply returns only the first
            // reply, so replies[0] is the single DD answer.
            Assert.Contains("\"RESP_TYPE\":1", replies[0]);
            Assert.Empty(Bridge.Replies(other));
        }

        [Fact]
        public async Task BlockingStartAndCompletionComeBackWithTheFeatureId()
        {
            // Each TaskCompletionSource lets its event handler pass the feature id to the awaiting
            // test. TrySetResult keeps a repeated event from throwing.
            var started = new TaskCompletionSource<UIMPW.eBUILT_IN_FEAT_ID>();
            var completed = new TaskCompletionSource<UIMPW.eBUILT_IN_FEAT_ID>();
            UIMPW.UIM_NotiBlockStartCallbackDelegate onStart = (id, silent, message) => started.TrySetResult(id);
            UIMPW.UIM_NotiBlockCompCallbackDelegate onComplete = (id, silent, message, type) => completed.TrySetResult(id);
            UIMPW.Instance.UIM_NotiBlockStartCallbackEvent += onStart;
            UIMPW.Instance.UIM_NotiBlockCompCallbackEvent += onComplete;
            try
            {
                // Feature id 6 goes in as a plain number. The assertions cast the enum that comes
                // back to uint and compare it with 6.
                UIMPW.Instance.NotifyBlockingOperationStarted(6, true, "running");
                UIMPW.Instance.NotifyBlockingOperationCompleted(6, true);

                // WaitAsync limits each wait to five seconds, so a missing event makes the test
                // fail instead of hanging.
                Assert.Equal(6u, (uint)await started.Task.WaitAsync(TimeSpan.FromSeconds(5)));
                Assert.Equal(6u, (uint)await completed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            }
            finally
            {
                UIMPW.Instance.UIM_NotiBlockStartCallbackEvent -= onStart;
                UIMPW.Instance.UIM_NotiBlockCompCallbackEvent -= onComplete;
            }
        }

        [Fact]
        public void ScanSendsTheSystemNoticesThenReturnsDrivesAndFeatures()
        {
            // The assertions run as soon as GetDeviceAndFeatInfo returns, so the notice has to be
            // raised before that call returns.
            var notices = new List<(UIMPW.eUIMW_NOTICE, string)>();
            UIMPW.UIM_NoticeMessageCallbackDelegate onNotice = (type, detail) => notices.Add((type, detail));
            UIMPW.Instance.UIM_NoticeMessageCallbackEvent += onNotice;
            try
            {
                UIMPW.UIMPW_DeviceAndFeatInfo info = UIMPW.Instance.GetDeviceAndFeatInfo();

                Assert.Single(notices);
                Assert.Equal(UIMPW.eUIMW_NOTICE.eUIM_NOTICE_SYSTEM_NOTICE, notices[0].Item1);
                Assert.Contains("\"SYS_NOTICE\"", notices[0].Item2);
                // The scan reports three devices. Device 1 is the 500GB model, and the RAPID
                // feature lists device 1 among its supported devices.
                Assert.Equal(3, info.m_deviceList.Count);
                Assert.Equal("Quavilor SSD Q5 500GB", info.m_deviceList[1].m_mn);
                Assert.Contains(info.m_featInfoList, f => f.m_feat.m_name == "RAPID" && f.m_supportedDevices.Contains(1));
            }
            finally
            {
                UIMPW.Instance.UIM_NoticeMessageCallbackEvent -= onNotice;
            }
        }
    }
}
