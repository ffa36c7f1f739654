/*
 * Tests the ResourceManager string table and the system notice raised during GetDeviceAndFeatInfo.
 * For IDS_PCI_GEN_3_4 and IDS_POPUP_COMPLETE, the strings returned must contain placeholders that
 * string.Format fills.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CLI;
using MagRes;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class MagResTests
    {
        [Fact]
        public void GetStringReadsTheTableAndFormatIdsTakeTheirArguments()
        {
            Assert.Equal("Drive Details", ResourceManager.GetString("IDS_DRIVE_DETAILS"));
            Assert.Equal("PCIe Gen 3 x4", string.Format(ResourceManager.GetString("IDS_PCI_GEN_3_4"), 3, 4));
            Assert.Equal("Diagnostic Scan has been completed.",
                string.Format(ResourceManager.GetString("IDS_POPUP_COMPLETE"), ResourceManager.GetString("IDS_DIS")));
        }

        [Fact]
        public void EveryStringIdTheCodeNamesIsInTheTable()
        {
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
            var ids = Directory.GetFiles(root, "*.cs", SearchOption.AllDirectories)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "\"(IDS_[A-Za-z0-9_]+)\"").Select(m => m.Groups[1].Value))
                .Distinct()
                .ToList();

            Assert.True(ids.Count > 390);
            Assert.DoesNotContain(ids, id => ResourceManager.GetString(id) == id);
        }

        [Fact]
        public void SystemNoticeReadsTheEngineNoticeWithItsFeedbackText()
        {
            // The handler keeps the last notice raised during GetDeviceAndFeatInfo and is removed
            // right after that call.
            string detail = null;
            UIMPW.UIM_NoticeMessageCallbackDelegate onNotice = (type, message) => detail = message;
            UIMPW.Instance.UIM_NoticeMessageCallbackEvent += onNotice;
            UIMPW.Instance.GetDeviceAndFeatInfo();
            UIMPW.Instance.UIM_NoticeMessageCallbackEvent -= onNotice;

            NotiMsg_SysNotice notice = JsonConvert.DeserializeObject<NotiMsg_SysNotice>(detail);

            // Exactly one notice must be marked COMMON. It has the RECOMMEND level, and its UTF-8
            // FEEDBACK text must end with the expected support link. Another notice must name the
            // NVMe model together with its serial.
            NotiMsg_SysNotice.SystemNoticeInfo common = notice.SYS_NOTICE.Single(n => n.COMMON);
            Assert.Equal(NotiMsg_SysNotice.SystemNoticeInfo.eSYS_NOTICE_LEV.eSYS_NOTICE_LEV_RECOMMEND, common.LEVEL);
            Assert.EndsWith("https://support.example/power-plan", Encoding.UTF8.GetString(common.FEEDBACK));
            Assert.Contains(notice.SYS_NOTICE, n => n.MODEL == "Generic NVMe SSD 512GB" && n.SERIAL == "GN512A0000000000000031");
        }
    }
}
