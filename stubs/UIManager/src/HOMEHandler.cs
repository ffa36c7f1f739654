/*
 * STAND-IN: the engine's answer to the home view (HOMEP): every drive's basic information.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UIManager
{
    internal static class HOMEHandler
    {
        internal const string GUID = "{C3E0F6A2-8B14-4D5A-A7E2-3F9B61D4C058}";

        internal static void Handle(Engine engine, JObject request)
        {
            if ((uint)request["HOME_CMD_TYPE"] != 1)
            {
                return;
            }

            JArray disks = new JArray();
            foreach (JObject drive in engine.Drives)
            {
                ulong total = (ulong)drive["VOLUMES"].Sum(volume => (long)volume["TOTAL"]);
                ulong free = (ulong)drive["VOLUMES"].Sum(volume => (long)volume["FREE"]);
                disks.Add(new JObject
                {
                    ["MODEL"] = drive["MODEL"],
                    ["INTERFACE_TYPE"] = drive["INTERFACE"],
                    ["HEALTH_STATUS"] = drive["HEALTH"],
                    ["TBW"] = (double)drive["TBW"] / (1L << 40),
                    ["TOTAL_SPACE"] = total,
                    ["FREE_SPACE"] = free,
                    ["USED_SPACE"] = total - free,
                    ["TEMPERATURE"] = drive["TEMPERATURE"],
                });
            }
            engine.Reply(GUID, new JObject { ["BASIC_DISKINFO"] = disks });
        }
    }
}
