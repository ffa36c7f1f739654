/*
 * Shows the details of one drive chosen from a scanned device list: model, serial, firmware,
 * interface link, driver, health, temperature and a bar of its volumes, with a S.M.A.R.T popup on
 * request. DriveListScanNotice stores the device list and fills the drive combo; a selection,
 * DriveSelectedNotice or ShowView then calls RequestOneDriveInfo, which serializes a JSON request
 * and pushes it through the UIMPW singleton, or through DummyMock when ResourceManager.UseDummy()
 * holds. Replies reach RequestDone, registered by RegisterCallback, which deserializes them and,
 * on the dispatcher, fills the selected DriveInfo with FillOneDriveInfo and lays out the volume
 * bars with SetVolumeInformation. The device list m_driveList and the DDContextValues DataContext
 * are shared by all of these, and combo index i is taken to be device list index i. A request that
 * rescans sets IsDriveScanning and starts a blocking operation, and the matching reply ends it.
 */
using CLI;
using static DDP.DDMsg;
using MagRes;
using Microsoft.Expression.Shapes;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace DDP
{
    /// <summary>
    /// DriveDetails.xaml의 상호 작용 논리
    /// </summary>
    public partial class DriveDetails : MagUserControlBase, IMagCommon
    {
        /// <summary>
        /// Singleton wrapper that carries every request out and, through RegisterCallback, every
        /// reply back to RequestDone.
        /// </summary>
        UIMPW uimWrapper = UIMPW.Instance;
        /// <summary>
        /// Device list set by DriveListScanNotice; RequestOneDriveInfo, FillOneDriveInfo and
        /// btnSMART_Click index into m_deviceList, so it must be set before any of them runs.
        /// </summary>
        UIMPW.UIMPW_DeviceAndFeatInfo m_driveList;
        /// <summary>
        /// Holds the most recently created volume tooltip, so that lbVolume_HideToolTip can hide it
        /// later.
        /// </summary>
        MagVolumeToolTip toolTip;
        /// <summary>
        /// Built lazily by MakeGradients on the first rotation change and then reused, because
        /// rendering it takes a bitmap pass.
        /// </summary>
        Color[] gradients; // The cache of temperature colors

        /// <summary>
        /// Pixel width shared by all volume bars; when there are n bars, (n - 1) * VOLUME_MARGIN of
        /// it goes to the gaps between them.
        /// </summary>
        readonly double TOTAL_VOLUME_WIDTH = 893d;
        /// <summary>
        /// Floor for a bar's width, so that a tiny volume still shows a bar that can be seen and
        /// hovered.
        /// </summary>
        readonly double MINIMUM_VOLUME_WIDTH = 40d;
        readonly double VOLUME_MARGIN = 15d;

        /// <summary>
        /// True from a request sent with needUpdate until its reply arrives; it decides whether the
        /// reply must report the blocking operation as completed.
        /// </summary>
        bool IsDriveScanning;

        public DriveDetails()
        {
            // Strings are set after InitializeComponent because the named text blocks only exist
            // once the XAML is loaded.
            InitializeComponent();
            InitializeStrings();
            // Most handlers below cast DataContext to DDContextValues and return when the cast
            // fails, so this assignment is what enables them.
            this.DataContext = new DDContextValues();
        }

        public void RegisterCallback()
        {
            // Replies tagged with this GUID are routed to RequestDone, which may run off the UI
            // thread and therefore marshals its UI work through the Dispatcher.
            uimWrapper.RegisterMessageCallbackFunc(DDCommon.GetGUID(),
                new UIMPW.W2AMessageCallbackDelegate(RequestDone));
        }

        private void InitializeStrings()
        {
            // Fills every static label from the localized resources; FillOneDriveInfo later
            // rewrites the driver and interface titles for each interface type.
            txtTitle.Text = ResourceManager.GetString("IDS_DRIVE_DETAILS");
            txtHealthTitle.Text = ResourceManager.GetString("IDS_DRIVE_HEALTH");
            txtTempTitle.Text = ResourceManager.GetString("IDS_TEMP");

            txtDesc.Text = ResourceManager.GetString("IDS_DD_DESC");
            txtSelectDrive.Text = ResourceManager.GetString("IDS_SELECT_DRIVE");
            txtSerialNumberTitle.Text = ResourceManager.GetString("IDS_SERIAL_NUMBER");
            txtInterfaceTitle.Text = ResourceManager.GetString("IDS_IF");
            txtFirmwareTitle.Text = ResourceManager.GetString("IDS_FW");
            txtDriverTitle.Text = ResourceManager.GetString("IDS_NVME_DRIVER");
            txtTotalVolumeTitle.Text = ResourceManager.GetString("IDS_DD_TOATAL_VOLUME");
            txtVolumeDetailTitle.Text = ResourceManager.GetString("IDS_VOLUME_DETAIL");
            txtManyVolumeTotalTitle.Text = ResourceManager.GetString("IDS_TOTAL");
            txtManyVolumeVolumeTitle.Text = ResourceManager.GetString("IDS_LOGICAL_DRIVES");
            btnSMART.Content = ResourceManager.GetString("IDS_HOME_SMART_BTN_TXT");
            // The Tag holds the same localized caption as the Content.
            btnSMART.Tag = ResourceManager.GetString("IDS_HOME_SMART_BTN_TXT");
            btnUpdate.Content = ResourceManager.GetString("IDS_UPDATE_BTN_TXT");

            txtNoDetailVolume.Text = ResourceManager.GetString("IDS_NO_VOLUMES_FOUND");
        }

        /// <summary>
        /// Copies health and temperature from the reply only when the matching flag is set; when a
        /// flag is off, the drive shows the same values as unknown data.
        /// </summary>
        private void SetDetailViewOption(bool health, bool temper, DDFeatMsg.DD_RESP_DISK_INFO diskinfo, DriveInfo oneDrive)
        {
            // Health
            if(health == true)
            {
                // TBW travels with the health flag, so a drive whose health is hidden also shows 0
                // written bytes.
                oneDrive.HealthValue = diskinfo.HEALTH_STATUS;
                oneDrive.TotalWrittenBytes = diskinfo.TBW;
            }
            else
            {
                oneDrive.HealthValue = eHealthStatus.eHealth_UNKNOWN;
                oneDrive.TotalWrittenBytes = 0;
            }

            // Temperature
            if(temper == true)
            {
                // A reading of 100 or more is replaced by -1, which is the same value used when
                // temperature is not shown at all.
                oneDrive.Temperature = diskinfo.TEMPERATURE >= 100 ? -1 : diskinfo.TEMPERATURE;
            }
            else
            {
                oneDrive.Temperature = -1;
            }
           
        }

        /**
         * @brief Fills the information of the selected drive from the received disk information.
         * @param driveIndex the index of the drive in the device list
         */
        private void FillOneDriveInfo(DDFeatMsg.DD_RESP_DISK_INFO diskinfo, DriveInfo oneDrive, int driveIndex)
        {
            // Model Name
            oneDrive.ModelName = diskinfo.MODEL;
            // InterfaceType is stored on the DriveInfo because RequestUpdateSMARTInfoDone later
            // picks the popup layout from it.
            oneDrive.InterfaceType = diskinfo.INTERFACE_TYPE;

            // The branches are tried in order and the first flag that is set wins; the OEM and
            // PSSD drives still show temperature but hide health, and USB drives hide both.
            if (diskinfo.IS_QUAVILOR_OEM == true)
            {
                oneDrive.AuthResult = "";
                SetDetailViewOption(false, true, diskinfo, oneDrive);
            }
            else if (diskinfo.IS_QUAVILOR_PSSD == true)
            {
                // Changes the shared update button into a download button; this stays in place
                // until a later drive that has a new firmware URL sets it back.
                btnUpdate.Content = ResourceManager.GetString("IDS_DOWNLOAD");
                oneDrive.FirmwareAlert = ResourceManager.GetString("IDS_PSSD_SW_INSTALL_GUIDE");
                if (LocaleManager.GetLocale() == eLocale.English)
                {
                    // Tightens the spacing of the alert text for the English locale only.
                    txtFirmwareAlert.LetterSpacing = -50;
                }
                oneDrive.AuthResult = "";
                SetDetailViewOption(false, true, diskinfo, oneDrive);
            }
            else if (diskinfo.IS_USB == true)
            {
                oneDrive.AuthResult = "";
                oneDrive.IsUSBDrive = true;
                SetDetailViewOption(false, false, diskinfo, oneDrive);
            }
            else
            {
                // For internal drives the vendor and genuine flags from the scanned device list
                // decide the AuthResult text and whether health is shown; only a genuine vendor
                // SSD shows health.
                if (m_driveList.m_deviceList[driveIndex].m_isQuavilorSSD && m_driveList.m_deviceList[driveIndex].m_isQuavilorGenuine)
                {
                    oneDrive.AuthResult = ResourceManager.GetString("IDS_GENUINE_PRODUCT");
                    oneDrive.AuthAlert = "";
                    SetDetailViewOption(true, true, diskinfo, oneDrive);
                }
                else if (m_driveList.m_deviceList[driveIndex].m_isQuavilorSSD && m_driveList.m_deviceList[driveIndex].m_isQuavilorGenuine == false)
                {
                    oneDrive.AuthResult = ResourceManager.GetString("IDS_DD_AUTH_UNVERIFIED");
                    oneDrive.AuthAlert = ResourceManager.GetString("IDS_DD_AUTH_REQUIRED");
                    SetDetailViewOption(false, true, diskinfo, oneDrive);
                }
                else if (m_driveList.m_deviceList[driveIndex].m_isQuavilorSSD == false)
                {
                    oneDrive.AuthResult = "";
                    oneDrive.AuthAlert = "";
                    SetDetailViewOption(false, true, diskinfo, oneDrive);
                }
            }
            // The interface branch sets both the per-drive values and the shared title blocks, so
            // the titles always follow the drive shown last.
            if(diskinfo.INTERFACE_TYPE == eInterfaceType.eInterface_SATA)
            {
                oneDrive.DriveInterface = ResourceManager.GetString("IDS_SATA");
                txtDriverTitle.Text = ResourceManager.GetString("IDS_AHCI");
                txtInterfaceTitle.Text = ResourceManager.GetString("IDS_IF");

                // Only the AHCI mode counts as activated; non-AHCI, unknown and any other value
                // show as deactivated.
                switch (diskinfo.INTF_SATA_MODE)
                {
                    case eSATA_Mode.eSATA_MODE_AHCI:
                        oneDrive.DetailDriver = ResourceManager.GetString("IDS_ACTIVATED");
                        break;
                    case eSATA_Mode.eSATA_MODE_NON_AHCI:
                    case eSATA_Mode.eSATA_MODE_UNKNOWN:
                    default:
                        oneDrive.DetailDriver = ResourceManager.GetString("IDS_DEACTIVATED");
                        break;
                }
                // Cleared first so that a link running at full speed shows no alert.
                oneDrive.DetailInterfaceAlert = "";
                // A current speed of 0 means the link could not be read, and in that case no speed
                // text and no alert are built.
                if (diskinfo.INTF_CUR_SPEED == 0)
                {
                    oneDrive.DetailInterface = ResourceManager.GetString("IDS_SATA_INFO_CANNOT_FOUND");
                }
                else
                {
                    // Formats the raw SATA generation together with its Gb/s rate; for example,
                    // mode 2 shows as 3.0 via GetSATASpeedToGbs.
                    oneDrive.DetailInterface = String.Format(ResourceManager.GetString("IDS_SATA_FORMAT"),
                        diskinfo.INTF_CUR_SPEED, GetSATASpeedToGbs(diskinfo.INTF_CUR_SPEED));

                    // Suggests the faster mode when the link runs below what the drive supports,
                    // such as current 2 with max 3.
                    if (diskinfo.INTF_CUR_SPEED < diskinfo.INTF_MAX_SPEED)
                    {
                        oneDrive.DetailInterfaceAlert = String.Format(ResourceManager.GetString("IDS_SATA_AVAILABLE"), diskinfo.INTF_MAX_SPEED);
                    }
                }
            }
            else if(diskinfo.INTERFACE_TYPE == eInterfaceType.eInterface_NVMe)
            {
                oneDrive.DriveInterface = ResourceManager.GetString("IDS_NVME");
                txtDriverTitle.Text = ResourceManager.GetString("IDS_NVME_DRIVER");
                txtInterfaceTitle.Text = ResourceManager.GetString("IDS_IF");
                // NVMe shows the current PCIe generation and link width.
                oneDrive.DetailInterface = String.Format(ResourceManager.GetString("IDS_PCI_GEN_3_4"),
                    diskinfo.INTF_CUR_SPEED, diskinfo.INTF_CUR_LINKWIDTH);

                // The Gen4 hint needs all four of these: a link below its max, a max of exactly 4,
                // the genuine product text set by the branch above, and m_pbSR above 4000; the
                // AuthResult check means this only fires after that branch runs.
                if (diskinfo.INTF_CUR_SPEED < diskinfo.INTF_MAX_SPEED && diskinfo.INTF_MAX_SPEED == 4
                    && oneDrive.AuthResult == ResourceManager.GetString("IDS_GENUINE_PRODUCT")
                    && m_driveList.m_deviceList[driveIndex].m_pbSR > 4000)
                {
                    oneDrive.DetailInterfaceAlert = ResourceManager.GetString("IDS_PCIE_GEN4_RECOMMEND");
                }
                // The driver name is matched by substring and the first match wins: the vendor
                // name, then "Standard", then unknown.
                if (diskinfo.INTF_NVME_DRIVER.Contains("Quavilor"))
                {
                    oneDrive.DetailDriver = ResourceManager.GetString("IDS_QUAVILOR");
                }
                else if (diskinfo.INTF_NVME_DRIVER.Contains("Standard"))
                {
                    oneDrive.DetailDriver = ResourceManager.GetString("IDS_MICROSOFT");
                }
                else
                {
                    oneDrive.DetailDriver = ResourceManager.GetString("IDS_UNKNOWN");
                }
            }
            else if(diskinfo.INTERFACE_TYPE == eInterfaceType.eInterface_USB)
            {
                oneDrive.DriveInterface = ResourceManager.GetString("IDS_INTERFACE_TYPE_USB");

                // USB and unknown interfaces blank both titles and values, so no interface or
                // driver row is filled for them.
                txtDriverTitle.Text = "";
                txtInterfaceTitle.Text = "";
                oneDrive.DetailInterface = "";
                oneDrive.DetailDriver = "";
            }
            else
            {
                oneDrive.DriveInterface = ResourceManager.GetString("IDS_UNKNOWN");
                txtDriverTitle.Text = "";
                txtInterfaceTitle.Text = "";
                oneDrive.DetailInterface = "";
                oneDrive.DetailDriver = "";
            }

            // The serial is trimmed of padding and then cut to its first 20 characters.
            oneDrive.SerialNumber = diskinfo.SERIAL.Trim();
            if(oneDrive.SerialNumber.Length > 20)
            {
                oneDrive.SerialNumber = oneDrive.SerialNumber.Substring(0, 20);
            }
            oneDrive.Firmware = diskinfo.FIRMWARE;

            // A pending firmware URL takes precedence and restores the update caption;
            // FirmwareState is only written for genuine vendor SSDs, so in other cases it keeps
            // whatever value it had before.
            if (m_driveList.m_deviceList[driveIndex].m_newFwURL != null && m_driveList.m_deviceList[driveIndex].m_newFwURL.Length != 0)
            {
                btnUpdate.Content = ResourceManager.GetString("IDS_UPDATE_BTN_TXT");
                oneDrive.FirmwareAlert = ResourceManager.GetString("IDS_DD_FW_UPDATE_REQ");
            }
            else if (m_driveList.m_deviceList[driveIndex].m_isQuavilorSSD && m_driveList.m_deviceList[driveIndex].m_isQuavilorGenuine)
            {
                oneDrive.FirmwareState = ResourceManager.GetString("IDS_LATEST_VERSION");
            }
            oneDrive.PhysicalNumber = diskinfo.PHYSICAL_NO;

            // This disk capacity is the denominator that SetVolumeInformation uses to scale the
            // volume bars.
            oneDrive.VolumeTotalSizeBytes = diskinfo.CAPACITY;

            // Each partition record becomes a VolumeInfo whose byte-array name fields are decoded
            // as UTF-8, with missing fields left empty; the label reads as letter, ": ", then
            // name, and used space is total minus free.
            var volumeInfoList = new List<VolumeInfo>();
            if(diskinfo.PARTITION_VOLUME_MAP != null)
            {
                foreach (DDFeatMsg.DD_RESP_PART_INFO vol in diskinfo.PARTITION_VOLUME_MAP)
                {
                    volumeInfoList.Add(new VolumeInfo
                    {
                        VolumeLetter = vol.VOLUME_LETTER != null ? Encoding.UTF8.GetString(vol.VOLUME_LETTER) + ": " + (vol.VOLUME_NAME != null ? Encoding.UTF8.GetString(vol.VOLUME_NAME) : "") : "",
                        FileSystem = vol.FILE_SYSTEM != null ? Encoding.UTF8.GetString(vol.FILE_SYSTEM) : "",
                        TotalSizeBytes = vol.TOTAL_SPACE,
                        FreeSizeBytes = vol.FREE_SPACE,
                        UsedSizeBytes = vol.TOTAL_SPACE - vol.FREE_SPACE,
                        VolumeLetterOnly = vol.VOLUME_LETTER != null ? Encoding.UTF8.GetString(vol.VOLUME_LETTER) : ""
                    });
                }
            }

            oneDrive.VolumeInfoList = volumeInfoList;

            // With no volumes, the capacity text is replaced by the no-volumes message.
            if(volumeInfoList.Count == 0)
            {
                txtCapacity.Text = ResourceManager.GetString("IDS_NO_VOLUMES_FOUND");
            }
        }

        /// <summary>
        /// Maps the SATA generation number to its line rate in Gb/s: 3 gives 6.0, 2 gives 3.0, 1
        /// gives 1.5, and any other value gives 0.0.
        /// </summary>
        private float GetSATASpeedToGbs(uint mode)
        {
            if (mode == 3)
                return 6.0f;
            else if (mode == 2)
                return 3.0f;
            else if (mode == 1)
                return 1.5f;
            else
                return 0.0f;
        }
        
        /// <summary>
        /// Handles a one-drive info reply; the caller reads IsDriveScanning before calling this,
        /// because the flag is cleared here.
        /// </summary>
        private void RequestDriveInfoDone(DDFeatMsg featMsg)
        {
            IsDriveScanning = false;

            // Dispatcher.Invoke waits until the UI update has finished, so RequestDone can clear
            // IsRequestInProgress afterwards.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Context Update
                DDContextValues cxt = this.DataContext as DDContextValues;
                if (cxt == null) return;

                DriveInfo driveSelected = cxt.SelectedDrive;
                if (driveSelected == null) return;

                // Fills the DriveInfo that is currently selected, using cxt.DriveIndex to look up
                // its device list entry; the volume layout and the context refresh both read what
                // this writes, so it must run first.
                FillOneDriveInfo(featMsg.BASIC_DISKINFO, driveSelected, cxt.DriveIndex);

                // Volume information update
                SetVolumeInformation();

                // UI Update
                cxt.Update();
            }));
        }

        /// <summary>
        /// Builds the S.M.A.R.T popup from the reply, with a layout chosen by the selected drive's
        /// interface; each row of SMART_VALUE_LIST is an array of strings indexed by column.
        /// </summary>
        private void RequestUpdateSMARTInfoDone(DDFeatMsg featMsg)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // The popup is sized for whichever drive is selected in the combo when the reply
                // arrives.
                DriveInfo driveinfo = cbDrives.SelectedItem as DriveInfo;
                var intType = driveinfo.InterfaceType;

                MagPopupWindowBase popup = new MagPopupWindowBase(Window.GetWindow(this));
                popup.PopupTitle = "S.M.A.R.T";

                // NVMe rows have four columns: byte, description, raw value in hex, and status; a
                // null SMARTINFO gives an empty NVMe popup.
                if (intType == eInterfaceType.eInterface_NVMe)
                {
                    popup.PopupWidth = 772;
                    popup.PopupHeight = 454;
                    if (featMsg.SMARTINFO == null)
                    {
                        popup.PopupContent = new SMARTContentsNVMe(null, null);
                    }
                    else
                    {
                        ObservableCollection<SmartInfo> smartInfoList = new ObservableCollection<SmartInfo>();
                        for (int i = 0; i < featMsg.SMARTINFO.SMART_ID_COUNT; i++)
                        {
                            string description_ = featMsg.SMARTINFO.SMART_VALUE_LIST[i][1];
                            // The Kelvin temperature row is turned into Celsius: the hex raw value
                            // is parsed and 273 is subtracted, so raw "13E" (318) shows as 45.
                            if (description_ == "Temperature (K)")
                            {
                                description_ = "Temperature (C)";
                                int rawintvalue_ = Convert.ToInt32(featMsg.SMARTINFO.SMART_VALUE_LIST[i][2], 16) - 273;
                                smartInfoList.Add(new SmartInfo
                                {
                                    BYTE = featMsg.SMARTINFO.SMART_VALUE_LIST[i][0],
                                    Description = description_,
                                    RawData = rawintvalue_.ToString(),
                                    Status = featMsg.SMARTINFO.SMART_VALUE_LIST[i][3]
                                });
                            }
                            else
                            {
                                // Every other NVMe raw value keeps its hex text and gets a "0x"
                                // prefix.
                                smartInfoList.Add(new SmartInfo
                                {
                                    BYTE = featMsg.SMARTINFO.SMART_VALUE_LIST[i][0],
                                    Description = featMsg.SMARTINFO.SMART_VALUE_LIST[i][1],
                                    RawData = "0x" + featMsg.SMARTINFO.SMART_VALUE_LIST[i][2],
                                    Status = featMsg.SMARTINFO.SMART_VALUE_LIST[i][3]
                                });
                            }
                        }

                        popup.PopupContent = new SMARTContentsNVMe(smartInfoList, driveinfo.ModelName);
                    }
                }

                else if (intType == eInterfaceType.eInterface_SATA || intType == eInterfaceType.eInterface_USB)
                {
                    if (featMsg.SMARTINFO == null)
                    {
                        popup.PopupContent = new SMARTContentsSATA(null, null);
                    }
                    else
                    {
                        ObservableCollection<SmartInfo> smartInfoList = new ObservableCollection<SmartInfo>();
                        for (int i = 0; i < featMsg.SMARTINFO.SMART_ID_COUNT; i++)
                        {
                            smartInfoList.Add(new SmartInfo
                            {
                                ID = featMsg.SMARTINFO.SMART_VALUE_LIST[i][0],
                                Description = featMsg.SMARTINFO.SMART_VALUE_LIST[i][1],
                                Threshold = featMsg.SMARTINFO.SMART_VALUE_LIST[i][2],
                                CurrentValue = featMsg.SMARTINFO.SMART_VALUE_LIST[i][3],
                                WorstValue = featMsg.SMARTINFO.SMART_VALUE_LIST[i][4],
                                RawData = featMsg.SMARTINFO.SMART_VALUE_LIST[i][5],
                                Status = featMsg.SMARTINFO.SMART_VALUE_LIST[i][6]
                            });
                        }
                        popup.PopupContent = new SMARTContentsSATA(smartInfoList, driveinfo.ModelName);
                    }
                }
                else
                {
                    // Any other interface gets an empty SATA-style popup.
                    popup.PopupContent = new SMARTContentsSATA(null, null);
                }


                popup.ShowPopup();
            }));
        }

        /// <summary>
        /// Entry point for every reply from the wrapper; an empty message means the feature failed
        /// to load, so the blocking operation is released and an error popup is shown instead of
        /// parsing anything.
        /// </summary>
        private void RequestDone(string guid, string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                uimWrapper.NotifyBlockingOperationCompleted(FeatureID, true);
                MagLogger.LOG_ERR("DriveDetails", "Drive Details feature is not loaded correctly.");

                Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                {
                    new MagPopup(this, MagPopup.LayoutType.OneTextOneButton)
                    {
                        PopupTitle = ResourceManager.GetString("IDS_QUAVILOR_MAGICIAN"),
                        PopupMessage = ResourceManager.GetString("IDS_FAILED_TO_INITIALIZE")
                    }.ShowPopup();
                }));
                return;
            }

            // The RESP_TYPE field picks the handler; a reply of any other type is ignored.
            DDFeatMsg featMsg = JsonConvert.DeserializeObject<DDFeatMsg>(message);

            if (featMsg.RESP_TYPE == DDFeatMsg.eDDF2PResp_Type.eDDF2PResp_UPDATE_ONE_INFO)
            {
                // The scanning flag is checked before RequestDriveInfoDone clears it, so that
                // completion is reported only for requests that started a blocking operation.
                if (IsDriveScanning == true)
                {
                    MagLogger.LOG_INF("DriveDetails", "Update device information is completed.");
                    uimWrapper.NotifyBlockingOperationCompleted(FeatureID, true);
                }

                RequestDriveInfoDone(featMsg);

                // Clears the in-progress flag that RequestOneDriveInfo or
                // cbDrives_SelectionChanged set.
                Dispatcher.Invoke(new Action(() =>
                {
                    DDContextValues cxt = DataContext as DDContextValues;
                    if (cxt != null)
                    {
                        cxt.IsRequestInProgress = false;
                    }
                }));
            }
            else if (featMsg.RESP_TYPE == DDFeatMsg.eDDF2PResp_Type.eDDF2PResp_SMART_INFO)
            {
                // The usage record and the wrapper's SMART completion call both come before the
                // popup is built.
                SetFeatureUsage(eFeatureUsage.FEATURE_USAGE_SMART);
                uimWrapper.SMARTComplete();
                RequestUpdateSMARTInfoDone(featMsg);
            }
        }

        /// <summary>
        /// Dummy-mode counterpart of RequestDriveInfoDone; it receives a complete context from
        /// DummyMock instead of a single disk record.
        /// </summary>
        private void RequestDoneDummy(DDContextValues contextValues)
        {
            if (IsDriveScanning == true)
            {
                IsDriveScanning = false;
                MagLogger.LOG_INF("DriveDetails", "Update device information is completed.");
                uimWrapper.NotifyBlockingOperationCompleted(FeatureID, true);
            }

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Contxt Update
                DDContextValues cxt = DataContext as DDContextValues;

                if (cxt != null)
                {
                    // Only another list is taken, and the index after it, so the combo keeps a
                    // drive; a new list selects a drive again, which asks for its info again.
                    if (cxt.DriveInfoList != contextValues.DriveInfoList)
                    {
                        cxt.DriveInfoList = contextValues.DriveInfoList;
                        cxt.DriveIndex = contextValues.DriveIndex;
                    }

                    SetVolumeInformation();
                }
            }));
        }

        /// <summary>
        /// Dummy-mode counterpart of RequestUpdateSMARTInfoDone; it always uses the SATA layout and
        /// a fixed model name.
        /// </summary>
        private void RequestDoneDummySmart(ObservableCollection<SmartInfo> smartlist)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                MagPopupWindowBase popup = new MagPopupWindowBase(Window.GetWindow(this));
                popup.PopupTitle = "S.M.A.R.T";
                popup.PopupContent = new SMARTContentsSATA(smartlist, "DummyModel");
                popup.ShowPopup();
            }));
        }

        /// <summary>
        /// Only user-visible changes start a request, so updates to the combo made while the view
        /// is hidden do not mark a request as in progress.
        /// </summary>
        private void cbDrives_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DDContextValues cxt = this.DataContext as DDContextValues;
            if (cxt != null && IsViewOnDisplay())
            {
                cxt.IsRequestInProgress = true;
                this.NotifyDriveSelected(cbDrives.SelectedIndex);
            }
        }

        /// <summary>
        /// Set the volume information which is currently selected by the combobox and listview 
        /// </summary>
        private void SetVolumeInformation()
        {
            // Lays out the volume bars for the selected drive: no volumes shows the empty panel,
            // up to three gets proportional bars, and more than three gets a single bar with a
            // combo to pick among them.
            DDContextValues cxt = this.DataContext as DDContextValues;
            if (cxt == null) return;

            DriveInfo driveSelected = cxt.SelectedDrive;
            if (driveSelected == null) return;

            List<VolumeInfo> volumes = driveSelected.VolumeInfoList;

            if (volumes == null || volumes.Count == 0)
            {
                layoutVolumeDetailAvailable.Visibility = Visibility.Hidden;
                layoutVolumeDetailNotAvailable.Visibility = Visibility.Visible;
                layoutManyVolumes.Visibility = Visibility.Hidden;
                // The combo is unbound so that it keeps no volumes from a previous drive.
                cbVolume.ItemsSource = null;
            }
            else
            {
                layoutVolumeDetailAvailable.Visibility = Visibility.Visible;
                layoutVolumeDetailNotAvailable.Visibility = Visibility.Hidden;

                if (volumes.Count <= 3)
                {
                    layoutManyVolumes.Visibility = Visibility.Hidden;

                    // Widths are handed out from smallest to largest. A bar raised to the 40 px
                    // floor takes width from what the later bars share, and the last bar takes
                    // whatever remains.
                    volumes = volumes.OrderBy(order => order.TotalSizeBytes).ToList();
                    var totalDiskCapacity = driveSelected.VolumeTotalSizeBytes;
                    // For example, with a 1000-byte disk and volumes of 10, 290 and 700 bytes:
                    // available is 893 - 2 * 15 = 863. The first bar gets 8.63, raised to 40,
                    // leaving 823 for 990 bytes. The second gets 823 * 290 / 990 = 241.08, leaving
                    // 581.92 for 700 bytes. The third gets all 581.92. The total is 863.
                    var availableWidth = TOTAL_VOLUME_WIDTH - (volumes.Count - 1) * VOLUME_MARGIN;
                    foreach (var volume in volumes)
                    {
                        // Scales against the capacity and width still left, not the original
                        // totals, so that rounding and the floor are absorbed by the bars that
                        // come later.
                        volume.TotalSizeWidth = availableWidth * ((double)volume.TotalSizeBytes / totalDiskCapacity);
                        if (volume.TotalSizeWidth < MINIMUM_VOLUME_WIDTH) volume.TotalSizeWidth = MINIMUM_VOLUME_WIDTH;
                        volume.UsedSizeWidth = volume.TotalSizeWidth * ((double)volume.UsedSizeBytes / volume.TotalSizeBytes);

                        totalDiskCapacity -= volume.TotalSizeBytes;
                        availableWidth -= volume.TotalSizeWidth;
                    }

                    // Once widths are set, the bars are shown in VolumeID order rather than size
                    // order; VolumeInfoList shares the same objects, so it sees these widths as
                    // well.
                    volumes = volumes.OrderBy(order => order.VolumeID).ToList();

                    lbVolume.ItemsSource = volumes;
                    lbVolume.SelectedIndex = 0;
                    cbVolume.ItemsSource = null;
                    layoutVolumeDetail.DataContext = volumes[0];
                }
                else
                {
                    // With more than three volumes, each bar is finally set to the full width, so
                    // only one volume is shown at a time and cbVolume chooses which.
                    layoutManyVolumes.Visibility = Visibility.Visible;

                    var totalDiskCapacity = driveSelected.VolumeTotalSizeBytes;
                    var availableWidth = TOTAL_VOLUME_WIDTH - (volumes.Count - 1) * VOLUME_MARGIN;
                    foreach (var volume in volumes)
                    {
                        volume.TotalSizeWidth = availableWidth * ((double)volume.TotalSizeBytes / totalDiskCapacity);
                        if (volume.TotalSizeWidth < MINIMUM_VOLUME_WIDTH) volume.TotalSizeWidth = MINIMUM_VOLUME_WIDTH;
                        volume.TotalSizeWidth = TOTAL_VOLUME_WIDTH;
                        volume.UsedSizeWidth = volume.TotalSizeWidth * ((double)volume.UsedSizeBytes / volume.TotalSizeBytes);
                    }
                    // The list box shows just one volume, which starts as the first;
                    // cbVolume_SelectionChanged swaps it.
                    var dummyList = new ObservableCollection<VolumeInfo>() { volumes[0] };
                    lbVolume.ItemsSource = dummyList;
                    lbVolume.SelectedIndex = 0;
                    // This list is not sorted, so combo index i is VolumeInfoList index i, which
                    // cbVolume_SelectionChanged relies on.
                    cbVolume.ItemsSource = volumes;
                    cbVolume.SelectedIndex = 0;
                    layoutVolumeDetail.DataContext = volumes[0];
                }
            }
        }

        /// <summary>
        /// Sends the one-drive info request for device list entry arrangedIndex; with needUpdate
        /// the device is rescanned under a blocking operation that the reply closes. With an empty
        /// device list, nothing is sent.
        /// </summary>
        private void RequestOneDriveInfo(int arrangedIndex, bool needUpdate)
        {
            if (m_driveList.m_deviceList.Count == 0) return;

            if (needUpdate == true)
            {
                MagLogger.LOG_INF("DriveDetails", "Update device information is started.");
                uimWrapper.NotifyBlockingOperationStarted(FeatureID, true, ResourceManager.GetString("IDS_DISK_SCAN_MSG"));
            }

            DDMsg.DDPresMsg p = new DDMsg.DDPresMsg();
            p.DD_CMD_TYPE = DDMsg.DDPresMsg.eDDP2FCmd_Type.eDDP2FCmd_DD_REQ_UPDATE_ONE_INFO;

            // The device's own index, not the combo position, goes into the message, cut to a
            // byte.
            p.DD_DISK_INDEX = (byte)m_driveList.m_deviceList[arrangedIndex].m_index;
            p.DD_NEED_UPDATE = needUpdate;

            // Set before the push, so that a reply arriving at once still sees the scan as
            // running.
            if (needUpdate == true) IsDriveScanning = true;

            String pushMsg = JsonConvert.SerializeObject(p, Formatting.Indented);

            // In dummy mode a new DummyMock answers through RequestDoneDummy instead of the
            // wrapper.
            if (ResourceManager.UseDummy())
            {
                DummyMock dummy = new DummyMock();
                dummy.W2AMessageCallbackEvent += new DummyMock.RequestDoneCallback(RequestDoneDummy);
                dummy.PushMessageP2F("", pushMsg);
            }
            else
            {
                uimWrapper.PushMessageP2F(DDCommon.GetGUID(), pushMsg);
            }

            // Marks the view busy until the reply handler clears the flag.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                DDContextValues cxt = DataContext as DDContextValues;
                if (cxt != null)
                {
                    cxt.IsRequestInProgress = true;
                }
            }));
        }

        /// <summary>
        /// 드라이브 리스트의 각 객체에 처음 들어갈 값들을 리스트로 저장한다.
        /// </summary>
        private void SetComboBoxList()
        {
            // Builds the combo items from the scanned list in device list order, so combo index i
            // matches m_deviceList[i], and then selects the first drive. ContextIdle lets
            // higher-priority UI work run first.
            Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                DDContextValues cxt = DataContext as DDContextValues;
                if (cxt == null) return;

                ObservableCollection<DriveInfo> driveList = new ObservableCollection<DriveInfo>();
                foreach (UIMPW.UIMPW_DeviceInfo info in m_driveList.m_deviceList)
                {
                    DriveInfo item = new DriveInfo();
                    item.ModelName = info.m_mn;
                    item.SerialNumber = info.m_sn;
                    // The scan's genuine flag gives the initial auth text; FillOneDriveInfo
                    // replaces it once details arrive.
                    item.AuthResult = info.m_isQuavilorGenuine ? ResourceManager.GetString("IDS_GENUINE_PRODUCT") : ResourceManager.GetString("IDS_DD_AUTH_UNVERIFIED");
                    driveList.Add(item);
                }

                cxt.DriveInfoList = driveList;
                cxt.DriveIndex = 0;
            }));
        }

        /// <summary>
        /// Swallows every key, so the volume list cannot be moved with the keyboard.
        /// </summary>
        private void lbVolume_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Display the full character volume information listview as a tool tip
        /// </summary>
        private void lbVolume_ShowToolTip(object sender, MouseEventArgs e)
        {
            // The template is expected to have exactly three children, with the letter text at
            // child 1 and the size text at child 2; any other shape is ignored.
            Grid volume_grid = sender as Grid;
            if (volume_grid == null || VisualTreeHelper.GetChildrenCount(volume_grid) != 3) return;

            MagTextBlock volume_letter = VisualTreeHelper.GetChild(volume_grid, 1) as MagTextBlock;
            MagTextBlock volume_size = VisualTreeHelper.GetChild(volume_grid, 2) as MagTextBlock;
            if (volume_letter == null || volume_size == null) return;

            // A tooltip is shown only when one of the texts needs it; if ShowToolTip reports
            // failure, a fresh tooltip is created and tried once more.
            if (volume_letter.IsToolTipRequired == true || volume_size.IsToolTipRequired)
            {
                this.toolTip = new MagVolumeToolTip(this, volume_grid);
                if (this.toolTip.ShowToolTip(volume_letter.Text, volume_size.Text) == false)
                {
                    this.toolTip = new MagVolumeToolTip(this, volume_grid);
                    this.toolTip.ShowToolTip(volume_letter.Text, volume_size.Text);
                }
            }
        }

        /**
         * @brief Hides Volume information tooltip
         */
        private void lbVolume_HideToolTip(object sender, MouseEventArgs e)
        {
            if (this.toolTip != null && !this.toolTip.IsHidden)
            {
                this.toolTip.HideToolTip();
            }
        }

        /// <summary>
        /// Shows the clicked volume in the detail panel; a cleared selection leaves the panel
        /// unchanged.
        /// </summary>
        private void lbVolume_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VolumeInfo selected = lbVolume.SelectedItem as VolumeInfo;
            if (selected == null) return;

            layoutVolumeDetail.DataContext = selected;
        }

        /// <summary>
        /// Replaces the single bar with the volume chosen in the combo; this needs combo order to
        /// match VolumeInfoList, which only the many-volumes layout keeps.
        /// </summary>
        private void cbVolume_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DriveInfo driveSelected = cbDrives.SelectedItem as DriveInfo;
            if (driveSelected == null) return;

            if (cbVolume.SelectedIndex >= 0)
            {
                lbVolume.ItemsSource = new ObservableCollection<VolumeInfo>() { driveSelected.VolumeInfoList[cbVolume.SelectedIndex] };
                lbVolume.SelectedIndex = 0;
            }
        }

        private void btnSMART_Click(object sender, RoutedEventArgs e)
        {
            MagLogger.LOG_INF("DriveDetails", "SMART button clicked");
            DDMsg.DDPresMsg p = new DDMsg.DDPresMsg();
            p.DD_CMD_TYPE = DDMsg.DDPresMsg.eDDP2FCmd_Type.eDDP2FCmd_DD_REQ_SMART_INFO;

            // The combo index is used directly as the device list index, following the order
            // SetComboBoxList built.
            p.DD_DISK_INDEX = (byte)m_driveList.m_deviceList[cbDrives.SelectedIndex].m_index;

            String pushMsg = JsonConvert.SerializeObject(p, Newtonsoft.Json.Formatting.Indented);

            if (ResourceManager.UseDummy() == false)
            {
                uimWrapper.PushMessageP2F(DDCommon.GetGUID(), pushMsg);
            }
            else
            {
                // In dummy mode DummyMock answers through RequestDoneDummySmart.
                DummyMock dummy = new DummyMock();
                dummy.W2AMessageSmartCallbackEvent += new DummyMock.RequestDoneSMARTCallback(RequestDoneDummySmart);
                dummy.PushMessageP2F("", pushMsg);
            }
        }

        private void btnFWU_Click(object sender, RoutedEventArgs e)
        {
            // A PSSD drive, recognized by its alert text, opens a web page through the shell;
            // every other drive goes to the update view.
            if (e.OriginalSource is Button)
            {
                DriveInfo one = (e.OriginalSource as Button).DataContext as DriveInfo;
                if (one != null && one.FirmwareAlert == ResourceManager.GetString("IDS_PSSD_SW_INSTALL_GUIDE"))
                {
                    System.Diagnostics.Process.Start(new ProcessStartInfo("https://www.vendor.example/ssd/") { UseShellExecute = true });
                }
                else
                {
                    ShowUpdateView();
                }
            }
        }

        /// <summary>
        /// Keeps the temperature color in step with the gauge's rotation by choosing a cached
        /// gradient color from the angle.
        /// </summary>
        private void RotateTransform_Changed(object sender, EventArgs e)
        {
            DDContextValues cxt = this.DataContext as DDContextValues;
            if (cxt == null || cxt.SelectedDrive == null) return;

            RotateTransform transform = sender as RotateTransform;
            if (transform == null) return;

            if (gradients == null)
            {
                gradients = MakeGradients();
            }

            // The angle is truncated to whole degrees before the multiplication by 10, so the
            // index steps by 10. For example, 178 gives 0 (left end of the gradient), 0 gives
            // 1780, and -178 gives 3560; the range -178 to 178 stays within 0..3599.
            int colorIndex = (int)(356 - (transform.Angle + 178)) * 10;
            // An angle above 178 gives a negative index, which is wrapped from the end of the
            // cache by adding its length.
            if (colorIndex < 0) colorIndex = gradients.Length + colorIndex;

            cxt.SelectedDrive.TemperatureColor = new SolidColorBrush(gradients[colorIndex]);
        }

        /// <summary>
        /// Caches 3600 temperature colors rendered from the gradient.
        /// </summary>
        private Color[] MakeGradients()
        {
            LinearGradientBrush gradient = new LinearGradientBrush();
            gradient.GradientStops = new GradientStopCollection()
            {
                new GradientStop((Color)ColorConverter.ConvertFromString("#E4F9FF"), 1.0),
                new GradientStop((Color)ColorConverter.ConvertFromString("#2C9AFB"), 0.74),
                new GradientStop((Color)ColorConverter.ConvertFromString("#4F4CE6"), 0.42),
                new GradientStop((Color)ColorConverter.ConvertFromString("#E7355F"), 0.06)
            };
            gradient.StartPoint = new Point(0, 0);
            gradient.EndPoint = new Point(1, 0);

            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            int length = 360 * 10;
            drawingContext.DrawRectangle(gradient, null, new System.Windows.Rect(0, 0, length, 1));
            drawingContext.Close();
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap(length, 1, 96, 96, PixelFormats.Pbgra32);
            renderBitmap.Render(drawingVisual);

            uint[] pixels = new uint[length];
            // The stride is length * 4 because each Pbgra32 pixel takes 4 bytes.
            renderBitmap.CopyPixels(new Int32Rect(0, 0, length, 1), pixels, length * 4, 0);

            Color[] colors = new Color[length];
            for (int i = 0; i < pixels.Length; i++)
            {
                // A Pbgra32 pixel read as a little-endian uint gives bytes B, G, R, A, hence the
                // reversed order; the stops are opaque, so premultiplication leaves them
                // unchanged.
                byte[] bs = BitConverter.GetBytes(pixels[i]);
                colors[i] = Color.FromArgb(bs[3], bs[2], bs[1], bs[0]);
            }

            return colors;
        }

        /// <summary>
        /// Swallows every key, so the drive cannot be changed with the keyboard.
        /// </summary>
        private void cbDrives_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Swallows every key that reaches the view's root.
        /// </summary>
        private void _this_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Set the blocking state of the view.
        /// When the view is blocked, the user cannot click or set the focus of the UI component in the view.
        /// </summary>
        private void SetBlockingState(bool state)
        {
            // Background priority lets pending UI work run before the flag changes.
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                var userContext = DataContext as DDContextValues;
                if (userContext != null)
                {
                    userContext.IsBlockingOperation = state;
                }
            }));
        }

        /// <summary>
        /// Called when the blocking operation is posted. (when BlockingNotice is received)
        /// </summary>
        /// <param name="featId">The feature id that the Blocking Operation was occurred.</param>
        public void BlockingOperationStartedNotice(uint featId)
        {
            SetBlockingState(true);

            // For a blocking operation started by this view, the SMART button keeps its state;
            // only one from another feature disables it.
            if (featId != FeatureID) // if the blocking action is from other user control
            {
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    btnSMART.IsEnabled = false;
                }));
            }
        }

        /// <summary>
        /// Called when the blocking operation is completed. (when UnBlockingNotice is received)
        /// </summary>
        /// <param name="featId">The feature id that the Blocking Operation was occurred.</param>
        public void BlockingOperationCompletedNotice(uint featId)
        {
            SetBlockingState(false);

            // Re-enables the SMART button only for operations from other features, which are the
            // only ones that disabled it.
            if (featId != FeatureID) // if the blocking action is from other user control
            {
                this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    btnSMART.IsEnabled = true;
                }));
            } 
        }

        /// <summary>
        /// Selects arrangedIndex and, when it is in range and the view is shown, requests that
        /// drive's info, rescanning only when no blocking operation is running.
        /// </summary>
        public void DriveSelectedNotice(int arrangedIndex)
        {
            this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                DDContextValues cxt = DataContext as DDContextValues;
                if (cxt == null || arrangedIndex < 0) return;

                cxt.DriveIndex = arrangedIndex;
                if (cxt.DriveIndex < cxt.DriveInfoList.Count)
                {
                    bool needUpdate = true;
                    if (IsViewOnDisplay())
                    {
                        if (cxt.IsBlockingOperation == true) needUpdate = false;
                        
                        RequestOneDriveInfo(cxt.DriveIndex, needUpdate);
                    }
                }
            }));
        }

        /// <summary>
        /// Stores the scanned list before anything can index it. Dummy mode asks for drive 0
        /// directly and lets RequestDoneDummy supply the combo list, while real mode builds the
        /// combo list first.
        /// </summary>
        public void DriveListScanNotice(UIMPW.UIMPW_DeviceAndFeatInfo drivelist)
        {
            m_driveList = drivelist;

            //SSD 목록 리스트에 추가
            if (ResourceManager.UseDummy())
            {
                RequestOneDriveInfo(0, true);
            }
            else
            {
                SetComboBoxList();
            }
        }

        /// <summary>
        /// Called when the view is expanded from the closed stage by the side menu. 
        /// </summary>
        /// <param name="alreadyFullScanned">
        /// If hardware information is not rescanned(for example, 'the fast launch'), it is true.
        /// </param>
        public void ShowView(bool alreadyFullScanned)
        {
            // Requests the current drive on every entry, rescanning only when no blocking
            // operation is running; alreadyFullScanned is only logged.
            ShowViewAnim(layout);

            //Drive Details UI 변경
            DDContextValues cxt = this.DataContext as DDContextValues;
            if (cxt == null) return;

            MagLogger.LOG_INF("DriveDetails", "Enter Drive Details screen " + cxt.IsBlockingOperation.ToString() + " " + alreadyFullScanned.ToString());

            bool needUpdate = true;
            if (cxt.IsBlockingOperation == true) needUpdate = false;
            RequestOneDriveInfo(cxt.DriveIndex, needUpdate);
        }

        /// <summary>
        /// Called when the view is closed to the return-stage from the expanded stage by the side menu. 
        /// </summary>
        public void HideView()
        {
            HideViewAnim(layout);
        }

        /// <summary>
        /// Called after the blocking toast is closed.
        /// </summary>
        public void BlockingOperationToastClosed()
        {
            // nothing to do
        }
    }
}
