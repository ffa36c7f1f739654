/*
 * Turns a JSON hardware report, already parsed into Json.NET tokens, into trees of Information
 * nodes whose Details are label/value rows, with every label fetched from ResourceManager by
 * string ID. ParseDriveSummary and ParseSystemSummary are the two entry points: each clears and
 * refills the Information it is given, then hands sub-objects of the JSON to private builders, and
 * each builder fills a node and appends it to its parent's Members, so the order of calls fixes
 * the order of children. Most text fields arrive as byte data and pass through
 * ConvertBytesToString, while sizes pass through FormatBytes, GetBytesAsMB and GetPercentage. Rows
 * with an empty Value act as section headings, and most builders whose source is null or empty add
 * a single IDS_NA row instead of data. An exception inside either entry point is caught and
 * logged, and whatever was built up to that point is left in place.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MagRes;
using System.Text;
namespace SCP
{
	/// <summary>
	/// Holds no fields and keeps nothing between calls; the only state that changes is the
	/// Information objects the callers pass in.
	/// </summary>
	public class JsonParser
	{
		/// <summary>
		/// Expects data to hold a DISK_LIST array whose items each carry a DISK_INFO object. For
		/// each disk it adds one row to driveSummary.Details, pairing the model name with the
		/// formatted capacity, and one child Information to driveSummary.Members, keyed by the
		/// model name. That child's Details list model, serial, maker, firmware, size, max LBA and
		/// the optional SATA fields, and its Members hold the partition node and then the volume
		/// node.
		/// </summary>
		public static void ParseDriveSummary(Information driveSummary, JObject data)
		{
			try
			{
				// Both lists are cleared before anything is added, so calling this again on the
				// same object replaces the earlier result instead of appending a second copy of
				// every disk.
				driveSummary.Key = ResourceManager.GetString("IDS_DISK_SUMMARY");
				driveSummary.Members.Clear();
				driveSummary.Details.Clear();
				// The whole loop sits inside one try, so a field that fails to parse on any disk
				// stops that disk and every disk after it, while disks already added stay in
				// place.
				foreach (JToken item in data["DISK_LIST"])
				{
					JToken diskInfo = item["DISK_INFO"];
					Information drive = new Information();
					// The model name becomes the drive node's key, and it is read twice more
					// below, once for the summary row and once for the model row.
					drive.Key = diskInfo["MN"].ToString();
					string capacity = diskInfo["CAPACITY"].ToString();
					// This summary row is added before the rest of the drive is parsed, so if a
					// later field of the same disk throws, driveSummary.Details keeps a row for a
					// disk that never reaches driveSummary.Members. An empty CAPACITY string
					// counts as 0 bytes and shows as 0B; any other text must parse as a long.
					driveSummary.Details.Add(new Detail
					{
						Item = diskInfo["MN"].ToString(),
						Value = FormatBytes(long.Parse((capacity.Equals(string.Empty)) ? "0" : capacity))
					});
					drive.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_MODEL_NAME"),
						Value = diskInfo["MN"].ToString()
					});
					string serial = diskInfo["SN"].ToString();
					serial = serial.Trim();
					// The serial is trimmed of surrounding whitespace first and then cut to at
					// most 20 characters, so a 24-character serial shows only its first 20.
					if (serial.Length > 20)
					{
						serial = serial.Substring(0, 20);
					}
					drive.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_SERIAL_NUMBER"),
						Value = serial
					});
					drive.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_MANUFACTURER"),
						Value = diskInfo["MANU"].ToString()
					});
					drive.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_FW"),
						Value = diskInfo["FW"].ToString()
					});
					// Formats the same capacity string in the same way as the summary row, so the
					// two sizes always agree.
					drive.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_SIZE"),
						Value = FormatBytes(long.Parse((capacity.Equals(string.Empty)) ? "0" : capacity))
					});
					// MAX_LBA is printed with ToString exactly as it appears in the JSON, without
					// byte decoding or unit formatting.
					drive.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_MAX_LBA"),
						Value = diskInfo["MAX_LBA"].ToString()
					});
					JToken sataProp = diskInfo["SATA_PROP"];
					// The SATA-only rows are added only when ATA_STD exists and is not an empty
					// string, so the world wide name and multiple-sector rows are skipped along
					// with it.
					if (sataProp["ATA_STD"] != null && !sataProp["ATA_STD"].ToString().Equals(string.Empty))
					{
						drive.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_ATA_STD"),
							Value = sataProp["ATA_STD"].ToString()
						});
						// WWID is parsed as a decimal ulong and printed as 16 upper-case,
						// zero-padded hex digits. Dashes then go in at index 1 and at index 8 of
						// the already-lengthened string, giving groups of 1, 6 and 9 digits: a
						// value whose hex form is 123456789ABCDEF0 shows as 1-234567-89ABCDEF0.
						string worldWideName = string.Format("{0:X16}", ulong.Parse(sataProp["WWID"].ToString()));
						worldWideName = worldWideName.Insert(1, "-");
						worldWideName = worldWideName.Insert(8, "-");
						drive.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_WW"),
							Value = worldWideName
						});
						// MUL_SEC is shown with ToString as given, not decoded as bytes.
						drive.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_MUL_SECTORS"),
							Value = sataProp["MUL_SEC"].ToString()
						});
					}
					// The partition node and the volume node become this drive's children in that
					// order; each is added even when its list is missing, and then it holds only
					// an IDS_NA row.
					ParseDriveInfo_Partitions(drive, diskInfo["PART_INFO_LIST"]);
					ParseDriveInfo_Volumes(drive, diskInfo["VOL_INFO_LIST"]);
					// The drive is attached only after all of its rows are built, so a drive whose
					// parsing throws never appears in Members.
					driveSummary.Members.Add(drive);
				}
			}
			catch (Exception ex)
			{
				// Only the message is logged and the exception is not rethrown, so callers get no
				// signal beyond the partly filled driveSummary.
				MagLogger.LOG_ERR("JsonParser", "The drive summary is incomplete: " + ex.Message);
			}
		}

		/// <summary>
		/// Builds the IDS_PHYSICAL_DRIVE node for one drive. Each partition gives a heading row
		/// reading the partition label and PART_NO with an empty value, then rows for the type,
		/// start offset and length; the last two are shown in whole megabytes.
		/// </summary>
		private static void ParseDriveInfo_Partitions(Information summary, JToken tokenList)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_PHYSICAL_DRIVE");
			// Count() enumerates the token's children, so both a missing list (null) and an empty
			// array take the IDS_NA branch.
			if (tokenList != null && tokenList.Count() > 0)
			{
				foreach (JToken token in tokenList)
				{
					// PART_NO is printed with ToString, while PART_TYPE on the next row goes
					// through byte decoding.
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
					// START_OFFT is a byte count parsed as a ulong. GetBytesAsMB truncates, so an
					// offset of 1,048,576 shows as 1 and anything under 1,048,576 shows as 0.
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
			// The node is appended even when it holds only the IDS_NA row, so every drive always
			// has this child first.
			summary.Members.Add(information);
		}

		/// <summary>
		/// Builds the IDS_LOGICAL_DRIVES node for one drive. Each volume gives a heading row with
		/// its drive letter, then the name, file system, total, used and free sizes in whole
		/// megabytes, and the free percentage.
		/// </summary>
		private static void ParseDriveInfo_Volumes(Information summary, JToken tokenList)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_LOGICAL_DRIVES");
			if (tokenList != null && tokenList.Count() > 0)
			{
				foreach (JToken token in tokenList)
				{
					// The drive letter arrives as byte data, is decoded, and is followed by a
					// colon; an empty letter shows as the IDS_NA text with a colon after it.
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_VOLUME") + " " + ConvertBytesToString(token["DRV_LETTER"]) + ":",
						Value = ""
					});
					// The value under this label is read from VOL_NAME.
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
					// Used space is computed in bytes and only then truncated to megabytes, so the
					// three size rows need not add up: total 10,485,760 and free 1,572,864 show
					// total 10, used 8 and free 1.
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
					// GetPercentage returns the free share, and the 0.00 format always prints two
					// decimals: total 200 with free 50 shows 25.00.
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

		/// <summary>
		/// Expects data to hold SYSTEM_INFO. Puts a short operating-system overview into
		/// systemSummary.Details and then builds eight child nodes, several of which have children
		/// of their own.
		/// </summary>
		public static void ParseSystemSummary(Information systemSummary, JObject data)
		{
			try
			{
				// The key and both lists are reset before rebuilding, so repeated calls do not
				// pile up old nodes.
				systemSummary.Key = ResourceManager.GetString("IDS_SYSTEM_SUMMARY");
				systemSummary.Members.Clear();
				systemSummary.Details.Clear();
				// SYSTEM_INFO holds every section read below. OS_INFO is read here for the short
				// overview and is read again by ParseSystemInfo_OS to build the full node.
				JToken systemInfo = data["SYSTEM_INFO"];
				JToken osInfo = systemInfo["OS_INFO"];
				if (osInfo != null)
				{
					// A heading row with an empty value comes first, followed by four OS fields
					// that sit directly on the summary's own Details.
					systemSummary.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_SYSTEM"),
						Value = ""
					});
					systemSummary.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_NAME"),
						Value = ConvertBytesToString(osInfo["NAME"])
					});
					systemSummary.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_ARCHITECTURE"),
						Value = ConvertBytesToString(osInfo["ARCH"])
					});
					systemSummary.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_VERSION"),
						Value = ConvertBytesToString(osInfo["VERSION"])
					});
					systemSummary.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_OS_SP"),
						Value = ConvertBytesToString(osInfo["SERV_PACK"])
					});
				}
				else
				{
					// Without OS_INFO the summary shows only the IDS_NA row, but the child
					// sections below are still built.
					systemSummary.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_NA"),
						Value = ""
					});
				}
				// Children are appended in this order, so Members ends up as computer, operating
				// system, sound, network, DMI, motherboard, display and storage. The last three
				// get the whole SYSTEM_INFO token because each reads several keys from it.
				ParseSystemInfo_Computer(systemSummary, systemInfo["COMPUTER"]);
				ParseSystemInfo_OS(systemSummary, systemInfo["OS_INFO"]);
				ParseSystemInfo_Sound(systemSummary, systemInfo["SOUND_DEVICE_INFO"]);
				ParseSystemInfo_Network(systemSummary, systemInfo["NETWORK_INFO"]);
				ParseSystemInfo_DMI(systemSummary, systemInfo["DMI_INFO"]);
				ParseSystemInfo_Motherboard(systemSummary, systemInfo);
				ParseSystemInfo_Display(systemSummary, systemInfo);
				ParseSystemInfo_Storage(systemSummary, systemInfo);
			}
			catch (Exception ex)
			{
				// Logged and swallowed like the drive summary, so any nodes already appended
				// remain.
				MagLogger.LOG_ERR("JsonParser", "The system summary is incomplete: " + ex.Message);
			}
		}

		/// <summary>
		/// Called from the motherboard builder with the CACHE array, so this node ends up under the
		/// motherboard. Each entry adds a heading row named by its NAME, then nine property rows,
		/// all decoded from byte data.
		/// </summary>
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
				// An absent or empty CACHE list leaves a node with a single IDS_NA row rather than
				// no node at all.
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_NA"),
					Value = ""
				});
			}
			summary.Members.Add(information);
		}

		/// <summary>
		/// Called from the storage builder with the CD array. Each optical drive gives a heading
		/// row named by its NAME and four property rows.
		/// </summary>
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

		/// <summary>
		/// Reads a single COMPUTER object rather than a list; a null token yields only the IDS_NA
		/// row. The heading row uses the same IDS_COMPUTER text as the node key.
		/// </summary>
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

		/// <summary>
		/// Reads one DESKTOP object and adds a node with a heading row and five display-mode
		/// fields. It is called from the display builder, so it becomes the display node's second
		/// child.
		/// </summary>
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

		/// <summary>
		/// Takes the whole SYSTEM_INFO token and reads DISP_INFO, an array of adapters, and DESKTOP
		/// from it. The resulting node's own Details list the adapters, and its Members are a video
		/// adapter node given those same Details followed by the desktop node.
		/// </summary>
		private static void ParseSystemInfo_Display(Information summary, JToken token)
		{
			JToken displays = token["DISP_INFO"];
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_DISPLAY");
			if (displays != null && displays.Count() > 0)
			{
				foreach (JToken display in displays)
				{
					// Each adapter's heading is its CHIPSET text. CHIPSET is shown again as a row
					// further down, and CHIP_TYPE also appears under the IDS_CHIPSET label, so
					// that label occurs twice per adapter.
					information.Details.Add(new Detail
					{
						Item = ConvertBytesToString(display["CHIPSET"]),
						Value = ""
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_CHIPSET"),
						Value = ConvertBytesToString(display["CHIP_TYPE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DAC"),
						Value = ConvertBytesToString(display["DAC_TYPE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_HW_ID"),
						Value = ConvertBytesToString(display["HW_ID"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_LOCN_INFO"),
						Value = ConvertBytesToString(display["LOC_INFO"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_DESC"),
						Value = ConvertBytesToString(display["DESC"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_VER"),
						Value = ConvertBytesToString(display["DRIVER_VER"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DRIVER_PROVIDER"),
						Value = ConvertBytesToString(display["DRIVER_PROV"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_INF_FILE"),
						Value = ConvertBytesToString(display["INF_FILE"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_CHIPSET"),
						Value = ConvertBytesToString(display["CHIPSET"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_RAM"),
						Value = ConvertBytesToString(display["RAM"])
					});
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DEVICE_ID"),
						Value = ConvertBytesToString(display["DEV_ID"])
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
			Information videoAdapter = new Information();
			videoAdapter.Key = ResourceManager.GetString("IDS_VIDEOADAPTER");
			// videoAdapter gets no rows of its own; it is given the Details built above, so it
			// shows the adapter list or the single IDS_NA row.
			videoAdapter.Details = information.Details;
			information.Members.Add(videoAdapter);
			// The desktop node is parsed after the video adapter node is added, which makes it the
			// second entry of information.Members.
			ParseSystemInfo_Desktop(information, token["DESKTOP"]);
			summary.Members.Add(information);
		}

		/// <summary>
		/// Groups four device sections as children of one node, in the order IDE, SCSI, optical and
		/// USB, each read from its own key of SYSTEM_INFO.
		/// </summary>
		private static void ParseSystemInfo_Storage(Information summary, JToken token)
		{
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_STORAGE");
			ParseSystemInfo_IDE(information, token["IDE_CONTROLLER"]);
			ParseSystemInfo_SCSI(information, token["SCSI_CONTROLLER"]);
			ParseSystemInfo_CDROM(information, token["CD"]);
			ParseSystemInfo_USB(information, token["USB_CONTROLLER"]);
			// Members[0] is the IDE node only because ParseSystemInfo_IDE runs first. The storage
			// node's own Details are taken from it, so moving that call changes what the storage
			// node shows. Each child builder always appends a node, so index 0 exists here.
			information.Details = information.Members[0].Details;
			summary.Members.Add(information);
		}

		/// <summary>
		/// Builds the DMI node from one token in two parts, BIOS rows and system rows. The DMI
		/// node's own Details are the BIOS rows, and its Members are a BIOS child given those
		/// Details and then a system child with rows of its own.
		/// </summary>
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
			Information bios = new Information();
			bios.Key = ResourceManager.GetString("IDS_BIOS");
			// As in the display builder, the BIOS child shows the rows built above instead of its
			// own.
			bios.Details = information.Details;
			information.Members.Add(bios);
			Information information3 = new Information();
			information3.Key = ResourceManager.GetString("IDS_SYSTEM");
			// The system part tests the same token again, so either both parts hold data or both
			// hold only IDS_NA.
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

		/// <summary>
		/// Called from the storage builder with IDE_CONTROLLER. Each controller adds a NAME heading
		/// and six rows of maker, location and driver data; the keys match those read by
		/// ParseSystemInfo_SCSI.
		/// </summary>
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

		/// <summary>
		/// Reads MOTHERBOARD_INFO for the node's own rows, then appends processor, cache and memory
		/// children in that order, each from its own key of SYSTEM_INFO. The children are added
		/// whether or not MOTHERBOARD_INFO exists.
		/// </summary>
		private static void ParseSystemInfo_Motherboard(Information summary, JToken token)
		{
			JToken motherboard = token["MOTHERBOARD_INFO"];
			Information information = new Information();
			information.Key = ResourceManager.GetString("IDS_MOTHERBOARD");
			if (motherboard != null)
			{
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_MB_PROPERTIES"),
					Value = ""
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_MB_NAME"),
					Value = ConvertBytesToString(motherboard["NAME"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_CHIPSET"),
					Value = ConvertBytesToString(motherboard["CHIPSET"])
				});
				information.Details.Add(new Detail
				{
					Item = ResourceManager.GetString("IDS_SERIAL_NUMBER"),
					Value = ConvertBytesToString(motherboard["SERIALNO"])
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

		/// <summary>
		/// Each adapter gives a NAME heading, then its interface type, hardware address and
		/// manufacturer. Unless all three are unavailable, it then adds one row per subnet mask and
		/// gateway, a DHCP row, and one row per DNS server and IP address, in that order.
		/// </summary>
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
					string type = ConvertBytesToString(item["TYPE"]);
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_IF_TYPE"),
						Value = type
					});
					string hardwareAddress = ConvertBytesToString(item["HW_ADDR"]);
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_HW_ADD"),
						Value = hardwareAddress
					});
					string manufacturer = ConvertBytesToString(item["MANU"]);
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_MANUFACTURER"),
						Value = manufacturer
					});
					// ConvertBytesToString returns the IDS_NA text for null or empty data, so
					// these checks compare against the same resource text. When all three fields
					// match it, the adapter gets a DHCP row of IDS_NA and its address arrays are
					// never read. A field whose decoded text happens to equal the IDS_NA text
					// counts the same way.
					if (type.Equals(ResourceManager.GetString("IDS_NA")) && hardwareAddress.Equals(ResourceManager.GetString("IDS_NA")) && manufacturer.Equals(ResourceManager.GetString("IDS_NA")))
					{
						information.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_DHCP"),
							Value = ResourceManager.GetString("IDS_NA")
						});
						continue;
					}
					// Each array element is decoded on its own, so an adapter with two masks gets
					// two subnet-mask rows with the same label.
					foreach (JToken mask in item["IP_MASK"])
					{
						information.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_SUBNET_MASK"),
							Value = ConvertBytesToString(mask)
						});
					}
					foreach (JToken gateway in item["GATEWAY"])
					{
						information.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_Gateway"),
							Value = ConvertBytesToString(gateway)
						});
					}
					information.Details.Add(new Detail
					{
						Item = ResourceManager.GetString("IDS_DHCP"),
						Value = ConvertBytesToString(item["DHCP"])
					});
					foreach (JToken dns in item["DNS_VAL"])
					{
						information.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_DNS"),
							Value = ConvertBytesToString(dns)
						});
					}
					foreach (JToken address in item["IP_ADDR"])
					{
						information.Details.Add(new Detail
						{
							Item = ResourceManager.GetString("IDS_IP_ADDR"),
							Value = ConvertBytesToString(address)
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

		/// <summary>
		/// Builds the full operating-system node from OS_INFO: a heading row, eight decoded text
		/// fields and a debug flag; a null token yields only IDS_NA.
		/// </summary>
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
				// IS_DEBUG is read as a JSON boolean and shown as the localized yes or no text.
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

		/// <summary>
		/// Called from the motherboard builder with PROCESSOR_INFO. Most fields are decoded byte
		/// data, but DATA_WIDTH and NUM_OF_CORES are printed with ToString as they appear in the
		/// JSON.
		/// </summary>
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

		/// <summary>
		/// Called from the storage builder with SCSI_CONTROLLER; it reads the same per-controller
		/// keys as the IDE builder and produces rows in the same layout.
		/// </summary>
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

		/// <summary>
		/// SOUND_DEVICE_INFO is read as one object, not a list, so the node holds at most a single
		/// audio device.
		/// </summary>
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

		/// <summary>
		/// Called from the motherboard builder with SYSTEM_MEMORY. Builds headed groups in one flat
		/// list: physical memory, swap, virtual memory and paging, then a PAE group. Totals, used
		/// and free amounts are decoded byte data shown as given, and utilization values are
		/// printed with ToString.
		/// </summary>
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
				// The paging group's heading and its first row share the IDS_PAGING label; the
				// heading has an empty value and the row holds PAGING.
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
				// IS_PAE_OS and IS_PAE_CPU are JSON booleans turned into the yes or no text.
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

		/// <summary>
		/// Called last by the storage builder with USB_CONTROLLER. Each controller adds a NAME
		/// heading and seven rows covering hardware ID, bus, location and driver details.
		/// </summary>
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

		/// <summary>
		/// Turns a token that holds byte data into text. Json.NET's ToObject&lt;byte[]&gt; reads a
		/// base64 string or an array of numbers into bytes. A JSON null or an empty result returns
		/// the IDS_NA resource text, which the network builder compares against to detect missing
		/// values.
		/// </summary>
		private static string ConvertBytesToString(JToken token)
		{
			byte[] bytes = token.ToObject<byte[]>();
			if (bytes == null || bytes.Length == 0)
			{
				return ResourceManager.GetString("IDS_NA");
			}
			// Bytes are decoded as UTF-8 as they stand, so any trailing zero bytes in the data
			// stay in the returned string.
			return Encoding.UTF8.GetString(bytes);
		}

		/// <summary>
		/// Scales a byte count by 1024 per step into B, KB, MB, GB or TB, using localized unit
		/// names for every unit except bytes, and returns the number and unit with no space between
		/// them.
		/// </summary>
		private static string FormatBytes(long bytes)
		{
			string[] units = new string[5]
			{
				"B",
				ResourceManager.GetString("IDS_KB"),
				ResourceManager.GetString("IDS_MB"),
				ResourceManager.GetString("IDS_GB"),
				ResourceManager.GetString("IDS_TB")
			};
			int unit = 0;
			// value starts as the raw count, so inputs under 1024, including 0 and negatives, skip
			// the loop and print in bytes: 512 gives 512B.
			double value = bytes;
			// Each pass records the count divided by 1024 as a double and then divides the integer
			// count, so only the last step keeps a fraction. 1,100,000 gives 1074.2 and then 1074,
			// then 1.0488 with unit MB, shown as 1.05MB; 500,107,862,016 ends at GB with 465.76.
			for (unit = 0; unit < units.Length && bytes >= 1024; unit++, bytes /= 1024)
			{
				value = (double)bytes / 1024.0;
			}
			// The value is rounded to two places, away from zero, and the 0.## format then drops
			// trailing zeros: 1.50 shows as 1.5 and 2.00 as 2.
			return $"{Math.Round(value, 2, MidpointRounding.AwayFromZero):0.##}{units[unit]}";
		}

		/// <summary>
		/// Divides by 1024 twice in integer arithmetic, so the result is whole mebibytes truncated
		/// toward zero: 5,767,168 bytes give 5, not 5.5.
		/// </summary>
		private static ulong GetBytesAsMB(ulong val)
		{
			return val / 1024 / 1024;
		}

		/// <summary>
		/// Returns the free share as a percentage by subtracting the used share from 100. For total
		/// 200 and free 50, used is 150, 150/200*100 is 75, and the result is 25. The division is
		/// done in double, so a total and free of zero give NaN instead of throwing.
		/// </summary>
		private static double GetPercentage(ulong total, ulong free)
		{
			return 100.0 - (double)(total - free) / (double)total * 100.0;
		}
	}
}
