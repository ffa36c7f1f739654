using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MagRes;
using System.Text;
namespace SCP
{
	public class JsonParser
	{
		public static void ParseDriverSummary(Information driveSummary, JObject data)
		{
			try
			{
				driveSummary.Key = ResourceManager.GetString("IDS_DISK_SUMMARY");
				driveSummary.Members.Clear();
				driveSummary.Details.Clear();
				foreach (JToken item in data["DISK_LIST"])
				{
					JToken jToken = item["DISK_INFO"];
					Information inf = new Information();
					inf.Key = jToken["MN"].ToString();
					string text = jToken["CAPACITY"].ToString();
					driveSummary.Details.Add(new Detail
					{
						Item = jToken["MN"].ToString(),
						Value = FormatBytes(long.Parse((text.Equals(string.Empty)) ? "0" : text))
					});
					inf.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_MODEL_NAME"),
						Value = jToken["MN"].ToString()
					});
					string text2 = jToken["SN"].ToString();
					text2 = text2.Trim();
					if (text2.Length > 20)
					{
						text2 = text2.Substring(0, 20);
					}
					inf.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_SERIAL_NUMBER"),
						Value = text2
					});
					inf.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_MANUFACTURER"),
						Value = jToken["MANU"].ToString()
					});
					inf.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_FW"),
						Value = jToken["FW"].ToString()
					});
					inf.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_SIZE"),
						Value = FormatBytes(long.Parse((text.Equals(string.Empty)) ? "0" : text))
					});
					inf.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_MAX_LBA"),
						Value = jToken["MAX_LBA"].ToString()
					});
					JToken jToken2 = jToken["SATA_PROP"];
					if (jToken2["ATA_STD"] != null && !jToken2["ATA_STD"].ToString().Equals(string.Empty))
					{
						inf.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_ATA_STD"),
							Value = jToken2["ATA_STD"].ToString()
						});
						string text3 = string.Format("{0:X16}", ulong.Parse(jToken2["WWID"].ToString()));
						text3 = text3.Insert(1, "-");
						text3 = text3.Insert(8, "-");
						inf.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_WW"),
							Value = text3
						});
						inf.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_MUL_SECTORS"),
							Value = jToken2["MUL_SEC"].ToString()
						});
					}
					ParseDriveInfo_Partitions(inf, jToken["PART_INFO_LIST"]);
					ParseDriveInfo_Volumes(inf, jToken["VOL_INFO_LIST"]);
					driveSummary.Members.Add(inf);
				}
			}
			catch (Exception ex)
			{
				MagLogger.LOG_ERR("JsonParser", "The drive summary is incomplete: " + ex.Message);
			}
		}

		private static void ParseDriveInfo_Partitions(Information summary, JToken tokenList)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_PHYSICAL_DRIVE");
			if (tokenList != null && tokenList.Count() > 0)
			{
				foreach (JToken token in tokenList)
				{
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_PARTITION") + " " + token["PART_NO"].ToString(),
						Value = ""
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_PARTITION_TYPE"),
						Value = ConvertBytesToString(token["PART_TYPE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_START_OFFSET"),
						Value = GetBytesAsMB(ulong.Parse(token["START_OFFT"].ToString())).ToString()
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_PARTITION_LENGTH"),
						Value = GetBytesAsMB(ulong.Parse(token["PART_SIZE"].ToString())).ToString()
					});
				}
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static void ParseDriveInfo_Volumes(Information summary, JToken tokenList)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_LOGICAL_DRIVES");
			if (tokenList != null && tokenList.Count() > 0)
			{
				foreach (JToken token in tokenList)
				{
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_VOLUME") + " " + ConvertBytesToString(token["DRV_LETTER"]) + ":",
						Value = ""
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVE_TYPE"),
						Value = ConvertBytesToString(token["VOL_NAME"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_FILE_SYSTEM"),
						Value = ConvertBytesToString(token["FILESYSTEM"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_TOTAL_SIZE"),
						Value = GetBytesAsMB(ulong.Parse(token["TOTALSPACE"].ToString())).ToString()
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_USED_SPACE"),
						Value = GetBytesAsMB(ulong.Parse(token["TOTALSPACE"].ToString()) - ulong.Parse(token["FREESPACE"].ToString())).ToString()
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_FREE_SPACE"),
						Value = GetBytesAsMB(ulong.Parse(token["FREESPACE"].ToString())).ToString()
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_PER_FREE"),
						Value = $"{GetPercentage(ulong.Parse(token["TOTALSPACE"].ToString()), ulong.Parse(token["FREESPACE"].ToString())):0.00}"
					});
				}
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		public static void ParseSystemSummary(Information systemSummary, JObject data)
		{
			try
			{
				systemSummary.Key = ResourceManager.GetString("IDS_SYSTEM_SUMMARY");
				systemSummary.Members.Clear();
				systemSummary.Details.Clear();
				JToken jToken = data["SYSTEM_INFO"];
				JToken jToken2 = jToken["OS_INFO"];
				if (jToken2 != null)
				{
					systemSummary.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_SYSTEM"),
						Value = ""
					});
					systemSummary.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_NAME"),
						Value = ConvertBytesToString(jToken2["NAME"])
					});
					systemSummary.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_ARCHITECTURE"),
						Value = ConvertBytesToString(jToken2["ARCH"])
					});
					systemSummary.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_VERSION"),
						Value = ConvertBytesToString(jToken2["VERSION"])
					});
					systemSummary.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_OS_SP"),
						Value = ConvertBytesToString(jToken2["SERV_PACK"])
					});
				}
				else
				{
					systemSummary.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_NA"),
						Value = ""
					});
				}
				ParseSystemInfo_Computer(systemSummary, jToken["COMPUTER"]);
				ParseSystemInfo_OS(systemSummary, jToken["OS_INFO"]);
				ParseSystemInfo_Sound(systemSummary, jToken["SOUND_DEVICE_INFO"]);
				ParseSystemInfo_Network(systemSummary, jToken["NETWORK_INFO"]);
				ParseSystemInfo_DMI(systemSummary, jToken["DMI_INFO"]);
				ParseSystemInfo_Motherboard(systemSummary, jToken);
				ParseSystemInfo_Display(systemSummary, jToken);
				ParseSystemInfo_Storage(systemSummary, jToken);
			}
			catch (Exception ex)
			{
				MagLogger.LOG_ERR("JsonParser", "The system summary is incomplete: " + ex.Message);
			}
		}

		private static void ParseSystemInfo_Cache(Information summary, JToken tokenList)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_CACHE");
			if (tokenList != null && tokenList.Count() > 0)
			{
				foreach (JToken token in tokenList)
				{
					information.Details.Add(new Detail
					{
						Item = ConvertBytesToString(token["NAME"]),
						Value = ""
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_TYPE"),
						Value = ConvertBytesToString(token["TYPE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_LOCN_INFO"),
						Value = ConvertBytesToString(token["LOC"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_STATUS"),
						Value = ConvertBytesToString(token["STATUS"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_OPERMODE"),
						Value = ConvertBytesToString(token["OPERMODE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_MAXSIZE"),
						Value = ConvertBytesToString(token["MAXSIZE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_INSTALLED_SIZE"),
						Value = ConvertBytesToString(token["INSTSIZE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_SRAMTYPE"),
						Value = ConvertBytesToString(token["SUPP_RAM"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_CURR_SRAM"),
						Value = ConvertBytesToString(token["CUR_RAM"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_SOCKET_DESIGNATION"),
						Value = ConvertBytesToString(token["SOCK_DES"])
					});
				}
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_CDROM(Information summary, JToken tokenList)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_OPTICAL_DRIVES");
			if (tokenList != null && tokenList.Count() > 0)
			{
				foreach (JToken token in tokenList)
				{
					information.Details.Add(new Detail
					{
						Item = ConvertBytesToString(token["NAME"]),
						Value = ""
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_FW"),
						Value = ConvertBytesToString(token["FW"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DEVICE_TYPE"),
						Value = ConvertBytesToString(token["DEVTYPE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_MANUFACTURER"),
						Value = ConvertBytesToString(token["MANU"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DESCRIPTION"),
						Value = ConvertBytesToString(token["DESC"])
					});
				}
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_Computer(Information summary, JToken token)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_COMPUTER");
			if (token != null)
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_COMPUTER"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_COMPUTER_NAME"),
					Value = ConvertBytesToString(token["COMNAME"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_USER_NAME"),
					Value = ConvertBytesToString(token["USERNAME"])
				});
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_Desktop(Information summary, JToken token)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_DESKTOP");
			if (token != null)
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_DESKTOP_PROP"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_RESOLUTION"),
					Value = ConvertBytesToString(token["RESOLUTION"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_COLOR_DEPTH"),
					Value = ConvertBytesToString(token["COLOR_DEPTH"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_COLOR_PLANES"),
					Value = ConvertBytesToString(token["COLOR_PLANES"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_FONT_RESOLN"),
					Value = ConvertBytesToString(token["FONT_RESOLUTION"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_REFRESH_RATE"),
					Value = ConvertBytesToString(token["VERT_REF_RATE"])
				});
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_Display(Information summary, JToken token)
		{
			JToken jToken = token["DISP_INFO"];
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_DISPLAY");
			if (jToken != null && jToken.Count() > 0)
			{
				foreach (JToken token2 in jToken)
				{
					information.Details.Add(new Detail
					{
						Item = ConvertBytesToString(token2["CHIPSET"]),
						Value = ""
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_CHIPSET"),
						Value = ConvertBytesToString(token2["CHIP_TYPE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DAC"),
						Value = ConvertBytesToString(token2["DAC_TYPE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_HW_ID"),
						Value = ConvertBytesToString(token2["HW_ID"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_LOCN_INFO"),
						Value = ConvertBytesToString(token2["LOC_INFO"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_DESC"),
						Value = ConvertBytesToString(token2["DESC"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_VER"),
						Value = ConvertBytesToString(token2["DRIVER_VER"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_PROVIDER"),
						Value = ConvertBytesToString(token2["DRIVER_PROV"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_INF_FILE"),
						Value = ConvertBytesToString(token2["INF_FILE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_CHIPSET"),
						Value = ConvertBytesToString(token2["CHIPSET"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_RAM"),
						Value = ConvertBytesToString(token2["RAM"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DEVICE_ID"),
						Value = ConvertBytesToString(token2["DEV_ID"])
					});
				}
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			Information information2 = new Information();
			information2.Key = ResourceManager.GetString("IDS_VIDEOADAPTER");
			information2.Details = information.Details;
			information.Members.Add(information2);
			ParseSystemInfo_Desktop(information, token["DESKTOP"]);
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_Storage(Information summary, JToken token)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_STORAGE");
			ParseSystemInfo_IDE(information, token["IDE_CONTROLLER"]);
			ParseSystemInfo_SCSI(information, token["SCSI_CONTROLLER"]);
			ParseSystemInfo_CDROM(information, token["CD"]);
			ParseSystemInfo_USB(information, token["USB_CONTROLLER"]);
			information.Details = information.Members[0].Details;
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_DMI(Information summary, JToken token)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_DMI");
			if (token != null)
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_BIOS_PROP"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_BIOS_VERSION"),
					Value = ConvertBytesToString(token["BIOS_VERSION"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_VENDOR"),
					Value = ConvertBytesToString(token["BIOS_VENDOR"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_SERIAL_NUMBER"),
					Value = ConvertBytesToString(token["BIOS_SERIALNO"])
				});
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			Information information2 = new Information();
			information2.Key = ResourceManager.GetString("IDS_BIOS");
			information2.Details = information.Details;
			information.Members.Add(information2);
			Information information3 = new Information();
			information3.Key = ResourceManager.GetString("IDS_SYSTEM");
			if (token != null)
			{
				information3.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_SYS_PROP"),
					Value = ""
				});
				information3.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_SYSTEM_TYPE"),
					Value = ConvertBytesToString(token["SYSTYPE"])
				});
				information3.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_MANUFACTURER"),
					Value = ConvertBytesToString(token["SYS_MANUFACTURER"])
				});
				information3.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_PRODUCT"),
					Value = ConvertBytesToString(token["SYS_PRODUCT"])
				});
				information3.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_UUID"),
					Value = ConvertBytesToString(token["SYS_UUID"])
				});
				information3.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_VERSION"),
					Value = ConvertBytesToString(token["VERSION"])
				});
				information3.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_SERIAL_NUMBER"),
					Value = ConvertBytesToString(token["SYS_SERIALNO"])
				});
				information3.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_SKU"),
					Value = ConvertBytesToString(token["SKUNUMBER"])
				});
			}
			else
			{
				information3.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			information.Members.Add(information3);
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_IDE(Information summary, JToken tokenList)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_IDE_CON");
			if (tokenList != null && tokenList.Count() > 0)
			{
				foreach (JToken token in tokenList)
				{
					information.Details.Add(new Detail
					{
						Item = ConvertBytesToString(token["NAME"]),
						Value = ""
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_MANUFACTURER"),
						Value = ConvertBytesToString(token["MANU"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_LOCN_INFO"),
						Value = ConvertBytesToString(token["LOC"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_DESC"),
						Value = ConvertBytesToString(token["DRV_DESC"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_VER"),
						Value = ConvertBytesToString(token["DRV_VER"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_PROVIDER"),
						Value = ConvertBytesToString(token["DRV_PROV"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_INF_FILE"),
						Value = ConvertBytesToString(token["INF_FILE"])
					});
				}
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_Motherboard(Information summary, JToken token)
		{
			JToken jToken = token["MOTHERBOARD_INFO"];
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_MOTHERBOARD");
			if (jToken != null)
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_MB_PROPERTIES"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_MB_NAME"),
					Value = ConvertBytesToString(jToken["NAME"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_CHIPSET"),
					Value = ConvertBytesToString(jToken["CHIPSET"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_SERIAL_NUMBER"),
					Value = ConvertBytesToString(jToken["SERIALNO"])
				});
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			ParseSystemInfo_Processor(information, token["PROCESSOR_INFO"]);
			ParseSystemInfo_Cache(information, token["CACHE"]);
			ParseSystemInfo_Memory(information, token["SYSTEM_MEMORY"]);
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_Network(Information summary, JToken tokenList)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_NETWORK");
			if (tokenList != null && tokenList.Count() > 0)
			{
				foreach (JToken item in tokenList)
				{
					information.Details.Add(new Detail
					{
						Item = ConvertBytesToString(item["NAME"]),
						Value = ""
					});
					string text = ConvertBytesToString(item["TYPE"]);
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_IF_TYPE"),
						Value = text
					});
					string text2 = ConvertBytesToString(item["HW_ADDR"]);
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_HW_ADD"),
						Value = text2
					});
					string text3 = ConvertBytesToString(item["MANU"]);
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_MANUFACTURER"),
						Value = text3
					});
					if (text.Equals(ResourceManager.GetString("IDS_NA")) && text2.Equals(ResourceManager.GetString("IDS_NA")) && text3.Equals(ResourceManager.GetString("IDS_NA")))
					{
						information.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_DHCP"),
							Value = ResourceManager.GetString("IDS_NA")
						});
						continue;
					}
					foreach (JToken item2 in item["IP_MASK"])
					{
						information.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_SUBNET_MASK"),
							Value = ConvertBytesToString(item2)
						});
					}
					foreach (JToken item3 in item["GATEWAY"])
					{
						information.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_Gateway"),
							Value = ConvertBytesToString(item3)
						});
					}
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DHCP"),
						Value = ConvertBytesToString(item["DHCP"])
					});
					foreach (JToken item4 in item["DNS_VAL"])
					{
						information.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_DNS"),
							Value = ConvertBytesToString(item4)
						});
					}
					foreach (JToken item5 in item["IP_ADDR"])
					{
						information.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_IP_ADDR"),
							Value = ConvertBytesToString(item5)
						});
					}
				}
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_OS(Information summary, JToken token)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_OP_SYSTEM");
			if (token != null)
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_OP_SYSTEM_PROP"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_OS_NAME"),
					Value = ConvertBytesToString(token["NAME"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_OS_LANG"),
					Value = ConvertBytesToString(token["LANG"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_OS_KERNEL"),
					Value = ConvertBytesToString(token["KERNEL_TYPE"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_OS_VERSION"),
					Value = ConvertBytesToString(token["VERSION"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_OS_SP"),
					Value = ConvertBytesToString(token["SERV_PACK"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_OS_ROOT"),
					Value = ConvertBytesToString(token["OS_ROOT"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_OS_ARCH"),
					Value = ConvertBytesToString(token["ARCH"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_OS_SERIALNO"),
					Value = ConvertBytesToString(token["SERIAL_NO"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_DEBUGVER"),
					Value = (token["IS_DEBUG"].Value<bool>() ? ResourceManager.GetString("IDS_YES") : ResourceManager.GetString("IDS_NO"))
				});
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_Processor(Information summary, JToken token)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_CPU");
			if (token != null)
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_CPU_PROP"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_EXT_CLK"),
					Value = ConvertBytesToString(token["EXTERNAL_CLOCK"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_MAX_CLK"),
					Value = ConvertBytesToString(token["MAX_CLOCK"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_CURR_CLK"),
					Value = ConvertBytesToString(token["CURRENT_CLOCK"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_VOLTAGE"),
					Value = ConvertBytesToString(token["VOLTAGE"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_TYPE"),
					Value = ConvertBytesToString(token["TYPE"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_STATUS"),
					Value = ConvertBytesToString(token["STATUS"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_SOCKET_DESIGNATION"),
					Value = ConvertBytesToString(token["SOCKET_DES"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_DATA_WIDTH"),
					Value = token["DATA_WIDTH"].ToString()
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_CORE_NUM"),
					Value = token["NUM_OF_CORES"].ToString()
				});
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_SCSI(Information summary, JToken tokenList)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_SCSI_CONTROLLER");
			if (tokenList != null && tokenList.Count() > 0)
			{
				foreach (JToken token in tokenList)
				{
					information.Details.Add(new Detail
					{
						Item = ConvertBytesToString(token["NAME"]),
						Value = ""
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_MANUFACTURER"),
						Value = ConvertBytesToString(token["MANU"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_LOCN_INFO"),
						Value = ConvertBytesToString(token["LOC"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_DESC"),
						Value = ConvertBytesToString(token["DRV_DESC"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_VER"),
						Value = ConvertBytesToString(token["DRV_VER"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_PROVIDER"),
						Value = ConvertBytesToString(token["DRV_PROV"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_INF_FILE"),
						Value = ConvertBytesToString(token["INF_FILE"])
					});
				}
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_Sound(Information summary, JToken token)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_HD_AUDIO");
			if (token != null)
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_HD_AUDIO_DEVICE"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_MANUFACTURER"),
					Value = ConvertBytesToString(token["MANU"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_DEVICE_DESC"),
					Value = ConvertBytesToString(token["DEVICE_DESC"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_BUS_TYPE"),
					Value = ConvertBytesToString(token["BUS_TYPE"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_HW_ID"),
					Value = ConvertBytesToString(token["HW_ID"])
				});
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_Memory(Information summary, JToken token)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_SYS_MEM");
			if (token != null)
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_PHY_MEM"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_TOTAL"),
					Value = ConvertBytesToString(token["PHY_TOTAL"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_USED"),
					Value = ConvertBytesToString(token["PHY_USED"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_FREE"),
					Value = ConvertBytesToString(token["PHY_FREE"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_UTILIZATION"),
					Value = token["PHY_UTIL"].ToString()
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_SWAP_SPACE"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_TOTAL"),
					Value = ConvertBytesToString(token["SWAP_TOTAL"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_USED"),
					Value = ConvertBytesToString(token["SWAP_USED"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_FREE"),
					Value = ConvertBytesToString(token["SWAP_FREE"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_UTILIZATION"),
					Value = token["SWAP_UTIL"].ToString()
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_VIRTUAL_MEMORY"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_TOTAL"),
					Value = ConvertBytesToString(token["VIR_TOTAL"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_USED"),
					Value = ConvertBytesToString(token["VIR_USED"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_FREE"),
					Value = ConvertBytesToString(token["VIR_FREE"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_UTILIZATION"),
					Value = token["VIR_UTIL"].ToString()
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_PAGING"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_PAGING"),
					Value = ConvertBytesToString(token["PAGING"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_CURRENT_SIZE"),
					Value = ConvertBytesToString(token["CURSIZE"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_CURRENT_USAGE"),
					Value = ConvertBytesToString(token["CUR_USAGE"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_UTILIZATION"),
					Value = token["UTILIZATION"].ToString()
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_PAE"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_SUPP_OS"),
					Value = (token["IS_PAE_OS"].Value<bool>() ? ResourceManager.GetString("IDS_YES") : ResourceManager.GetString("IDS_NO"))
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_SUPP_CPU"),
					Value = (token["IS_PAE_CPU"].Value<bool>() ? ResourceManager.GetString("IDS_YES") : ResourceManager.GetString("IDS_NO"))
				});
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static void ParseSystemInfo_USB(Information summary, JToken tokenList)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_USB");
			if (tokenList != null && tokenList.Count() > 0)
			{
				foreach (JToken token in tokenList)
				{
					information.Details.Add(new Detail
					{
						Item = ConvertBytesToString(token["NAME"]),
						Value = ""
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_HW_ID"),
						Value = ConvertBytesToString(token["HW_ID"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_BUS_TYPE"),
						Value = ConvertBytesToString(token["BUSTYPE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_LOCN_INFO"),
						Value = ConvertBytesToString(token["LOC_INFO"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_DESC"),
						Value = ConvertBytesToString(token["DRIVER_DESC"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_VER"),
						Value = ConvertBytesToString(token["DRIVER_VER"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_PROVIDER"),
						Value = ConvertBytesToString(token["DRIVER_PROV"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_INF_FILE"),
						Value = ConvertBytesToString(token["INF_FILE"])
					});
				}
			}
			else
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		private static string ConvertBytesToString(JToken token)
		{
			byte[] array = token.ToObject<byte[]>();
			if (array == null || array.Length == 0)
			{
				return ResourceManager.GetString("IDS_NA");
			}
			return Encoding.UTF8.GetString(array);
		}

		private static string FormatBytes(long bytes)
		{
			string[] array = new string[5]
			{
				"B",
				ResourceManager.GetString("IDS_KB"),
				ResourceManager.GetString("IDS_MB"),
				ResourceManager.GetString("IDS_GB"),
				ResourceManager.GetString("IDS_TB")
			};
			int num = 0;
			double num2 = bytes;
			for (num = 0; num < array.Length && bytes >= 1024; num++, bytes /= 1024)
			{
				num2 = (double)bytes / 1024.0;
			}
			return $"{Math.Round(num2, 2, MidpointRounding.AwayFromZero):0.##}{array[num]}";
		}

		private static ulong GetBytesAsMB(ulong val)
		{
			return val / 1024 / 1024;
		}

		private static double GetPercentage(ulong a, ulong b)
		{
			return 100.0 - (double)(a - b) / (double)a * 100.0;
		}
	}
}
