/*
 * Drives a WPF view that runs a storage benchmark on one selected drive, shows live progress,
 * keeps a period-filtered history of past scores and exports the latest score as a PNG image.
 * Requests go out as JSON PBPresMsg commands through UIMPW.PushMessageP2F under the feature GUID,
 * and replies come back as PBFeatMsg JSON in RequestDone, which RegisterCallback must have hooked
 * up first. RequestDone hands each reply type to the UI thread, where per-drive state lives in
 * DriveInfo objects inside the PBContextValues DataContext and the shared progress control mirrors
 * only the selected drive. A run is found as the first drive in the Progressing state, and the
 * isBenchInProgress, isBlockingOperation and benchFromHome flags decide which buttons are enabled
 * and whether completion notices and toasts are raised. A toast for a drive that is not on screen
 * is parked in the pending-toast fields and shown later by ShowView.
 */
namespace PBP
{
    using CLI;
    using MagRes;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    /// <summary>
    /// Performance Benchmark User Control
    /// </summary>
    public partial class PerformanceBenchmark : MagUserControlBase, IMagCommon
    {
        /// <summary>
        /// Set when a PB_START reply arrives while another feature's blocking operation is active,
        /// marking a run started outside this view; the result and error paths then skip this
        /// view's completion notice and toast and clear the flag, and
        /// BlockingOperationCompletedNotice only stops the timer while it is set.
        /// </summary>
        private bool benchFromHome = false;
        private MagToastPopup toast = null;
        /// <summary>
        /// Fallback baseline (maximum) scores, used by SetDiskInfo only for drives whose genuine
        /// flag is false; sequential values pair with the sequential scores and random values with
        /// the random (IOPS) scores, per interface type.
        /// </summary>
        public const int DEFAULT_SATA_SEQ_MAX = 600;
        public const int DEFAULT_SATA_RAND_MAX = 100000;
        public const int DEFAULT_NVME_SEQ_MAX = 4000;
        public const int DEFAULT_NVME_RAND_MAX = 700000;
        /// <summary>
        /// The three pending-toast fields plus pendingToastIndex hold a success or error toast that
        /// could not be shown because the view was hidden or another drive was selected; ShowView
        /// shows it once the same list position is selected again.
        /// </summary>
        private bool isPendingToastToShow = false;
        private string pendingToastMsg;
        private eToastType pendingToastType;
        /// <summary>
        /// True from the moment a run is requested (or a PB_START is accepted) until a result,
        /// error or cancel reply; while set, the Start button acts as Stop and SetDisplayInfo
        /// disables controls for drives other than the one running.
        /// </summary>
        private bool isBenchInProgress = false;
        private MagToolTip toolTip = null;
        /// <summary>
        /// Shared wrapper used for every outgoing message and blocking-operation notice; all
        /// requests go through PushMessageP2F with the same feature GUID.
        /// </summary>
        private UIMPW uimWrapper = UIMPW.Instance;
        /// <summary>
        /// Holds the last toast text chosen by the result or error path so it can be copied into
        /// pendingToastMsg when the toast must wait.
        /// </summary>
        private string toastMesg = string.Empty;
        /// <summary>
        /// Set only by other features' blocking operations (see BlockingOperationStartedNotice);
        /// while true, Start and Export stay disabled and completion toasts from this view are
        /// suppressed.
        /// </summary>
        private bool isBlockingOperation = false;
        /// <summary>
        /// Position in DriveInfoList (not the device index) of the drive a pending toast belongs
        /// to; -1 means none, and ShowView compares it with contextValues.DriveIndex.
        /// </summary>
        private int pendingToastIndex = -1;
        /// <summary>
        /// Subscribes RequestDone to replies for this feature's GUID; without this call no disk
        /// info, progress or result reply ever reaches the view. In dummy mode nothing is
        /// registered and data arrives through DummyMock instead.
        /// </summary>
        public void RegisterCallback()
        {
            if (!ResourceManager.UseDummy())
            {
                uimWrapper.RegisterMessageCallbackFunc(PBMsg.PBCommon.GetGUID(), RequestDone);
            }
        }

        /// <summary>
        /// Constructor of PerformanceBenchmark class
        /// </summary>
        public PerformanceBenchmark()
        {
            // Strings are filled in before DataContext is set, so if the history combo's selection
            // change fires during InitializeStrings, SetHistory finds no PBContextValues and
            // returns early.
            this.InitializeComponent();
            this.InitializeStrings();

            // Every handler reads this object back with an "as PBContextValues" cast and bails out
            // on null, so replacing DataContext with another type silently disables them.
            DataContext = new PBContextValues();
        }

        /// <summary>
        /// Initializes strings
        /// </summary>
        private void InitializeStrings()
        {
            this.txtTitle.Text = ResourceManager.GetString("IDS_PB");
            this.txtDesc1.Text = ResourceManager.GetString("IDS_PB_DESC_LINE1");
            this.txtDesc2.Text = ResourceManager.GetString("IDS_PB_DESC_LINE2");
            this.txtSelectDrive.Text = ResourceManager.GetString("IDS_SELECT_DRIVE");
            this.txtResultsTitle.Text = ResourceManager.GetString("IDS_RESULTS");
            this.btnExport.Content = ResourceManager.GetString("IDS_EXPORT");
            // Tag holds the label for the button's other state; the Start button below stores the
            // Stop label in Tag while showing Start, and the pair is swapped whenever a run starts
            // or ends.
            this.btnExport.Tag = ResourceManager.GetString("IDS_EXPORT");
            this.txtResultsSeqTitle.Text = ResourceManager.GetString("IDS_SEQ_PERF_MB");
            this.txtResultsRanTitle.Text = ResourceManager.GetString("IDS_RAND_PERF_IOPS");
            this.txtLatestSeqReadDesc.Text = ResourceManager.GetString("IDS_READ");
            this.txtLatestSeqWriteDesc.Text = ResourceManager.GetString("IDS_WRITE");
            this.txtLatestRanReadDesc.Text = ResourceManager.GetString("IDS_READ");
            this.txtLatestRanWriteDesc.Text = ResourceManager.GetString("IDS_WRITE");
            this.txtHistoryTitle.Text = ResourceManager.GetString("IDS_HISTORY");
            this.btnStart.Content = ResourceManager.GetString("IDS_START");
            this.btnStart.Tag = ResourceManager.GetString("IDS_STOP");
            this.txtNotSupport.Text = ResourceManager.GetString("IDS_NOT_SUPPORTED_SSD");

            // The period list order matters: SetHistory reads the selected PeriodInfo's DateTime
            // as the cutoff, and index 0 (one month) is the initial selection.
            this.cbHistory.ItemsSource = new ObservableCollection<PeriodInfo>
            {
                new PeriodInfo{ Period = ePeriod.Past_1Month },
                new PeriodInfo{ Period = ePeriod.Past_3Month },
                new PeriodInfo{ Period = ePeriod.Past_6Month },
                new PeriodInfo{ Period = ePeriod.Past_1Year },
            };
            this.cbHistory.SelectedIndex = 0;
        }

        /// <summary>
        /// Sets basic information
        /// </summary>
        /// <param name="driveList">Drive list</param>
        private void RequestInfo(UIMPW.UIMPW_DeviceAndFeatInfo driveList)
        {
            // Invoke is synchronous, so the caller waits until the new drive list is in place;
            // ContextIdle lets pending layout and input work run first.
            Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                if (!ResourceManager.UseDummy())
                {
                    PBContextValues contextValues = DataContext as PBContextValues;

                    ObservableCollection<DriveInfo> driveInfoList = new ObservableCollection<DriveInfo>();
                    // Builds a fresh DriveInfo per device; any per-drive progress or history from
                    // a previous list is dropped, and SetDiskInfo later fills in volumes and
                    // history per drive.
                    foreach (var device in driveList.m_deviceList)
                    {
                        DriveInfo driveInfo = new DriveInfo();

                        driveInfo.ModelName = device.m_mn;
                        driveInfo.DevIndex = device.m_index;
                        driveInfo.IsPBSupported = device.m_isFeatSupported;
                        driveInfo.IsQuavilorSSD = device.m_isQuavilorGenuine;

                        // Random baselines are multiplied by 1000 while sequential ones are taken
                        // as is, e.g. a device random read value of 95 becomes a baseline of
                        // 95000, on the same scale as the DEFAULT_*_RAND_MAX constants.
                        driveInfo.BenchBase = new BenchScoreBase()
                        {
                            PBSeqRead = device.m_pbSR,
                            PBSeqWrite = device.m_pbSW,
                            PBRanRead = device.m_pbRR * 1000,
                            PBRanWrite = device.m_pbRW * 1000,
                        };

                        driveInfoList.Add(driveInfo);
                    }

                    contextValues.DriveInfoList = driveInfoList;
                    // Selecting position 0 picks the first drive whenever the list is rebuilt; if
                    // the combo is bound to DriveIndex, its SelectionChanged handler then requests
                    // that drive's disk info.
                    contextValues.DriveIndex = 0;

                    // Reset progress time and remained time
                    progress.ProgressTime = TimeSpan.FromSeconds(0);
                    progress.RemainedTime = TimeSpan.FromSeconds(0);
                }
                else
                {
                    // Dummy mode fakes the reply: the mock raises W2AMessageCallbackEvent with a
                    // ready PBContextValues, which RequestDoneDummy copies into the live
                    // DataContext.
                    DummyMock dummy = new DummyMock();
                    dummy.W2AMessageCallbackEvent += RequestDoneDummy;
                    dummy.PushMessageP2F(string.Empty, string.Empty);
                }
            }));
        }

        /// <summary>
        /// Requests disk information with index
        /// </summary>
        /// <param name="diskIndex">Disk index</param>
        private void RequestDiskInfo(uint diskIndex)
        {
            // Asks for volumes, interface type and stored scores of one device by its device index
            // (DevIndex, not list position); the answer returns to RequestDone as a DISKINFO reply
            // and is applied by SetDiskInfo. Nothing is sent in dummy mode.
            if (!ResourceManager.UseDummy())
            {
                PBMsg.PBPresMsg msg = new PBMsg.PBPresMsg();
                msg.PB_CMD_TYPE = PBMsg.PBPresMsg.ePBP2FCmd_Type.ePBP2FCmd_REQ_DISK_INFO;
                msg.PB_DEV_INFO = new PBMsg.PBPresMsg.PERF_BENCH_DEV_LIST();
                msg.PB_DEV_INFO.DEVINDEX = diskIndex;

                string jsonMsg = JsonConvert.SerializeObject(msg, Formatting.Indented);

                uimWrapper.PushMessageP2F(PBMsg.PBCommon.GetGUID(), jsonMsg);
            }
        }

        /// <summary>
        /// Requests performance benchmark
        /// </summary>
        /// <param name="diskIndex">Disk index</param>
        private void RequestPerformBenchMark(uint diskIndex)
        {
            // Builds a PERFORM_BM command for the device index; the back end then replies with
            // PB_START, PROGRESS, REMAIN_TIME and finally PBRESULT, ERROR or PB_CANCELED, all
            // handled in RequestDone.
            PBMsg.PBPresMsg msg = new PBMsg.PBPresMsg();
            msg.PB_CMD_TYPE = PBMsg.PBPresMsg.ePBP2FCmd_Type.ePBP2FCmd_PERFORM_BM;
            msg.PB_DEV_INFO = new PBMsg.PBPresMsg.PERF_BENCH_DEV_LIST();
            msg.PB_DEV_INFO.DEVINDEX = diskIndex;

            string jsonMsg = JsonConvert.SerializeObject(msg, Formatting.Indented);
            if (!ResourceManager.UseDummy())
            {
                uimWrapper.PushMessageP2F(PBMsg.PBCommon.GetGUID(), jsonMsg);
            }
        }

        /// <summary>
        /// Requests stop performance benchmark
        /// </summary>
        private void RequestPBStop()
        {
            // A cancel command carries no device info, since only one run is tracked at a time;
            // the reply is PB_CANCELED, handled by PBCanceled, which re-enables the Start button
            // disabled in btnStart_Click.
            PBMsg.PBPresMsg msg = new PBMsg.PBPresMsg();
            msg.PB_CMD_TYPE = PBMsg.PBPresMsg.ePBP2FCmd_Type.ePBP2FCmd_CANCEL_BM;

            string jsonMsg = JsonConvert.SerializeObject(msg, Formatting.Indented);
            if (!ResourceManager.UseDummy())
            {
                uimWrapper.PushMessageP2F(PBMsg.PBCommon.GetGUID(), jsonMsg);
            }
        }

        /// <summary>
        /// Callback function when F2P message is received
        /// </summary>
        /// <param name="guid">GUID</param>
        /// <param name="message">F2P message received from CLI</param>
        private void RequestDone(string guid, string message)
        {
            // An empty reply is treated as the feature failing to load: the blocking operation is
            // reported finished with the Unknown completion type, an error is logged and a popup
            // is shown on the UI thread, and no other state changes.
            if (string.IsNullOrEmpty(message))
            {
                uimWrapper.NotifyBlockingOperationCompleted(this.FeatureID, true, string.Empty, UIMPW.eBlockingCompletionType.eBlockingCompletionType_Unknown);
                MagLogger.LOG_ERR(nameof(PerformanceBenchmark), "Performance Benchmark feature is not loaded correctly.");

                // Show error popup
                this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                {
                    new MagPopup(this, MagPopup.LayoutType.OneTextOneButton)
                    {
                        PopupTitle = ResourceManager.GetString("IDS_QUAVILOR_MAGICIAN"),
                        PopupMessage = ResourceManager.GetString("IDS_FAILED_TO_INITIALIZE"),
                    }.ShowPopup();
                }));
                return;
            }

            // check for dispatcher before invoking
            if (this.Dispatcher.Thread != null && !this.Dispatcher.Thread.IsAlive)
            {
                // prevent crash. means this child thread is dead
                return;
            }

            // The reply is decoded once here and then branched by RESP_TYPE; a type not listed
            // below is ignored.
            PBMsg.PBFeatMsg featMsg = JsonConvert.DeserializeObject<PBMsg.PBFeatMsg>(message);

            if (featMsg.RESP_TYPE == PBMsg.PBFeatMsg.ePBF2PResp_Type.ePBF2PResp_DISKINFO)
            {
                // Received disk info
                if (featMsg.PB_DEV_INFO != null)
                {
                    // Replies without device info are dropped, since SetDiskInfo looks the drive
                    // up by PB_DEV_INFO.DISK_INDEX.
                    SetDiskInfo(featMsg);
                }
            }
            else if (featMsg.RESP_TYPE == PBMsg.PBFeatMsg.ePBF2PResp_Type.ePBF2PResp_PB_START)
            {
                // Received message for start
                if (this.isBlockingOperation)
                {
                    // A start reply only changes anything while another feature's blocking
                    // operation is running; a run started by this view's own Start button has
                    // already set these values in btnStart_Click.
                    this.isBenchInProgress = true;
                    this.benchFromHome = true;

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        PBContextValues contextValues = DataContext as PBContextValues;
                        for (int i = 0; i < contextValues.DriveInfoList.Count; i++)
                        {
                            // DISK_INDEX is a device index, so it is translated to the list
                            // position SetValueToStartPB expects by scanning for the matching
                            // DevIndex; if none matches, only SetDisplayInfo runs.
                            if (contextValues.DriveInfoList[i].DevIndex == featMsg.DISK_INDEX)
                            {
                                SetValueToStartPB(i);
                                break;
                            }
                        }
                        SetDisplayInfo();
                    }));
                }
            }
            else if (featMsg.RESP_TYPE == PBMsg.PBFeatMsg.ePBF2PResp_Type.ePBF2PResp_PROGRESS)
            {
                // Received progress
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    PBContextValues contextValues = DataContext as PBContextValues;
                    if (contextValues == null)
                    {
                        return;
                    }

                    DriveInfo inBenchDrive = null;
                    // Progress is not tagged with a drive here, so it is applied to the first
                    // drive in the Progressing state; the stored value lets each drive show its
                    // own progress when the user switches back to it.
                    foreach (DriveInfo drive in contextValues.DriveInfoList)
                    {
                        if (drive.ProgressInfo.State == eProgressState.Progressing)
                        {
                            inBenchDrive = drive;
                            inBenchDrive.ProgressInfo.Progress = featMsg.PROGRESS;
                            break;
                        }
                    }

                    var selectedDrive = this.cbDrives.SelectedItem as DriveInfo;
                    // The shared progress control is touched only when the running drive is the
                    // one selected, so viewing another drive during a run does not show the
                    // running drive's numbers.
                    if (inBenchDrive != null && selectedDrive != null && inBenchDrive.DevIndex == selectedDrive.DevIndex)
                    {
                        this.progress.Progress = inBenchDrive.ProgressInfo.Progress;
                    }
                }));
            }
            else if (featMsg.RESP_TYPE == PBMsg.PBFeatMsg.ePBF2PResp_Type.ePBF2PResp_REMAIN_TIME)
            {
                // Received remain time
                this.Dispatcher.Invoke(new Action(() =>
                {
                    PBContextValues contextValues = DataContext as PBContextValues;
                    if (contextValues == null)
                    {
                        return;
                    }

                    DriveInfo inBenchDrive = null;
                    foreach (DriveInfo drive in contextValues.DriveInfoList)
                    {
                        if (drive.ProgressInfo.State == eProgressState.Progressing)
                        {
                            inBenchDrive = drive;
                            // REMAIN_TIME is a count of seconds, e.g. 42 becomes a 00:00:42
                            // TimeSpan, stored per drive and mirrored to the control only for the
                            // selected drive.
                            inBenchDrive.ProgressInfo.EstimatedTime = TimeSpan.FromSeconds(featMsg.REMAIN_TIME);
                            break;
                        }
                    }

                    var selectedDrive = this.cbDrives.SelectedItem as DriveInfo;
                    if (inBenchDrive != null && selectedDrive != null && inBenchDrive.DevIndex == selectedDrive.DevIndex)
                    {
                        this.progress.RemainedTime = inBenchDrive.ProgressInfo.EstimatedTime;
                    }
                }));
            }
            else if (featMsg.RESP_TYPE == PBMsg.PBFeatMsg.ePBF2PResp_Type.ePBF2PResp_PBRESULT)
            {
                // Received result
                this.SetPBResult(featMsg);
            }
            else if (featMsg.RESP_TYPE == PBMsg.PBFeatMsg.ePBF2PResp_Type.ePBF2PResp_PB_CANCELED)
            {
                // Received cancel
                this.PBCanceled();
            }
            else if (featMsg.RESP_TYPE == PBMsg.PBFeatMsg.ePBF2PResp_Type.ePBF2PResp_ERROR)
            {
                // Received error
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // The error path first restores the idle Start button and stops the timer,
                    // even when no drive is found in the Progressing state below.
                    this.isBenchInProgress = false;

                    this.btnStart.IsEnabled = true;
                    this.btnStart.Content = ResourceManager.GetString("IDS_START");
                    this.btnStart.Tag = ResourceManager.GetString("IDS_STOP");

                    this.progress.TimerStop();

                    PBContextValues contextValues = DataContext as PBContextValues;
                    if (contextValues == null)
                    {
                        return;
                    }

                    DriveInfo inBenchDrive = null;
                    foreach (DriveInfo drive in contextValues.DriveInfoList)
                    {
                        if (drive.ProgressInfo.State == eProgressState.Progressing)
                        {
                            inBenchDrive = drive;
                            break;
                        }
                    }

                    if (inBenchDrive != null)
                    {
                        // A failed run keeps a full bar (100) in the Error state with the elapsed
                        // time captured from the progress control, so the drive shows the failure
                        // when it is selected again.
                        inBenchDrive.ProgressInfo.State = eProgressState.Error;
                        inBenchDrive.ProgressInfo.Progress = 100;
                        inBenchDrive.ProgressInfo.EstimatedTime = TimeSpan.Zero;
                        inBenchDrive.ProgressInfo.ProgressTime = this.progress.ProgressTime;
                        if (contextValues.SelectedDrive != null && contextValues.SelectedDrive.DevIndex == inBenchDrive.DevIndex)
                        {
                            this.progress.State = inBenchDrive.ProgressInfo.State;
                            this.progress.Progress = inBenchDrive.ProgressInfo.Progress;
                            this.progress.ProgressTime = inBenchDrive.ProgressInfo.ProgressTime;
                            this.progress.RemainedTime = inBenchDrive.ProgressInfo.EstimatedTime;
                            this.progress.SetProgress(inBenchDrive.ProgressInfo.Progress);
                            this.progress.Message = ResourceManager.GetString("IDS_PB_FAILED");
                        }
                    }

                    // Error codes map to specific toast texts; any other code falls through to the
                    // generic "completed with errors" message.
                    if (featMsg.PB_ERROR_DESC == ePBC_ERR_TYPE.ePBC_ERR_NO_FREE_SPACE_AVAILABLE)
                    {
                        this.toastMesg = ResourceManager.GetString("IDS_PB_NOT_ENOUGH_SPACE");
                    }
                    else if (featMsg.PB_ERROR_DESC == ePBC_ERR_TYPE.ePBC_ERR_VOLUME_NOT_FOUND)
                    {
                        this.toastMesg = ResourceManager.GetString("IDS_VOLUME_NOT_FOUND");
                    }
                    else if (featMsg.PB_ERROR_DESC == ePBC_ERR_TYPE.ePBC_ERR_VOLUME_NOT_FORMATTED)
                    {
                        this.toastMesg = ResourceManager.GetString("IDS_VOLUME_NOT_FORMATTED");
                    }
                    else if (featMsg.PB_ERROR_DESC == ePBC_ERR_TYPE.ePBC_ERR_VOLUME_ACCESS_DENIED)
                    {
                        this.toastMesg = ResourceManager.GetString("IDS_VOLUME_ACCESS_DENIED");
                    }
                    else if (featMsg.PB_ERROR_DESC == ePBC_ERR_TYPE.ePBC_ERR_EXCEED_TIME_LIMIT)
                    {
                        this.toastMesg = ResourceManager.GetString("IDS_EXCEED_TIME_LIMIT");
                    }
                    else
                    {
                        this.toastMesg = ResourceManager.GetString("IDS_PB_COMPLETE_WITH_ERRORS");
                    }

                    // When another feature's blocking operation is running, or the run was started
                    // from elsewhere, the error is recorded on the drive but neither the
                    // completion notice nor a toast is raised here.
                    if (isBlockingOperation || this.benchFromHome)
                    {
                        this.benchFromHome = false;
                        return;
                    }

                    MagLogger.LOG_INF(nameof(PerformanceBenchmark), "Performance Benchmark is completed with errors.");

                    string popupMessage = string.Format(ResourceManager.GetString("IDS_POPUP_ERROR"), ResourceManager.GetString("IDS_PB"));
                    // Reports this feature's blocking operation as finished with the Error
                    // completion type, passing a popup text built from the IDS_POPUP_ERROR format
                    // and the feature name.
                    uimWrapper.NotifyBlockingOperationCompleted(this.FeatureID, false, popupMessage, UIMPW.eBlockingCompletionType.eBlockingCompletionType_Error);

                    // Any toast still open is closed first so only one toast from this view is
                    // visible at a time.
                    if (this.toast != null && !this.toast.IsClosed)
                    {
                        this.toast.Close();
                    }

                    // The toast is keyed by list position; if inBenchDrive is null, IndexOf yields
                    // -1 and the toast goes to the pending fields with index -1.
                    int diskIndex = contextValues.DriveInfoList.IndexOf(inBenchDrive);
                    // The toast is shown now only if the view is on screen and the failed drive is
                    // the selected one; otherwise it waits for ShowView.
                    if (this.IsViewOnDisplay() && diskIndex >= 0 && contextValues.DriveIndex == diskIndex)
                    {
                        toast = new MagToastPopup(this, eToastType.Error);
                        toast.ShowToast(-1, this.toastMesg);
                    }
                    else
                    {
                        this.isPendingToastToShow = true;
                        this.pendingToastIndex = diskIndex;
                        this.pendingToastMsg = this.toastMesg;
                        this.pendingToastType = eToastType.Error;
                    }
                }));
            }
        }

        /// <summary>
        /// Callback function when F2P message is received with dummy 
        /// </summary>
        /// <param name="contextValues">Context values</param>
        private void RequestDoneDummy(PBContextValues contextValues)
        {
            // Dummy replies replace the drive list and selection wholesale; per-drive progress in
            // the old list is not carried over.
            PBContextValues selectContextValues = DataContext as PBContextValues;
            if (selectContextValues != null)
            {
                selectContextValues.DriveInfoList = contextValues.DriveInfoList;
                selectContextValues.DriveIndex = contextValues.DriveIndex;
            }
        }

        /// <summary>
        /// Reset values when PB is canceled
        /// </summary>
        private void PBCanceled()
        {
            // Invoke blocks until the UI reset below has run, so the log line and cancel notice
            // that follow always come after the drive has been reset.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.progress.TimerStop();

                PBContextValues contextValues = DataContext as PBContextValues;
                if (contextValues == null)
                {
                    return;
                }

                // Selected drive state is progress
                DriveInfo inBenchDrive = null;
                foreach (DriveInfo drive in contextValues.DriveInfoList)
                {
                    if (drive.ProgressInfo.State == eProgressState.Progressing)
                    {
                        // A canceled run is wiped back to Default: progress and times go to zero
                        // and LatestScore is replaced with a new BenchScore. The previous latest
                        // score was already moved into history by SetValueToStartPB, so it is not
                        // lost.
                        drive.ProgressInfo.Progress = 0;
                        drive.ProgressInfo.ProgressTime = TimeSpan.Zero;
                        drive.ProgressInfo.EstimatedTime = TimeSpan.Zero;
                        drive.ProgressInfo.State = eProgressState.Default;
                        drive.LatestScore = new BenchScore();

                        inBenchDrive = drive;
                        break;
                    }
                }

                var selectedDrive = this.cbDrives.SelectedItem as DriveInfo;
                if (inBenchDrive != null && selectedDrive != null && inBenchDrive.DevIndex == selectedDrive.DevIndex)
                {
                    this.progress.SetProgress(inBenchDrive.ProgressInfo.Progress);
                    this.progress.ProgressTime = inBenchDrive.ProgressInfo.ProgressTime;
                    this.progress.RemainedTime = inBenchDrive.ProgressInfo.EstimatedTime;
                }

                // Unlike the result and error paths, cancel clears benchFromHome and
                // isBenchInProgress unconditionally and always sends the cancel notice below.
                this.benchFromHome = false;
                this.isBenchInProgress = false;

                this.btnStart.IsEnabled = true;
                this.btnStart.Content = ResourceManager.GetString("IDS_START");
                this.btnStart.Tag = ResourceManager.GetString("IDS_STOP");
            }));

            MagLogger.LOG_INF(nameof(PerformanceBenchmark), "Performance Benchmark is canceled.");

            string popupMessage = string.Format(ResourceManager.GetString("IDS_POPUP_CANCEL"), ResourceManager.GetString("IDS_PB"));
            // The cancel is reported with the Error completion type and a popup text built from
            // the IDS_POPUP_CANCEL format.
            uimWrapper.NotifyBlockingOperationCompleted(this.FeatureID, false, popupMessage, UIMPW.eBlockingCompletionType.eBlockingCompletionType_Error);
        }

        /// <summary>
        /// Sets disk info
        /// </summary>
        /// <param name="featMsg">PB feature message</param>
        private void SetDiskInfo(PBMsg.PBFeatMsg featMsg)
        {
            // All drive and control updates run on the UI thread; SetDisplayInfo is called only
            // after this synchronous Invoke returns, so it sees the updated drive.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                PBContextValues contextValues = DataContext as PBContextValues;
                if (contextValues == null)
                {
                    return;
                }

                DriveInfo driveInfo = null;
                foreach (DriveInfo drive in contextValues.DriveInfoList)
                {
                    // The drive is matched by device index; a reply for a drive no longer in the
                    // list is dropped without touching the display.
                    if (drive.DevIndex == featMsg.PB_DEV_INFO.DISK_INDEX)
                    {
                        driveInfo = drive;
                        break;
                    }
                }

                if (driveInfo == null)
                {
                    // Could not find drive info for index
                    return;
                }

                // Only drives whose genuine flag is false get default baselines, chosen by
                // interface type; for a genuine drive, or any interface other than NVMe and SATA,
                // the baselines from RequestInfo stay in place.
                if (!(driveInfo.IsQuavilorSSD))
                {
                    // Non-Genuine Quavilor SSD PB max score
                    if (featMsg.PB_DEV_INFO.INTERFACE_TYPE == ePBC_Interface_Type.ePBC_Interface_Type_NVMe)
                    {
                        // NVMe
                        driveInfo.BenchBase.PBSeqRead = DEFAULT_NVME_SEQ_MAX;
                        driveInfo.BenchBase.PBSeqWrite = DEFAULT_NVME_SEQ_MAX;
                        driveInfo.BenchBase.PBRanRead = DEFAULT_NVME_RAND_MAX;
                        driveInfo.BenchBase.PBRanWrite = DEFAULT_NVME_RAND_MAX;
                    }
                    else if (featMsg.PB_DEV_INFO.INTERFACE_TYPE == ePBC_Interface_Type.ePBC_Interface_Type_SATA)
                    {
                        // SATA
                        driveInfo.BenchBase.PBSeqRead = DEFAULT_SATA_SEQ_MAX;
                        driveInfo.BenchBase.PBSeqWrite = DEFAULT_SATA_SEQ_MAX;
                        driveInfo.BenchBase.PBRanRead = DEFAULT_SATA_RAND_MAX;
                        driveInfo.BenchBase.PBRanWrite = DEFAULT_SATA_RAND_MAX;
                    }
                }

                // A drive with no volumes cannot be benchmarked: a Default state becomes
                // Restricted, Start is disabled and the "volume not found" message shown, while a
                // Progressing, Complete or Error state is left as is.
                driveInfo.VolumeCnt = featMsg.PB_DEV_INFO.VOLUME_CNT;

                if (driveInfo.VolumeCnt < 1)
                {
                    if (driveInfo.ProgressInfo.State == eProgressState.Default)
                    {
                        driveInfo.ProgressInfo.State = eProgressState.Restricted;
                    }

                    this.btnStart.IsEnabled = false;
                    this.progress.Message = ResourceManager.GetString("IDS_VOLUME_NOT_FOUND");
                }
                else
                {
                    // Once volumes reappear, only a Restricted state is lifted back to Default, so
                    // other states survive repeated disk info refreshes.
                    if (driveInfo.ProgressInfo.State == eProgressState.Restricted)
                    {
                        // Prev state is restricted
                        driveInfo.ProgressInfo.State = eProgressState.Default;
                    }

                    this.progress.Message = ResourceManager.GetString(string.Empty);
                }

                // Copies the drive's stored progress into the shared control so switching drives
                // shows that drive's own state.
                this.progress.State = driveInfo.ProgressInfo.State;
                this.progress.Progress = driveInfo.ProgressInfo.Progress;
                this.progress.ProgressTime = driveInfo.ProgressInfo.ProgressTime;
                this.progress.RemainedTime = driveInfo.ProgressInfo.EstimatedTime;

                // History is rebuilt from the reply on every refresh: the latest record first
                // (when its record time is not the empty string), then the stored records in the
                // order received.
                var history = new ObservableCollection<BenchScore>();

                if (featMsg.PB_RESULT.PB_LATEST.PB_RECORD_TIME != string.Empty)
                {
                    var record = new BenchScore();
                    record.MeasureTime = featMsg.PB_RESULT.PB_LATEST.PB_RECORD_TIME;
                    // Each record takes its maximums from the drive's current baseline, so all
                    // entries for a drive are drawn against the same scale.
                    record.MaxSeqRead = driveInfo.BenchBase.PBSeqRead;
                    record.MaxSeqWrite = driveInfo.BenchBase.PBSeqWrite;
                    record.MaxRanRead = driveInfo.BenchBase.PBRanRead;
                    record.MaxRanWrite = driveInfo.BenchBase.PBRanWrite;
                    // The reply's scores are cast to int, so a fractional value such as 512.7 is
                    // stored as 512.
                    record.SeqRead = (int)featMsg.PB_RESULT.PB_LATEST.SEQ_READ;
                    record.SeqWrite = (int)featMsg.PB_RESULT.PB_LATEST.SEQ_WRITE;
                    record.RanRead = (int)featMsg.PB_RESULT.PB_LATEST.RAND_READ;
                    record.RanWrite = (int)featMsg.PB_RESULT.PB_LATEST.RAND_WRITE;
                    history.Add(record);
                }

                if (featMsg.PB_RESULT.PB_RECORD != null)
                {
                    for (int i = 0; i < featMsg.PB_RESULT.PB_RECORD.Count; i++)
                    {
                        var record = new BenchScore();
                        record.MeasureTime = featMsg.PB_RESULT.PB_RECORD[i].PB_RECORD_TIME;
                        record.MaxSeqRead = driveInfo.BenchBase.PBSeqRead;
                        record.MaxSeqWrite = driveInfo.BenchBase.PBSeqWrite;
                        record.MaxRanRead = driveInfo.BenchBase.PBRanRead;
                        record.MaxRanWrite = driveInfo.BenchBase.PBRanWrite;
                        record.SeqRead = (int)featMsg.PB_RESULT.PB_RECORD[i].SEQ_READ;
                        record.SeqWrite = (int)featMsg.PB_RESULT.PB_RECORD[i].SEQ_WRITE;
                        record.RanRead = (int)featMsg.PB_RESULT.PB_RECORD[i].RAND_READ;
                        record.RanWrite = (int)featMsg.PB_RESULT.PB_RECORD[i].RAND_WRITE;
                        history.Add(record);
                    }
                }

                driveInfo.BenchHistory = history;
            }));

            SetDisplayInfo();
        }

        /// <summary>
        /// Sets benchmark result
        /// </summary>
        /// <param name="featMsg">PB feature message</param>
        private void SetPBResult(PBMsg.PBFeatMsg featMsg)
        {
            // The timer is stopped and the run flag cleared before switching to the UI thread; the
            // rest of the result handling runs inside Invoke.
            this.progress.TimerStop();
            this.isBenchInProgress = false;

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Reset button content
                this.btnStart.Content = ResourceManager.GetString("IDS_START");
                this.btnStart.Tag = ResourceManager.GetString("IDS_STOP");

                PBContextValues contextValues = DataContext as PBContextValues;
                if (contextValues == null)
                {
                    return;
                }

                // Set progress state to complete
                DriveInfo inBenchDrive = null;
                foreach (DriveInfo drive in contextValues.DriveInfoList)
                {
                    if (drive.ProgressInfo.State == eProgressState.Progressing)
                    {
                        inBenchDrive = drive;
                        break;
                    }
                }

                // Without a drive in the Progressing state (for example after a cancel has already
                // reset it), the result is dropped.
                if (inBenchDrive == null)
                {
                    return;
                }

                // The measured elapsed time is taken from the progress control, whose timer
                // started in SetValueToStartPB.
                inBenchDrive.ProgressInfo.State = eProgressState.Complete;
                inBenchDrive.ProgressInfo.ProgressTime = this.progress.ProgressTime;

                // Set latest benchmark result
                inBenchDrive.LatestScore = new BenchScore()
                {
                    MeasureTime = featMsg.PB_RESULT.PB_LATEST.PB_RECORD_TIME,
                    MaxSeqRead = inBenchDrive.BenchBase.PBSeqRead,
                    MaxSeqWrite = inBenchDrive.BenchBase.PBSeqWrite,
                    MaxRanRead = inBenchDrive.BenchBase.PBRanRead,
                    MaxRanWrite = inBenchDrive.BenchBase.PBRanWrite,
                    SeqRead = (int)featMsg.PB_RESULT.PB_LATEST.SEQ_READ,
                    SeqWrite = (int)featMsg.PB_RESULT.PB_LATEST.SEQ_WRITE,
                    RanRead = (int)featMsg.PB_RESULT.PB_LATEST.RAND_READ,
                    RanWrite = (int)featMsg.PB_RESULT.PB_LATEST.RAND_WRITE,
                };

                if (contextValues.SelectedDrive != null && contextValues.SelectedDrive.DevIndex == inBenchDrive.DevIndex)
                {
                    this.progress.State = inBenchDrive.ProgressInfo.State;
                    this.progress.ProgressTime = inBenchDrive.ProgressInfo.ProgressTime;
                    this.progress.RemainedTime = TimeSpan.Zero;
                    // The selected drive's bar is forced to 100 and the remaining time to zero,
                    // regardless of the last progress reply received.
                    this.progress.SetProgress(100);
                }

                this.SetDisplayInfo();

                // Same suppression as in the error path: while another feature blocks, or for a
                // run started from elsewhere, no completion notice or toast is raised.
                if (isBlockingOperation || this.benchFromHome)
                {
                    this.benchFromHome = false;
                    return;
                }

                MagLogger.LOG_INF(nameof(PerformanceBenchmark), "Performance Benchmark is completed.");

                string popupMessage = string.Format(ResourceManager.GetString("IDS_POPUP_COMPLETE"), ResourceManager.GetString("IDS_PB"));
                // Reports this feature's blocking operation as finished with the Success
                // completion type, passing a popup text built from the IDS_POPUP_COMPLETE format.
                uimWrapper.NotifyBlockingOperationCompleted(this.FeatureID, false, popupMessage, UIMPW.eBlockingCompletionType.eBlockingCompletionType_Success);

                this.toastMesg = ResourceManager.GetString("IDS_PB_COMPLETED");

                if (this.toast != null && !this.toast.IsClosed)
                {
                    this.toast.Close();
                }

                int diskIndex = contextValues.DriveInfoList.IndexOf(inBenchDrive);
                // Shown immediately only when the view is on screen and the finished drive is the
                // selected list position; otherwise stored for ShowView.
                if (this.IsViewOnDisplay() && diskIndex >= 0 && diskIndex == contextValues.DriveIndex)
                {
                    toast = new MagToastPopup(this, eToastType.Success);
                    toast.ShowToast(-1, this.toastMesg);
                }
                else
                {
                    this.isPendingToastToShow = true;
                    this.pendingToastIndex = diskIndex;
                    this.pendingToastMsg = this.toastMesg;
                    this.pendingToastType = eToastType.Success;
                }
            }));
        }

        /// <summary>
        /// Sets history
        /// </summary>
        /// <param name="condition">Condition of period combobox</param>
        private void SetHistory(int condition)
        {
            // The condition argument is not read; the period always comes from the history combo's
            // current item.
            PBContextValues contextValues = DataContext as PBContextValues;
            if (contextValues == null || contextValues.SelectedDrive == null)
            {
                return;
            }

            PeriodInfo selectedPeriod = this.cbHistory.SelectedItem as PeriodInfo;
            if (selectedPeriod == null)
            {
                return;
            }

            ObservableCollection<BenchScore> history = new ObservableCollection<BenchScore>();
            // Rebuilds the displayed list from the selected drive's full history, keeping only
            // entries measured after the period cutoff, e.g. with a cutoff of D an entry at D plus
            // one day is kept and one at D minus one day is dropped.
            foreach (var item in contextValues.SelectedDrive.BenchHistory)
            {
                DateTime measureTime;
                // An unparsable time leaves DateTime.MinValue, which is never later than the
                // cutoff unless the cutoff is itself MinValue, so such entries are dropped.
                DateTime.TryParse(item.MeasureTime, out measureTime);

                // When the drive has no latest result, no entry is excluded for matching it.
                if (contextValues.SelectedDrive.LatestScore.MeasureTime == ResourceManager.GetString("IDS_NO_RESULT"))
                {
                    // No latest result
                }
                else
                {
                    // Has latest result
                    DateTime latestTime;
                    DateTime.TryParse(contextValues.SelectedDrive.LatestScore.MeasureTime, out latestTime);

                    // same time result will be excluded(because it will be inserted to history list when start PB)
                    if (DateTime.Compare(latestTime, measureTime) == 0 && contextValues.SelectedDrive.ProgressInfo.State != eProgressState.Progressing)
                    {
                        continue;
                    }
                }

                DateTime.TryParse(item.MeasureTime, out measureTime);
                if (DateTime.Compare(selectedPeriod.DateTime, measureTime) < 0)
                {
                    history.Add(item);
                }
            }

            // The filtered list replaces BenchScores; the full BenchHistory is left intact so
            // changing the period can widen the list again.
            contextValues.SelectedDrive.BenchScores = history;
            // An empty result swaps the list for a message specific to the chosen period.
            if (history.Count == 0)
            {
                this.lbBenchResults.Visibility = Visibility.Collapsed;
                this.layoutNoHistory.Visibility = Visibility.Visible;
                this.txtNoHistory.Text = selectedPeriod.PeriodNoHistoryString;
            }
            else
            {
                this.lbBenchResults.Visibility = Visibility.Visible;
                this.layoutNoHistory.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets display values
        /// </summary>
        private void SetDisplayInfo()
        {
            // Recomputes button states and progress from the selected drive, then refreshes the
            // history list; called from several paths, including off the UI thread via the
            // dispatcher.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                PBContextValues contextValues = DataContext as PBContextValues;
                if (contextValues == null)
                {
                    return;
                }

                DriveInfo driveInfo = contextValues.SelectedDrive;
                if (driveInfo == null)
                {
                    return;
                }

                this.progress.State = driveInfo.ProgressInfo.State;

                // Since && binds tighter than ||, controls are disabled when another feature
                // blocks, the drive is Restricted, or a run is going on for some other drive; the
                // drive that is running keeps Start enabled so it can act as Stop.
                if (isBlockingOperation || driveInfo.ProgressInfo.State == eProgressState.Restricted || this.isBenchInProgress && driveInfo.ProgressInfo.State != eProgressState.Progressing)
                {
                    this.btnStart.IsEnabled = false;
                    this.btnExport.IsEnabled = false;

                    // A Restricted drive shows an empty bar; in the other disabled cases the bar
                    // keeps whatever it last showed.
                    if (driveInfo.ProgressInfo.State == eProgressState.Restricted)
                    {
                        this.progress.SetProgress(0);
                    }
                }
                else
                {
                    this.progress.SetProgress(driveInfo.ProgressInfo.Progress);
                    this.progress.ProgressTime = driveInfo.ProgressInfo.ProgressTime;
                    this.progress.RemainedTime = driveInfo.ProgressInfo.EstimatedTime;

                    this.btnStart.IsEnabled = true;

                    // Export is allowed only for a drive with a real latest result and a Complete
                    // state, so an Error, Default or running drive cannot be exported.
                    if (driveInfo.LatestScore.MeasureTime != ResourceManager.GetString("IDS_NO_RESULT")
                        && driveInfo.ProgressInfo.State == eProgressState.Complete)
                    {
                        this.btnExport.IsEnabled = true;
                    }
                    else
                    {
                        this.btnExport.IsEnabled = false;
                    }
                }

                this.SetHistory(cbHistory.SelectedIndex);
            }));
        }

        /// <summary>
        /// Sets values when start PB
        /// </summary>
        /// <param name="index">Array index</param>
        private void SetValueToStartPB(int index)
        {
            // index is a position in DriveInfoList, not a device index; an index outside the list
            // throws rather than returning here.
            PBContextValues contextValues = DataContext as PBContextValues;
            if (contextValues == null)
            {
                return;
            }

            DriveInfo driveInfo = contextValues.DriveInfoList[index];
            if (driveInfo == null)
            {
                return;
            }

            // Marks the drive as the one running; the PROGRESS, REMAIN_TIME, PBRESULT, ERROR and
            // cancel handlers all find it again by this state.
            driveInfo.ProgressInfo.State = eProgressState.Progressing;
            this.progress.State = driveInfo.ProgressInfo.State;

            this.progress.SetProgress(driveInfo.ProgressInfo.Progress);
            // The progress timer is started with a 135-second value and the bar reset to zero for
            // the new run.
            this.progress.TimerStart(TimeSpan.FromSeconds(135));
            this.progress.SetProgress(0);

            // The previous latest score is moved into history before the new run: with history
            // [t1, t0] and latest t2 it becomes [t2, t1, t0], but when history already starts with
            // the latest time, as SetDiskInfo arranges, nothing is inserted, so no duplicate
            // appears.
            if (driveInfo.LatestScore.MeasureTime != ResourceManager.GetString("IDS_NO_RESULT"))
            {
                if (driveInfo.BenchHistory.Count != 0)
                {
                    DateTime measureTime;
                    DateTime.TryParse(driveInfo.BenchHistory[0].MeasureTime, out measureTime);

                    DateTime latestTime;
                    DateTime.TryParse(driveInfo.LatestScore.MeasureTime, out latestTime);
                    if (DateTime.Compare(latestTime, measureTime) != 0)
                    {
                        driveInfo.BenchHistory.Insert(0, driveInfo.LatestScore);
                    }
                }
                else
                {
                    driveInfo.BenchHistory.Add(driveInfo.LatestScore);
                }

                // LatestScore is reset so the latest-result area and Export reflect that no result
                // exists for the new run yet.
                driveInfo.LatestScore = new BenchScore();

                // The history refresh only happens when a previous result was moved; otherwise the
                // displayed list is unchanged.
                this.SetHistory(cbHistory.SelectedIndex);
            }

            this.btnExport.IsEnabled = false;
        }

        /// <summary>
        /// Event handler for "Start" button's click event: starts the benchmark of the selected
        /// drive, or stops the one running
        /// </summary>
        /// <param name="sender">Object that the event occurred</param>
        /// <param name="e">Event data</param>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            PBContextValues contextValues = DataContext as PBContextValues;
            if (contextValues == null || contextValues.SelectedDrive == null)
            {
                return;
            }

            // While a run is active the button acts as Stop: it is disabled until the cancel reply
            // arrives, and PBCanceled or the error path re-enables it.
            if (this.isBenchInProgress)
            {
                this.btnStart.IsEnabled = false;
                this.RequestPBStop();
                return;
            }

            MagLogger.LOG_INF(nameof(PerformanceBenchmark), "Performance Benchmark is started.");
            if (!ResourceManager.UseDummy())
            {
                // Tells the main window this feature has started a blocking operation, so other
                // features set their own blocking flags; skipped in dummy mode.
                uimWrapper.NotifyBlockingOperationStarted(this.FeatureID, false, ResourceManager.GetString("IDS_PB"));
            }

            this.isBenchInProgress = true;
            // The request uses the device index while SetValueToStartPB uses the list position of
            // the selected drive; both describe the same drive.
            this.RequestPerformBenchMark(contextValues.SelectedDrive.DevIndex);
            this.SetValueToStartPB(contextValues.DriveIndex);
            // Swaps the label pair so the button shows Stop while the Tag holds the Start label.
            this.btnStart.Content = ResourceManager.GetString("IDS_STOP");
            this.btnStart.Tag = ResourceManager.GetString("IDS_START");
        }

        /// <summary>
        /// Event handler for "ToolTip" button's click event
        /// </summary>
        /// <param name="sender">Object that the event occurred</param>
        /// <param name="e">Event data</param>
        private void btnToolTip_Click(object sender, RoutedEventArgs e)
        {
            // A new tooltip is created only when none is open, so repeated clicks do not stack
            // tooltips.
            if (this.toolTip == null || this.toolTip.IsClosed)
            {
                this.toolTip = new MagToolTip(this.btnToolTip);
                this.toolTip.ShowToolTip(ResourceManager.GetString("IDS_PB_TOOLTIP_DESC"));
            }
        }

        /// <summary>
        /// Event handler for "Export" button's click event
        /// </summary>
        /// <param name="sender">Object that the event occurred</param>
        /// <param name="e">Event data</param>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            PBContextValues contextValues = DataContext as PBContextValues;

            // The suggested file name is the feature name plus an eight-digit year-month-day
            // stamp, e.g. "<name>_YYYYMMDD".
            DateTime now = DateTime.Now;
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = "PNG Image File(*.png) | *.png";
            sfd.FileName = ResourceManager.GetString("IDS_PB") + "_" + now.ToString("yyyyMMdd");

            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Usage is recorded only after the user confirms a file name; canceling the dialog
                // does nothing.
                SetFeatureUsage(eFeatureUsage.PB_EXPORT);
                RenderTargetBitmap renderTargetBitmap = null;

                try
                {
                    // The image is rendered from a separate export control built from the selected
                    // drive's model name and latest score, with the on-screen section titles
                    // copied in so it matches the current language.
                    var exportTarget = new PerformanceBenchmarkExport(contextValues.SelectedDrive.ModelName, contextValues.SelectedDrive.LatestScore);
                    exportTarget.txtResultsTitle.Text = this.txtResultsTitle.Text;
                    exportTarget.txtResultsSeqTitle.Text = this.txtResultsSeqTitle.Text;
                    exportTarget.txtResultsRanTitle.Text = this.txtResultsRanTitle.Text;
                    exportTarget.txtLatestSeqReadDesc.Text = this.txtLatestSeqReadDesc.Text;
                    exportTarget.txtLatestSeqWriteDesc.Text = this.txtLatestSeqWriteDesc.Text;
                    exportTarget.txtLatestRanReadDesc.Text = this.txtLatestRanReadDesc.Text;
                    exportTarget.txtLatestRanWriteDesc.Text = this.txtLatestRanWriteDesc.Text;

                    // The export control is never placed in the visual tree, so it is measured,
                    // arranged and laid out by hand at its own Width and Height before rendering.
                    var exportSize = new Size(exportTarget.Width, exportTarget.Height);
                    exportTarget.Measure(exportSize);
                    exportTarget.Arrange(new Rect(new Point(0, 0), exportSize));
                    exportTarget.UpdateLayout();

                    // Renders at 96 DPI, so the PNG's pixel size equals the control's size in
                    // device-independent units, e.g. a 600 by 400 control becomes a 600 by 400
                    // pixel image.
                    renderTargetBitmap = new RenderTargetBitmap((int)exportSize.Width, (int)exportSize.Height, 96d, 96d, System.Windows.Media.PixelFormats.Default);
                    renderTargetBitmap.Render(exportTarget);

                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

                    using (Stream stream = File.Create(sfd.FileName))
                    {
                        encoder.Save(stream);
                    }
                }
                catch
                {
                    MagLogger.LOG_ERR(nameof(PerformanceBenchmark), "PerformanceBenchmark export failed");
                    new MagPopup(this, MagPopup.LayoutType.OneTextOneButton)
                    {
                        PopupTitle = ResourceManager.GetString("IDS_SAVE"),
                        PopupMessage = ResourceManager.GetString("IDS_SAVE_FAIL"),
                    }.ShowPopup();
                    return;
                }
                finally
                {
                    // The bitmap is cleared and the garbage collector run twice around the
                    // finalizer wait, so the large rendered buffer is released right after each
                    // export.
                    if (renderTargetBitmap != null)
                    {
                        renderTargetBitmap.Clear();
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                    }
                }

                MagLogger.LOG_INF(nameof(PerformanceBenchmark), "PerformanceBenchmark export completed");

                new MagPopup(this, MagPopup.LayoutType.OneTextOneButton)
                {
                    PopupTitle = ResourceManager.GetString("IDS_SAVE"),
                    PopupMessage = ResourceManager.GetString("IDS_SAVE_SUCCESS"),
                }.ShowPopup();
            }
        }

        /// <summary>
        /// Event handler for "SelectionChanged" event
        /// </summary>
        /// <param name="sender">ComboBox that the event occurred</param>
        /// <param name="e">Event data</param>
        private void cbDrives_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection (for example while the drive list is being replaced) is ignored.
            var driveInfo = cbDrives.SelectedItem as DriveInfo;

            if (driveInfo == null)
            {
                return;
            }

            // Only a visible view reacts: it closes any open toast, reports the selected position
            // through NotifyDriveSelected, and requests disk info for the new drive; the reply
            // updates the display through SetDiskInfo.
            if (IsViewOnDisplay())
            {
                if (this.toast != null && !this.toast.IsClosed)
                {
                    this.toast.Close();
                }

                NotifyDriveSelected(cbDrives.SelectedIndex);
                this.RequestDiskInfo(driveInfo.DevIndex);
            }
        }

        /// <summary>
        /// Event handler for "SelectionChanged" event
        /// </summary>
        /// <param name="sender">ComboBox that the event occurred</param>
        /// <param name="e">Event data</param>
        private void cbHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the period re-filters the selected drive's history without asking for new
            // data.
            this.SetHistory(cbHistory.SelectedIndex);
        }

        /// <summary>
        /// Event occurs when pressing down a key
        /// </summary>
        /// <param name="sender">Object that the event occurred</param>
        /// <param name="e">Event data</param>
        private void MagUserControlBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key press in the view is marked handled during the preview phase, so keys do
            // not reach the controls inside it.
            e.Handled = true;
        }

        /// <summary>
        /// Event occurs when pressing down a key
        /// </summary>
        /// <param name="sender">Object that the event occurred</param>
        /// <param name="e">Event data</param>
        private void cbDrives_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallows all keys on the drive combo too, so the drive can be changed only with the
            // mouse.
            e.Handled = true;
        }

        /// <summary>
        /// Event handler of blocking operation start notice
        /// </summary>
        /// <param name="featId">UI Feature ID</param>
        public void BlockingOperationStartedNotice(uint featId)
        {
            // Only blocking operations of other features set the flag; this feature's own
            // benchmark is tracked by isBenchInProgress instead.
            if (featId != this.FeatureID)
            {
                this.isBlockingOperation = true;
            }
        }

        /// <summary>
        /// Event handler of blocking operation complete notice
        /// </summary>
        /// <param name="featId">UI Feature ID</param>
        public void BlockingOperationCompletedNotice(uint featId)
        {
            if (featId != this.FeatureID)
            {
                // When another feature's operation ends, the view is refreshed only if visible; a
                // run started from elsewhere instead just stops the progress timer.
                this.isBlockingOperation = false;

                if (this.IsViewOnDisplay())
                {
                    if (this.benchFromHome)
                    {
                        this.progress.TimerStop();
                        return;
                    }

                    this.SetDisplayInfo();
                }
            }
        }

        /// <summary>
        /// This callback function is called when the UI notified by UIM that the drive information is selected in the DriveInfoControl.
        /// </summary>
        /// <param name="arrangedIndex">Drive Index</param>
        public void DriveSelectedNotice(int arrangedIndex)
        {
            // ContextIdle lets pending UI work finish before the selection changes; the call waits
            // until the index is applied.
            this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                PBContextValues contextValues = DataContext as PBContextValues;
                if (contextValues != null)
                {
                    // If there is no drive does not need to be updated
                    if (arrangedIndex < 0)
                    {
                        // A negative index is clamped to 0, so the first drive is selected rather
                        // than none.
                        arrangedIndex = 0;
                    }

                    contextValues.DriveIndex = arrangedIndex;
                }
            }));
        }

        /// <summary>
        /// This callback function is called when the UI notified if performance drive list is refreshed.
        /// </summary>
        /// <param name="drivelist">Performance drive list</param>
        public void DriveListScanNotice(UIMPW.UIMPW_DeviceAndFeatInfo drivelist)
        {
            // A rescan always rebuilds the drive list, which drops any per-drive progress and
            // history held so far.
            this.RequestInfo(drivelist);
        }

        /// <summary>
        /// This callback function is called when the UI notified from main window.
        /// </summary>
        /// <param name="msgType">Equal with eUIMW_NOTICE value</param>
        /// <param name="msgDetail">Message detail about UI feature ID</param>
        public void NoticeFromUIM(UIMPW.eUIMW_NOTICE msgType, string msgDetail)
        {
        }

        /// <summary>
        /// This callback function is called when UI move to this feature.
        /// </summary>
        /// <param name="alreadyFullScanned">Full scan state</param>
        public void ShowView(bool alreadyFullScanned)
        {
            // The log line records whether another feature's blocking operation is active when the
            // screen is entered.
            MagLogger.LOG_INF(nameof(PerformanceBenchmark), "Enter Performance Benchmark screen " + this.isBlockingOperation);

            this.ShowViewAnim(this.layout);

            PBContextValues contextValues = DataContext as PBContextValues;
            if (contextValues == null || contextValues.SelectedDrive == null)
            {
                return;
            }

            // Each entry refreshes the selected drive's disk info, so volume changes made while
            // the view was hidden are picked up.
            this.RequestDiskInfo(contextValues.SelectedDrive.DevIndex);

            // A parked toast is shown only if it belongs to the currently selected list position
            // and the view is on screen; otherwise it stays parked for a later visit.
            if (this.isPendingToastToShow && this.pendingToastIndex == contextValues.DriveIndex && this.IsViewOnDisplay())
            {
                // Reset input vars
                this.isPendingToastToShow = false;
                this.pendingToastIndex = -1;

                // Show pending toast
                this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                {
                    // Rendered at Render priority after the pending fields were cleared, so a
                    // later ShowView does not show the same toast twice.
                    toast = new MagToastPopup(this, pendingToastType);
                    toast.ShowToast(-1, pendingToastMsg);
                }));
            }
        }

        /// <summary>
        /// This callback function is called when UI leave to this feature.
        /// </summary>
        public void HideView()
        {
            this.HideViewAnim(this.layout);

            // Leaving the view closes any open toast; a toast raised while hidden goes to the
            // pending fields instead.
            if (this.toast != null && !this.toast.IsClosed)
            {
                this.toast.Close();
            }
        }

        /// <summary>
        /// Function called when blocking operation's toast closed
        /// </summary>
        public void BlockingOperationToastClosed()
        {
            // do nothing
        }
    }
}
