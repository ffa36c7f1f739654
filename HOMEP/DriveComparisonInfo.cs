/*
 * One drive's entry in the drive comparison: its model, interface, health, bytes written,
 * temperature and used space, as text, and the used part of its gauge bar. Request asks the
 * engine (or, in dummy mode, the DummyMock) for every drive and hands on the entries.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CLI;
using HOMEMsg;
using MagRes;
using Newtonsoft.Json;

namespace HOMEP
{
    public class DriveComparisonInfo
    {
        private const ulong GB = 1024UL * 1024 * 1024;
        private readonly ulong usedSpace;
        private readonly ulong totalSpace;

        public DriveComparisonInfo(HOMEFeatMsg.HOME_RESP_DISK_INFO disk)
        {
            Model = disk.MODEL;
            Interface = ResourceManager.GetString(disk.INTERFACE_TYPE == eInterfaceType.eInterface_SATA ? "IDS_SATA"
                : disk.INTERFACE_TYPE == eInterfaceType.eInterface_NVMe ? "IDS_NVME"
                : disk.INTERFACE_TYPE == eInterfaceType.eInterface_USB ? "IDS_USB"
                : "IDS_UNKNOWN");
            Health = ResourceManager.GetString(disk.HEALTH_STATUS == eHealthStatus.eHealth_GOOD ? "IDS_GOOD"
                : disk.HEALTH_STATUS == eHealthStatus.eHealth_WARN ? "IDS_FAIR"
                : disk.HEALTH_STATUS == eHealthStatus.eHealth_BAD ? "IDS_CRITICAL"
                : "IDS_NA");
            Written = string.Format("{0:0.##}{1} {2}", disk.TBW, ResourceManager.GetString("IDS_TB"), ResourceManager.GetString("IDS_WRITTEN"));
            Temperature = disk.TEMPERATURE + " \u2103";
            UsedSpace = string.Format("{0}{2} / {1}{2}", disk.USED_SPACE / GB, disk.TOTAL_SPACE / GB, ResourceManager.GetString("IDS_GB"));
            usedSpace = disk.USED_SPACE;
            totalSpace = disk.TOTAL_SPACE;
        }

        public string Model { get; }
        public string Interface { get; }
        public string Health { get; }
        public string Written { get; }
        public string Temperature { get; }
        public string UsedSpace { get; }

        /// <summary>
        /// The full width of the gauge bar.
        /// </summary>
        public double GraphGaugeWidth { get; set; } = 300;

        public double GraphUsedWidth
        {
            get { return totalSpace == 0 ? 0 : GraphGaugeWidth * usedSpace / totalSpace; }
        }

        public DriveComparisonInfo ShallowCopy()
        {
            return (DriveComparisonInfo)MemberwiseClone();
        }

        /// <summary>
        /// Asks for every drive's basic information; done gets the entries on the replying thread.
        /// </summary>
        public static void Request(Action<ObservableCollection<DriveComparisonInfo>> done)
        {
            string request = JsonConvert.SerializeObject(new HOMEPresMsg { HOME_CMD_TYPE = HOMEPresMsg.eHOMEP2FCmd_Type.eHOMEP2FCmd_HOME_REQ_BASIC_INFO }, Formatting.Indented);
            UIMPW.W2AMessageCallbackDelegate reply = (guid, message) => done(Entries(message));
            if (ResourceManager.UseDummy())
            {
                DummyMock dummy = new DummyMock();
                dummy.W2AMessageCallbackEvent += new DummyMock.RequestDoneCallback(reply);
                dummy.PushMessageP2F("", request);
            }
            else
            {
                UIMPW.Instance.RegisterMessageCallbackFunc(HOMECommon.GetGUID(), reply);
                UIMPW.Instance.PushMessageP2F(HOMECommon.GetGUID(), request);
            }
        }

        internal static ObservableCollection<DriveComparisonInfo> Entries(string message)
        {
            return new ObservableCollection<DriveComparisonInfo>(
                JsonConvert.DeserializeObject<HOMEFeatMsg>(message).BASIC_DISKINFO.Select(disk => new DriveComparisonInfo(disk)));
        }
    }
}
