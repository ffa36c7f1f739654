/*
 * STAND-IN: the engine's answers to the drive details page (DDP): one drive's details with its
 * volumes, and its S.M.A.R.T. table (four columns for NVMe, seven for SATA), from the drive table.
 */
using Newtonsoft.Json.Linq;

namespace UIManager
{
    /// <summary>
    /// Answers a drive details request for the drive at DD_DISK_INDEX. Command 1 replies with the
    /// drive's table fields and its volume map under the reply's keys. Command 2 replies with the
    /// drive's S.M.A.R.T. rows, counting the columns from the first row, or 0 when there are no
    /// rows. An unknown drive or any other command gets no reply.
    /// </summary>
    internal static class DDHandler
    {
        internal const string GUID = "{53260849-44F7-45A1-9E30-C39CC5A28BC9}";

        internal static void Handle(Engine engine, JObject request)
        {
            JObject drive = engine.Drive((uint)request["DD_DISK_INDEX"]);
            if (drive == null)
            {
                return;
            }

            JObject reply = new JObject { ["DD_DISK_INDEX"] = drive["INDEX"] };
            if ((uint)request["DD_CMD_TYPE"] == 1)
            {
                reply["RESP_TYPE"] = 1;
                reply["BASIC_DISKINFO"] = DiskInfo(drive);
            }
            else if ((uint)request["DD_CMD_TYPE"] == 2)
            {
                JArray rows = (JArray)drive["SMART"];
                reply["RESP_TYPE"] = 2;
                reply["SMARTINFO"] = new JObject
                {
                    ["SMART_ID_COUNT"] = rows.Count,
                    ["SMART_HEADER_COUNT"] = rows.Count == 0 ? 0 : ((JArray)rows[0]).Count,
                    ["SMART_VALUE_LIST"] = rows,
                };
            }
            else
            {
                return;
            }
            engine.Reply(GUID, reply);
        }

        private static JObject DiskInfo(JObject drive)
        {
            JArray volumes = new JArray();
            foreach (JObject volume in drive["VOLUMES"])
            {
                volumes.Add(new JObject
                {
                    ["PARTITION_NUM"] = volume["PART"],
                    ["VOLUME_NAME"] = Engine.Bytes((string)volume["NAME"]),
                    ["VOLUME_LETTER"] = Engine.Bytes((string)volume["LETTER"]),
                    ["FILE_SYSTEM"] = Engine.Bytes((string)volume["FS"]),
                    ["TOTAL_SPACE"] = volume["TOTAL"],
                    ["FREE_SPACE"] = volume["FREE"],
                });
            }

            return new JObject
            {
                ["PHYSICAL_NO"] = drive["INDEX"],
                ["MODEL"] = drive["MODEL"],
                ["SERIAL"] = drive["SERIAL"],
                ["FIRMWARE"] = drive["FIRMWARE"],
                ["CAPACITY"] = drive["CAPACITY"],
                ["INTERFACE_TYPE"] = drive["INTERFACE"],
                ["INTF_SATA_MODE"] = drive["SATA_MODE"],
                ["INTF_NVME_DRIVER"] = drive["NVME_DRIVER"],
                ["INTF_CUR_SPEED"] = drive["CUR_SPEED"],
                ["INTF_MAX_SPEED"] = drive["MAX_SPEED"],
                ["INTF_CUR_LINKWIDTH"] = drive["LINK_WIDTH"],
                ["HEALTH_STATUS"] = drive["HEALTH"],
                ["TBW"] = drive["TBW"],
                ["CNT_OF_VOLUME"] = volumes.Count,
                ["IS_SSD"] = true,
                ["IS_USB"] = (int)drive["INTERFACE"] == 3,
                ["TEMPERATURE"] = drive["TEMPERATURE"],
                ["IS_QUAVILOR"] = drive["QUAVILOR"],
                ["IS_QUAVILOR_OEM"] = drive["OEM"],
                ["IS_QUAVILOR_PSSD"] = drive["PSSD"],
                ["PARTITION_VOLUME_MAP"] = volumes,
            };
        }
    }
}
