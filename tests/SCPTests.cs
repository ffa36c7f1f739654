/*
 * Checks the system and drive summaries that JsonParser builds from a system-information reply,
 * and the rows it fills when fields or sections are missing. One test gets the reply from Bridge
 * and also parses Dummy.json, checking that both give the same storage section shape. The other
 * test parses a literal JSON object. Value looks up a row by its Item name, first in a summary's
 * own details and then in those of its direct members.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SCP;
using Xunit;

namespace Tests
{
    public class SCPTests
    {
        private static string Value(Information summary, string item)
        {
            // Only one level of members is searched, so deeper rows are reached by passing the
            // nested Information, as the storage check does. First throws when no row has the
            // name, which fails the test.
            return summary.Details.Concat(summary.Members.SelectMany(m => m.Details)).First(d => d.Item == item).Value;
        }

        [Fact]
        public void SystemInfoReplyParsesIntoTheSystemAndDriveSummaries()
        {
            SCMsg.SCPresMsg request = new SCMsg.SCPresMsg { SC_CMD_TYPE = SCMsg.SCPresMsg.eSCP2FCmd_Type.eSCP2FCmd_REQ_SYS_INFO };
            List<string> replies = Bridge.Request(SCMsg.SCCommon.GetGUID(), JsonConvert.SerializeObject(request, Formatting.Indented), reply => true);
            // The predicate accepts every reply, and only the first is used; it must be the
            // system-info reply.
            Assert.Equal(SCMsg.SCFeatMsg.eSCF2PResp_Type.eSCF2PResp_SYS_INFO, JsonConvert.DeserializeObject<SCMsg.SCFeatMsg>(replies[0]).RESP_TYPE);

            Information system = new Information();
            Information drives = new Information();
            // The same parsed JObject feeds both parsers, and each fills its own Information.
            JObject reply = JObject.Parse(replies[0]);
            JsonParser.ParseDriveSummary(drives, reply);
            JsonParser.ParseSystemSummary(system, reply);
            Information dummy = new Information();
            // The path is relative, so File.ReadAllText resolves it from the process's working
            // directory when the test runs.
            JsonParser.ParseSystemSummary(dummy, JObject.Parse(System.IO.File.ReadAllText("../Dev/App/SC/SCP/Dummy.json")));

            Assert.Equal(System.Environment.MachineName, Value(system, "Computer Name"));
            Assert.Equal("HDAUDIO", Value(system, "Bus Type"));
            // Both the live reply and the file must put Storage at index 7 among the system
            // sections, with the driver version on its last entry.
            Assert.All(new[] { system, dummy }, summary =>
            {
                Assert.Equal("Storage", summary.Members[7].Key);
                Assert.Equal("10.0.19041", Value(summary.Members[7].Members.Last(), "Driver Version"));
            });
            // Drives appear in the order of the reply's disk list, keyed by model name.
            Assert.Equal(new[] { "Quavilor SSD Q9 1TB", "Quavilor SSD Q5 500GB", "Generic NVMe SSD 512GB" }, drives.Members.Select(m => m.Key));
            // The expected size is built with the same current-culture "0.##" format plus a GB
            // suffix, not written as a literal.
            Assert.Equal(465.76.ToString("0.##") + "GB", Value(drives.Members[1], "Size"));
        }

        [Fact]
        public void MissingSectionsGiveTheirNotAvailableRows()
        {
            // The reply has only a computer section with null name fields and one SATA disk; every
            // other system section and drive subsection is absent.
            JObject reply = JObject.Parse(@"{ 'SYSTEM_INFO': { 'COMPUTER': { 'COMNAME': null, 'USERNAME': null } },
                'DISK_LIST': [ { 'DISK_INFO': { 'MN': 'M', 'SN': 'S', 'MANU': 'Q', 'FW': 'F', 'CAPACITY': 1024, 'MAX_LBA': 1,
                    'SATA_PROP': { 'ATA_STD': 'ACS-4', 'WWID': 74565, 'MUL_SEC': 16 } } } ] }");
            Information system = new Information();
            Information drives = new Information();

            JsonParser.ParseSystemSummary(system, reply);
            JsonParser.ParseDriveSummary(drives, reply);

            // With no system-level data, the summary's own details hold a single N/A row.
            Assert.Equal(new[] { "N/A" }, system.Details.Select(d => d.Item));
            // Null computer fields still give a Computer Name row with N/A as its value. It must
            // sit in the first section, since every later one starts with an N/A row.
            Assert.Equal("N/A", Value(system, "Computer Name"));
            Assert.All(system.Members.Skip(1), section => Assert.Equal("N/A", section.Details.First().Item));
            Assert.Equal("0-000000-000012345", Value(drives.Members[0], "World Wide Name"));
            // A capacity of 1024 is shown as 1 with a KB suffix.
            Assert.Equal("1" + "KB", Value(drives.Members[0], "Size"));
            // The drive's first subsection has no data in this reply and gets an N/A row as its
            // first detail.
            Assert.Equal("N/A", drives.Members[0].Members[0].Details[0].Item);
        }
    }
}
