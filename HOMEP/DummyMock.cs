/*
 * Parses an incoming request and, only for a basic-info request with a subscriber attached, builds
 * six sample drive records, serializes them to indented JSON and raises the event with that text.
 * The event receives an empty string as its first argument, not the caller's guid. One Random
 * instance is shared across all drives and calls.
 */
using HOMEMsg;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace HOMEP
{
    class DummyMock
    {
        public delegate void RequestDoneCallback(string guid, string message);
        public event RequestDoneCallback W2AMessageCallbackEvent;
        /// <summary>
        /// Reusing one instance matters because Random instances created in quick succession can
        /// share a seed and repeat values.
        /// </summary>
        Random random = new Random();

        public void PushMessageP2F(string guid, string message)
        {
            HOMEPresMsg request = JsonConvert.DeserializeObject<HOMEPresMsg>(message);

            if (W2AMessageCallbackEvent != null)
            {
                // Any other command type gets no reply at all.
                if (HOMEPresMsg.eHOMEP2FCmd_Type.eHOMEP2FCmd_HOME_REQ_BASIC_INFO == request.HOME_CMD_TYPE)
                {
                    W2AMessageCallbackEvent(string.Empty, RequestBasicInfo());
                }
            }
        }

        private string RequestBasicInfo()
        {
            HOMEFeatMsg basicInfo = new HOMEFeatMsg();
            basicInfo.BASIC_DISKINFO = new List<HOMEFeatMsg.HOME_RESP_DISK_INFO>();
            basicInfo.BASIC_DISKINFO.Add(GetDiskInfo());
            basicInfo.BASIC_DISKINFO.Add(GetDiskInfo());
            basicInfo.BASIC_DISKINFO.Add(GetDiskInfo());
            basicInfo.BASIC_DISKINFO.Add(GetDiskInfo());
            basicInfo.BASIC_DISKINFO.Add(GetDiskInfo());
            basicInfo.BASIC_DISKINFO.Add(GetDiskInfo());

            return JsonConvert.SerializeObject(basicInfo, Formatting.Indented);
        }

        private HOMEFeatMsg.HOME_RESP_DISK_INFO GetDiskInfo()
        {
            HOMEFeatMsg.HOME_RESP_DISK_INFO diskInfo = new HOMEFeatMsg.HOME_RESP_DISK_INFO();
            diskInfo.MODEL = "QUAVILOR SSD 860 EVO 250GB";
            diskInfo.INTERFACE_TYPE = eInterfaceType.eInterface_SATA;
            diskInfo.HEALTH_STATUS = eHealthStatus.eHealth_GOOD;
            // Next(1000, 5000) yields 1000 to 4999, so TBW ranges from 1.000 to 4.999. For
            // example, 2345 becomes 2.345. The double cast prevents integer division.
            diskInfo.TBW = (double)random.Next(1000, 5000) / 1000;
            // The ulong literal keeps the product from overflowing int: 250 GiB is 268,435,456,000
            // bytes.
            diskInfo.TOTAL_SPACE = 1024UL * 1024 * 1024 * 250;
            diskInfo.FREE_SPACE = 1024UL * 1024 * 1024 * 30;
            // Used space is derived rather than set, so it is always 220 GiB.
            diskInfo.USED_SPACE = diskInfo.TOTAL_SPACE - diskInfo.FREE_SPACE;
            // Next(99) yields 0 to 98.
            diskInfo.TEMPERATURE = (ushort)random.Next(99);

            return diskInfo;
        }
    }
}
