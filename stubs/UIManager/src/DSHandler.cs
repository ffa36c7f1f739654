/*
 * STAND-IN: the engine's answers to the data security page (DSP): a drive's Class 0, TCG and
 * encrypted drive (eDrive) states, and the eDrive switch, which the table then keeps: on makes the
 * drive ready to enable (supported), off makes it disabled. A drive that does not support eDrive
 * cannot be switched.
 */
using Newtonsoft.Json.Linq;

namespace UIManager
{
    internal static class DSHandler
    {
        internal const string GUID = "{1E07B29A-BF4B-4BBB-A175-C8A3C12BB9C3}";
        private const int STATUS_SUPPORTED = 0, STATUS_DISABLED = 2, STATUS_NOT_SUPPORTED = 3;
        private const int ERR_SUCCESS = 0, ERR_FAIL = 1;

        internal static void Handle(Engine engine, JObject request)
        {
            JObject drive = engine.Drive((uint)request["DS_DISK_INFO"]["DS_DEVINDEX"]);
            JToken ds = drive["DS"];
            if ((uint)request["DS_CMD_TYPE"] == 0)
            {
                engine.Reply(GUID, new JObject
                {
                    ["RESP_TYPE"] = 0,
                    ["DS_RESULT"] = new JObject { ["CLASS0"] = ds["CLASS0"], ["TCG"] = ds["TCG"], ["EDRIVE"] = ds["EDRIVE"], ["STATUS"] = ERR_SUCCESS },
                });
            }
            else if ((uint)request["DS_CMD_TYPE"] == 1)
            {
                int result = ERR_FAIL;
                if ((int)ds["EDRIVE"] != STATUS_NOT_SUPPORTED)
                {
                    ds["EDRIVE"] = (bool)request["DS_DISK_INFO"]["DS_SET_EDRIVE"] ? STATUS_SUPPORTED : STATUS_DISABLED;
                    result = ERR_SUCCESS;
                }
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = 1, ["DS_RESULT"] = new JObject { ["SET_EDRIVE"] = result } });
            }
        }
    }
}
