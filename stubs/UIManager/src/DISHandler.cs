/*
 * STAND-IN: the engine's answers to the diagnostic scan page (DISP). It reads a drive's scan
 * information; runs the short scan, the full scan (which can pause and resume) and the drive's
 * self-test, reporting progress and each block's result, with errors where the table lists bad
 * blocks; stops or pauses the running scan; and recovers the bad blocks a scan found.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UIManager
{
    /// <summary>
    /// Answers each diagnostic scan command for one drive of the engine's table. Commands 6 and 7
    /// only set s_interrupt to stopped or paused. A running scan checks it before each block and
    /// ends with that error type. On a pause it keeps the block it reached in s_pausedAt, and
    /// command 8 runs the full scan again from there. Scan and SelfTest clear s_interrupt first and
    /// report through engine.Run, sending progress at every 90th block or every 10 percent. A
    /// finished scan writes the table's bad blocks into the drive's READ_SCAN_ERR or
    /// INTEG_CHECK_ERR list, which DiskInfo reads back. SelfTest reacts to a stop only. Recover
    /// empties BAD_BLOCKS, so later scans of that drive find no errors.
    /// </summary>
    internal static class DISHandler
    {
        internal const string GUID = "{7A1C5E3B-2D4F-4B8A-9C61-0E3F5D2A8B47}";
        private const int BLOCKS = 0x6AE;
        private const int RESP_DISK_INFO = 1, RESP_PROGRESS = 2, RESP_UPDATE_RESULT = 3, RESP_EXEC_INTEGRITY_CHECK = 4, RESP_EXEC_READ_SCAN = 5, RESP_EXEC_SELF_TEST = 6, RESP_RECOV_INTEGRITY_CHECK_ERR = 8, RESP_RECOV_READ_SCAN_ERR = 9;
        private const int SCAN_SHORT = 1, SCAN_FULL = 2, SCAN_SELFTEST = 3;
        private const int ERR_NO_ERROR = 0, ERR_STOPPED = 1, ERR_PAUSED = 2, ERR_ERROR = 3;
        private const int RES_SUCCESS = 0, RES_PREPARE = 1, RES_ERROR = 2, RES_RECOVERED = 4;

        private static volatile int s_interrupt;
        private static readonly Dictionary<uint, int> s_pausedAt = new Dictionary<uint, int>();

        internal static void Handle(Engine engine, JObject request)
        {
            uint command = (uint)request["CMD_TYPE"];
            if (command == 6 || command == 7)
            {
                s_interrupt = command == 6 ? ERR_STOPPED : ERR_PAUSED;
                return;
            }

            JObject drive = engine.Drive((uint)request["DISK_INDEX"]);
            switch (command)
            {
                case 1:
                    engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_DISK_INFO, ["DISK_INFO"] = DiskInfo(drive) });
                    break;
                case 2:
                    Scan(engine, drive, SCAN_SHORT, 0);
                    break;
                case 3:
                    Scan(engine, drive, SCAN_FULL, 0);
                    break;
                case 4:
                case 5:
                    SelfTest(engine, drive, command == 4 ? 1 : 2);
                    break;
                case 8:
                    s_pausedAt.TryGetValue((uint)drive["INDEX"], out int from);
                    Scan(engine, drive, SCAN_FULL, from);
                    break;
                case 9:
                case 10:
                    Recover(engine, drive, command == 9 ? SCAN_FULL : SCAN_SHORT);
                    break;
            }
        }

        private static JObject DiskInfo(JObject drive)
        {
            JToken dis = drive["DIS"];
            return new JObject
            {
                ["DISK_INDEX"] = drive["INDEX"],
                ["INTERFACE"] = drive["INTERFACE"],
                ["DRIVER_SUPPORT"] = dis["DRIVER"],
                ["CAPACITY"] = drive["CAPACITY"],
                ["AVAIL_VOLUME"] = drive["VOLUMES"].HasValues,
                ["ENOUGH_SPACE"] = drive["VOLUMES"].Any(v => (long)v["FREE"] > 1L << 30),
                ["DISK_LOCKED"] = drive["LOCKED"],
                ["SHORT_EXPECTED_TIME"] = dis["SHORT_TIME"],
                ["EXTENDED_EXPECTED_TIME"] = dis["EXTENDED_TIME"],
                ["READ_SCAN_EXECUTED"] = dis["READ_SCAN_ERR"] != null,
                ["READ_SCAN_ERR"] = dis["READ_SCAN_ERR"],
                ["INTEG_CHECK_EXECUTED"] = dis["INTEG_CHECK_ERR"] != null,
                ["INTEG_CHECK_ERR"] = dis["INTEG_CHECK_ERR"],
                ["SELF_TEST_LOG_LIST"] = dis["SELF_TEST_LOG"],
            };
        }

        private static JObject Block(int result, int block)
        {
            return new JObject { ["EXEC_RESULT"] = result, ["BLK_NO"] = block };
        }

        private static void Scan(Engine engine, JObject drive, int scanType, int from)
        {
            s_interrupt = 0;
            int execReply = scanType == SCAN_FULL ? RESP_EXEC_READ_SCAN : RESP_EXEC_INTEGRITY_CHECK;
            HashSet<int> bad = new HashSet<int>(drive["DIS"]["BAD_BLOCKS"].Select(b => (int)b));
            engine.Run(() =>
            {
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_UPDATE_RESULT, ["SCAN_TYPE"] = scanType, ["RESULT"] = Block(RES_PREPARE, from) });
                for (int block = from; block < BLOCKS; block++)
                {
                    if (s_interrupt != 0)
                    {
                        s_pausedAt[(uint)drive["INDEX"]] = s_interrupt == ERR_PAUSED ? block : 0;
                        engine.Reply(GUID, new JObject { ["RESP_TYPE"] = execReply, ["SCAN_TYPE"] = scanType, ["ERR_TYPE"] = s_interrupt });
                        return;
                    }
                    engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_UPDATE_RESULT, ["SCAN_TYPE"] = scanType, ["RESULT"] = Block(bad.Contains(block) ? RES_ERROR : RES_SUCCESS, block) });
                    if (block % 90 == 0)
                    {
                        engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_PROGRESS, ["SCAN_TYPE"] = scanType, ["PROGRESS"] = block * 100 / BLOCKS });
                        engine.Step();
                    }
                }

                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_PROGRESS, ["SCAN_TYPE"] = scanType, ["PROGRESS"] = 100 });
                drive["DIS"][scanType == SCAN_FULL ? "READ_SCAN_ERR" : "INTEG_CHECK_ERR"] = new JArray(bad.Select(block => Block(RES_ERROR, block)));
                s_pausedAt.Remove((uint)drive["INDEX"]);
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = execReply, ["SCAN_TYPE"] = scanType, ["ERR_TYPE"] = bad.Count > 0 ? ERR_ERROR : ERR_NO_ERROR });
            });
        }

        private static void SelfTest(Engine engine, JObject drive, int option)
        {
            s_interrupt = 0;
            JToken dis = drive["DIS"];
            engine.Run(() =>
            {
                for (int progress = 0; progress < 100; progress += 10)
                {
                    if (s_interrupt == ERR_STOPPED)
                    {
                        engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_EXEC_SELF_TEST, ["SCAN_TYPE"] = SCAN_SELFTEST, ["ERR_TYPE"] = ERR_STOPPED });
                        return;
                    }
                    engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_PROGRESS, ["SCAN_TYPE"] = SCAN_SELFTEST, ["PROGRESS"] = progress });
                    engine.Step();
                }
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = RESP_PROGRESS, ["SCAN_TYPE"] = SCAN_SELFTEST, ["PROGRESS"] = 100 });

                // A drive with bad blocks fails the read part of its test (status 7h) at the first one.
                JToken firstBad = dis["BAD_BLOCKS"].FirstOrDefault();
                ulong lbaPerBlock = (ulong)drive["CAPACITY"] / 512 / BLOCKS;
                ((JArray)dis["SELF_TEST_LOG"]).Insert(0, new JObject
                {
                    ["OPTION"] = option,
                    ["STATUS"] = firstBad == null ? 0 : 7,
                    ["POH"] = dis["POWER_ON_HOURS"],
                    ["FAILING_LBA"] = firstBad == null ? 0 : (ulong)(int)firstBad * lbaPerBlock,
                });
                engine.Reply(GUID, new JObject
                {
                    ["RESP_TYPE"] = RESP_EXEC_SELF_TEST,
                    ["SCAN_TYPE"] = SCAN_SELFTEST,
                    ["ERR_TYPE"] = firstBad == null ? ERR_NO_ERROR : ERR_ERROR,
                    ["SELF_TEST_LOG_LIST"] = dis["SELF_TEST_LOG"],
                });
            });
        }

        private static void Recover(Engine engine, JObject drive, int scanType)
        {
            JToken dis = drive["DIS"];
            JArray recovered = new JArray(dis["BAD_BLOCKS"].Select(block => Block(RES_RECOVERED, (int)block)));
            dis["BAD_BLOCKS"] = new JArray();
            dis[scanType == SCAN_FULL ? "READ_SCAN_ERR" : "INTEG_CHECK_ERR"] = recovered;
            engine.Reply(GUID, new JObject
            {
                ["RESP_TYPE"] = scanType == SCAN_FULL ? RESP_RECOV_READ_SCAN_ERR : RESP_RECOV_INTEGRITY_CHECK_ERR,
                ["SCAN_TYPE"] = scanType,
                ["ERR_TYPE"] = ERR_NO_ERROR,
                ["ERR_LIST"] = recovered,
            });
        }
    }
}
