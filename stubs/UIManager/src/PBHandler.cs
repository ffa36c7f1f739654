/*
 * STAND-IN: the engine's answers to the performance benchmark page (PBP): a drive's volume count,
 * interface and benchmark history, and the benchmark itself, which reports its progress and
 * remaining time, then speeds near the drive's rated ones, kept as the newest history entry. A
 * drive with no volume cannot be measured; a stop request cancels the run.
 */
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace UIManager
{
    internal static class PBHandler
    {
        internal const string GUID = "{91114E24-AF7D-4A28-BEAC-4476DBED2275}";
        private const int RESP_ERROR = 0, RESP_DISKINFO = 1, RESP_PBRESULT = 4, RESP_PROGRESS = 5, RESP_PB_CANCELED = 7, RESP_PB_START = 8, RESP_REMAIN_TIME = 10;
        private const int ERR_VOLUME_NOT_FOUND = 3;
        private static int s_running;
        private static volatile bool s_cancel;

        internal static void Handle(Engine engine, JObject request)
        {
            uint command = (uint)request["PB_CMD_TYPE"];
            if (command == 5)
            {
                s_cancel = s_running == 1;
                return;
            }

            JObject drive = engine.Drive((uint)request["PB_DEV_INFO"]["DEVINDEX"]);
            if (drive == null)
            {
                return;
            }

            if (command == 1)
            {
                JArray history = (JArray)drive["PB_HISTORY"];
                JObject result = Result(drive, history.Count > 0 ? history[0] : new JObject { ["PB_RECORD_TIME"] = "" });
                result["PB_RECORD"] = new JArray(history.Skip(1));
                engine.Reply(GUID, new JObject
                {
                    ["RESP_TYPE"] = RESP_DISKINFO,
                    ["PB_DEV_INFO"] = new JObject
                    {
                        ["MODEL"] = drive["MODEL"],
                        ["SERIAL_NO"] = drive["SERIAL"],
                        ["DISK_INDEX"] = drive["INDEX"],
                        ["VOLUME_CNT"] = ((JArray)drive["VOLUMES"]).Count,
                        ["DISK_CNT"] = engine.Drives.Count,
                        ["INTERFACE_TYPE"] = drive["INTERFACE"],
                    },
                    ["PB_RESULT"] = result,
                });
            }
            else if (command == 2)
            {
                if (!drive["VOLUMES"].HasValues)
                {
                    engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_ERROR, ["PB_ERROR_DESC"] = ERR_VOLUME_NOT_FOUND });
                    return;
                }
                if (Interlocked.Exchange(ref s_running, 1) == 1)
                {
                    return;
                }
                s_cancel = false;
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_PB_START, ["DISK_INDEX"] = drive["INDEX"] });
                engine.Run(() => Measure(engine, drive));
            }
        }

        private static void Measure(Engine engine, JObject drive)
        {
            const int steps = 20;
            for (int step = 0; step < steps && !s_cancel; step++)
            {
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_PROGRESS, ["PROGRESS"] = step * 100 / steps });
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_REMAIN_TIME, ["REMAIN_TIME"] = (steps - step) * (int)engine.Table["STEP_MS"] / 1000 });
                engine.Step();
            }

            if (s_cancel)
            {
                s_running = 0;
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_PB_CANCELED });
                return;
            }

            Random random = new Random();
            JToken speeds = drive["SPEEDS"];
            JObject record = new JObject
            {
                ["SEQ_READ"] = Math.Round((int)speeds["SR"] * (0.9 + random.NextDouble() / 10)),
                ["SEQ_WRITE"] = Math.Round((int)speeds["SW"] * (0.9 + random.NextDouble() / 10)),
                ["RAND_READ"] = Math.Round((int)speeds["RR"] * 1000 * (0.9 + random.NextDouble() / 10)),
                ["RAND_WRITE"] = Math.Round((int)speeds["RW"] * 1000 * (0.9 + random.NextDouble() / 10)),
                ["PB_RECORD_TIME"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            };
            lock (engine.Table)
            {
                ((JArray)drive["PB_HISTORY"]).Insert(0, record);
            }
            s_running = 0;
            engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_PBRESULT, ["PB_RESULT"] = Result(drive, record) });
        }

        private static JObject Result(JObject drive, JToken latest)
        {
            return new JObject
            {
                ["MODEL"] = drive["MODEL"],
                ["SERIAL_NO"] = drive["SERIAL"],
                ["IS_QUAVILOR"] = drive["QUAVILOR"],
                ["IS_SSD"] = true,
                ["PB_LATEST"] = latest.DeepClone(),
            };
        }
    }
}
