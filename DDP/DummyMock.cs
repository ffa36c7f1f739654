/*
 * Stands in for the drive service by answering request messages with random sample data.
 * PushMessageP2F deserializes the JSON message with Newtonsoft.Json and checks its command type. A
 * drive-info request builds a fresh DDContextValues holding one list of three random drives, made
 * on the first request and kept for every later one, and raises W2AMessageCallbackEvent. A SMART
 * request builds twenty random attribute rows and raises W2AMessageSmartCallbackEvent. Either
 * result is delivered on the caller's thread before PushMessageP2F returns.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;

namespace DDP
{
    /// <summary>
    /// M2F 서비스 Mock
    /// </summary>
    class DummyMock
    {
        public delegate void RequestDoneCallback(DDContextValues contextValues);
        public event RequestDoneCallback W2AMessageCallbackEvent;

        public delegate void RequestDoneSMARTCallback(ObservableCollection<SmartInfo> contextValues);
        public event RequestDoneSMARTCallback W2AMessageSmartCallbackEvent;

        /// <summary>
        /// One generator serves the object's whole lifetime, so back-to-back calls get different
        /// values.
        /// </summary>
        Random random = new Random();

        static readonly ObservableCollection<DriveInfo> drives = new ObservableCollection<DriveInfo>();

        /// <summary>
        /// 메시지 보내기
        /// </summary>
        /// <param name="message"></param>
        public void PushMessageP2F(string guid, string message)
        {
            DDMsg.DDPresMsg callMessage = JsonConvert.DeserializeObject<DDMsg.DDPresMsg>(message);
            // Any other command type produces no callback at all.
            if (callMessage.DD_CMD_TYPE == DDMsg.DDPresMsg.eDDP2FCmd_Type.eDDP2FCmd_DD_REQ_UPDATE_ONE_INFO)
            {
                DDContextValues contextValue = new DDContextValues();
                contextValue.DriveInfoList = drives;

                int DriveCount = 3;
                for (int index = drives.Count; index < DriveCount; ++index)
                {
                    DriveInfo info = new DriveInfo();
                    info.ModelName = "QUAVILOR SSD 840 EVO 250GB " + index.ToString();
                    // Each coin flip is random.Next(10) % 2, even or odd with equal chance.
                    // DriveInterface and InterfaceType are drawn separately, so they can disagree.
                    info.DriveInterface = (random.Next(10) % 2) == 0 ? "SATA" : "NVMe";
                    info.HealthValue = (random.Next(10) % 2) == 0 ?
                        eHealthStatus.eHealth_UNKNOWN :
                        eHealthStatus.eHealth_WARN;
                    // 0 to 99 whole TB of 1024⁴ bytes. A value of 0 shows as IDS_NA in
                    // TotalWrittenSize.
                    info.TotalWrittenBytes = (ulong)random.Next(100) * 1024 * 1024 * 1024 * 1024;
                    // Half the drives get the -1 no-reading marker, and the rest get 0 to 99.
                    info.Temperature = (random.Next(2) % 2) == 0 ? -1 : random.Next(100);
                    info.SerialNumber = "S1DCNEAD802512M" + random.Next(100);
                    info.AuthResult = "Genuine";
                    info.AuthAlert = random.Next(2) == 1 ? "Authentication is required." : "";
                    info.Firmware = "EXT0AB0Q";
                    info.FirmwareState = "Latest version";
                    info.FirmwareAlert = random.Next(2) == 1 ? "Firmware update required" : "";
                    info.DetailInterface = "PCIe Gen. 2x4";
                    info.DetailDriver = "Microsoft";

                    info.PhysicalNumber = index;
                    // 0 to 249 × 1024³ bytes. This is replaced below when sample volumes are
                    // added.
                    info.VolumeTotalSizeBytes = (ulong)random.Next(250) * 1024 * 1024 * 1024;
                    info.InterfaceType = (random.Next(10) % 2) == 1
                                ? eInterfaceType.eInterface_NVMe
                                : eInterfaceType.eInterface_SATA;
                    // D: and E: are 500 GB (1024³ bytes each) and F: is 240 MB (1024² bytes).
                    ulong MB = (1024 * 1024);
                    ulong GB = MB * 1024;
                    if (random.Next(2) % 2 == 0)
                    {
                        // Adding to the existing list raises no notification, but the drive is not
                        // yet in any bound collection.
                        info.VolumeInfoList.Add(new VolumeInfo() {
                            VolumeLetter = "D:",
                            TotalSizeBytes = 500 * GB,
                            UsedSizeBytes = 215 * GB,
                            FreeSizeBytes = 285 * GB,
                            FileSystem = "NTFS",
                        });
                        info.VolumeInfoList.Add(new VolumeInfo() {
                            VolumeLetter = "E:",
                            TotalSizeBytes = 500 * GB,
                            UsedSizeBytes = 320 * GB,
                            FreeSizeBytes = 180 * GB,
                            FileSystem = "NTFS",
                        });
                        info.VolumeInfoList.Add(new VolumeInfo() {
                            VolumeLetter = "F:",
                            TotalSizeBytes = 240 * MB,
                            UsedSizeBytes = 120 * MB,
                            FreeSizeBytes = 120 * MB,
                            FileSystem = "NTFS",
                        });
                        // Reset and then summed so the drive total equals its volumes: 1000 GB
                        // plus 240 MB, which shows as "1000" plus IDS_GB after truncation.
                        info.VolumeTotalSizeBytes = 0;
                        foreach (VolumeInfo volume in info.VolumeInfoList)
                        {
                            info.VolumeTotalSizeBytes += volume.TotalSizeBytes;
                        }
                    }
                    contextValue.DriveInfoList.Add(info);
                }

                // Raised without a null check, so a handler must be subscribed before a request is
                // sent.
                W2AMessageCallbackEvent(contextValue);
            }
            else if (callMessage.DD_CMD_TYPE == DDMsg.DDPresMsg.eDDP2FCmd_Type.eDDP2FCmd_DD_REQ_SMART_INFO)
            {
                ObservableCollection<SmartInfo> values = new ObservableCollection<SmartInfo>();
                // Builds twenty rows with random ID, threshold, current, worst and raw values.
                // Description and Status are fixed.
                for (int index = 0; index < 20; index++)
                {
                    values.Add(new SmartInfo() {
                        ID = random.Next(255).ToString(),
                        Description = "Erase Fail count",
                        Threshold = random.Next(100).ToString(),
                        CurrentValue = random.Next(100).ToString(),
                        WorstValue = random.Next(100).ToString(),
                        RawData = random.Next(100).ToString(),
                        Status = "OK",
                    });
                }

                W2AMessageSmartCallbackEvent(values);
            }
        }

    }
}
