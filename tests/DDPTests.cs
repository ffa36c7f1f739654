/*
 * Sends DD requests through Bridge and checks the typed replies. It also tests SmartInfo change
 * notification and the unit chosen for VolumeInfo size strings. Disk 0 is used as the NVMe drive
 * and disk 1 as the SATA drive.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using DDP;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class DDPTests
    {
        /// <summary>
        /// Ask sets DD_NEED_UPDATE and serializes the request as indented JSON. Its done condition
        /// accepts the first reply, so Request returns exactly one reply and Single only unwraps
        /// it.
        /// </summary>
        private static DDMsg.DDFeatMsg Ask(DDMsg.DDPresMsg.eDDP2FCmd_Type command, byte index)
        {
            DDMsg.DDPresMsg request = new DDMsg.DDPresMsg { DD_CMD_TYPE = command, DD_DISK_INDEX = index, DD_NEED_UPDATE = true };
            List<string> replies = Bridge.Request(DDMsg.DDCommon.GetGUID(), JsonConvert.SerializeObject(request, Formatting.Indented), reply => true);
            return JsonConvert.DeserializeObject<DDMsg.DDFeatMsg>(replies.Single());
        }

        [Fact]
        public void DriveInfoRequestAnswersWithTheDriveAndItsVolumes()
        {
            // Drive 1 is expected to be a SATA drive in AHCI mode with exactly one volume, E,
            // formatted as NTFS. Single fails if the volume map holds any other number of entries.
            DDMsg.DDFeatMsg reply = Ask(DDMsg.DDPresMsg.eDDP2FCmd_Type.eDDP2FCmd_DD_REQ_UPDATE_ONE_INFO, 1);

            Assert.Equal(DDMsg.DDFeatMsg.eDDF2PResp_Type.eDDF2PResp_UPDATE_ONE_INFO, reply.RESP_TYPE);
            Assert.Equal("Quavilor SSD Q5 500GB", reply.BASIC_DISKINFO.MODEL);
            Assert.Equal(eInterfaceType.eInterface_SATA, reply.BASIC_DISKINFO.INTERFACE_TYPE);
            Assert.Equal(eSATA_Mode.eSATA_MODE_AHCI, reply.BASIC_DISKINFO.INTF_SATA_MODE);
            DDMsg.DDFeatMsg.DD_RESP_PART_INFO volume = reply.BASIC_DISKINFO.PARTITION_VOLUME_MAP.Single();
            Assert.Equal("E", Encoding.UTF8.GetString(volume.VOLUME_LETTER));
            Assert.Equal("NTFS", Encoding.UTF8.GetString(volume.FILE_SYSTEM));
            Assert.Equal(500105764864UL, volume.TOTAL_SPACE);
        }

        [Fact]
        public void SmartRowsHaveTheColumnsTheirInterfaceShows()
        {
            DDMsg.DDFeatMsg nvme = Ask(DDMsg.DDPresMsg.eDDP2FCmd_Type.eDDP2FCmd_DD_REQ_SMART_INFO, 0);
            DDMsg.DDFeatMsg sata = Ask(DDMsg.DDPresMsg.eDDP2FCmd_Type.eDDP2FCmd_DD_REQ_SMART_INFO, 1);

            // Each NVMe SMART row has 4 columns and each SATA row has 7. For NVMe, the row count
            // must also equal SMART_ID_COUNT.
            Assert.Equal(nvme.SMARTINFO.SMART_VALUE_LIST.Count, nvme.SMARTINFO.SMART_ID_COUNT);
            Assert.All(nvme.SMARTINFO.SMART_VALUE_LIST, row => Assert.Equal(4, row.Count));
            Assert.All(sata.SMARTINFO.SMART_VALUE_LIST, row => Assert.Equal(7, row.Count));

            var changed = new List<string>();
            // Setting BYTE must raise PropertyChanged exactly once, naming BYTE and no other
            // property.
            SmartInfo info = new SmartInfo();
            info.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            info.BYTE = nvme.SMARTINFO.SMART_VALUE_LIST[0][0];
            Assert.Equal(new[] { nameof(SmartInfo.BYTE) }, changed);
        }

        [Fact]
        public void VolumeSizesPickTheirUnitBySize()
        {
            // 1536 GB is 1.5 TB, so the total shows in TB with one decimal. The expected text is
            // built with the same "f1" format so that it follows the current culture's decimal
            // separator. 300 GB stays in GB, and 900 MB, being under 1 GB, shows in MB.
            ulong GB = 1024UL * 1024 * 1024;
            VolumeInfo volume = new VolumeInfo { TotalSizeBytes = 1536 * GB, UsedSizeBytes = 300 * GB, FreeSizeBytes = 900 * 1024 * 1024 };

            Assert.Equal(1.5.ToString("f1") + "TB", volume.TotalSizeString);
            Assert.Equal("300GB used", volume.UsedSizeString);
            Assert.Equal("900MB free", volume.FreeSizeString);
        }
    }
}
