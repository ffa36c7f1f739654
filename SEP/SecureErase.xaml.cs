/*
 * Runs the bootable-USB screen: choosing a drive asks the background service for that drive's USB
 * volumes, and RequestDone receives the JSON replies, which may arrive off the UI thread, so each
 * branch marshals its work through the Dispatcher before touching controls or the SEContext. The
 * SEContext in DataContext is the shared state, and each DriveInfo also keeps its own UsbInfoList,
 * SelUsbProgIndex, UsbProgress and IsUsbProgressRunning so a drive's job can be restored after
 * switching away. Results for a drive that is not on screen are saved as a pending toast, which
 * checkOnPendingToast shows when the view is shown again. RegisterCallback must run before any
 * reply can arrive.
 */
using CLI;
using MagRes;
using Newtonsoft.Json;
using static SEP.SEMsg;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SEP
{
    /// <summary>
    /// This class is a controller for xaml called SecureErase.xaml
    /// </summary>
    public partial class SecureErase : MagUserControlBase, IMagCommon
    {
        /// <summary>
        /// Shared wrapper instance, used to register for service replies and to report
        /// blocking-operation completion for this feature.
        /// </summary>
        UIMPW uimWrapper = UIMPW.Instance;
        /// <summary>
        /// Holds the popup for a pending result so that drive changes and HideView can close it;
        /// checkOnPendingToast creates a new one only when none is open.
        /// </summary>
        MagToastPopup toast = null;
        /// <summary>
        /// Builds outgoing requests and supplies the error-to-result table that the error branch of
        /// RequestDone uses.
        /// </summary>
        SEControl seCtrl = new SEControl();
        /// <summary>
        /// True while another feature runs a blocking operation; while it is set, a fresh USB list
        /// leaves the USB combo and start button disabled.
        /// </summary>
        bool isBlockingOperationRunning = false;

        /// <summary>
        /// ShowMessage writes these fields when a result belongs to a drive that is not selected,
        /// and checkOnPendingToast reads them. pendingToastIndex is a position in DriveInfoList
        /// that is compared against DriveIndex; -1 means nothing has been recorded.
        /// </summary>
        bool isPendingToastToShow = false;
        int curOprRunningDriveIndex = -1;
        int pendingToastIndex = -1;
        string pendingToastMsg = null;
        eToastType pendingToastType;

        /// <summary>
        /// InitializeComponent must run first because InitializeSEControl writes to the named
        /// elements it creates.
        /// </summary>
        public SecureErase()
        {
            InitializeComponent();
            InitializeSEControl();

            // for init selection, therefore trigger selection changed to call request
            this.DataContext = new SEContext() { DriveIndex = 0 };
        }

        /// <summary>
        /// Routes service messages tagged with this feature's GUID to RequestDone; no reply is
        /// handled until this has run.
        /// </summary>
        public void RegisterCallback()
        {
            uimWrapper.RegisterMessageCallbackFunc(SECommon.GetGUID(), new UIMPW.W2AMessageCallbackDelegate(RequestDone));
        }

        /// <summary>
        /// Loads the fixed labels from resources; the button's Tag always mirrors its Content.
        /// </summary>
        private void InitializeSEControl()
        {
            //  Security Erase
            txtTitle.Text = ResourceManager.GetString("IDS_SE");
            // For protecting your valuable data, Security Erase feature provides a function to delete all the data in Quavilor SSDs up to an acceptable level. 
            txtDesc1.Text = ResourceManager.GetString("IDS_SE_DESCP_LINE1");
            // After erasing the data, Secure Erase can protect stored data from aggressors who try to recover the erased data illegally.
            txtDesc2.Text = ResourceManager.GetString("IDS_SE_DESCP_LINE2");

            txtSelectDrive.Text = ResourceManager.GetString("IDS_SELECT_DRIVE");

            txtCreateUSBTitle.Text = ResourceManager.GetString("IDS_CREATE_BOOTABLE_USB");
            txtCreateUSBDesc.Text = ResourceManager.GetString("IDS_SE_PSERFORM_SE_MUST_CREATE_USB_BOOT");

            txtWarning1.Text = ResourceManager.GetString("IDS_SE_ALL_DATA_WILL_BE_DELETED");
            txtWarning2.Text = ResourceManager.GetString("IDS_SE_NEVER_DISCONNECTED_USB_DRIVE");

            txtSelectUsb.Text = ResourceManager.GetString("IDS_SE_SELECT_USB");

            btnCreateUsb.Content = ResourceManager.GetString("IDS_START");
            btnCreateUsb.Tag = ResourceManager.GetString("IDS_START");
        }

        /// <summary>
        /// Handles every service reply. An empty message means the feature failed to load;
        /// otherwise the JSON is parsed and RESP_TYPE picks one branch, and a type that matches no
        /// branch is ignored.
        /// </summary>
        void RequestDone(string guid, string message)
        {
            if (String.IsNullOrEmpty(message) == true)
            {
                // Completion is reported with the silent type, and the popup goes through a
                // synchronous Invoke, so this returns only after ShowPopup has been called.
                uimWrapper.NotifyBlockingOperationCompleted(this.FeatureID, true, "", UIMPW.eBlockingCompletionType.eBlockingCompletionType_Unknown);
                // Failed to initialize
                MagLogger.LOG_ERR("SecureErase", "Secure Erase feature is not loaded correctly.");
                this.Dispatcher.Invoke(DispatcherPriority.Render,
                    new Action(() =>
                    {
                        MagPopup popup = new MagPopup(this, MagPopup.LayoutType.OneTextOneButton)
                        {
                            PopupTitle = ResourceManager.GetString("IDS_QUAVILOR_MAGICIAN"),
                            PopupMessage = ResourceManager.GetString("IDS_FAILED_TO_INITIALIZE")
                        };
                        popup.ShowPopup();
                    })
                );
                return;
            }

            SEFeatMsg featMsg = JsonConvert.DeserializeObject<SEFeatMsg>(message);

            // Rebuilds the USB list for the reported disk. For example, with drives on disks 0 and
            // 2 and a DISK_INDEX of 2, the first entry is skipped and only the second entry's own
            // list is replaced, while context.UsbInfoList receives the same volumes for display.
            if (featMsg.RESP_TYPE == SEFeatMsg.eSEF2PResp_Type.eSEF2PResp_USBINFO)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SEContext context = DataContext as SEContext;
                    if (context == null) return;

                    // Clearing the list first and setting UsbIndex to -1 keeps a stale volume from
                    // staying selected; SelectedUsb returns null until a new index is set.
                    context.UsbInfoList.Clear();
                    context.UsbIndex = -1;
                    foreach(var entry in context.DriveInfoList)
                    {
                        if (entry != null)
                        {
                            if (entry.PhyDiskNumber != featMsg.DISK_INDEX) continue;
                            // Drives on other disks keep their saved lists, which the selection
                            // handler uses to restore a running job.
                            entry.UsbInfoList.Clear();
                        }

                        // A missing or empty USB_LIST leaves UsbIndex at -1 and disables both the
                        // combo and the start button.
                        if (featMsg.USB_LIST != null && featMsg.USB_LIST.Count > 0)
                        {
                            foreach (SEFeatMsg.USB_INFO usb in featMsg.USB_LIST)
                            {
                                UsbInfo info = new UsbInfo();
                                info.VolumeName = Util.GetUTF8StringFromBytes(usb.USB_INFO_VOLUME);
                                info.VolumeLetter = Util.GetUTF8StringFromBytes(usb.USB_INFO_DRIVE);
                                info.PhyNumber = usb.USB_INFO_PHY_NUM;

                                context.UsbInfoList.Add(info);
                                // USB info is stored on each drive as well
                                if (entry != null)
                                {
                                    entry.UsbInfoList.Add(info);
                                }
                            }

                            // Setting the combo index also raises
                            // cmboUsbSelection_SelectionChanged, which writes the same index back
                            // into UsbIndex.
                            context.UsbIndex = 0;
                            cbUsbList.SelectedIndex = 0;
                            
                            if (isBlockingOperationRunning)
                            {
                                EnableUSBListCombo(false);
                            }
                            else
                            {
                                EnableUSBListCombo(true);
                            }
                        }
                        else
                        {
                            EnableUSBListCombo(false);
                        }
                    }
                }));
            }
            // eSEF2PResp_SUCCESS
            else if (featMsg.RESP_TYPE == SEFeatMsg.eSEF2PResp_Type.eSEF2PResp_SUCCESS)
            {
                // Completion is reported to the wrapper before the UI update; after that, every
                // drive with the reported disk number is marked stopped at 100 percent.
                MagLogger.LOG_INF("SecureErase", "Secure Erase is completed.");

                // "{Feature} has been completed."
                var message1 = String.Format(ResourceManager.GetString("IDS_POPUP_COMPLETE"), ResourceManager.GetString("IDS_SE"));
                uimWrapper.NotifyBlockingOperationCompleted(this.FeatureID, false, message1, UIMPW.eBlockingCompletionType.eBlockingCompletionType_Success);

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SEContext context = DataContext as SEContext;
                    foreach (var entry in context.DriveInfoList)
                    {
                        if (entry != null && entry.PhyDiskNumber == featMsg.DISK_INDEX)
                        {
                            entry.IsUsbProgressRunning = false;
                            entry.UsbProgress = 100;
                            // UpdateProgress moves the bar only if this drive and its
                            // SelUsbProgIndex are what is on screen; otherwise it resets the bar
                            // to 0.
                            this.UpdateProgress(entry, entry.SelUsbProgIndex, entry.UsbProgress);
                            // ShowMessage either shows a toast now or stores a pending one,
                            // depending on whether the drive it resolves is the selected one.
                            this.ShowMessage((Byte)entry.PhyDiskNumber, eSE_RESULT.eSE_RESULT_COMPLETE);
                            if (entry == context.SelectedDrive)
                            {
                                this.EnableUsbLayoutControls(!isBlockingOperationRunning);
                            }
                        }
                    }
                }));
            }
            else if (featMsg.RESP_TYPE == SEFeatMsg.eSEF2PResp_Type.eSEF2PResp_PROGRESS)
            {
                // Progress is saved on the drive entry as well as drawn, so the selection handler
                // can put the bar back at this value when the drive is selected again.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SEContext context = DataContext as SEContext;
                    foreach (var entry in context.DriveInfoList)
                    {
                        if (entry != null && entry.PhyDiskNumber == featMsg.DISK_INDEX)
                        {
                            entry.UsbProgress = featMsg.PROGRESS;
                            this.UpdateProgress(entry, entry.SelUsbProgIndex, featMsg.PROGRESS);
                        }
                    }
                }));
            }
            // eSEF2PResp_ERROR
            else if (featMsg.RESP_TYPE == SEFeatMsg.eSEF2PResp_Type.eSEF2PResp_ERROR)
            {
                // The error code is translated through seCtrl.ErrMsgMap; a code missing from that
                // table shows no message, but completion is still reported.
                SEFeatMsg.eSEF2PErr_Type err = featMsg.ERR_TYPE;

                MagLogger.LOG_INF("SecureErase", "Secure Erase is failed.");

                var message1 = String.Format(ResourceManager.GetString("IDS_POPUP_ERROR"), ResourceManager.GetString("IDS_SE"));
                uimWrapper.NotifyBlockingOperationCompleted(this.FeatureID, false, message1, UIMPW.eBlockingCompletionType.eBlockingCompletionType_Error);

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SEContext context = DataContext as SEContext;
                    foreach (var entry in context.DriveInfoList)
                    {
                        if (entry.PhyDiskNumber == featMsg.DISK_INDEX)
                        {
                            entry.IsUsbProgressRunning = false;
                            if (entry == context.SelectedDrive)
                            {
                                this.EnableUsbLayoutControls(!isBlockingOperationRunning);
                            }
                            foreach (KeyValuePair<SEFeatMsg.eSEF2PErr_Type, eSE_RESULT> kvp in seCtrl.ErrMsgMap)
                            {
                                if (kvp.Key == err)
                                {
                                    this.ShowMessage((Byte)entry.PhyDiskNumber, kvp.Value);
                                    break;
                                }
                            }
                            // Only the first drive with the reported disk number is handled.
                            break;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Outside dummy mode this only sends a request, and the list arrives later through the
        /// USB-info branch of RequestDone. In dummy mode DummyMock delivers a fixed context to
        /// RequestDoneDummy, queued on this control's dispatcher because the handler's target is
        /// this control.
        /// </summary>
        private void RequestUSBInfo()
        {
            if (ResourceManager.UseDummy() == false)
            {
                SEContext context = this.DataContext as SEContext;
                seCtrl.CreateGetUSBInfoRequest(context);
            }
            else
            {
                // Dummy Mock
                DummyMock dummyMock = new DummyMock();
                dummyMock.W2AMessageCallbackEvent += new DummyMock.RequestDoneCallback(RequestDoneDummy);
                dummyMock.PushMessageP2F("", "");
            }
        }

        /// <summary>
        /// Replaces the lists wholesale instead of copying items; the setters raise
        /// PropertyChanged, so both combos rebind to the new collections. The drive list is
        /// replaced only when it is another one, since a new drive list selects a drive again,
        /// which asks for the USB list again.
        /// </summary>
        void RequestDoneDummy(SEContext contextValues)
        {
            SEContext context = this.DataContext as SEContext;
            if (context != null) 
            {
                if (context.DriveInfoList != contextValues.DriveInfoList)
                {
                    context.DriveInfoList = contextValues.DriveInfoList;
                    context.DriveIndex = contextValues.DriveIndex;
                }
                context.UsbInfoList = contextValues.UsbInfoList;
                context.UsbIndex = contextValues.UsbIndex;
            }
        }

        /// <summary>
        /// Switches the button label between Start and Stop; the button and the USB combo are
        /// enabled exactly when isEnable is true.
        /// </summary>
        void EnableUsbLayoutControls(bool isEnable)
        {
            if (isEnable)
            {
                btnCreateUsb.Content = ResourceManager.GetString("IDS_START");
                btnCreateUsb.Tag = ResourceManager.GetString("IDS_START");
            }
            else
            {
                btnCreateUsb.Content = ResourceManager.GetString("IDS_STOP");
                btnCreateUsb.Tag = ResourceManager.GetString("IDS_STOP");
            }

            btnCreateUsb.IsEnabled = isEnable;

            EnableUSBListCombo(isEnable);
        }

        /// <summary>
        /// The combo and the start button are always toggled together, so disabling the combo also
        /// disables the start button.
        /// </summary>
        void EnableUSBListCombo(bool isEnable)
        {
            cbUsbList.IsEnabled = isEnable;
            btnCreateUsb.IsEnabled = isEnable;
        }

        /// <summary>
        /// Runs on every drive combo change, including changes made in code by checkOnPendingToast.
        /// DriveIndex is updated only while the view is displayed; otherwise the USB request uses
        /// the index already set by DriveSelectedNotice or DriveListScanNotice.
        /// </summary>
        private void cmboDiskSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SEContext context = this.DataContext as SEContext;
            if (cbDrives.SelectedIndex >= 0)
            {
                // Close toast for unsupported drive.
                if (toast != null && toast.IsClosed == false)
                {
                    toast.Close();
                }

                // notify drive selection
                if (this.IsViewOnDisplay())
                {
                    context.DriveIndex = cbDrives.SelectedIndex;
                    this.NotifyDriveSelected(cbDrives.SelectedIndex);
                }
                
                // request usb info
                if (context.DriveInfoList != null && context.DriveIndex < context.DriveInfoList.Count)
                {
                    if (context.DriveInfoList[context.DriveIndex].IsFeatSupported)
                    {
                        this.ShowUsbLayout();

                        // Check secure erase is running for the selected drive.
                        if (context.DriveInfoList[context.DriveIndex].UsbInfoList.Count > 0 &&
                            context.DriveInfoList[context.DriveIndex].IsUsbProgressRunning)
                        {
                            // When a drive has a running job and saved volumes, its saved list,
                            // selection and progress are restored with the controls locked,
                            // instead of a fresh request that would clear them. Items are copied
                            // into the existing collection, so the USB combo stays bound to the
                            // same instance.
                            context.UsbInfoList.Clear();
                            context.UsbIndex = -1;

                            foreach (var entry in context.DriveInfoList[context.DriveIndex].UsbInfoList)
                            {
                                context.UsbInfoList.Add(entry);
                            }
                            
                            context.UsbIndex = context.DriveInfoList[context.DriveIndex].SelUsbProgIndex;
                            this.progressUsb.Progress = context.DriveInfoList[context.DriveIndex].UsbProgress;

                            this.EnableUsbLayoutControls(false);
                            cbUsbList.SelectedIndex = context.DriveInfoList[context.DriveIndex].SelUsbProgIndex;
                        }
                        else
                        {
                            // UsbIndex stays -1 until the USB-info reply selects the first volume.
                            btnCreateUsb.Content = ResourceManager.GetString("IDS_START");
                            btnCreateUsb.Tag = ResourceManager.GetString("IDS_START");
                            context.UsbIndex = -1;
                            this.RequestUSBInfo();
                        }
                    }
                    else
                    {
                        this.ShowNoSupportLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Starts making the bootable USB stick from the chosen USB stick for the chosen drive; the
        /// drive's controls stay locked until the result comes back.
        /// </summary>
        private void btnCreateUsb_BootableUSB(object sender, RoutedEventArgs e)
        {
            SEContext context = this.DataContext as SEContext;
            if (context.SelectedDrive == null || context.SelectedUsb == null) return;

            MagLogger.LOG_INF("SecureErase", "Making the bootable USB is started.");
            uimWrapper.NotifyBlockingOperationStarted(this.FeatureID, false, ResourceManager.GetString("IDS_CREATE_BOOTABLE_USB"));

            context.SelectedDrive.SelUsbProgIndex = context.UsbIndex;
            context.SelectedDrive.UsbProgress = 0;
            this.EnableUsbLayoutControls(false);
            seCtrl.CreateUsbBootableRequest(context);
        }

        /// <summary>
        /// A negative index, which appears when the list is cleared, is ignored so UsbIndex keeps
        /// its value here.
        /// </summary>
        private void cmboUsbSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SEContext context = this.DataContext as SEContext;
            if (cbUsbList.SelectedIndex >= 0)
            {
                context.UsbIndex = cbUsbList.SelectedIndex;
            }
        }

        /// <summary>
        /// Shows progress only when drive is the selected drive and usbIndex is the selected USB.
        /// For example, progress for SelUsbProgIndex 1 while volume 0 is selected sets the bar to 0.
        /// </summary>
        private void UpdateProgress(DriveInfo drive, int usbIndex, int progress)
        {
            SEContext context = this.DataContext as SEContext;
            if (drive == context.SelectedDrive && context.UsbIndex == usbIndex)
            {
                progressUsb.Progress = progress;
            }
            else
            {
                progressUsb.Progress = 0;
            }
        }
        
        /// <summary>
        /// Finds the list position of the drive whose PhyDiskNumber equals diskIndex. When no drive
        /// matches, FirstOrDefault yields null and the comparison normally fails, so the result is
        /// stored as pending.
        /// </summary>
        private void ShowMessage(Byte diskIndex, eSE_RESULT res)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                MagLogger.LOG_INF("SecureErase", "[SE] result=" + res.ToString() + " feature id=" + FeatureID);
                SEContext contextSelect = this.DataContext as SEContext;

                if (cbDrives.SelectedIndex != 
                       contextSelect.DriveInfoList.IndexOf(contextSelect.DriveInfoList.
                           FirstOrDefault(driveInfo => driveInfo.PhyDiskNumber == diskIndex)))
                {
                    MagLogger.LOG_INF("SecureErase", "Pending Toast - cbDrives.SelectedIndex: " + cbDrives.SelectedIndex);

                    // Only one pending toast is kept: a later result for another unselected drive
                    // replaces the earlier one, and the stored type is always a warning.
                    isPendingToastToShow = true;
                    pendingToastIndex = contextSelect.DriveInfoList.IndexOf(contextSelect.DriveInfoList.FirstOrDefault(driveInfo => driveInfo.PhyDiskNumber == diskIndex));
                    pendingToastMsg = ResourceManager.GetString(ResourceManager.DicResMsgMap[(int)res]);
                    pendingToastType = eToastType.Warning;
                }
                else
                {
                    Window wnd = Application.Current.MainWindow;
                    // When the drive is on screen, completion is shown as an OK toast with a
                    // leading string, and any other result as a warning toast. DicResMsgMap turns
                    // the result's numeric value into a resource key.
                    if (res == eSE_RESULT.eSE_RESULT_COMPLETE)
                    {
                        var toast = new MagToast(wnd, $"{ResourceManager.GetString("IDS_FEATURE_UPGRADE")} {ResourceManager.GetString(ResourceManager.DicResMsgMap[(int)res])}", eToastType.Success);
                        toast.Show();
                    }
                    else
                    {
                        MagLogger.LOG_INF("SecureErase", $"[SE] SEResult : {res.ToString()}");
                        var toast = new MagToast(wnd, ResourceManager.GetString(ResourceManager.DicResMsgMap[(int)res]), eToastType.Warning);
                        toast.Show();
                    }
                }
            }));
        }

        /// <summary>
        /// Resets the bar to 0 and the default state, so a caller that restores a running job must
        /// set Progress after calling this.
        /// </summary>
        void ShowUsbLayout()
        {
            layoutCreateUSB.Visibility = Visibility.Visible;
            bgCreateUSB.Visibility = Visibility.Visible;
            layoutNotSupport.Visibility = Visibility.Collapsed;
            progressUsb.State = eProgressState.Default;
            progressUsb.Progress = 0;
        }

        /// <summary>
        /// Swaps the USB section for the not-supported message; both layouts sit in the same grid
        /// row.
        /// </summary>
        void ShowNoSupportLayout()
        {
            layoutCreateUSB.Visibility = Visibility.Collapsed;
            bgCreateUSB.Visibility = Visibility.Collapsed;
            layoutNotSupport.Visibility = Visibility.Visible;
            titleNotSupportLayout.Text = ResourceManager.GetString("IDS_NOT_SUPPORTED_SSD");
        }

        /// <summary>
        /// Swallows every key, so the drive selection cannot be changed from the keyboard.
        /// </summary>
        private void cbDrives_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

       /// <summary>
       /// PreviewKeyDown tunnels down from the root, so handling it here keeps all key presses from
       /// reaching the child controls.
       /// </summary>
       private void MagUserControlBase_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Only other features' operations count; a notice with this control's FeatureID is
        /// ignored. Because Invoke is synchronous, the controls are updated before this returns.
        /// </summary>
        public void BlockingOperationStartedNotice(UInt32 featId)
        {
            if (featId != this.FeatureID)
            {
                isBlockingOperationRunning = true;

                this.Dispatcher.Invoke(DispatcherPriority.Background,
                        new Action(() =>
                        {
                            this.NeedToBlockUI();
                        })
                );
            }
            
        }

        /// <summary>
        /// Clears the flag that BlockingOperationStartedNotice set and applies the enabled state
        /// again through NeedToBlockUI.
        /// </summary>
        public void BlockingOperationCompletedNotice(UInt32 featId)
        {
            if (featId != this.FeatureID)
            {
                isBlockingOperationRunning = false;

                this.Dispatcher.Invoke(DispatcherPriority.Background,
                        new Action(() =>
                        {
                            this.NeedToBlockUI();
                        })
                );
            }
        }

        public void NeedToBlockUI()
        {
            if (isBlockingOperationRunning)
            {
                EnableUSBListCombo(false);
            }
            else
            {
                EnableUSBListCombo(true);
            }
        }

        /// <summary>
        /// Records a drive choice made elsewhere without touching the combo; checkOnPendingToast
        /// later brings the combo into line. A negative index is ignored here and again by the
        /// DriveIndex setter.
        /// </summary>
        public void DriveSelectedNotice(int arrangedIndex)
        {
            SEContext context = this.DataContext as SEContext;
            if (context != null)
            {
                if (arrangedIndex >= 0)
                {
                    context.DriveIndex = arrangedIndex;
                }
            }
        }

        /// <summary>
        /// Replaces the drive list with fresh DriveInfo entries built from the scan, which drops
        /// the per-drive USB lists and progress saved on the old entries; the USB list is also
        /// cleared and DriveIndex reset to 0. ContextIdle priority lets higher-priority UI work run
        /// first.
        /// </summary>
        public void DriveListScanNotice(UIMPW.UIMPW_DeviceAndFeatInfo drivelist)
        {
            // Discovered new drives need to be updated on the disk list.
            this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                SEContext context = this.DataContext as SEContext;
                if (context == null) return;
                
                context.UsbInfoList.Clear();
                context.UsbIndex = -1;

                ObservableCollection<DriveInfo> collection = new ObservableCollection<DriveInfo>();
                foreach (var entry in drivelist.m_deviceList)
                {
                    DriveInfo drvInfo = new DriveInfo() { ModelName = entry.m_mn, PhyDiskNumber = entry.m_index };
                    drvInfo.IsFeatSupported = entry.m_isFeatSupported;
                    collection.Add(drvInfo);
                }
                context.DriveInfoList = collection;
                context.DriveIndex = 0;
            }));           
        }

        /// <summary>
        /// Runs each time the view is shown. It clamps DriveIndex into the list and then syncs the
        /// combo: a changed selection fires cmboDiskSelection_SelectionChanged, which requests USB
        /// info itself, while an unchanged one raises no event, so the request is made here for a
        /// supported drive.
        /// </summary>
        void checkOnPendingToast()
        {
            SEContext context = this.DataContext as SEContext;

            if (context == null) return;

            // Has drive enumeration been completed?
            MagLogger.LOG_INF("SecureErase", "checkOnPendingToast() : cbDrive.Selected: " + cbDrives.SelectedIndex);

            if (context.DriveInfoList != null && context.DriveInfoList.Count > 0)
            {
                if (context.DriveInfoList.Count <= context.DriveIndex)
                {
                    context.DriveIndex = 0;
                }

                if (cbDrives.SelectedIndex != context.DriveIndex)
                {
                     cbDrives.SelectedIndex = context.DriveIndex;
                }
                else
                {
                    if (context.DriveInfoList[context.DriveIndex].IsFeatSupported)
                    {
                        MagLogger.LOG_INF("SecureErase", "RequestUSBInfo() :");
                        this.RequestUSBInfo();
                    }
                }
            }

            // The pending toast is shown only when its drive is the current one, and it is created
            // only while no toast is open; once shown, it is no longer pending.
            if (isPendingToastToShow && pendingToastIndex == context.DriveIndex)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Render,
                    new Action(() =>
                    {
                        if (toast == null || toast.IsClosed)
                        {
                            toast = new MagToastPopup(this, pendingToastMsg, PopupType.TOAST, pendingToastType);
                            toast.Show();
                            isPendingToastToShow = false;
                        }
                    }
                ));
            }
        }

        /// <summary>
        /// Starts the show animation, then runs checkOnPendingToast through a synchronous Invoke at
        /// Render priority.
        /// </summary>
        public void ShowView(Boolean alreadyFullScanned)
        {
            MagLogger.LOG_INF("SecureErase", "Enter Secure Erase screen");
            this.ShowViewAnim(layout);

            this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
            {
                checkOnPendingToast();
            }));
        }

        /// <summary>
        /// Closes the toast if it is still open, so a pending result's toast does not outlast the
        /// view.
        /// </summary>
        public void HideView()
        {
            this.HideViewAnim(layout);
            if (toast != null && toast.IsClosed == false)
            {
                toast.Close();
            }
        }

        public void BlockingOperationToastClosed()
        {
            // Do nothing
        }
    }
}
