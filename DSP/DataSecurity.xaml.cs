/*
 * The data security page: the encrypted drive (eDrive) state of the chosen drive, shown and
 * switched through DSControl. Choosing a drive asks for its status; the status reply is kept as the
 * drive's State and drawn; a switch reply asks for the status again.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using CLI;
using MagRes;
using Newtonsoft.Json;

namespace DSP
{
    public partial class DataSecurity : MagUserControlBase, IMagCommon
    {
        private readonly UIMPW uimWrapper = UIMPW.Instance;
        private readonly DSControl dsControl = new DSControl();
        /// <summary>
        /// Bound as the combo box's items in the constructor, so refilling this collection
        /// refreshes the list without resetting ItemsSource.
        /// </summary>
        private readonly ObservableCollection<DriveInfo> drives = new ObservableCollection<DriveInfo>();

        public DataSecurity()
        {
            InitializeComponent();
            txtTitle.Text = ResourceManager.GetString("IDS_DS");
            txtSelectDrive.Text = ResourceManager.GetString("IDS_SELECT_DRIVE");
            txtFWRNotSupport.Text = ResourceManager.GetString("IDS_DD_FW_UPDATE_REQ");
            cbDrives.ItemsSource = drives;
            // Hands the layout to DSControl before any status reply can be drawn through
            // UpdateDiskDSInfo.
            dsControl.SetDSLayout(layout);
        }

        public void RegisterCallback()
        {
            uimWrapper.RegisterMessageCallbackFunc(DSMsg.DSCommon.GetGUID(), RequestDone);
        }

        /// <summary>
        /// Sends nothing when no drive is selected, for example while the list is still empty. The
        /// request carries the drive's Index from the scan notice, not its position in the combo
        /// box.
        /// </summary>
        private void RequestStatus()
        {
            DriveInfo drive = cbDrives.SelectedItem as DriveInfo;
            if (drive == null) return;

            DSMsg.DSPresMsg msg = new DSMsg.DSPresMsg();
            msg.DS_CMD_TYPE = DSMsg.DSPresMsg.eDSP2FCmd_Type.eDSP2FCmd_REQ_STATUS;
            msg.DS_DISK_INFO = new DSMsg.DSPresMsg.DATA_SECURITY_DEV_INFO { DS_DEVINDEX = drive.Index };
            uimWrapper.PushMessageP2F(DSMsg.DSCommon.GetGUID(), JsonConvert.SerializeObject(msg, Formatting.Indented));
        }

        /// <summary>
        /// Deserializes on the calling thread, then moves to the UI thread through
        /// Dispatcher.Invoke, which waits until the work is done. A SET_EDRIVE reply is answered
        /// with a new status request instead of being drawn. Any other reply is stored on whichever
        /// drive is selected at that moment, because the reply is not matched to a disk index here.
        /// </summary>
        private void RequestDone(string guid, string message)
        {
            DSMsg.DSFeatMsg featMsg = JsonConvert.DeserializeObject<DSMsg.DSFeatMsg>(message);
            Dispatcher.Invoke(new Action(() =>
            {
                if (featMsg.RESP_TYPE == DSMsg.DSFeatMsg.eDSF2PResp_Type.eDSF2PResp_SET_EDRIVE)
                {
                    RequestStatus();
                }
                else if (cbDrives.SelectedItem is DriveInfo drive)
                {
                    drive.State = featMsg.DS_RESULT;
                    dsControl.UpdateDiskDSInfo(drive);
                }
            }));
        }

        /// <summary>
        /// While the page is hidden, selection changes from DriveListScanNotice or
        /// DriveSelectedNotice send nothing, and ShowView asks for the status instead. A
        /// SelectedIndex of -1, as after drives.Clear, is skipped.
        /// </summary>
        private void cbDrives_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsViewOnDisplay() && cbDrives.SelectedIndex >= 0)
            {
                NotifyDriveSelected(cbDrives.SelectedIndex);
                RequestStatus();
            }
        }

        private void btnEncEnable_Click(object sender, RoutedEventArgs e)
        {
            dsControl.RequestEDriveStateChange(uimWrapper);
        }

        public void BlockingOperationStartedNotice(uint featId)
        {
        }

        public void BlockingOperationCompletedNotice(uint featId)
        {
        }

        /// <summary>
        /// Setting a new index raises cbDrives_SelectionChanged, which, while the page is shown,
        /// notifies the selection and requests that drive's status.
        /// </summary>
        public void DriveSelectedNotice(int arrangedIndex)
        {
            Dispatcher.Invoke(new Action(() => cbDrives.SelectedIndex = arrangedIndex));
        }

        public void DriveListScanNotice(UIMPW.UIMPW_DeviceAndFeatInfo drivelist)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                drives.Clear();
                // Each device's m_index becomes the Index that RequestStatus sends.
                foreach (UIMPW.UIMPW_DeviceInfo device in drivelist.m_deviceList)
                {
                    drives.Add(new DriveInfo { Index = device.m_index, ModelName = device.m_mn });
                }
                cbDrives.SelectedIndex = 0;
            }));
        }

        /// <summary>
        /// alreadyFullScanned is not used. The status is requested on every show, which covers
        /// selections made while the page was hidden.
        /// </summary>
        public void ShowView(bool alreadyFullScanned)
        {
            ShowViewAnim(layout);
            RequestStatus();
        }

        public void HideView()
        {
            HideViewAnim(layout);
        }

        public void BlockingOperationToastClosed()
        {
        }
    }
}
