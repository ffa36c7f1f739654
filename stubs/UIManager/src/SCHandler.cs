/*
 * STAND-IN: the engine's answers to the system compatibility page (SCP): the system information
 * (what .NET tells of this machine: OS, processor, machine and user name; the rest from the
 * table) with a disk entry per drive, and its export as CSV to the file the page names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;

namespace UIManager
{
    internal static class SCHandler
    {
        internal const string GUID = "{5F7F0184-9B27-4241-9726-387F1C165AFB}";

        internal static void Handle(Engine engine, JObject request)
        {
            uint command = (uint)request["SC_CMD_TYPE"];
            if (command == 1)
            {
                JObject system = SystemInfo(engine);
                foreach (JValue text in system.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
                {
                    text.Replace(Engine.Bytes((string)text));
                }
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = 1, ["SYSTEM_INFO"] = system, ["DISK_LIST"] = Disks(engine) });
            }
            else if (command == 2)
            {
                int result = 4;
                try
                {
                    File.WriteAllLines((string)request["SC_FILE_PATH"], Csv(SystemInfo(engine)).Concat(Csv(Disks(engine))));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
                {
                    result = 5;
                }
                engine.Reply(GUID, new JObject { ["RESP_TYPE"] = result });
            }
        }

        private static JObject SystemInfo(Engine engine)
        {
            JObject system = (JObject)engine.Table["SYSTEM"].DeepClone();
            system["OS_INFO"]["NAME"] = RuntimeInformation.OSDescription;
            system["OS_INFO"]["VERSION"] = Environment.OSVersion.Version.ToString();
            system["OS_INFO"]["ARCH"] = RuntimeInformation.OSArchitecture.ToString();
            system["PROCESSOR_INFO"]["NAME"] = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? RuntimeInformation.ProcessArchitecture.ToString();
            system["PROCESSOR_INFO"]["NUM_OF_CORES"] = Environment.ProcessorCount;
            system["COMPUTER"]["COMNAME"] = Environment.MachineName;
            system["COMPUTER"]["USERNAME"] = Environment.UserName;
            return system;
        }

        private static JArray Disks(Engine engine)
        {
            JArray disks = new JArray();
            foreach (JObject drive in engine.Drives)
            {
                JArray volumes = new JArray();
                JArray partitions = new JArray();
                ulong offset = 1024 * 1024;
                foreach (JObject volume in drive["VOLUMES"])
                {
                    volumes.Add(new JObject
                    {
                        ["DRV_LETTER"] = Engine.Bytes((string)volume["LETTER"]),
                        ["VOL_NAME"] = Engine.Bytes((string)volume["NAME"]),
                        ["FILESYSTEM"] = Engine.Bytes((string)volume["FS"]),
                        ["TOTALSPACE"] = volume["TOTAL"],
                        ["FREESPACE"] = volume["FREE"],
                        ["PART_NO"] = volume["PART"],
                        ["DRV_TYPE"] = 3,
                    });
                    partitions.Add(new JObject
                    {
                        ["PART_NO"] = volume["PART"],
                        ["PART_STYLE"] = 1,
                        ["IS_BOOT_PART"] = (string)volume["LETTER"] == "C",
                        ["PART_TYPE"] = Engine.Bytes("Basic data partition"),
                        ["PART_SIZE"] = volume["TOTAL"],
                        ["START_OFFT"] = offset,
                    });
                    offset += (ulong)volume["TOTAL"];
                }

                disks.Add(new JObject
                {
                    ["DISK_INFO"] = new JObject
                    {
                        ["SN"] = drive["SERIAL"],
                        ["FW"] = drive["FIRMWARE"],
                        ["MN"] = drive["MODEL"],
                        ["MANU"] = drive["MANU"],
                        ["IS_SSD"] = true,
                        ["CAPACITY"] = drive["CAPACITY"],
                        ["MAX_LBA"] = (ulong)drive["CAPACITY"] / 512 - 1,
                        ["INTF_TYPE"] = drive["INTERFACE"],
                        ["PHY_DRV_NUM"] = drive["INDEX"],
                        ["IS_OSDISK"] = partitions.Any(p => (bool)p["IS_BOOT_PART"]),
                        ["VOL_INFO_LIST"] = volumes,
                        ["PART_INFO_LIST"] = partitions,
                        ["SATA_PROP"] = new JObject
                        {
                            ["WWID"] = drive["WWID"],
                            ["MUL_SEC"] = drive["MUL_SEC"],
                            ["CUR_SATA_MODE"] = drive["CUR_SPEED"],
                            ["MAX_SATA_MODE"] = drive["MAX_SPEED"],
                            ["ATA_STD"] = drive["ATA_STD"],
                            ["IS_AHCI"] = (int)drive["INTERFACE"] == 1,
                        },
                    },
                });
            }
            return disks;
        }

        /// <summary>
        /// One line per value: its path in the information, then the value.
        /// </summary>
        private static IEnumerable<string> Csv(JContainer information)
        {
            return information.Descendants().OfType<JValue>()
                .Select(value => value.Path + "," + (value.Type == JTokenType.Bytes ? System.Text.Encoding.UTF8.GetString((byte[])value) : value.ToString()));
        }
    }
}
