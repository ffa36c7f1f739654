/*
 * STAND-IN: the engine's answers to the secure erase page (SEP): the USB sticks in the table, and
 * the making of a bootable USB stick, which reports its progress and then succeeds, or fails when
 * the stick is smaller than the boot image (USB_MIN_SIZE).
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UIManager
{
    internal static class SEHandler
    {
        internal const string GUID = "B75048EA-C7F7-4BD3-8016-8C6A4286B7CF";

        internal static void Handle(Engine engine, JObject request)
        {
            uint disk = (uint)request["SE_DISK_INDEX"];
            uint command = (uint)request["SE_CMD_TYPE"];
            if (command == 3)
            {
                JArray sticks = new JArray();
                foreach (JObject usb in engine.Table["USB"])
                {
                    sticks.Add(new JObject
                    {
                        ["USB_INFO_DRIVE"] = Engine.Bytes((string)usb["DRIVE"]),
                        ["USB_INFO_VOLUME"] = Engine.Bytes((string)usb["VOLUME"]),
                        ["USB_INFO_PHY_NUM"] = usb["PHY_NUM"],
                    });
                }
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = 4, ["DISK_INDEX"] = disk, ["USB_LIST"] = sticks });
            }
            else if (command == 4)
            {
                JToken stick = engine.Table["USB"].FirstOrDefault(usb => ((string)usb["DRIVE"]).StartsWith((string)request["USB_DRV_LETTER"]));
                if (stick == null || (long)stick["SIZE"] < (long)engine.Table["USB_MIN_SIZE"])
                {
                    engine.Reply(GUID, new JObject { ["RESP_TYPE"] = 0, ["DISK_INDEX"] = disk, ["ERR_TYPE"] = 2 });
                    return;
                }

                engine.Run(() =>
                {
                    for (int progress = 0; progress < 100; progress += 10)
                    {
                        engine.Reply(GUID, new JObject { ["RESP_TYPE"] = 2, ["DISK_INDEX"] = disk, ["PROGRESS"] = progress });
                        engine.Step();
                    }
                    engine.Reply(GUID, new JObject { ["RESP_TYPE"] = 1, ["DISK_INDEX"] = disk });
                });
            }
        }
    }
}
