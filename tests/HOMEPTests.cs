/*
 * Tests DriveComparisonInfo against the engine and against DummyMock. DriveComparisonInfo.Request
 * hands the built list to a callback, and the test awaits that list for up to ten seconds. The
 * SATA entry's strings check how health, data written, temperature and used space are formatted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using HOMEMsg;
using HOMEP;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class HOMEPTests
    {
        [Fact]
        public async Task BasicInfoRequestGivesAnEntryPerDriveWithItsValues()
        {
            var answer = new TaskCompletionSource<ObservableCollection<DriveComparisonInfo>>();
            DriveComparisonInfo.Request(list => answer.TrySetResult(list));
            ObservableCollection<DriveComparisonInfo> entries = await answer.Task.WaitAsync(TimeSpan.FromSeconds(10));

            // There must be one entry per drive, in the order of the three drives.
            Assert.Equal(new[] { "Quavilor SSD Q9 1TB", "Quavilor SSD Q5 500GB", "Generic NVMe SSD 512GB" }, entries.Select(e => e.Model));
            DriveComparisonInfo sata = entries[1];
            Assert.Equal("SATA", sata.Interface);
            Assert.Equal("Fair", sata.Health);
            Assert.Equal("1TB written", sata.Written);
            Assert.Equal("52 \u2103", sata.Temperature);
            Assert.Equal("354GB / 465GB", sata.UsedSpace);

            // Setting GraphGaugeWidth to 211 on the shallow copy scales its used width from the
            // 300 gauge: the original width times 211/300, compared to 6 decimal places. Entry 2
            // must show a used width of 0.
            DriveComparisonInfo export = sata.ShallowCopy();
            export.GraphGaugeWidth = 211;
            Assert.Equal(sata.GraphUsedWidth * 211 / 300, export.GraphUsedWidth, 6);
            Assert.Equal(0, entries[2].GraphUsedWidth);
        }

        [Fact]
        public void DummyAnswersOnlyTheBasicInfoRequest()
        {
            var answers = new List<(string, string)>();
            // DummyMock must ignore the unknown command. It answers the basic info request once
            // under the same empty GUID, and DriveComparisonInfo.Entries reads six entries from
            // that answer.
            DummyMock dummy = new DummyMock();
            dummy.W2AMessageCallbackEvent += (guid, message) => answers.Add((guid, message));

            dummy.PushMessageP2F("", JsonConvert.SerializeObject(new HOMEPresMsg { HOME_CMD_TYPE = HOMEPresMsg.eHOMEP2FCmd_Type.eHOMEP2FCmd_UNKNOWN_CMD }));
            Assert.Empty(answers);

            dummy.PushMessageP2F("", JsonConvert.SerializeObject(new HOMEPresMsg { HOME_CMD_TYPE = HOMEPresMsg.eHOMEP2FCmd_Type.eHOMEP2FCmd_HOME_REQ_BASIC_INFO }));
            Assert.Equal("", answers.Single().Item1);
            Assert.Equal(6, DriveComparisonInfo.Entries(answers.Single().Item2).Count);
        }
    }
}
