/*
 * STAND-IN: the engine's answers to the performance optimization page (POP): a drive's TRIM state,
 * last optimization time and errors; the optimization itself (progress, then success with its
 * time, or an error for a drive with no volume); TRIM on and off; RAPID mode's status, and RAPID
 * on, off and off-for-update. TRIM and RAPID state are kept in the table.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UIManager
{
    internal static class POHandler
    {
        internal const string GUID = "{FB16429C-68FC-4D1C-9CF1-9A5FA7EB45EB}";
        private const int RESP_ERROR = 0, RESP_SUCCESS = 1, RESP_PROGRESS = 2, RESP_DISKINFO = 3, RESP_TRIM_ENABLED = 4, RESP_TRIM_DISABLED = 5, RESP_RAPID_RESULT = 6, RESP_RAPID_STATUS = 7;
        private const int ERR_NO_VOLUME = 6;
        private const int RAPID_NOT_ENABLED = 2, RAPID_ENABLED = 4;

        internal static void Handle(Engine engine, JObject request)
        {
            uint command = (uint)request["PO_CMD_TYPE"];
            JObject drive = engine.Drive((uint)request["PO_DISK_INDEX"]);
            JObject rapid = (JObject)engine.Table["RAPID"];
            switch (command)
            {
                case 1:
                    Optimize(engine, drive);
                    break;
                case 3:
                    JArray nonNtfs = new JArray(drive["VOLUMES"].Where(v => (string)v["FS"] != "NTFS").Select(v => (string)v["LETTER"] + ":"));
                    engine.Reply(GUID, new JObject
                    {
                        ["RESP_TYPE"] = RESP_DISKINFO,
                        ["DEVICE_INDEX"] = drive["INDEX"],
                        ["TRIM_STATUS"] = engine.Table["TRIM"],
                        ["LAST_PERF_TIME"] = drive["PO_LAST_TIME"],
                        ["ERR_TYPE"] = drive["VOLUMES"].HasValues ? 0 : ERR_NO_VOLUME,
                        ["NON_NTFS_VOL_LIST"] = nonNtfs.Count > 0 ? nonNtfs : null,
                    });
                    break;
                case 5:
                case 6:
                    engine.Table["TRIM"] = command == 5;
                    engine.Reply(GUID, new JObject { ["RESP_TYPE"] = command == 5 ? RESP_TRIM_ENABLED : RESP_TRIM_DISABLED });
                    break;
                case 7:
                    engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_RAPID_STATUS, ["RAPID_RES_INFO"] = Rapid(engine, rapid) });
                    break;
                case 8:
                    rapid["STATE"] = RAPID_ENABLED;
                    rapid["INDEX"] = drive["INDEX"];
                    engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_RAPID_RESULT, ["RAPID_RES_INFO"] = Rapid(engine, rapid) });
                    break;
                case 9:
                case 11:
                    rapid["STATE"] = RAPID_NOT_ENABLED;
                    engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_RAPID_RESULT, ["RAPID_RES_INFO"] = Rapid(engine, rapid) });
                    break;
            }
        }

        private static JObject Rapid(Engine engine, JObject rapid)
        {
            JObject drive = engine.Drive((uint)rapid["INDEX"]);
            return new JObject
            {
                ["RAPID_RES_INDEX"] = rapid["INDEX"],
                ["RAPID_RES_VAL"] = rapid["STATE"],
                ["RAPID_RES_SN"] = (int)rapid["STATE"] == RAPID_ENABLED ? drive["SERIAL"] : "",
                ["RAPID_RES_DESC"] = "",
                ["RAPID_ECODE"] = 0,
            };
        }

        private static void Optimize(Engine engine, JObject drive)
        {
            if (!drive["VOLUMES"].HasValues)
            {
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_ERROR, ["DEVICE_INDEX"] = drive["INDEX"], ["ERR_TYPE"] = ERR_NO_VOLUME });
                return;
            }

            engine.Run(() =>
            {
                for (int progress = 0; progress < 100; progress += 10)
                {
                    engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_PROGRESS, ["DEVICE_INDEX"] = drive["INDEX"], ["PROGRESS"] = progress });
                    engine.Step();
                }
                drive["PO_LAST_TIME"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_SUCCESS, ["DEVICE_INDEX"] = drive["INDEX"], ["LAST_PERF_TIME"] = drive["PO_LAST_TIME"] });
            });
        }
    }
}
