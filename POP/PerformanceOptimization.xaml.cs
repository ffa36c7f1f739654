/*
 * A WPF view that lets the user run performance optimization on a drive, toggle TRIM and RAPID
 * mode, or open the Windows drive optimizer. Commands go out as indented JSON `POPresMsg` objects
 * through the shared `uimWrapper` under the `POCommon` GUID. Replies come back as `POFeatMsg` JSON
 * to `RequestDone` once `RegisterCallback` has been called, and are applied on the UI thread. The
 * drive list is rebuilt by `DriveListScanNotice`; selecting a drive asks for its info, and the
 * start button leads through `Windows7SPO` and `RequestSPO` to progress, success or error replies.
 * A single progress bar and a single toast are shared by all drives, so each drive keeps its own
 * `ProgressInfo`, and toasts for a hidden view or another drive are held as pending and shown
 * later by `ShowView`.
 */
namespace POP
{
    using MagRes;
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Newtonsoft.Json;

    public partial class PerformanceOptimization : MagUserControlBase, IMagCommon
    {
        /// <summary>
        /// Helper for RAPID mode, given this control; its `m_rapid*` fields are read in
        /// `RequestDone` after `RAPIDCallbackDelHandler` is raised.
        /// </summary>
        private RAPID rapid;

        /// <summary>
        /// Set once in the constructor and read in `DriveListScanNotice` to choose between the
        /// Windows8AndAbove and Enabled statuses for supported drives.
        /// </summary>
        private bool m_IsWindows8Point1OrGreater;

        public PerformanceOptimization()
        {
            this.InitializeComponent();
            // Starts with an empty context at list position 0; the real drive list arrives later
            // through `DriveListScanNotice`.
            this.DataContext = new POContextValues { DriveIndex = 0 };

            // System notices are cached in `m_noticeSys` by `NoticeFromUIM`, so notices received
            // before a scan are applied to that scan.
            this.uimWrapper.UIM_NoticeMessageCallbackEvent += new CLI.UIMPW.UIM_NoticeMessageCallbackDelegate(this.NoticeFromUIM);

            this.rapid = new RAPID(this);

            // Only version 6.1 clears the flag; any other major/minor pair, for example 10.0 or
            // 6.3, sets it to true.
            Version osver = System.Environment.OSVersion.Version;
            if (osver.Major != 6 || osver.Minor != 1)
            {
                this.m_IsWindows8Point1OrGreater = true;
            }
            else
            {
                this.m_IsWindows8Point1OrGreater = false;
            }
        }

        public void RegisterCallback()
        {
            // Until this registration is made, feature replies for the `POCommon` GUID are not
            // routed to `RequestDone`.
            this.uimWrapper.RegisterMessageCallbackFunc(POMsg.POCommon.GetGUID(), this.RequestDone);
        }

        private void UserControlBase_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtDesc1.Text = ResourceManager.GetString("IDS_PO_DESC_1");
            this.txtSelectDrive.Text = ResourceManager.GetString("IDS_SELECT_DRIVE");
            this.txtRAPIDDesc.Text = ResourceManager.GetString("IDS_SAT_HELP_TEXT2");
            this.txtRAPIDStatus.Text = ResourceManager.GetString("IDS_RAPID_STATUS");
            this.txtRAPIDUpdateDesc.Text = ResourceManager.GetString("IDS_RAPID_UPDATE");
            this.txtTrimDesc.Text = ResourceManager.GetString("IDS_PO_TRIM_DESC");
            this.txtTrimStatusTitle.Text = ResourceManager.GetString("IDS_TRIM_STATUS");
            this.txtWindows8AndAbove.Text = ResourceManager.GetString("IDS_PO_OPT_DRIVE_DESC");
            this.txtPONotSupported.Text = ResourceManager.GetString("IDS_NOT_SUPPORTED_SSD");
            this.txtLatestResultTitle.Text = ResourceManager.GetString("IDS_PO_LATEST_RESULT");

            // `Content` and `Tag` hold the same text here, unlike `btnPO`, where `Tag` keeps the
            // other label for `btnPO_IsEnabledChanged` to swap in.
            this.btnRAPIDUpdate.Content = ResourceManager.GetString("IDS_UPDATE_BTN_TXT");
            this.btnRAPIDUpdate.Tag = ResourceManager.GetString("IDS_UPDATE_BTN_TXT");

            this.btnPO.Content = ResourceManager.GetString("IDS_START");
            this.btnPO.Tag = ResourceManager.GetString("IDS_STOP");

            this.btnPOOptimize.Content = ResourceManager.GetString("IDS_PO_OPT_DRIVE");
            this.btnPOOptimize.Tag = ResourceManager.GetString("IDS_PO_OPT_DRIVE");
        }

        /// <summary>
        /// Sends the start command for the selected drive and puts both the drive's stored state
        /// and the shared progress bar into Progressing; completion arrives later in `RequestDone`
        /// as a SUCCESS, ERROR or PROGRESS reply.
        /// </summary>
        private void RequestSPO()
        {
            POContextValues dataContext = this.DataContext as POContextValues;
            if (dataContext == null)
            {
                return;
            }

            // An earlier completion toast is closed so it is not left showing over a new run.
            if (this.toast != null && !this.toast.IsClosed)
            {
                this.toast.Close();
            }

            MagLogger.LOG_INF("PerformanceOptimization", "Performance Optimization is started.");
            // Marks a blocking operation for this feature before the command is pushed, so it is
            // in place before any reply can complete it.
            this.uimWrapper.NotifyBlockingOperationStarted(this.FeatureID, false, "Performance Optimization Started");
            
            // The drive's `Index` (the device index, not its list position) is sent as a byte, so
            // only values 0 to 255 arrive unchanged.
            POMsg.POPresMsg message = new POMsg.POPresMsg { PO_CMD_TYPE = POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_START_PO, PO_DISK_INDEX = (byte)dataContext.SelectedDrive.Index };
            string jsonStr = JsonConvert.SerializeObject(message, Formatting.Indented);
            this.uimWrapper.PushMessageP2F(POMsg.POCommon.GetGUID(), jsonStr);

            // Both the per-drive state and the bar are set because the bar is rebuilt from
            // `ProgressInfo` whenever the selection changes.
            dataContext.SelectedDrive.ProgressInfo.State = eProgressState.Progressing;
            this.progressBar.State = eProgressState.Progressing;

            // Do refresh timer
            this.progressBar.TimerStart();
        }

        /// <summary>
        /// Asks for the selected drive's TRIM, RAPID and last-result info, which returns as a
        /// DISKINFO reply; drives marked NotSupported are not queried. In dummy mode a `DummyMock`
        /// answers through `RequestDoneDummy` instead.
        /// </summary>
        private void RequestInfo()
        {
            POContextValues viewContentsDataContext = this.DataContext as POContextValues;
            if (viewContentsDataContext == null || viewContentsDataContext.SelectedDrive == null)
            {
                return;
            }

            if (!MagRes.ResourceManager.UseDummy())
            {
                if (viewContentsDataContext.SelectedDrive.POStatus != PerformanceOptimizationInfo.ePerformanceOptimizationStatus.NotSupported)
                {
                    POMsg.POPresMsg message = new POMsg.POPresMsg { PO_CMD_TYPE = POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_REQ_DISK_INFO, PO_DISK_INDEX = (byte)viewContentsDataContext.SelectedDrive.Index };
                    string jsonStr = JsonConvert.SerializeObject(message, Formatting.Indented);
                    this.uimWrapper.PushMessageP2F(POMsg.POCommon.GetGUID(), jsonStr);
                }
            }
            else
            {
                DummyMock dm = new DummyMock();
                // The mock reports through its own event with a whole `POContextValues`, not
                // through the JSON path of `RequestDone`.
                dm.W2AMessageCallbackEvent += new DummyMock.RequestDoneCallback(this.RequestDoneDummy);
                dm.PushMessageP2F("", "");
            }
        }

        /// <summary>
        /// Raised with the RAPID part of RAPID_RESULT and RAPID_STATUS replies before the `rapid`
        /// fields are copied onto each drive.
        /// </summary>
        public delegate void RAPIDCallbackDel(POMsg.POFeatMsg.RAPID_INFO rapidInfo);

        public event RAPIDCallbackDel RAPIDCallbackDelHandler;

        /// <summary>
        /// Handles every feature reply; it can be called off the UI thread, so after two early
        /// checks all parsing and updating run inside `Dispatcher.Invoke`. Each reply type is
        /// matched to a drive by `DEVICE_INDEX` against `PerformanceOptimizationInfo.Index`, except
        /// the TRIM replies, which apply to the selected drive.
        /// </summary>
        private void RequestDone(string guid, string message)
        {
            // An empty message is treated as the feature failing to load: the blocking state is
            // ended, an error is logged and a message box is shown.
            if (string.IsNullOrEmpty(message))
            {
                this.uimWrapper.NotifyBlockingOperationCompleted(this.FeatureID, true);
                MagLogger.LOG_ERR("PerformanceOptimization", "Performance Optimization feature is not loaded correctly.");

                this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    MessageBox.Show(ResourceManager.GetString("IDS_FAILED_TO_INITIALIZE"), ResourceManager.GetString("IDS_QUAVILOR_MAGICIAN"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly)));

                return;
            }
            // If the UI thread has already ended, the reply is dropped instead of being dispatched
            // to a dead dispatcher.
            if (this.Dispatcher.Thread != null && this.Dispatcher.Thread.IsAlive == false)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                POContextValues viewContentsDataContext = this.DataContext as POContextValues;
                if (viewContentsDataContext == null)
                {
                    return;
                }

                POMsg.POFeatMsg featMsg = JsonConvert.DeserializeObject<POMsg.POFeatMsg>(message);

                // DISKINFO refreshes one drive: TRIM state, RAPID status, NTFS or error state for
                // pre-8.1 drives, and the latest result time.
                if (featMsg.RESP_TYPE == POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_DISKINFO)
                {
                    PerformanceOptimizationInfo driveInfo = null;
                    foreach (PerformanceOptimizationInfo pi in viewContentsDataContext.POInfoList)
                    {
                        if (pi.Index == featMsg.DEVICE_INDEX)
                        {
                            driveInfo = pi;
                            break;
                        }
                    }

                    // A reply for a device no longer in the list, for example after a rescan, is
                    // ignored.
                    if (driveInfo == null)
                    {
                        return;
                    }

                    if (featMsg.TRIM_STATUS)
                    {
                        driveInfo.TrimStatus = PerformanceOptimizationInfo.eTrimStatus.Enabled;
                    }
                    else
                    {
                        driveInfo.TrimStatus = PerformanceOptimizationInfo.eTrimStatus.Disabled;
                    }

                    // Override RAPID information
                    if (this.rapid.m_rapidEnabled && driveInfo.RAPIDSupport == PerformanceOptimizationInfo.eRAPIDSupport.Supported)
                    {
                        if (driveInfo.Index == this.rapid.m_rapidEnabledIndex)
                        {
                            driveInfo.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.Enabled;
                        }
                        else
                        {
                            driveInfo.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.NotAvailable;
                            driveInfo.RapidErrorMsg = ResourceManager.GetString("IDS_RAPID_ALREADY_ENABLED");
                        }
                    }

                    // This part only applies to drives where optimization runs from this view
                    // (Enabled status); Windows8AndAbove drives keep their status and result time
                    // untouched.
                    if (driveInfo.POStatus != PerformanceOptimizationInfo.ePerformanceOptimizationStatus.Windows8AndAbove)
                    {
                        if (featMsg.ERR_TYPE == POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_SUCCESS)
                        {
                            // Any non-null volume list, even an empty one, marks the drive as
                            // Error. The names are joined with commas and no trailing one, so the
                            // list "C:" and "E:" gives "C:,E:" after the IDS_PERF_OPT_NO_NTFS
                            // text.
                            if (featMsg.NON_NTFS_VOL_LIST != null)
                            {
                                String nonNtfsVolLists = "";
                                uint nonNtfsVolListIndex = 0;
                                foreach (string nonNtfsVol in featMsg.NON_NTFS_VOL_LIST)
                                {
                                    nonNtfsVolLists += nonNtfsVol;
                                    // The counter is raised before the compare, so the comma is
                                    // skipped only after the last element.
                                    if (++nonNtfsVolListIndex != featMsg.NON_NTFS_VOL_LIST.Count)
                                    {
                                        nonNtfsVolLists += ",";
                                    }
                                }

                                driveInfo.POStatus = PerformanceOptimizationInfo.ePerformanceOptimizationStatus.Error;
                                this.txtPOError.Text = ResourceManager.GetString("IDS_PERF_OPT_NO_NTFS") + nonNtfsVolLists;
                            }
                        }
                        else if (StandardPerformanceOptimization.m_errMsgMap.ContainsKey(featMsg.ERR_TYPE))
                        {
                            // `Invoke` returns after the delegate has run, so the error state and
                            // disabled start button are set before the result time below is read;
                            // the inner return only leaves this delegate.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                            {
                                driveInfo.ProgressInfo.State = eProgressState.Error;
                                this.progressBar.State = eProgressState.Error;

                                driveInfo.POStatus = PerformanceOptimizationInfo.ePerformanceOptimizationStatus.Error;
                                // Errors without an entry in `m_errMsgMap` change nothing here.
                                this.txtPOError.Text = this.spo.ExtractMessage(StandardPerformanceOptimization.m_errMsgMap[featMsg.ERR_TYPE]);
                                driveInfo.POBtnEnable = false;
                                return;
                            }));
                        }

                        // An empty time keeps the previously shown latest result.
                        if (featMsg.LAST_PERF_TIME.Length != 0)
                        {
                            driveInfo.LatestResultTime = featMsg.LAST_PERF_TIME;
                        }
                    }
                }
                else if (featMsg.RESP_TYPE == POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_TRIM_ENABLED)
                {
                    // TRIM commands carry no disk index, so their replies are applied to whichever
                    // drive is selected when they arrive.
                    viewContentsDataContext.SelectedDrive.TrimStatus = PerformanceOptimizationInfo.eTrimStatus.Enabled;
                }
                else if (featMsg.RESP_TYPE == POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_TRIM_DISABLED)
                {
                    viewContentsDataContext.SelectedDrive.TrimStatus = PerformanceOptimizationInfo.eTrimStatus.Disabled;
                }
                else if (featMsg.RESP_TYPE == POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_RAPID_RESULT)
                {
                    // Ends the blocking state that a RAPID change or update opened, before the UI
                    // is updated with the result.
                    this.uimWrapper.NotifyBlockingOperationCompleted(this.FeatureID, true);
                    this.RAPIDCallbackDelHandler(featMsg.RAPID_RES_INFO);
                    foreach (PerformanceOptimizationInfo pi in viewContentsDataContext.POInfoList)
                    {
                        // Warning and availability flags are copied to every drive, but the
                        // description text only to RAPID-capable drives, which are the ones that
                        // show it.
                        pi.m_bRAPIDDisplayWarning = this.rapid.m_rapidDisplayWarning;
                        pi.m_bRAPIDNotAvailableSystem = this.rapid.m_rapidNotAvailableSystem;
                        if (pi.RAPIDSupport == PerformanceOptimizationInfo.eRAPIDSupport.Supported)
                        {
                            // The RAPID installed message should be updated.
                            pi.RapidErrorMsg = this.rapid.m_rapidSystemDescStr;
                        }
                    }
                    MagLogger.LOG_INF("PerformanceOptimization", "Changing RAPID status completed. " + this.rapid.m_rapidSystemDescStr);
                }
                else if (featMsg.RESP_TYPE == POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_RAPID_STATUS)
                {
                    this.RAPIDCallbackDelHandler(featMsg.RAPID_RES_INFO);
                    foreach (PerformanceOptimizationInfo pi in viewContentsDataContext.POInfoList)
                    {
                        pi.m_bRAPIDDisplayWarning = this.rapid.m_rapidDisplayWarning;
                        pi.m_bRAPIDNotAvailableSystem = this.rapid.m_rapidNotAvailableSystem;

                        if (pi.RAPIDSupport == PerformanceOptimizationInfo.eRAPIDSupport.Supported)
                        {
                            // The RAPID installed message should be updated.
                            pi.RapidErrorMsg = this.rapid.m_rapidSystemDescStr;
                        }

                        // On a system where RAPID cannot run and it is not already on, every drive
                        // is downgraded to NotSupported, whatever the scan reported.
                        if (pi.m_bRAPIDNotAvailableSystem && !this.rapid.m_rapidEnabled)
                        {
                            pi.RAPIDSupport = PerformanceOptimizationInfo.eRAPIDSupport.NotSupported;
                        }
                    }
                    MagLogger.LOG_INF("PerformanceOptimization", "Getting RAPID status completed. " + this.rapid.m_rapidSystemDescStr);
                }
                else if (featMsg.RESP_TYPE == POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_SUCCESS)
                {
                    MagLogger.LOG_INF("PerformanceOptimization", "Performance Optimization completed.");

                    // Stop timer.
                    this.progressBar.TimerStop();
                    
                    PerformanceOptimizationInfo driveInfo = null;
                    foreach (PerformanceOptimizationInfo pi in viewContentsDataContext.POInfoList)
                    {
                        if (pi.Index == featMsg.DEVICE_INDEX)
                        {
                            driveInfo = pi;
                            break;
                        }
                    }

                    if (driveInfo == null)
                    {
                        return;
                    }

                    // Record progress data.
                    this.progressBar.State = eProgressState.Complete;

                    driveInfo.ProgressInfo.State = eProgressState.Complete;
                    // The elapsed time is read from the shared bar, which times one run at a time.
                    driveInfo.ProgressInfo.ProgressTime = this.progressBar.ProgressTime;
                    driveInfo.ProgressInfo.Progress = 100;

                    if (featMsg.LAST_PERF_TIME.Length != 0)
                    {
                        driveInfo.LatestResultTime = featMsg.LAST_PERF_TIME;
                    }
                    
                    string blockingMessage = string.Format(ResourceManager.GetString("IDS_POPUP_COMPLETE"), ResourceManager.GetString("IDS_PO"));
                    this.uimWrapper.NotifyBlockingOperationCompleted(this.FeatureID, false, blockingMessage, CLI.UIMPW.eBlockingCompletionType.eBlockingCompletionType_Success);
                    if (this.toast != null && !this.toast.IsClosed)
                    {
                        this.toast.Close();
                    }
                    
                    // `DriveIndex` is a list position, so the device's position is looked up to
                    // compare against it.
                    int driveIndex = viewContentsDataContext.POInfoList.IndexOf(driveInfo);

                    // The toast is shown now only if the view is visible and the finished drive is
                    // the selected one; otherwise it is stored for `ShowView`, which replays it
                    // when that drive is selected and the view is shown.
                    if (this.IsViewOnDisplay() && driveIndex >= 0 && driveIndex == viewContentsDataContext.DriveIndex)
                    {
                        this.toast = new MagToastPopup(this, eToastType.Success);
                        if (this.toast != null)
                        {
                            this.toast.ShowToast(-1, ResourceManager.GetString("IDS_PO_COMPLETED"));
                        }
                    }
                    else
                    {
                        this.isPendingToastToShow = true;
                        this.pendingToastIndex = driveIndex;
                        this.pendingToastMsg = ResourceManager.GetString("IDS_PO_COMPLETED");
                        this.pendingToastType = eToastType.Success;
                    }
                    
                    // A SUCCESS reply can still carry a mapped error; the run then ends as
                    // ProgressingWithError with that message, after the success toast has already
                    // been chosen.
                    if (featMsg.ERR_TYPE != POMsg.POFeatMsg.ePOF2PErr_Type.ePOF2PErr_SUCCESS && StandardPerformanceOptimization.m_errMsgMap.ContainsKey(featMsg.ERR_TYPE))
                    {
                        this.progressBar.Message = spo.ExtractMessage(StandardPerformanceOptimization.m_errMsgMap[featMsg.ERR_TYPE]);
                        this.progressBar.State = eProgressState.ProgressingWithError;

                        driveInfo.ProgressInfo.Message = spo.ExtractMessage(StandardPerformanceOptimization.m_errMsgMap[featMsg.ERR_TYPE]);
                        driveInfo.ProgressInfo.State = eProgressState.ProgressingWithError;
                    }
                }
                else if (featMsg.RESP_TYPE == POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_ERROR)
                {
                    MagLogger.LOG_INF("PerformanceOptimization", "Performance Optimization failed.");

                    // Stop timer.
                    this.progressBar.TimerStop();

                    PerformanceOptimizationInfo driveInfo = null;
                    foreach (PerformanceOptimizationInfo pi in viewContentsDataContext.POInfoList)
                    {
                        if (pi.Index == featMsg.DEVICE_INDEX)
                        {
                            driveInfo = pi;
                            break;
                        }
                    }

                    if (driveInfo == null)
                    {
                        return;
                    }

                    // Record progress data.
                    this.progressBar.State = eProgressState.Error;

                    driveInfo.ProgressInfo.State = eProgressState.Error;
                    driveInfo.ProgressInfo.ProgressTime = this.progressBar.ProgressTime;
                    driveInfo.ProgressInfo.Progress = 100;

                    string blockingMessage = string.Format(ResourceManager.GetString("IDS_POPUP_ERROR"), ResourceManager.GetString("IDS_PO"));
                    this.uimWrapper.NotifyBlockingOperationCompleted(this.FeatureID, false, blockingMessage, CLI.UIMPW.eBlockingCompletionType.eBlockingCompletionType_Error);
                    if (this.toast != null && !this.toast.IsClosed)
                    {
                        this.toast.Close();
                    }

                    string toastMessage;
                    // Mapped errors give a specific toast text; any other error code falls back to
                    // IDS_PO_FAIL.
                    if (StandardPerformanceOptimization.m_errMsgMap.ContainsKey(featMsg.ERR_TYPE))
                    {
                        toastMessage = this.spo.ExtractMessage(StandardPerformanceOptimization.m_errMsgMap[featMsg.ERR_TYPE]);
                    }
                    else
                    {
                        toastMessage = ResourceManager.GetString("IDS_PO_FAIL");
                    }

                    int driveIndex = viewContentsDataContext.POInfoList.IndexOf(driveInfo);

                    if (this.IsViewOnDisplay() && driveIndex >= 0 && driveIndex == viewContentsDataContext.DriveIndex)
                    {
                        this.toast = new MagToastPopup(this, eToastType.Error);
                        if (this.toast != null)
                        {
                            this.toast.ShowToast(-1, toastMessage);
                        }
                    }
                    else
                    {
                        this.isPendingToastToShow = true;
                        this.pendingToastIndex = driveIndex;
                        this.pendingToastMsg = toastMessage;
                        this.pendingToastType = eToastType.Error;
                    }
                }
                else if (featMsg.RESP_TYPE == POMsg.POFeatMsg.ePOF2PResp_Type.ePOF2PResp_PROGRESS)
                {
                    PerformanceOptimizationInfo driveInfo = null;
                    foreach (PerformanceOptimizationInfo pi in viewContentsDataContext.POInfoList)
                    {
                        if (pi.Index == featMsg.DEVICE_INDEX)
                        {
                            driveInfo = pi;
                            break;
                        }
                    }

                    if (driveInfo == null)
                    {
                        return;
                    }

                    // Progress is always stored on the drive, but the shared bar only moves when
                    // that drive is the one selected in the combo box, so a run on another drive
                    // does not show on this bar.
                    PerformanceOptimizationInfo viewDriveInfo = this.cbDrives.SelectedItem as PerformanceOptimizationInfo;

                    // Record progress data.
                    driveInfo.ProgressInfo.Progress = featMsg.PROGRESS;
                    if (viewDriveInfo != null && viewDriveInfo.Index == driveInfo.Index)
                    {
                        this.progressBar.Progress = driveInfo.ProgressInfo.Progress;
                    }
                }
                return;
            }));
        }

        /// <summary>
        /// Dummy-mode counterpart of `RequestDone`; it takes a whole context instead of one reply.
        /// </summary>
        private void RequestDoneDummy(POContextValues contextValues)
        {
            POContextValues viewContentsDataContext = this.DataContext as POContextValues;
            // Only another list is taken: a new list selects a drive again, which asks for info again.
            if (viewContentsDataContext != null && viewContentsDataContext.POInfoList != contextValues.POInfoList)
            {
                viewContentsDataContext.POInfoList = contextValues.POInfoList;
                viewContentsDataContext.DriveIndex = contextValues.DriveIndex;
            }
        }

        /// <summary>
        /// Rebuilds the shared progress bar from the newly selected drive's stored progress, closes
        /// any open toast, and, only while the view is shown, reports the selection and asks for
        /// the drive's info.
        /// </summary>
        private void cbDrives_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PerformanceOptimizationInfo driveInfo = cbDrives.SelectedItem as PerformanceOptimizationInfo;
            if (driveInfo != null)
            {
                this.progressBar.Progress = driveInfo.ProgressInfo.Progress;
                this.progressBar.ProgressTime = driveInfo.ProgressInfo.ProgressTime;
                this.progressBar.Message = driveInfo.ProgressInfo.Message;
                this.progressBar.State = driveInfo.ProgressInfo.State;
            }

            if (this.toast != null && !this.toast.IsClosed)
            {
                this.toast.Close();
            }

            if (this.IsViewOnDisplay())
            {
                this.NotifyDriveSelected(this.cbDrives.SelectedIndex);
                RequestInfo();
            }
        }

        /// <summary>
        /// By the time this handler runs the click has already flipped `IsChecked`, so the code
        /// flips it back and leaves the actual change to RAPID. For example, an unchecked button
        /// that is clicked reads true, is reset to false, and asks to enable.
        /// </summary>
        private void tbRAPID_Click(object sender, RoutedEventArgs e)
        {
            if (this.tbRAPID.IsChecked == true)
            {
                this.tbRAPID.IsChecked = false;
                ShowSystemCompGuide();
                if (ShowRAPIDEnablePopup(true))
                {
                    this.rapid.ChangeRAPIDState(true);
                }
            }
            else
            {
                this.tbRAPID.IsChecked = true;
                ShowSystemCompGuide();
                if (ShowRAPIDEnablePopup(false))
                {
                    this.rapid.ChangeRAPIDState(false);
                }
            }
        }

        /// <summary>
        /// Asks whether RAPID mode should be turned on (enable) or off.
        /// </summary>
        private bool ShowRAPIDEnablePopup(bool enable)
        {
            MagPopup popup = new MagPopup(this, MagPopup.LayoutType.YesNo2);
            popup.PopupTitle = ResourceManager.GetString("IDS_RAPID_MODE");
            popup.PopupMessage = ResourceManager.GetString(enable ? "IDS_RAPID_ENABLE_QUESTION" : "IDS_RAPID_DISABLE_QUESTION");
            popup.ShowPopup();
            // Only a Yes answer returns true; any other result leaves RAPID unchanged.
            return popup.Result == MagPopup.PopupResult.Yes;
        }

        private void btnRAPIDUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The blocking state is opened before the update starts; a RAPID_RESULT reply is what
            // completes it in `RequestDone`.
            this.uimWrapper.NotifyBlockingOperationStarted(this.FeatureID, true, ResourceManager.GetString("IDS_RAPID_MODE_UPDATE"));
            this.rapid.RAPIDUpdateDisable();
        }

        /// <summary>
        /// Uses the same revert-then-request pattern as the RAPID toggle: the check mark only
        /// changes when a TRIM_ENABLED or TRIM_DISABLED reply sets the drive's `TrimStatus`. In
        /// dummy mode a click sends nothing.
        /// </summary>
        private void tbTrim_Click(object sender, RoutedEventArgs e)
        {
            if (!MagRes.ResourceManager.UseDummy())
            {
                if (this.tbTrim.IsChecked == true)
                {
                    SetFeatureUsage(eFeatureUsage.PO_ENABLE_TRIM);
                    this.tbTrim.IsChecked = false;
                    POMsg.POPresMsg message = new POMsg.POPresMsg { PO_CMD_TYPE = POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_TRIM_REQ_ENABLE_TRIM };
                    string jsonStr = JsonConvert.SerializeObject(message, Formatting.Indented);
                    this.uimWrapper.PushMessageP2F(POMsg.POCommon.GetGUID(), jsonStr);
                }
                else
                {
                    SetFeatureUsage(eFeatureUsage.PO_DISABLE_TRIM);
                    this.tbTrim.IsChecked = true;
                    POMsg.POPresMsg message = new POMsg.POPresMsg { PO_CMD_TYPE = POMsg.POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_TRIM_REQ_DISABLE_TRIM };
                    string jsonStr = JsonConvert.SerializeObject(message, Formatting.Indented);
                    this.uimWrapper.PushMessageP2F(POMsg.POCommon.GetGUID(), jsonStr);
                }
            }
        }

        /// <summary>
        /// Called from blocking-operation notices, which may come from any thread, so the work is
        /// dispatched to the UI thread at Background priority; `Invoke` waits for it.
        /// </summary>
        private void EnableAllButtons()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                POContextValues dataContext = this.DataContext as POContextValues;
                if (dataContext != null && dataContext.POInfoList != null)
                {
                    foreach (PerformanceOptimizationInfo vi in dataContext.POInfoList)
                    {
                        // Each drive carries its own `BtnAllEnable` flag for the bindings, so
                        // every drive in the list is updated, not just the selected one.
                        vi.BtnAllEnable = true;
                    }
                }

                this.btnPOOptimize.IsEnabled = true;
            }));
        }

        private void DisableAllButtons()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                POContextValues dataContext = this.DataContext as POContextValues;
                if (dataContext != null && dataContext.POInfoList != null)
                {
                    foreach (PerformanceOptimizationInfo vi in dataContext.POInfoList)
                    {
                        vi.BtnAllEnable = false;
                    }
                }

                this.btnPOOptimize.IsEnabled = false;
            }));
        }

        private void btnPO_Click(object sender, RoutedEventArgs e)
        {
            SetFeatureUsage(eFeatureUsage.PO_START);
            POContextValues dataContext = this.DataContext as POContextValues;
            if (dataContext == null)
            {
                return;
            }
            // The selected drive's state is cleared to Default before the start request sets it to
            // Progressing.
            dataContext.SelectedDrive.ProgressInfo.State = eProgressState.Default;

            Windows7SPO();
        }

        /// <summary>
        /// `Tag` always holds the label that is not shown, so enabled shows Start and disabled
        /// shows Stop.
        /// </summary>
        private void btnPO_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.btnPO.IsEnabled)
            {
                this.btnPO.Content = ResourceManager.GetString("IDS_START");
                this.btnPO.Tag = ResourceManager.GetString("IDS_STOP");
            }
            else
            {
                this.btnPO.Content = ResourceManager.GetString("IDS_STOP");
                this.btnPO.Tag = ResourceManager.GetString("IDS_START");
            }
        }

        /// <summary>
        /// Starts the Windows drive optimizer from the system directory with an elevation request.
        /// On a 64-bit OS, WOW64 file-system redirection is turned off for the start so a 32-bit
        /// process reaches the native system directory, and it is turned back on in `finally` even
        /// if the start throws.
        /// </summary>
        private void RunDfrgui()
        {
            IntPtr old_val = new IntPtr();
            if (System.Environment.Is64BitOperatingSystem)
            {
                // If redirection cannot be turned off, the tool is not started at all.
                if (Wow64DisableWow64FsRedirection(ref old_val))
                {
                    try
                    {
                        System.Diagnostics.Process.Start(new ProcessStartInfo(Path.Combine(System.Environment.SystemDirectory, "dfrgui.exe")) { UseShellExecute = true, Verb = "runas" });
                    }
                    finally
                    {
                        Wow64RevertWow64FsRedirection(old_val);
                    }
                }
            }
            else
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(Path.Combine(System.Environment.SystemDirectory, "dfrgui.exe")) { UseShellExecute = true, Verb = "runas" });
            }
        }

        /// <summary>
        /// Native error code carried by the `Win32Exception` when the elevation prompt is declined;
        /// matched in `btnPOOptimize_Click`.
        /// </summary>
        private const int ERROR_CANCELLED = 1223;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
        
        /// <summary>
        /// Records the selected list position and then sends the start request.
        /// </summary>
        private void Windows7SPO()
        {
            POContextValues dataContext = this.DataContext as POContextValues;

            if (dataContext == null)
            {
                return;
            }

            this.m_spoTargetArrIndex = dataContext.DriveIndex;
            RequestSPO();
        }

        /// <summary>
        /// Shows the system-compatibility notice at most once per instance of this control, and
        /// only for a drive that a system notice flagged in `DriveListScanNotice`.
        /// </summary>
        private void ShowSystemCompGuide()
        {
            POContextValues viewContentsDataContext = this.DataContext as POContextValues;
            if (viewContentsDataContext == null)
            {
                return;
            }

            if (viewContentsDataContext.SelectedDrive.m_systemNoticeWarning && !this.m_bShowedRAPIDSystemNoticePopup)
            {
                this.m_bShowedRAPIDSystemNoticePopup = true;
                MagPopup popup = new MagPopup(this, MagPopup.LayoutType.OneTextOneButton);
                popup.PopupTitle = ResourceManager.GetString("IDS_QUAVILOR_MAGICIAN");
                popup.PopupMessage = ResourceManager.GetString("IDS_CHECK_SYSTEM_COMPATIBILITY");
                popup.ShowPopup();
            }
        }

        private void btnQuestion_Click(object sender, RoutedEventArgs e)
        {
            // A new tooltip is made only when none is open, so repeated clicks do not stack
            // tooltips.
            if (this.toolTip == null || this.toolTip.IsClosed)
            {
                this.toolTip = new MagToolTip(this.btnQuestion);
                string tooltipStr = "RAPID: " + ResourceManager.GetString("IDS_PO_TOOLTIP_RAPID") + "\n\n" + ResourceManager.GetString("IDS_TRIM") + ": " + ResourceManager.GetString("IDS_PO_TOOLTIP_TRIM");
                this.toolTip.ShowToolTip(tooltipStr);
            }
        }

        private void btnPOOptimize_Click(object sender, RoutedEventArgs e)
        {
            SetFeatureUsage(eFeatureUsage.PO_OPTIMIZE_DRIVE);
            try
            {
                RunDfrgui();
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == ERROR_CANCELLED)
            {
                // The user declined the elevation prompt, so the tool does not start.
            }
        }

        /// <summary>
        /// Every key is marked handled, so the keyboard cannot change the drive selection; the
        /// selection only changes by mouse or by `DriveSelectedNotice`.
        /// </summary>
        private void cbDrives_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Handling every key at the preview stage stops key input from reaching any child of this
        /// control.
        /// </summary>
        private void MagUserControlBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        #region INotifyChange members

        /// <summary>
        /// True only while this feature's own blocking operation runs; `ShowView` then skips the
        /// info request.
        /// </summary>
        private bool poBlockingOperationProgress = false;

        /// <summary>
        /// True while any feature's blocking operation runs, this one included; `ShowView` then
        /// holds back the pending RAPID toast.
        /// </summary>
        private bool otherBlockingOperationProgress = false;

        /// <summary>
        /// A negative position is clamped to 0, so -1 selects the first drive.
        /// </summary>
        public void DriveSelectedNotice(int arrangedIndex)
        {
            POContextValues viewContentsDataContext = this.DataContext as POContextValues;
            if (viewContentsDataContext != null)
            {
                if (arrangedIndex < 0)
                {
                    arrangedIndex = 0;
                }
                viewContentsDataContext.DriveIndex = arrangedIndex;
            }
        }

        public void BlockingOperationStartedNotice(uint featId)
        {
            this.otherBlockingOperationProgress = true;

            // Other features' operations also disable all buttons here; only this feature's ID
            // sets the own-operation flag.
            if (featId == this.FeatureID)
            {
                this.poBlockingOperationProgress = true;
            }
            
            this.DisableAllButtons();
        }

        public void BlockingOperationCompletedNotice(uint featId)
        {
            this.otherBlockingOperationProgress = false;

            if (featId == this.FeatureID)
            {
                this.poBlockingOperationProgress = false;
            }
            
            this.EnableAllButtons();
        }

        /// <summary>
        /// Replaces the whole drive list from a scan, at ContextIdle priority on the UI thread.
        /// Each device starts with RAPID NotSupported, TRIM Disabled and no update; its status
        /// comes from the scan and the OS flag. The RAPID feature entry and cached system notices
        /// are then applied before the list is published.
        /// </summary>
        public void DriveListScanNotice(CLI.UIMPW.UIMPW_DeviceAndFeatInfo drivelist)
        {
            this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                POContextValues viewContentsDataContext = this.DataContext as POContextValues;
                if (viewContentsDataContext == null)
                {
                    return;
                }

                var infoList = new ObservableCollection<PerformanceOptimizationInfo>();

                foreach (CLI.UIMPW.UIMPW_DeviceInfo info in drivelist.m_deviceList)
                {
                    // Each scan builds new objects, so progress and results stored on the old
                    // drive objects are not carried over.
                    PerformanceOptimizationInfo pi = new PerformanceOptimizationInfo();
                    pi.ModelName = info.m_mn;
                    pi.SerialNumber = info.m_sn;
                    pi.Index = info.m_index;
                    pi.RAPIDSupport = PerformanceOptimizationInfo.eRAPIDSupport.NotSupported;
                    pi.RapidErrorMsg = ResourceManager.GetString("IDS_RAPID_NON_SUPPORTED_SSD");
                    pi.TrimStatus = PerformanceOptimizationInfo.eTrimStatus.Disabled;
                    pi.RapidUpdateAvailable = false;

                    if (info.m_isFeatSupported)
                    {
                        if (this.m_IsWindows8Point1OrGreater == true)
                        {
                            pi.POStatus = PerformanceOptimizationInfo.ePerformanceOptimizationStatus.Windows8AndAbove;
                        }
                        else
                        {
                            pi.POStatus = PerformanceOptimizationInfo.ePerformanceOptimizationStatus.Enabled;
                        }
                    }
                    else
                    {
                        pi.POStatus = PerformanceOptimizationInfo.ePerformanceOptimizationStatus.NotSupported;
                    }
                    
                    infoList.Add(pi);
                }

                foreach (CLI.UIMPW.UIMPW_FeatInfoAndSupportedDevices feat in drivelist.m_featInfoList)
                {
                    // Only the first feature named "RAPID" is used; the `break` below ends the
                    // search after it.
                    if (feat.m_feat.m_name == "RAPID")
                    {
                        foreach (uint index in feat.m_supportedDevices)
                        {
                            foreach (PerformanceOptimizationInfo pi in infoList)
                            {
                                // Supported devices are matched by device index, not by list
                                // position.
                                if (index == pi.Index)
                                {
                                    pi.RAPIDSupport = PerformanceOptimizationInfo.eRAPIDSupport.Supported;
                                    if (feat.m_feat.m_updateAvail)
                                    {
                                        pi.RapidUpdateAvailable = feat.m_feat.m_updateAvail;
                                        pi.RapidUpdateNotice = feat.m_feat.m_notice;
                                        pi.RapidUpdateVer = feat.m_feat.m_seVersion;
                                    }
                                }
                            }
                        }
                        break;
                    }
                }

                if (this.m_noticeSys.SYS_NOTICE != null)
                {
                    foreach (NotiMsg_SysNotice.SystemNoticeInfo noticeInfo in this.m_noticeSys.SYS_NOTICE)
                    {
                        foreach (PerformanceOptimizationInfo pi in infoList)
                        {
                            // A COMMON notice flags every drive; any other notice flags only
                            // drives whose model and serial both match.
                            if (noticeInfo.COMMON || (pi.ModelName == noticeInfo.MODEL && pi.SerialNumber == noticeInfo.SERIAL))
                            {
                                pi.m_systemNoticeWarning = true;
                            }
                        }
                    }
                }
                viewContentsDataContext.POInfoList = infoList;
                viewContentsDataContext.DriveIndex = 0; // default selection is the first drive
                m_bRAPIDPopupPending = false;
                // RAPID state is asked for after the new list is published, so its reply updates
                // the new drive objects.
                this.rapid.GetRAPIDState();
                return;
            }));
        }

        /// <summary>
        /// Cache of the latest system notices, filled by `NoticeFromUIM` and read on each drive
        /// scan.
        /// </summary>
        private MagRes.NotiMsg_SysNotice m_noticeSys = new MagRes.NotiMsg_SysNotice();

        public string m_RAPIDPopupMessage = "";
        public string m_RAPIDPopupTitle = "";
        /// <summary>
        /// Read in `ShowView` to show a delayed RAPID toast; it is cleared on each scan and once
        /// `ShowView` has scheduled the toast.
        /// </summary>
        public bool m_bRAPIDPopupPending = false;
        public bool m_bRAPIDDisableRAPID = false;
        
        public void NoticeFromUIM(CLI.UIMPW.eUIMW_NOTICE msgType, string msgDetail)
        {
            if (msgType == CLI.UIMPW.eUIMW_NOTICE.eUIM_NOTICE_SYSTEM_NOTICE)
            {
                // Each system notice replaces the cache contents; a notice with no list leaves the
                // cache empty.
                this.m_noticeSys.SYS_NOTICE.Clear();
                var noticeMsg = JsonConvert.DeserializeObject<MagRes.NotiMsg_SysNotice>(msgDetail);
                if (noticeMsg.SYS_NOTICE != null)
                {
                    foreach (MagRes.NotiMsg_SysNotice.SystemNoticeInfo noticeinfo in noticeMsg.SYS_NOTICE)
                    {
                        this.m_noticeSys.SYS_NOTICE.Add(noticeinfo);
                    }
                }
            }
        }

        #endregion

        #region ShowView / HideView / LayoutUpdated

        /// <summary>
        /// Runs when the view is shown: it plays the show animation and refreshes the selected
        /// drive's info unless this feature's own operation is running. It also shows any RAPID
        /// toast or drive toast held back while the view was hidden.
        /// </summary>
        public void ShowView(bool alreadyFullScanned)
        {
            MagLogger.LOG_INF("PerformanceOptimization", "Enter Performance Optimization screen " + poBlockingOperationProgress.ToString() + " " + otherBlockingOperationProgress.ToString());
            base.ShowViewAnim(this.layout);
            
            if (this.poBlockingOperationProgress == false)
            {
                this.RequestInfo();
            }

            if (this.otherBlockingOperationProgress == false && this.m_bRAPIDPopupPending)
            {
                // The RAPID toast waits one second off the UI thread and is then marshalled back.
                // It is placed near `tbRAPID`: x is the toast's `popupPositionX` minus 12, and y
                // is the point (width + 20, -30) of `tbRAPID` translated into `layout`.
                Task.Delay(1000).ContinueWith(t =>
                    this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        this.toast = new MagToastPopup(this, this.pendingToastType);
                        if (this.toast != null)
                        {
                            this.toast.ShowToast((this.toast.popupPositionX - 12), (int)this.tbRAPID.TranslatePoint(new Point(this.tbRAPID.Width + 20, -30), this.layout).Y, this.pendingToastMsg);
                        }
                    })));

                // Cleared at once, so showing the view again within the delay does not schedule a
                // second toast.
                this.m_bRAPIDPopupPending = false;
            }

            if (this.isPendingToastToShow == true)
            {
                // The held toast is shown only if its drive is still the selected one; otherwise
                // it stays pending for a later `ShowView`.
                if (this.pendingToastIndex == this.cbDrives.SelectedIndex && this.IsViewOnDisplay())
                {
                    this.isPendingToastToShow = false;
                    this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        this.toast = new MagToastPopup(this, this.pendingToastType);
                        if (this.toast != null)
                        {
                            this.toast.ShowToast(-1, this.pendingToastMsg);
                        }
                    }));
                }
            }
        }

        public void HideView()
        {
            base.HideViewAnim(this.layout);
            if (this.toast != null && !this.toast.IsClosed)
            {
                this.toast.Close();
            }
        }

        public void BlockingOperationToastClosed()
        {
        }

        /// <summary>
        /// These four fields hold one toast deferred by `RequestDone` or shown by the RAPID branch
        /// of `ShowView`; a newer deferred toast overwrites an older one.
        /// </summary>
        private bool isPendingToastToShow = false;
        /// <summary>
        /// Drive list position the pending toast belongs to, compared with the combo's
        /// `SelectedIndex`; -1 means none.
        /// </summary>
        private int pendingToastIndex = -1;
        private string pendingToastMsg;
        private eToastType pendingToastType;
        private bool m_bShowedRAPIDSystemNoticePopup = false;
        /// <summary>
        /// The single toast of this view; every path closes an open one before it makes a new one.
        /// </summary>
        private MagToastPopup toast;
        private MagToolTip toolTip;

        #endregion

        /// <summary>
        /// Shared wrapper instance for sending commands, blocking-operation notices, notice
        /// callbacks and reply registration.
        /// </summary>
        protected CLI.UIMPW uimWrapper = CLI.UIMPW.Instance;

        /// <summary>
        /// Used here for its static error-code map and for `ExtractMessage`, which turns a mapped
        /// entry into display text.
        /// </summary>
        private StandardPerformanceOptimization spo = new StandardPerformanceOptimization();
        private int m_spoTargetArrIndex = -1;
    }
}
