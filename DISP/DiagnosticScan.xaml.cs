/*
 * Runs a WPF page for three kinds of drive diagnostics: a short scan, a full scan and a SMART
 * self-test. It sends JSON commands through the UIMPW wrapper and reacts to the JSON replies that
 * come back through a registered callback. User actions build DISMsg.DISPresMsg requests, mark the
 * selected drive's ProgInfo entry for the current mode as Progressing and start the progress bar's
 * timer. RequestDone deserializes each reply into DISMsg.DISFeatMsg and routes it by response
 * type. The progress, result, completion and recovery handlers find their drive as the first
 * DriveInfo whose ProgInfo for the reported scan type is Progressing, so that marking has to be in
 * place before replies are handled. Shared state is the DISContextValues DataContext, m_driveList
 * (kept in the same order as DriveInfoList), the current mode progIndex and the isScanInProgress
 * flag.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

using MagRes;
using MagRes.Themes;

using CLI;
using System.Windows.Threading;
using Microsoft.Win32;
using System.IO;
using System.Text;

namespace DISP
{
    public partial class DiagnosticScan : MagUserControlBase, IMagCommon
    {
        // For DataContext
        private eProgIndex progIndex;
        /// <summary>
        /// Self-test depth chosen in cbSubMode. When a SMART self-test starts, it picks both the
        /// short or extended command and which expected time feeds the estimate.
        /// </summary>
        private eSelfTestMode selfTestModeIndex;
        /// <summary>
        /// Device list from the last DriveListScanNotice. Position j here matches position j in
        /// DriveInfoList. Each entry's m_index, not its position, is the disk index sent to the
        /// feature.
        /// </summary>
        private UIMPW.UIMPW_DeviceAndFeatInfo m_driveList;

        /// <summary>
        /// At most one toast is tracked; every path that shows a new toast first closes an open
        /// one.
        /// </summary>
        private MagToastPopup m_toastPopup;
        private MagPopup m_popup;
        /// <summary>
        /// Toast parked while the page is hidden or another drive is selected. ShowView shows it
        /// once pendingToastIndex matches the current drive position.
        /// </summary>
        private bool isPendingToastToShow = false;
        private string pendingToastMsg = "";
        private eToastType pendingToastType = eToastType.Success;
        
        private MagToolTip toolTip = null;
        /// <summary>
        /// Used only on the ResourceManager.UseDummy() path, where DoScan simulates a full scan.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();
        private AutoResetEvent asyncEvent = new AutoResetEvent(false);
        private UIMPW uimWrapper = UIMPW.Instance;
        /// <summary>
        /// Raised when the user starts or resumes a scan and cleared by ExecuteScanDone. While it
        /// is true, the start button acts as stop, UPDATE_RESULT replies are applied, and
        /// SetResultView and ToggleExportButtonStatus keep export off.
        /// </summary>
        private bool isScanInProgress = false;

        /// <summary>
        /// Drive position of the parked toast; -1 means nothing is parked.
        /// </summary>
        int pendingToastIndex = -1;
        /// <summary>
        /// True while another feature reports a blocking operation. SetResultView then disables
        /// start, recovery and export.
        /// </summary>
        private bool m_blockingOperation = false;

        /// <summary>
        /// 2^30 as ulong; dividing a capacity by it gives the multiplier used in the full-scan time
        /// estimate.
        /// </summary>
        static ulong GB = (ulong)Math.Pow(2, 30);

        /// <summary>
        /// Seconds per 2^30 of capacity for the full-scan estimate. A capacity of 512 × 2^30 gives
        /// 512 × 0.85 = 435.2 s on NVMe and 512 × 2.5 = 1280 s on any other interface.
        /// </summary>
        static double FullScanEstimateTimeBase_NVMe = 0.85;
        static double FullScanEstimateTimeBase_SATA = 2.5;

        /// <summary>
        /// Number of AnalysisUnit entries created for each per-drive unit list. Result BLK_NO
        /// values are used directly as indexes into those lists.
        /// </summary>
        internal const UInt32 RESULT_BLK_COUNT = 0x6AE;
        
        /// <summary>
        /// Loads the label strings and starts in short-scan mode. It wires the simulation worker
        /// and installs an empty DISContextValues until DriveListScanNotice supplies real drives.
        /// </summary>
        public DiagnosticScan()
        {
            InitializeComponent();
            InitializeStrings();

            

            progIndex = eProgIndex.ShortTest;
            
            // Cancellation support lets btnScanStart_Click stop the simulated scan through
            // CancelAsync.
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += DoScan;
            worker.ProgressChanged += ProgressChanged;
            worker.RunWorkerCompleted += ScanCompleted;

            DataContext = new DISContextValues();

            // Checked state matches the initial progIndex of ShortTest.
            btnShortScan.IsChecked = true;
            btnFullScan.IsChecked = false;
            btnSMART.IsChecked = false;

            // The lists are created here so that Clear, Add and Count on them work before the
            // first drive list arrives.
            m_driveList.m_deviceList = new List<UIMPW.UIMPW_DeviceInfo>();
            m_driveList.m_featInfoList = new List<UIMPW.UIMPW_FeatInfoAndSupportedDevices>();
        }

        // IMagCommon Methods
        public void RegisterCallback()
        {
            // Replies tagged with this feature's GUID are delivered to RequestDone.
            uimWrapper.RegisterMessageCallbackFunc(DISMsg.DISCommon.GetGUID(), RequestDone);
        }

        #region Request P2F
        private void RequestInfo()
        {
            // Simulation path: the mock answers through RequestDoneDummy, which copies its drive
            // list into the current DataContext.
            DummyMock mock = new DummyMock();
            mock.W2AMessageCallbackEvent += new DummyMock.RequestDoneHandler(RequestDoneDummy);

            mock.PushMessageP2F("", "");
        }

        /// <summary>
        /// diskIndex is a position in the drive list, and the request carries that device's
        /// m_index. The reply comes back to RequestDone as a DISK_INFO response and is merged by
        /// RequestDiskInfoDone.
        /// </summary>
        private void RequestDiskInfo(int diskIndex)
        {
            DISMsg.DISPresMsg req = new DISMsg.DISPresMsg();
            req.CMD_TYPE = DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_REQ_DISK_INFO;
            req.DISK_INDEX = m_driveList.m_deviceList[diskIndex].m_index;

            // Each request to uimWrapper in this control is the indented JSON of a
            // DISMsg.DISPresMsg, pushed under the feature GUID.
            var reqJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(req, Newtonsoft.Json.Formatting.Indented);

            uimWrapper.PushMessageP2F(DISMsg.DISCommon.GetGUID(), reqJsonString);
        }

        /// <summary>
        /// Sends the start command for the current mode and marks the selected drive as running.
        /// Nothing is sent when there is no context or selected drive. The whole body runs on the
        /// control's thread because it reads the DataContext and drives the progress bar.
        /// </summary>
        private void RequestScanStart()
        {
            Dispatcher.Invoke((Action)(() =>
            {
                DISContextValues cxt = DataContext as DISContextValues;
                if (cxt == null) return;
                DriveInfo drive = cxt.SelectedDrive;
                if (drive == null) return;

                DISMsg.DISPresMsg req = new DISMsg.DISPresMsg();

                // The drive is addressed by its device index, looked up from the selected
                // position.
                req.DISK_INDEX = m_driveList.m_deviceList[cxt.DriveIndex].m_index;
                if (progIndex == eProgIndex.ShortTest)
                {
                    req.CMD_TYPE = DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_EXECUTE_INTEGRITY_CHECK;
                }
                else if (progIndex == eProgIndex.FullTest)
                {
                    req.CMD_TYPE = DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_EXECUTE_READSCAN;
                }
                else
                {
                    // SMART self-test: the extended or short command follows the mode chosen in
                    // cbSubMode.
                    if (selfTestModeIndex == eSelfTestMode.Extended)
                        req.CMD_TYPE = DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_SMART_SELFTEST_EXTENDED;
                    else
                        req.CMD_TYPE = DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_SMART_SELFTEST_SHORT;
                }

                var reqJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(req, Newtonsoft.Json.Formatting.Indented);
                uimWrapper.PushMessageP2F(DISMsg.DISCommon.GetGUID(), reqJsonString);

                // RunningProgIndex records which mode this drive runs. Handlers repaint the shared
                // bar only when both the drive and the displayed mode match it.
                drive.RunningProgIndex = progIndex;
                var info = drive.ProgInfo[(int)progIndex];
                if (info == null) return;

                // Progressing is the state that the reply handlers search for, so it must be set
                // on this exact ProgInfo.
                info.State = eProgressState.Progressing;
                info.ProgressTime = TimeSpan.FromSeconds(0);

                if (progIndex == eProgIndex.ShortTest)
                {
                    // The short scan uses a fixed 20-second estimate.
                    info.RemainedTime = TimeSpan.FromSeconds(20);
                }
                else if (progIndex == eProgIndex.FullTest)
                {
                    // The full-scan estimate scales with capacity; FullScanEstimateTimeBase_NVMe
                    // shows worked values.
                    var capacity = cxt.SelectedDrive.Capacity;

                    if (drive.DeviceType == eDeviceType.NVMe)
                        info.RemainedTime = TimeSpan.FromSeconds(Convert.ToDouble(capacity) / Convert.ToDouble(GB) * FullScanEstimateTimeBase_NVMe);
                    else
                        info.RemainedTime = TimeSpan.FromSeconds(Convert.ToDouble(capacity) / Convert.ToDouble(GB) * FullScanEstimateTimeBase_SATA);

                }
                else
                {
                    // Self-test estimates use the expected times from the drive's disk info, read
                    // as seconds.
                    if (selfTestModeIndex == eSelfTestMode.Extended)
                        info.RemainedTime = TimeSpan.FromSeconds(drive.ExtendedExpectedTime);
                    else
                        info.RemainedTime = TimeSpan.FromSeconds(drive.ShortExpectedTime);
                }
                

                // The bar is repainted before its timer starts, so it already shows the
                // Progressing state and the Stop label.
                SetProgressInfo(info);

                // The timer counts toward the estimate just stored; completion handlers later read
                // its running time.
                progressBar.TimerStart(info.RemainedTime);

            }), DispatcherPriority.Normal);

        }

        /// <summary>
        /// Copies a ProgInfo onto the shared progress bar and labels the start button from its
        /// state: Progressing gives Stop, Paused gives Resume and any other state gives Start. It
        /// does not check which drive the ProgInfo belongs to. Reply handlers therefore call it
        /// only when the running drive is selected and its mode is displayed.
        /// </summary>
        private void SetProgressInfo(ProgInfo info)
        {
            progressBar.State = info.State;
            progressBar.Progress = info.Progress;
            progressBar.ProgressTime = info.ProgressTime;
            progressBar.RemainedTime = info.RemainedTime;
            progressBar.Message = info.Message;

            if (info.State == eProgressState.Progressing)
            {
                btnScanStart.Content = ResourceManager.GetString("IDS_STOP");
                // Tag carries the same text as Content.
                btnScanStart.Tag = ResourceManager.GetString("IDS_STOP");
            }
            else if (info.State == eProgressState.Paused)
            {
                btnScanStart.Content = ResourceManager.GetString("IDS_RESUME");
                btnScanStart.Tag = ResourceManager.GetString("IDS_RESUME");
            }
            else
            {
                btnScanStart.Content = ResourceManager.GetString("IDS_START");
                btnScanStart.Tag = ResourceManager.GetString("IDS_START");
            }

            // ShowScanAlert resets the recovery button on every call, so the button only appears
            // for alert types that ask for it.
            ShowScanAlert(info.AlertType);
        }

        /// <summary>
        /// Stop carries only the command type, with no disk index. Progress state is reset later,
        /// when ExecuteScanDone receives the STOPPED reply.
        /// </summary>
        private void RequestScanStop()
        {
            Dispatcher.Invoke((Action)(() =>
            {
                DISMsg.DISPresMsg req = new DISMsg.DISPresMsg();
                req.CMD_TYPE = DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_SCAN_STOP;

                var reqJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(req, Newtonsoft.Json.Formatting.Indented);
                uimWrapper.PushMessageP2F(DISMsg.DISCommon.GetGUID(), reqJsonString);
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Pause is sent only from the full-scan stop dialog. The paused snapshot is stored when
        /// the PAUSED reply reaches ExecuteScanDone.
        /// </summary>
        private void RequestScanPause()
        {
            Dispatcher.Invoke((Action)(() =>
            {
                DISMsg.DISPresMsg req = new DISMsg.DISPresMsg();
                req.CMD_TYPE = DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_PAUSE_READSCAN;

                var reqJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(req, Newtonsoft.Json.Formatting.Indented);
                uimWrapper.PushMessageP2F(DISMsg.DISCommon.GetGUID(), reqJsonString);

            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Sends resume for the selected drive, marks its ProgInfo as Progressing again and
        /// restarts the bar's timer from the saved elapsed time.
        /// </summary>
        private void RequestScanResume()
        {
            Dispatcher.Invoke((Action)(() =>
            {
                DISContextValues cxt = DataContext as DISContextValues;
                if (cxt == null) return;
                DriveInfo drive = cxt.SelectedDrive;
                if (drive == null) return;

                DISMsg.DISPresMsg req = new DISMsg.DISPresMsg();
                req.CMD_TYPE = DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_RESUME_READSCAN;

                req.DISK_INDEX = m_driveList.m_deviceList[cxt.DriveIndex].m_index;
                
                var reqJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(req, Newtonsoft.Json.Formatting.Indented);
                uimWrapper.PushMessageP2F(DISMsg.DISCommon.GetGUID(), reqJsonString);

                // The drive is marked running again so that later progress and completion replies
                // find it.
                drive.RunningProgIndex = progIndex;
                var info = drive.ProgInfo[(int)progIndex];
                if (info == null) return;

                info.State = eProgressState.Progressing;
                SetProgressInfo(info);

                // The remaining-time estimate always uses the full-scan factors. Pausing is only
                // offered in the full-scan stop dialog.
                var capacity = cxt.SelectedDrive.Capacity;
                TimeSpan remainedTime = TimeSpan.Zero;
                if (drive.DeviceType == eDeviceType.NVMe)
                    remainedTime = TimeSpan.FromSeconds(Convert.ToDouble(capacity) / Convert.ToDouble(GB) * FullScanEstimateTimeBase_NVMe);
                else
                    remainedTime = TimeSpan.FromSeconds(Convert.ToDouble(capacity) / Convert.ToDouble(GB) * FullScanEstimateTimeBase_SATA);

                // TimerResume gets the elapsed time saved at pause plus a fresh whole-scan
                // estimate.
                progressBar.TimerResume(info.ProgressTime, remainedTime);

            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Asks the feature to recover the bad blocks found by the full scan on the selected drive.
        /// The state is set to Progressing before sending because RecoverScanErrDone finds the
        /// drive by that state.
        /// </summary>
        private void RecoverReadScanErr()
        {
            Dispatcher.Invoke((Action)(() =>
            {
                DISContextValues cxt = DataContext as DISContextValues;
                if (cxt != null)
                {
                    DriveInfo drive = cxt.SelectedDrive;
                    if (drive == null) return;

                    drive.RunningProgIndex = progIndex;
                    var info = drive.ProgInfo[(int)progIndex];
                    if (info == null) return;

                    info.State = eProgressState.Progressing;

                    DISMsg.DISPresMsg req = new DISMsg.DISPresMsg();
                    req.CMD_TYPE = DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_RECOVER_READSCAN_ERR;
                    req.DISK_INDEX = m_driveList.m_deviceList[cxt.DriveIndex].m_index;

                    var reqJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(req, Newtonsoft.Json.Formatting.Indented);
                    uimWrapper.PushMessageP2F(DISMsg.DISCommon.GetGUID(), reqJsonString);

                    SetProgressInfo(info);
                }
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Short-scan counterpart of RecoverReadScanErr, sending the integrity-check recovery
        /// command. btnRecovery_Click uses it for every mode other than the full scan.
        /// </summary>
        private void RecoverIntegCheckErr()
        {
            Dispatcher.Invoke((Action)(() =>
            {
                DISContextValues cxt = DataContext as DISContextValues;
                if (cxt != null)
                {
                    DriveInfo drive = cxt.SelectedDrive;
                    if (drive == null) return;

                    drive.RunningProgIndex = progIndex;
                    var info = drive.ProgInfo[(int)progIndex];
                    if (info == null) return;

                    info.State = eProgressState.Progressing;

                    DISMsg.DISPresMsg req = new DISMsg.DISPresMsg();
                    req.CMD_TYPE = DISMsg.DISPresMsg.eDISP2FCmd_Type.eDISP2FCmd_RECOVER_INTEGRITY_CHECK_ERR;
                    req.DISK_INDEX = m_driveList.m_deviceList[cxt.DriveIndex].m_index;

                    var reqJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(req, Newtonsoft.Json.Formatting.Indented);
                    uimWrapper.PushMessageP2F(DISMsg.DISCommon.GetGUID(), reqJsonString);

                    SetProgressInfo(info);
                }
            }), DispatcherPriority.Normal);
        }
        #endregion

        #region Done P2W
        /// <summary>
        /// Entry point for feature replies. An empty message is treated as a failed feature load.
        /// Any other message is deserialized and routed by RESP_TYPE. UI work goes through
        /// Dispatcher.Invoke or BeginInvoke, so it runs on the control's thread whichever thread
        /// delivers the callback.
        /// </summary>
        private void RequestDone(string guid, string message)
        {
            // Empty reply: the blocking operation is closed, the failure is logged and an error
            // popup is shown at Render priority.
            if (string.IsNullOrEmpty(message))
            {
                uimWrapper.NotifyBlockingOperationCompleted(FeatureID, true, "", UIMPW.eBlockingCompletionType.eBlockingCompletionType_Unknown);

                MagLogger.LOG_ERR(GetType().Name, "Diagnostic Scan feature is not loaded correctly.");

                Dispatcher.Invoke((Action)(() =>
                {
                    var popup = new MagPopup(this, MagPopup.LayoutType.OneTextOneButton);
                    popup.PopupTitle = ResourceManager.GetString("IDS_QUAVILOR_MAGICIAN");
                    popup.PopupMessage = ResourceManager.GetString("IDS_FAILED_TO_INITIALIZE");
                    popup.ShowPopup();
                }), DispatcherPriority.Render);

                return;
            }

            // Once the dispatcher's thread has ended, nothing can run the Invoke calls below, so
            // the reply is dropped.
            if (Dispatcher.Thread != null && !Dispatcher.Thread.IsAlive)
            {
                return;
            }

            DISMsg.DISFeatMsg featMsg = Newtonsoft.Json.JsonConvert.DeserializeObject<DISMsg.DISFeatMsg>(message);

            // 請求 Disk Info 回報
            if (featMsg.RESP_TYPE == DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_DISK_INFO)
            {
                // RequestDiskInfoDone merges the reply into the drive list and refreshes the view.
                RequestDiskInfoDone(featMsg);
                return;
            }
            // 請求 Scan 回報
            else if (DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_EXEC_READ_SCAN == featMsg.RESP_TYPE ||
                        DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_EXEC_INTEGRITY_CHECK == featMsg.RESP_TYPE ||
                        DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_EXEC_SELF_TEST == featMsg.RESP_TYPE)
            {
                // Completion of a read scan, integrity check or self-test, including the stopped,
                // paused and error outcomes.
                ExecuteScanDone(featMsg);
                return;
            }
            // 請求 Recovery 回報
            else if (DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_RECOV_READ_SCAN_ERR == featMsg.RESP_TYPE ||
                        DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_RECOV_INTEGRITY_CHECK_ERR == featMsg.RESP_TYPE)
            {
                // Completion of a recovery started from btnRecovery_Click.
                RecoverScanErrDone(featMsg);
                return;
            }
            else if (DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_PROGRESS == featMsg.RESP_TYPE)
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    DISContextValues cxt = DataContext as DISContextValues;
                    if (cxt == null)
                        return;

                    // Finds the running drive: for each drive in list order, take its ProgInfo for
                    // the reported scan type and stop at the first one that is Progressing. index
                    // then holds that drive's position. An unrecognised scan type, or no
                    // Progressing entry, ends the handler with no change. ExecuteScanDone,
                    // RecoverScanErrDone, UpdateResultView and ClearInfo use the same search.
                    DriveInfo drive = null;
                    ProgInfo info = null;
                    int index = 0;
                    foreach (var d in cxt.DriveInfoList)
                    {
                        if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_FULL)
                            info = d.ProgInfo[(int)eProgIndex.FullTest];
                        else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SHORT)
                            info = d.ProgInfo[(int)eProgIndex.ShortTest];
                        else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SELFTEST)
                            info = d.ProgInfo[(int)eProgIndex.SMARTSelfTest];
                        else
                            return;

                        if (info.State == eProgressState.Progressing)
                        {
                            drive = d;
                            break;
                        }
                        ++index;
                    }

                    if (drive == null)
                        return;


                    // Progress is stored on the ProgInfo even when the drive is not on screen, and
                    // SetProgressInfo shows it after the user switches back.
                    info.Progress = featMsg.PROGRESS;

                    // The bar is shared by all drives and modes, so it changes only when the
                    // running drive is selected and its mode is the one displayed.
                    if (cbDrives.SelectedIndex == index && drive.RunningProgIndex == progIndex)
                        progressBar.Progress = info.Progress;

                }), DispatcherPriority.Normal);
                return;
            }

            else if (DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_UPDATE_RESULT == featMsg.RESP_TYPE)
            {
                // Block results are ignored unless a scan was started from this page.
                if(isScanInProgress)
                    UpdateResultView(featMsg);
            }

            else if (DISMsg.DISFeatMsg.eDISF2PResp_Type.eDISF2PResp_SCAN_STOP == featMsg.RESP_TYPE)
            {
                // Only a failed self-test abort gets feedback here, and other SCAN_STOP replies
                // change nothing. The stopped state itself is handled by ExecuteScanDone through
                // an EXEC reply with ERR_TYPE STOPPED.
                if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SELFTEST)
                {
                    if (featMsg.ERR_TYPE == DISMsg.DISFeatMsg.eDIS_ErrType.eDIS_ErrType_FAILED)
                    {
                        Dispatcher.Invoke((Action)(() =>
                        {
                            // A visible popup is closed first, so only one is open.
                            if (m_popup != null && m_popup.IsVisible)
                                m_popup.Close();

                            m_popup = new MagPopup(this, MagPopup.LayoutType.OneTextOneButton);
                            m_popup.PopupTitle = ResourceManager.GetString("IDS_DIS");
                            m_popup.PopupMessage = ResourceManager.GetString("IDS_DIS_ABORT_FAILED");
                            m_popup.ShowPopup();
                        }), DispatcherPriority.Normal);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Maps one DIS_DISK_INFO record onto a DriveInfo. Interfaces other than NVMe and SATA
        /// become Unknown, which makes both self-test status lookups return the unknown text for
        /// that drive.
        /// </summary>
        private void FillOneDiskInfo(DISMsg.DISFeatMsg.DIS_DISK_INFO diskInfo, DriveInfo setInfo)
        {
            if (diskInfo.INTERFACE == DISMsg.eInterfaceType.eInterface_NVMe)
                setInfo.DeviceType = eDeviceType.NVMe;
            else if (diskInfo.INTERFACE == DISMsg.eInterfaceType.eInterface_SATA)
                setInfo.DeviceType = eDeviceType.Sata;
            else
                setInfo.DeviceType = eDeviceType.Unknown;

            // Driver support decides in SetResultView whether an NVMe drive may run the self-test.
            setInfo.NVMeDriverType = diskInfo.DRIVER_SUPPORT;

            setInfo.Capacity = diskInfo.CAPACITY;
            // The volume and space flags gate the short scan, and the lock flag gates both scans,
            // in SetResultView.
            setInfo.HasAvailVol = diskInfo.AVAIL_VOLUME;
            setInfo.HasEnoughSpace = diskInfo.ENOUGH_SPACE;
            setInfo.IsDiskLocked = diskInfo.DISK_LOCKED;
            setInfo.ShortExpectedTime = diskInfo.SHORT_EXPECTED_TIME;
            setInfo.ExtendedExpectedTime = diskInfo.EXTENDED_EXPECTED_TIME;
            // Full-scan units are added only when the list is empty, so filling the same object
            // twice still leaves RESULT_BLK_COUNT entries.
            if (setInfo.FullAnalysisUnitList.Count == 0)
            {
                for (int j = 0; j < RESULT_BLK_COUNT; ++j)
                {
                    setInfo.FullAnalysisUnitList.Add(new AnalysisUnit { Status = eUnitStatus.Init });
                }
            }
            setInfo.FullScanExecuted = diskInfo.READ_SCAN_EXECUTED;
            // Earlier read-scan errors are appended: RECOVERED blocks become Good entries, ERROR
            // and FAILED blocks become Bad, and any other result is skipped.
            if (diskInfo.READ_SCAN_EXECUTED && diskInfo.READ_SCAN_ERR != null)
            {
                foreach (var item in diskInfo.READ_SCAN_ERR)
                {
                    if (item.EXEC_RESULT == DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_RECOVERED)
                        setInfo.FullScanResultList.Add(new ErrInfo { BlockNo = item.BLK_NO, Status = eUnitStatus.Good });
                    else if (item.EXEC_RESULT == DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_ERROR ||
                                item.EXEC_RESULT == DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_FAILED)
                        setInfo.FullScanResultList.Add(new ErrInfo { BlockNo = item.BLK_NO, Status = eUnitStatus.Bad });
                }
            }

            // Same mapping for the integrity-check errors of the short scan.
            setInfo.ShortScanExecuted = diskInfo.INTEG_CHECK_EXECUTED;
            if (diskInfo.INTEG_CHECK_EXECUTED && diskInfo.INTEG_CHECK_ERR != null)
            {
                foreach (var item in diskInfo.INTEG_CHECK_ERR)
                {
                    if (item.EXEC_RESULT == DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_RECOVERED)
                        setInfo.ShortScanResultList.Add(new ErrInfo { BlockNo = item.BLK_NO, Status = eUnitStatus.Good });
                    else if (item.EXEC_RESULT == DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_ERROR ||
                                item.EXEC_RESULT == DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_FAILED)
                        setInfo.ShortScanResultList.Add(new ErrInfo { BlockNo = item.BLK_NO, Status = eUnitStatus.Bad });
                }
            }
        }

        /// <summary>
        /// Turns a raw self-test status code into display text by casting it to the NVMe or SATA
        /// status enum. Codes fall into four groups: success, aborted by the host or a self-test
        /// command, aborted for another reason, and defect detected. Codes that match no listed
        /// member, and drives that are neither NVMe nor SATA, give the unknown text.
        /// </summary>
        private string GetSelfTestStatusString(eDeviceType devType, UInt32 statusValue)
        {
            string statusString;

            if (devType == eDeviceType.NVMe)
            {
                // The cast does not check the value, so codes outside the named members reach the
                // default branch.
                switch ((NVMeSelfTestStatus)statusValue)
                {
                    case NVMeSelfTestStatus.OperationCompletedWithoutError_0h:
                        statusString = ResourceManager.GetString("IDS_DIS_SELFTEST_STATUS_SUCCESS");
                        break;
                    case NVMeSelfTestStatus.OperationWasAbortedByADeviceSelfTestCommand_1h:
                        statusString = ResourceManager.GetString("IDS_DIS_SELFTEST_STATUS_ABORTED");
                        break;
                    case NVMeSelfTestStatus.OperationWasAbortedByAControllerLevelReset_2h:
                    case NVMeSelfTestStatus.OperationWasAbortedDueToARemovalOfANamespaceFromTheNamespaceInventory_3h:
                    case NVMeSelfTestStatus.OperationWasAbortedDueToTheProcessingOfAFormatNVMCommand_4h:
                    case NVMeSelfTestStatus.FatalErrorOrUnknownErrorOccurredAndTheOperationDidNotComplete_5h:
                    case NVMeSelfTestStatus.OperationWasAbortedForUnknownReason_8h:
                        statusString = ResourceManager.GetString("IDS_DIS_SELFTEST_STATUS_ABORTED_UNKNOWN_ERR");
                        break;
                    case NVMeSelfTestStatus.OperationCompletedWithFailedSegmentAndTheSegmentThatFailedIsNotKnown_6h:
                    case NVMeSelfTestStatus.OperationCompletedWithOneOrMoreFailedSegments_7h:
                        statusString = ResourceManager.GetString("IDS_DIS_SELFTEST_STATUS_DEFECT_DETECTED");
                        break;
                    default:
                        statusString = ResourceManager.GetString("IDS_UNKNOWN");
                        break;
                }
            }
            else if (devType == eDeviceType.Sata)
            {
                // Same grouping for the SATA self-test status members.
                switch ((SATASelfTestStatus)statusValue)
                {
                    case SATASelfTestStatus.CompletedWithoutErrorOrNoSelfTestStatusIsAvailable_0h:
                        statusString = ResourceManager.GetString("IDS_DIS_SELFTEST_STATUS_SUCCESS");
                        break;
                    case SATASelfTestStatus.AbortedByTheHost_1h:
                        statusString = ResourceManager.GetString("IDS_DIS_SELFTEST_STATUS_ABORTED");
                        break;
                    case SATASelfTestStatus.InterruptedByHostWithAHardwareOrSoftwareReset_2h:
                    case SATASelfTestStatus.FatalErrorOrUnknownTestErrorOccurredAndTheDeviceWasUnableToComplete_3h:
                        statusString = ResourceManager.GetString("IDS_DIS_SELFTEST_STATUS_ABORTED_UNKNOWN_ERR");
                        break;
                    case SATASelfTestStatus.CompletedHavingFailedElementAndTheFailedElementIsNotKnown_4h:
                    case SATASelfTestStatus.CompletedHavingTheElectricalElementOfTheTestFailed_5h:
                    case SATASelfTestStatus.CompletedHavingTheServoAndOrSeekTestElementOfTheTestFailed_6h:
                    case SATASelfTestStatus.CompletedHavingTheReadElementOfTheTestFailed_7h:
                    case SATASelfTestStatus.CompletedHavingAFailedElementAndTheDeviceIsSuspectedOfHavingHandlingDamage_8h:
                        statusString = ResourceManager.GetString("IDS_DIS_SELFTEST_STATUS_DEFECT_DETECTED");
                        break;
                    default:
                        statusString = ResourceManager.GetString("IDS_UNKNOWN");
                        break;
                }
            }
            else
            {
                statusString = ResourceManager.GetString("IDS_UNKNOWN");
            }

            return statusString;
        }

        /// <summary>
        /// Picks the toast text for a self-test whose completion carried ERR_TYPE ERROR. Abort-type
        /// codes give the self-test error text, and failed-segment or failed-element codes give the
        /// failed text.
        /// </summary>
        private string GetSelfTestToastResultString(eDeviceType devType, UInt32 statusValue)
        {
            string statusString;

            if (devType == eDeviceType.NVMe)
            {
                switch ((NVMeSelfTestStatus)statusValue)
                {
                    case NVMeSelfTestStatus.OperationWasAbortedByAControllerLevelReset_2h:
                    case NVMeSelfTestStatus.OperationWasAbortedDueToARemovalOfANamespaceFromTheNamespaceInventory_3h:
                    case NVMeSelfTestStatus.OperationWasAbortedDueToTheProcessingOfAFormatNVMCommand_4h:
                    case NVMeSelfTestStatus.FatalErrorOrUnknownErrorOccurredAndTheOperationDidNotComplete_5h:
                    case NVMeSelfTestStatus.OperationWasAbortedForUnknownReason_8h:
                        statusString = ResourceManager.GetString("IDS_DIS_SELFTEST_ERROR");
                        break;
                    case NVMeSelfTestStatus.OperationCompletedWithFailedSegmentAndTheSegmentThatFailedIsNotKnown_6h:
                    case NVMeSelfTestStatus.OperationCompletedWithOneOrMoreFailedSegments_7h:
                        statusString = ResourceManager.GetString("IDS_DIS_SELFTEST_FAILED");
                        break;
                    default:
                        // Every member not listed above lands here, including the success and
                        // plain-abort members used by GetSelfTestStatusString. The text is the
                        // generic stopped-with-unknown-error string formatted with the self-test
                        // name.
                        statusString = string.Format(ResourceManager.GetString("IDS_FUNC_STOPPED_UNKNOWN_ERR"), ResourceManager.GetString("IDS_SMART_SELFTEST"));
                        break;
                }
            }
            else if (devType == eDeviceType.Sata)
            {
                switch ((SATASelfTestStatus)statusValue)
                {
                    case SATASelfTestStatus.InterruptedByHostWithAHardwareOrSoftwareReset_2h:
                    case SATASelfTestStatus.FatalErrorOrUnknownTestErrorOccurredAndTheDeviceWasUnableToComplete_3h:
                        statusString = ResourceManager.GetString("IDS_DIS_SELFTEST_ERROR");
                        break;
                    case SATASelfTestStatus.CompletedHavingFailedElementAndTheFailedElementIsNotKnown_4h:
                    case SATASelfTestStatus.CompletedHavingTheElectricalElementOfTheTestFailed_5h:
                    case SATASelfTestStatus.CompletedHavingTheServoAndOrSeekTestElementOfTheTestFailed_6h:
                    case SATASelfTestStatus.CompletedHavingTheReadElementOfTheTestFailed_7h:
                    case SATASelfTestStatus.CompletedHavingAFailedElementAndTheDeviceIsSuspectedOfHavingHandlingDamage_8h:
                        statusString = ResourceManager.GetString("IDS_DIS_SELFTEST_FAILED");
                        break;
                    default:
                        statusString = string.Format(ResourceManager.GetString("IDS_FUNC_STOPPED_UNKNOWN_ERR"), ResourceManager.GetString("IDS_SMART_SELFTEST"));
                        break;
                }
            }
            else
            {
                // A drive that is neither NVMe nor SATA gets the plain unknown text, not the
                // formatted one.
                statusString = ResourceManager.GetString("IDS_UNKNOWN");
            }

            return statusString;
        }

        /// <summary>
        /// Merges one DISK_INFO reply into the drive list. A new collection is built in the same
        /// order, and the entry whose device index matches DISK_INDEX is rebuilt from the reply.
        /// That entry keeps the old entry's unit lists, ProgInfo and RunningProgIndex, so a running
        /// or finished scan survives the refresh. Positions line up because DriveListScanNotice
        /// builds DriveInfoList from the same device list as m_driveList.
        /// </summary>
        private void RequestDiskInfoDone(DISMsg.DISFeatMsg featMsg)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                DISContextValues cxt = DataContext as DISContextValues;
                if (cxt != null)
                {
                    ObservableCollection<DriveInfo> driveInfoList = new ObservableCollection<DriveInfo>();
                    for (int j = 0; j < m_driveList.m_deviceList.Count; j++)
                    {
                        // The match uses the device index, so the reply updates the right drive
                        // even if the selection moved while it was pending.
                        if (featMsg.DISK_INFO.DISK_INDEX == m_driveList.m_deviceList[j].m_index)
                        {
                            var diskInfo = new DriveInfo();
                            FillOneDiskInfo(featMsg.DISK_INFO, diskInfo);
                            diskInfo.ModelName = m_driveList.m_deviceList[j].m_mn;
                            // Reusing the old objects keeps block statuses and progress drawn so
                            // far, instead of the fresh ones FillOneDiskInfo prepared.
                            diskInfo.FullAnalysisUnitList = cxt.DriveInfoList[j].FullAnalysisUnitList;
                            diskInfo.ShortAnalysisUnitList = cxt.DriveInfoList[j].ShortAnalysisUnitList;
                            diskInfo.ProgInfo = cxt.DriveInfoList[j].ProgInfo;
                            // ProgIndex takes the page's current mode rather than the old entry's.
                            diskInfo.ProgIndex = this.progIndex;
                            diskInfo.RunningProgIndex = cxt.DriveInfoList[j].RunningProgIndex;

                            // Self-test logs from the reply replace the entry's list, and the
                            // export button state follows.
                            UpdateLogList(featMsg.DISK_INFO.SELF_TEST_LOG_LIST, diskInfo);

                            driveInfoList.Add(diskInfo);
                        }
                        else
                        {
                            // Drives not named in the reply are carried over as the same objects.
                            driveInfoList.Add(cxt.DriveInfoList[j]);
                        }
                    }

                    

                    cxt.DriveInfoList = driveInfoList;

                    // SetResultView reads the new SelectedDrive to recompute the buttons and the
                    // restriction message.
                    SetResultView();
                }

            }), DispatcherPriority.Normal);
        }

        private void ToggleExportButtonStatus(DriveInfo drive)
        {
            // Export is off while there are no logs or a scan is running. The log list is hidden
            // only when there are no logs, so a running scan leaves an existing list visible.
            if ((drive.SelfTestLogList == null) || (drive.SelfTestLogList.Count == 0) ||(isScanInProgress == true))
            {
                btnExport.IsEnabled = false;
                if ((drive.SelfTestLogList == null) || (drive.SelfTestLogList.Count == 0))
                {
                    this.layoutSelfTestList.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                btnExport.IsEnabled = true;
                layoutSelfTestList.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Recomputes the buttons and restriction state for the selected drive in the current mode,
        /// then repaints the bar. Buttons start enabled and later checks may disable them. The
        /// checks are: a blocking operation or another scan, then disk lock, then the short scan's
        /// volume and space needs, then the self-test's driver and expected-time needs.
        /// </summary>
        private void SetResultView()
        {
            Dispatcher.Invoke((Action)(() =>
            {
                DISContextValues cxt = DataContext as DISContextValues;
                if (cxt == null) return;
                DriveInfo drive = cxt.SelectedDrive;
                if (drive == null) return;
                var prog = drive.ProgInfo[(int)progIndex];
                if (prog == null) return;

                // These enables are the starting point; each check below can only turn buttons off
                // or restrict the state.
                btnScanStart.IsEnabled = true;
                btnRecovery.IsEnabled = true;
                btnExport.IsEnabled = true;
                layoutSelfTestList.Visibility = Visibility.Visible;

                // In self-test mode, ToggleExportButtonStatus can override the export and log-list
                // state set just above.
                if (progIndex == eProgIndex.SMARTSelfTest)
                    ToggleExportButtonStatus(drive);

                // Example: while a full scan runs, switching to the short-scan tab shows a
                // ProgInfo that is not Progressing while isScanInProgress is true. Start, recovery
                // and export are then disabled.
                if (m_blockingOperation || (prog.State != eProgressState.Progressing && isScanInProgress == true))
                {
                    btnScanStart.IsEnabled = false;
                    btnRecovery.IsEnabled = false;
                    btnExport.IsEnabled = false;
                }
                else if (drive.IsDiskLocked && progIndex != eProgIndex.SMARTSelfTest)
                {
                    btnScanStart.IsEnabled = false;
                    btnRecovery.IsEnabled = false;
                    // A lock restricts both scans but not the self-test.
                    prog.State = eProgressState.Restricted;
                    prog.Message = ResourceManager.GetString("IDS_DIS_LOCKED");
                }
                else
                {
                    // A Restricted state returns to Default only when a volume and enough space
                    // are both reported. The short-scan check below may restrict it again.
                    if (prog.State == eProgressState.Restricted && drive.HasAvailVol && drive.HasEnoughSpace)
                    {
                        prog.State = eProgressState.Default;
                    }
                    
                    if (progIndex == eProgIndex.ShortTest)
                    {
                        // The short scan needs an available volume with enough space. The message
                        // names whichever is missing, checking the volume first.
                        if (drive.HasAvailVol == false || drive.HasEnoughSpace == false)
                        {
                            btnScanStart.IsEnabled = false;
                            btnRecovery.IsEnabled = false;
                            prog.State = eProgressState.Restricted;   // warning 
                            if (!drive.HasAvailVol)
                            {
                                prog.Message = ResourceManager.GetString("IDS_NO_VOLUMES_FOUND");
                            }
                            else
                            {
                                prog.Message = ResourceManager.GetString("IDS_DIS_LACK_OF_SPACE_NOTI");
                            }
                        }
                    }


                    if (progIndex == eProgIndex.SMARTSelfTest)
                    {
                        // NVMe Driver type()
                        if (drive.DeviceType == eDeviceType.NVMe
                                && drive.NVMeDriverType != DISMsg.eNVMeDriverType.eDriver_Quavilor_Supported)
                        {
                            // An NVMe self-test needs the supported driver type. The two other
                            // known driver types get their own messages, and any other type keeps
                            // the previous message.
                            btnScanStart.IsEnabled = false;
                            prog.State = eProgressState.Restricted;

                            if (drive.NVMeDriverType == DISMsg.eNVMeDriverType.eDriver_Quavilor_Not_Support)
                                prog.Message = ResourceManager.GetString("IDS_DIS_DRIVER_LOWER_VERSION");
                            else if (drive.NVMeDriverType == DISMsg.eNVMeDriverType.eDriver_Non_Quavilor)
                                prog.Message = ResourceManager.GetString("IDS_DIS_DRIVER_NON_QUAVILOR");

                        }
                        else
                        {
                            // RequestScanStart takes the self-test estimate from these times, and
                            // a zero in either one blocks the start.
                            if (drive.ExtendedExpectedTime == 0 || drive.ShortExpectedTime == 0)
                            {
                                btnScanStart.IsEnabled = false;
                                prog.State = eProgressState.Restricted;
                                prog.Message = ResourceManager.GetString("IDS_TEMP_INIT_ERROR");
                            }
                        }
                    }
                }

                // Repaints from the ProgInfo whichever branch ran.
                SetProgressInfo(prog);

            }), DispatcherPriority.Normal);
        }
        
        /// <summary>
        /// Rebuilds the drive's self-test log list from a reply; a null list keeps the old entries.
        /// Each log becomes display strings of the form "label : value", which btnExport_Click
        /// later splits at the colon.
        /// </summary>
        private void UpdateLogList(IList<DISMsg.DISFeatMsg.DIS_SELFTEST_LOG> logList, DriveInfo drive)
        {
            if (logList != null)
            {
                // Cleared and refilled in place, so bindings to the same collection see the
                // change.
                drive.SelfTestLogList.Clear();
                for (int j = 0; j < logList.Count; ++j)
                {
                    var log = logList[j];
                    var option = "";

                    if (log.OPTION == DISMsg.DISFeatMsg.eDIS_SelfTestOp.eDIS_SelfTestOpType_SHORT)
                        option = ResourceManager.GetString("IDS_SHORT");
                    else if(log.OPTION == DISMsg.DISFeatMsg.eDIS_SelfTestOp.eDIS_SelfTestOpType_EXTENDED)
                        option = ResourceManager.GetString("IDS_EXTENDED");
                    else
                        option = ResourceManager.GetString("IDS_UNKNOWN");
                    
                    // Example: for the first log with status 7 and failing LBA 4096, LogNumber
                    // formats IDS_LOG with 1. Status ends with the mapped text followed by " (7)",
                    // and FailingLBA ends with "0x1000".
                    drive.SelfTestLogList.Add(new SelfTestLog
                    {
                        LogNumber = string.Format(ResourceManager.GetString("IDS_LOG") , j+1),
                        Option = ResourceManager.GetString("IDS_OPTION") + " : " + option,
                        Status = ResourceManager.GetString("IDS_STATUS") + " : " 
                                            + GetSelfTestStatusString(drive.DeviceType, log.STATUS) + " (" + log.STATUS.ToString() + ")",
                        PowerOnHours = ResourceManager.GetString("IDS_POWER_ON_HOURS") + " : " + log.POH.ToString(),
                        FailingLBA = ResourceManager.GetString("IDS_FAILING_LBA") + " : " + string.Format("0x{0:X}", log.FAILING_LBA)
                    });
                }
            }
                
            // Runs even when logList is null, so the export state still follows the scan flag.
            ToggleExportButtonStatus(drive);
        }

        // toast
        private void ExecuteScanDone(DISMsg.DISFeatMsg featMsg)
        {
            // Handles the end of a scan or self-test. The first Invoke stops the timer and finds
            // the running drive. Invoke is synchronous, so cxt, drive, info and index are set
            // before the ERR_TYPE branches read them in later Invoke calls. Each branch reports
            // completion to uimWrapper, updates the ProgInfo, repaints only if that drive and mode
            // are displayed, and clears isScanInProgress. Most branches also show or park a toast.
            DISContextValues cxt = null;
            DriveInfo drive = null;
            ProgInfo info = null;
            int index = 0;

            Dispatcher.Invoke((Action)(() =>
            {
                // The timer stops first, so the bar's running time is frozen for the branches
                // below.
                progressBar.TimerStop();

                cxt = DataContext as DISContextValues;
                if (cxt == null)
                    return;

                foreach (var d in cxt.DriveInfoList)
                {
                    if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_FULL)
                        info = d.ProgInfo[(int)eProgIndex.FullTest];
                    else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SHORT)
                        info = d.ProgInfo[(int)eProgIndex.ShortTest];
                    else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SELFTEST)
                        info = d.ProgInfo[(int)eProgIndex.SMARTSelfTest];
                    else
                        return;

                    if (info.State == eProgressState.Progressing)
                    {
                        drive = d;
                        break;
                    }
                    ++index;
                }

                if (drive == null)
                    return;

                // A self-test reply carries its log list, refreshed here before any branch runs.
                if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SELFTEST)
                {
                    UpdateLogList(featMsg.SELF_TEST_LOG_LIST, drive);
                }

            }), DispatcherPriority.Normal);

            // Scan Complete
            if (featMsg.ERR_TYPE == DISMsg.DISFeatMsg.eDIS_ErrType.eDIS_ErrType_NO_ERROR)
            {
                // The log message is formatted with the feature name and passed to
                // NotifyBlockingOperationCompleted.
                string logMsg = string.Format(ResourceManager.GetString("IDS_POPUP_COMPLETE"), ResourceManager.GetString("IDS_DIS"));
                MagLogger.LOG_INF(GetType().Name, "Diagnostic Scan is completed.");

                uimWrapper.NotifyBlockingOperationCompleted(FeatureID, false, logMsg, UIMPW.eBlockingCompletionType.eBlockingCompletionType_Success);

                // set UI
                Dispatcher.Invoke((Action)(() =>
                {
                    // Elapsed time comes from the bar's stopped timer, and the remaining time
                    // drops to zero.
                    info.State = eProgressState.Complete;
                    info.ProgressTime = progressBar.RunningTime;
                    info.RemainedTime = TimeSpan.FromSeconds(0);
                    info.AlertType = eScanAlert.Completed_NoError;

                    // The bar changes only when the finished drive is selected and its mode is
                    // displayed; otherwise the result waits in the ProgInfo.
                    if (cbDrives.SelectedIndex == index && drive.RunningProgIndex == progIndex)
                        SetProgressInfo(info);

                    if (m_toastPopup != null && !m_toastPopup.IsClosed)
                        m_toastPopup.Close();

                    string toastMsg = "";
                    if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_FULL)
                        toastMsg = ResourceManager.GetString("IDS_DIS_FULL_SCAN_SUCCESS");
                    else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SHORT)
                        toastMsg = ResourceManager.GetString("IDS_DIS_SHORT_SCAN_SUCCESS");
                    else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SELFTEST)
                        toastMsg = string.Format(ResourceManager.GetString("IDS_FUNC_COMPLETED_SUCCESSFULLY"), ResourceManager.GetString("IDS_SMART_SELFTEST"));
                    else
                        return;

                    // The toast shows now only if the page is displayed and the finished drive is
                    // selected. Otherwise it is parked for ShowView.
                    if (IsViewOnDisplay() && cbDrives.SelectedIndex == index)
                    {
                        m_toastPopup = new MagToastPopup(this, eToastType.Success);
                        m_toastPopup.ShowToast(-1, toastMsg);
                    }
                    else
                    {
                        isPendingToastToShow = true;
                        pendingToastMsg = toastMsg;
                        pendingToastType = eToastType.Success;
                        pendingToastIndex = index;
                    }

                    // Start is enabled again after the stop or pause confirmation disabled it.
                    isScanInProgress = false;
                    btnScanStart.IsEnabled = true;

                }), DispatcherPriority.Normal);
            }
            // Error -> Scan Stop
            else if (featMsg.ERR_TYPE == DISMsg.DISFeatMsg.eDIS_ErrType.eDIS_ErrType_STOPPED)
            {
                string logMsg = string.Format(ResourceManager.GetString("IDS_POPUP_CANCEL"), ResourceManager.GetString("IDS_DIS"));
                MagLogger.LOG_INF(GetType().Name, "Diagnostic Scan is canceled.");

                uimWrapper.NotifyBlockingOperationCompleted(FeatureID, false, logMsg, UIMPW.eBlockingCompletionType.eBlockingCompletionType_Error);

                Dispatcher.Invoke((Action)(() =>
                {
                    // ClearInfo returns the stopped drive's ProgInfo and unit statuses to their
                    // initial values. It runs inside this Invoke because it reads the DataContext
                    // and may repaint the bar.
                    ClearInfo(featMsg.SCAN_TYPE);

                    isScanInProgress = false;
                    btnScanStart.IsEnabled = true;
                }), DispatcherPriority.Normal);
                
            }
            // Error -> Scan paused
            else if (featMsg.ERR_TYPE == DISMsg.DISFeatMsg.eDIS_ErrType.eDIS_ErrType_PAUSED)
            {
                string logMsg = string.Format(ResourceManager.GetString("IDS_POPUP_CANCEL"), ResourceManager.GetString("IDS_DIS"));
                MagLogger.LOG_INF(GetType().Name, "Diagnostic Scan is paused.");

                uimWrapper.NotifyBlockingOperationCompleted(FeatureID, false, logMsg, UIMPW.eBlockingCompletionType.eBlockingCompletionType_Error);

                Dispatcher.Invoke((Action)(() =>
                {
                    // Progress, elapsed and remaining times are saved from the bar so
                    // RequestScanResume can restart the timer from them.
                    info.State = eProgressState.Paused;
                    info.Progress = progressBar.Progress;
                    info.ProgressTime = progressBar.RunningTime;
                    info.RemainedTime = progressBar.RemainedTime;
                    info.AlertType = eScanAlert.Default;

                    if (cbDrives.SelectedIndex == index && drive.RunningProgIndex == progIndex)
                        SetProgressInfo(info);

                    isScanInProgress = false;
                    this.btnScanStart.IsEnabled = true;
                }), DispatcherPriority.Normal);
                
            }
            // Error -> Error occurred
            else if (featMsg.ERR_TYPE == DISMsg.DISFeatMsg.eDIS_ErrType.eDIS_ErrType_ERROR)
            {
                string logMsg = string.Format(ResourceManager.GetString("IDS_POPUP_COMPLETE"), ResourceManager.GetString("IDS_DIS"));
                MagLogger.LOG_INF(GetType().Name, "Diagnostic Scan is completed. Found some error.");

                uimWrapper.NotifyBlockingOperationCompleted(FeatureID, false, logMsg, UIMPW.eBlockingCompletionType.eBlockingCompletionType_Error);

                Dispatcher.Invoke((Action)(() =>
                {
                    // Completed with errors: the Completed_HasError alert makes ShowScanAlert show
                    // the recovery button.
                    info.State = eProgressState.Complete;
                    info.ProgressTime = progressBar.RunningTime;
                    info.RemainedTime = TimeSpan.FromSeconds(0);
                    info.AlertType = eScanAlert.Completed_HasError;

                    if (cbDrives.SelectedIndex == index && drive.RunningProgIndex == progIndex)
                        SetProgressInfo(info);

                    if (m_toastPopup != null && !m_toastPopup.IsClosed)
                        m_toastPopup.Close();

                    string toastMsg = "";
                    switch (featMsg.SCAN_TYPE)
                    {
                        case DISMsg.eDIS_ScanType.eDIS_ScanType_FULL:
                            toastMsg = ResourceManager.GetString("IDS_DIS_FULL_SCAN_SUCCESS");
                            break;
                        case DISMsg.eDIS_ScanType.eDIS_ScanType_SHORT:
                            toastMsg = ResourceManager.GetString("IDS_DIS_SHORT_SCAN_SUCCESS");
                            break;
                        case DISMsg.eDIS_ScanType.eDIS_ScanType_SELFTEST:
                            // For a self-test, the toast text comes from the status of the first
                            // log entry.
                            toastMsg = GetSelfTestToastResultString(drive.DeviceType, featMsg.SELF_TEST_LOG_LIST[0].STATUS);
                            break;
                        default:
                            return;
                    }
                    
                    if (IsViewOnDisplay() && cbDrives.SelectedIndex == index)
                    {
                        m_toastPopup = new MagToastPopup(this, eToastType.Success);
                        m_toastPopup.ShowToast(-1, toastMsg);
                    }
                    else
                    {
                        isPendingToastToShow = true;
                        pendingToastMsg = toastMsg;
                        pendingToastType = eToastType.Success;
                        pendingToastIndex = index;
                    }

                    isScanInProgress = false;
                    btnScanStart.IsEnabled = true;

                }), DispatcherPriority.Normal);
            }
            // Error -> not recoverable
            else
            {
                string logMsg = string.Format(ResourceManager.GetString("IDS_POPUP_ERROR"), ResourceManager.GetString("IDS_DIS"));
                MagLogger.LOG_INF(GetType().Name, "Diagnostic Scan is failed.");

                uimWrapper.NotifyBlockingOperationCompleted(FeatureID, false, logMsg, UIMPW.eBlockingCompletionType.eBlockingCompletionType_Error);

                Dispatcher.Invoke((Action)(() =>
                {
                    // Unrecoverable failure: the bar is filled to 100 in the Error state and the
                    // toast uses the OnGoing type.
                    info.State = eProgressState.Error;
                    info.ProgressTime = progressBar.ProgressTime;
                    info.RemainedTime = TimeSpan.FromSeconds(0);
                    info.AlertType = eScanAlert.Default;
                    info.Progress = 100;

                    if (cbDrives.SelectedIndex == index && drive.RunningProgIndex == progIndex)
                        SetProgressInfo(info);

                    if (m_toastPopup != null && !m_toastPopup.IsClosed)
                        m_toastPopup.Close();

                    string toastMsg = ResourceManager.GetString("IDS_DIS_FUNCTION_STOP_ERROR");


                    if (IsViewOnDisplay() && cbDrives.SelectedIndex == index)
                    {
                        m_toastPopup = new MagToastPopup(this, eToastType.OnGoing);
                        m_toastPopup.ShowToast(-1, toastMsg);
                    }
                    else
                    {
                        isPendingToastToShow = true;
                        pendingToastMsg = toastMsg;
                        pendingToastType = eToastType.OnGoing;
                        pendingToastIndex = index;
                    }

                    isScanInProgress = false;
                    btnScanStart.IsEnabled = true;

                }), DispatcherPriority.Normal);
            }
        }

        // toast
        private void RecoverScanErrDone(DISMsg.DISFeatMsg featMsg)
        {
            // Handles a recovery reply for the full or short scan. It reports completion to
            // uimWrapper at once, then finds the drive that the Recover methods left marked
            // Progressing. On success, the blocks in ERR_LIST turn Good and the recovery button is
            // hidden. Otherwise the alert becomes Completed_HasError, or Recovery_Failed when
            // ERR_TYPE is ERROR, which leaves the recovery button visible but disabled.
            DISContextValues cxt = null;
            DriveInfo drive = null;
            ProgInfo info = null;
            int index = 0;

            MagLogger.LOG_INF(GetType().Name, "Diagnostic Scan Recovery is completed.");
            uimWrapper.NotifyBlockingOperationCompleted(FeatureID, true, "", UIMPW.eBlockingCompletionType.eBlockingCompletionType_Unknown);

            Dispatcher.Invoke((Action)(() =>
            {
                cxt = DataContext as DISContextValues;
                if (cxt == null)
                    return;

                foreach (var d in cxt.DriveInfoList)
                {
                    // Only full and short scans have recovery, so any other scan type ends the
                    // lookup.
                    if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_FULL)
                        info = d.ProgInfo[(int)eProgIndex.FullTest];
                    else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SHORT)
                        info = d.ProgInfo[(int)eProgIndex.ShortTest];
                    else
                        return;

                    if (info.State == eProgressState.Progressing)
                    {
                        drive = d;
                        break;
                    }
                    ++index;
                }

                if (drive == null)
                    return;

            }), DispatcherPriority.Normal);

            // Scan Complete
            if (featMsg.ERR_TYPE == DISMsg.DISFeatMsg.eDIS_ErrType.eDIS_ErrType_NO_ERROR)
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    
                    info.AlertType = eScanAlert.Default;
                    // Success marks the ProgInfo Complete with no alert. That takes the drive out
                    // of the Progressing search that other handlers use.
                    info.State = eProgressState.Complete;

                    if (cbDrives.SelectedIndex == index && drive.RunningProgIndex == progIndex)
                        SetProgressInfo(info);

                    if (m_toastPopup != null && !m_toastPopup.IsClosed)
                        m_toastPopup.Close();

                    string toastMsg = ResourceManager.GetString("IDS_DIS_RECOVERY_SUCCESS");
                    if (IsViewOnDisplay() && cbDrives.SelectedIndex == index)
                    {
                        m_toastPopup = new MagToastPopup(this, eToastType.Success);
                        m_toastPopup.ShowToast(-1, toastMsg);
                    }
                    else
                    {
                        isPendingToastToShow = true;
                        pendingToastMsg = toastMsg;
                        pendingToastType = eToastType.Success;
                        pendingToastIndex = index;
                    }

                    if (featMsg.ERR_LIST != null)
                    {
                        if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_FULL)
                        {
                            foreach (var blkInfo in featMsg.ERR_LIST)
                            {
                                // BLK_NO indexes the unit list directly, so it has to be below the
                                // list's count.
                                drive.FullAnalysisUnitList[blkInfo.BLK_NO].Status = eUnitStatus.Good;
                            }
                        }
                        else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SHORT)
                        {
                            foreach (var blkInfo in featMsg.ERR_LIST)
                            {
                                drive.ShortAnalysisUnitList[blkInfo.BLK_NO].Status = eUnitStatus.Good;
                            }
                        }
                        else
                            return;

                    }
                    this.btnRecovery.Visibility = Visibility.Hidden;

                }), DispatcherPriority.Normal);
            }
            else
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    // A failed recovery also ends as Complete, so the drive is no longer found as
                    // running.
                    info.State = eProgressState.Complete;
                    info.AlertType = eScanAlert.Completed_HasError;
                    if (featMsg.ERR_TYPE == DISMsg.DISFeatMsg.eDIS_ErrType.eDIS_ErrType_ERROR)
                        info.AlertType = eScanAlert.Recovery_Failed;

                    if (cbDrives.SelectedIndex == index && drive.RunningProgIndex == progIndex)
                        SetProgressInfo(info);

                    if (m_toastPopup != null && !m_toastPopup.IsClosed)
                        m_toastPopup.Close();

                    string toastMsg = ResourceManager.GetString("IDS_DIS_RECOVERY_STOP_ERROR");
                    if (IsViewOnDisplay() && cbDrives.SelectedIndex == index)
                    {
                        m_toastPopup = new MagToastPopup(this, eToastType.OnGoing);
                        m_toastPopup.ShowToast(-1, toastMsg);
                    }
                    else
                    {
                        isPendingToastToShow = true;
                        pendingToastMsg = toastMsg;
                        pendingToastType = eToastType.OnGoing;
                        pendingToastIndex = index;
                    }

                }), DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Applies one block result to the running drive's short or full unit list. It is queued
        /// with BeginInvoke, so the caller does not wait. SUCCESS and RECOVERED mark the block
        /// Good, ERROR and FAILED mark it Bad, and PREPARE marks it Prepared. Self-test results and
        /// any other EXEC_RESULT leave the units unchanged.
        /// </summary>
        private void UpdateResultView(DISMsg.DISFeatMsg featMsg)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                DISContextValues cxt = DataContext as DISContextValues;
                if (cxt == null)
                    return;

                DriveInfo drive = null;
                ProgInfo info = null;
                int index = 0;
                foreach (var d in cxt.DriveInfoList)
                {
                    if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_FULL)
                        info = d.ProgInfo[(int)eProgIndex.FullTest];
                    else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SHORT)
                        info = d.ProgInfo[(int)eProgIndex.ShortTest];
                    else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SELFTEST)
                        info = d.ProgInfo[(int)eProgIndex.SMARTSelfTest];
                    else
                        return;

                    if (info.State == eProgressState.Progressing)
                    {
                        drive = d;
                        break;
                    }
                    ++index;
                }

                if (drive == null)
                    return;

                // Example: a FULL result with BLK_NO 12 and ERROR sets FullAnalysisUnitList[12] to
                // Bad. It also sets the alert to Scanning, which clears a Prepare message.
                switch (featMsg.RESULT.EXEC_RESULT)
                {
                    case DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_SUCCESS:
                    case DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_RECOVERED:
                        if(featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SHORT)
                            drive.ShortAnalysisUnitList[featMsg.RESULT.BLK_NO].Status = eUnitStatus.Good;
                        else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_FULL)
                            drive.FullAnalysisUnitList[featMsg.RESULT.BLK_NO].Status = eUnitStatus.Good;
                        else
                            return;

                        info.AlertType = eScanAlert.Scanning;

                        break;
                    case DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_ERROR:
                    case DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_FAILED:
                        if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SHORT)
                            drive.ShortAnalysisUnitList[featMsg.RESULT.BLK_NO].Status = eUnitStatus.Bad;
                        else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_FULL)
                            drive.FullAnalysisUnitList[featMsg.RESULT.BLK_NO].Status = eUnitStatus.Bad;
                        else
                            return;

                        info.AlertType = eScanAlert.Scanning;
                        break;
                    case DISMsg.DISFeatMsg.eDIS_ExecResult.eDIS_ExecRes_PREPARE:
                        if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_SHORT)
                            drive.ShortAnalysisUnitList[featMsg.RESULT.BLK_NO].Status = eUnitStatus.Prepared;
                        else if (featMsg.SCAN_TYPE == DISMsg.eDIS_ScanType.eDIS_ScanType_FULL)
                            drive.FullAnalysisUnitList[featMsg.RESULT.BLK_NO].Status = eUnitStatus.Prepared;
                        else
                            return;

                        // Prepare shows the prepare-to-scan text until a block result replaces it
                        // with Scanning.
                        info.AlertType = eScanAlert.Prepare;
                        break;
                    default:
                        break;

                }

                // The alert is repainted only when the running drive and mode are the ones
                // displayed.
                if (cbDrives.SelectedIndex == index && drive.RunningProgIndex == progIndex)
                    ShowScanAlert(info.AlertType);

            }));
        }

        /// <summary>
        /// Resets the stopped drive's ProgInfo to default values and sets its unit statuses back to
        /// Init. The self-test has no unit list, so only its ProgInfo is reset. ExecuteScanDone
        /// calls it on the control's thread.
        /// </summary>
        private void ClearInfo(DISMsg.eDIS_ScanType scanType)
        {
            DISContextValues cxt = DataContext as DISContextValues;
            if (cxt == null)
                return;

            DriveInfo drive = null;
            ProgInfo info = null;
            int index = 0;
            foreach (var d in cxt.DriveInfoList)
            {
                if (scanType == DISMsg.eDIS_ScanType.eDIS_ScanType_FULL)
                    info = d.ProgInfo[(int)eProgIndex.FullTest];
                else if (scanType == DISMsg.eDIS_ScanType.eDIS_ScanType_SHORT)
                    info = d.ProgInfo[(int)eProgIndex.ShortTest];
                else if (scanType == DISMsg.eDIS_ScanType.eDIS_ScanType_SELFTEST)
                    info = d.ProgInfo[(int)eProgIndex.SMARTSelfTest];
                else
                    return;

                if (info.State == eProgressState.Progressing)
                {
                    drive = d;
                    break;
                }
                ++index;
            }

            if (drive == null)
                return;

            info.State = eProgressState.Default;
            info.Progress = 0;
            info.ProgressTime = TimeSpan.FromSeconds(0);
            info.RemainedTime = TimeSpan.FromSeconds(0);
            info.Message = "";
            info.AlertType = eScanAlert.Default;
            
            if (scanType == DISMsg.eDIS_ScanType.eDIS_ScanType_FULL)
            {
                foreach (var unit in drive.FullAnalysisUnitList)
                {
                    unit.Status = eUnitStatus.Init;
                }
            }
            else if (scanType == DISMsg.eDIS_ScanType.eDIS_ScanType_SHORT)
            {
                foreach (var unit in drive.ShortAnalysisUnitList)
                {
                    unit.Status = eUnitStatus.Init;
                }
            }

            // The same selection check as the reply handlers keeps another drive's bar untouched.
            if (cbDrives.SelectedIndex == index && drive.RunningProgIndex == progIndex)
                SetProgressInfo(info);
        }

        /// <summary>
        /// Simulation callback: copies the mock's drive list and index into the current context.
        /// </summary>
        private void RequestDoneDummy(DISContextValues contextValues)
        {
            DISContextValues cxt = DataContext as DISContextValues;
            if (cxt != null)
            {
                cxt.DriveInfoList = contextValues.DriveInfoList;
                cxt.DriveIndex = contextValues.DriveIndex;
            }
        }
        #endregion

        #region P2W
        /// <summary>
        /// Ignores selections that are not a DriveInfo. While the page is displayed, a change
        /// closes the toast and passes the new position to NotifyDriveSelected.
        /// </summary>
        private void cbDrives_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(cbDrives.SelectedItem is DriveInfo))
                return;
            if (IsViewOnDisplay())
            {
                if (m_toastPopup != null && !m_toastPopup.IsClosed)
                    m_toastPopup.Close();

                NotifyDriveSelected(cbDrives.SelectedIndex);
            }
        }

        private void cbSelfTestMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The mode read here picks the command and the estimate in RequestScanStart.
            selfTestModeIndex = (eSelfTestMode)cbSubMode.SelectedIndex;
        }

        /// <summary>
        /// Each mode button sets progIndex first, because SetResultView reads it. It also stores
        /// the mode on the selected drive and shows the self-test panel and mode picker only for
        /// the SMART self-test.
        /// </summary>
        private void btnShortScan_Click(object sender, RoutedEventArgs e)
        {
            progIndex = eProgIndex.ShortTest;

            SetResultView();

            DISContextValues cxt = DataContext as DISContextValues;
            if(cxt != null && cxt.SelectedDrive != null)
                cxt.SelectedDrive.ProgIndex = eProgIndex.ShortTest;

            layoutSelfTest.Visibility = Visibility.Hidden;
            cbSubMode.IsEnabled = false;
        }

        private void btnFullScan_Click(object sender, RoutedEventArgs e)
        {
            progIndex = eProgIndex.FullTest;
            SetResultView();

            DISContextValues cxt = DataContext as DISContextValues;
            if (cxt != null && cxt.SelectedDrive != null)
                cxt.SelectedDrive.ProgIndex = eProgIndex.FullTest;

            layoutSelfTest.Visibility = Visibility.Hidden;
            cbSubMode.IsEnabled = false;
        }

        private void btnSelfTest_Click(object sender, RoutedEventArgs e)
        {
            progIndex = eProgIndex.SMARTSelfTest;
            SetResultView();

            DISContextValues cxt = DataContext as DISContextValues;
            if (cxt != null && cxt.SelectedDrive != null)
                cxt.SelectedDrive.ProgIndex = eProgIndex.SMARTSelfTest;

            layoutSelfTest.Visibility = Visibility.Visible;
            cbSubMode.IsEnabled = true;
        }

        /// <summary>
        /// A new tooltip is built only when none is open, so repeated clicks do not stack them.
        /// </summary>
        private void btnToolTip_Click(object sender, RoutedEventArgs e)
        {
            if (toolTip == null || toolTip.IsClosed)
            {
                toolTip = new MagToolTip(btnToolTip);
                string toolTipText = ResourceManager.GetString("IDS_SHORT_SCAN") + ": " + ResourceManager.GetString("IDS_DIS_TOOLTIP_1") + "\n\n";
                toolTipText += ResourceManager.GetString("IDS_FULL_SCAN") + ": " + ResourceManager.GetString("IDS_DIS_TOOLTIP_2") + "\n\n";
                toolTipText += ResourceManager.GetString("IDS_SMART_SELFTEST") + ": " + ResourceManager.GetString("IDS_DIS_TOOLTIP_3");
                toolTip.ShowToolTip(toolTipText);
            }
        }

        /// <summary>
        /// One button starts, resumes or stops. With the simulation on, it only starts or cancels
        /// the BackgroundWorker. Otherwise, with no scan running, a Paused ProgInfo in the current
        /// mode is resumed and anything else starts fresh. With a scan running, a confirmation
        /// popup decides whether to stop, or for the full scan also to pause.
        /// </summary>
        private void btnScanStart_Click(object sender, RoutedEventArgs e)
        {
            //test
            if (ResourceManager.UseDummy())
            {
                if (isScanInProgress)
                {
                    worker.CancelAsync();
                    isScanInProgress = false;
                }
                else
                {
                    isScanInProgress = true;

                    DISContextValues values = DataContext as DISContextValues;
                    worker.RunWorkerAsync(values.SelectedDrive);
                }
                return;
            }

            if (m_toastPopup != null && !m_toastPopup.IsClosed)
                m_toastPopup.Close();

            DISContextValues cxt = DataContext as DISContextValues;
            if (cxt == null)
                return;
            DriveInfo drive = cxt.SelectedDrive;
            if (drive == null)
                return;


            if (isScanInProgress == false)
            {
                // The flag is raised before the request is sent, so the next click takes the stop
                // branch.
                isScanInProgress = true;
                
                //resume
                if (drive.ProgInfo[(int)progIndex].State == eProgressState.Paused)
                {
                    MagLogger.LOG_INF(GetType().Name, "Diagnostic Scan is Resumed.");

                    // Other features are told a blocking operation started, so their
                    // BlockingOperationStartedNotice can block them.
                    uimWrapper.NotifyBlockingOperationStarted(FeatureID, false, ResourceManager.GetString("IDS_DIS_SCAN_STARTED"));
                    MagUserControlBase.SetFeatureUsage(eFeatureUsage.DIS_ResumeScanButtonClicked);

                    RequestScanResume();
                }
                else// start
                {
                    MagLogger.LOG_INF(GetType().Name, "Diagnostic Scan is started." + progIndex);

                    uimWrapper.NotifyBlockingOperationStarted(FeatureID, false, ResourceManager.GetString("IDS_DIS_SCAN_STARTED"));

                    if (progIndex == eProgIndex.FullTest)
                    {
                        // A fresh full or short scan resets its unit statuses to Init before the
                        // request, so old results are not mixed in.
                        foreach (var unit in drive.FullAnalysisUnitList)
                        {
                            unit.Status = eUnitStatus.Init;
                        }

                        MagUserControlBase.SetFeatureUsage(eFeatureUsage.DIS_FullScanButtonClicked);
                    }
                    else if (progIndex == eProgIndex.ShortTest)
                    {
                        foreach (var unit in drive.ShortAnalysisUnitList)
                        {
                            unit.Status = eUnitStatus.Init;
                        }

                        MagUserControlBase.SetFeatureUsage(eFeatureUsage.DIS_ShortScanButtonClicked);
                    }
                    else
                    {
                        // Self-test start turns export off through the flag set above and
                        // collapses any expanded log entries.
                        ToggleExportButtonStatus(drive);
                        if (drive.SelfTestLogList != null && drive.SelfTestLogList.Count > 0)
                        {
                            foreach(var expander in FindVisualChildren<Expander>(icLogData))
                            {
                                if (expander != null && expander.IsExpanded)
                                    expander.IsExpanded = false;
                            }
                        }

                        if (selfTestModeIndex == eSelfTestMode.Extended)
                        {
                            MagUserControlBase.SetFeatureUsage(eFeatureUsage.DIS_SMARTSelfTestExtendedButtonClicked);
                        }
                        else
                        {
                            MagUserControlBase.SetFeatureUsage(eFeatureUsage.DIS_SMARTSelfTestShortButtonClicked);
                        }


                    }

                    RequestScanStart();
                }
            }
            else
            {
                // Any visible popup is closed before the confirmation opens.
                if (m_popup != null && m_popup.IsVisible)
                    m_popup.Close();

                if (progIndex == eProgIndex.FullTest)
                {
                    m_popup = new MagPopup(this, MagPopup.LayoutType.Yesno);
                    m_popup.PopupTitle = ResourceManager.GetString("IDS_DIS");
                    m_popup.PopupMessage = ResourceManager.GetString("IDS_DIS_QUESTION_STOP_OR_PAUSE");

                    m_popup.ShowPopup();

                    // Yes and Pause are acted on only while isScanInProgress is still true. The
                    // button stays disabled until ExecuteScanDone enables it again.
                    if (m_popup.Result == MagPopup.PopupResult.Yes && isScanInProgress)
                    {
                        btnScanStart.IsEnabled = false;
                        RequestScanStop();
                    }
                    else if (m_popup.Result == MagPopup.PopupResult.Pause && isScanInProgress)
                    {
                        btnScanStart.IsEnabled = false;
                        RequestScanPause();
                    }
                }
                else
                {
                    // The short scan and the self-test offer only stop, not pause.
                    m_popup = new MagPopup(this, MagPopup.LayoutType.YesNo2);
                    m_popup.PopupTitle = ResourceManager.GetString("IDS_DIS");
                    m_popup.PopupMessage = string.Format(ResourceManager.GetString("IDS_STOP_CONFIRM_QUESTION"), ResourceManager.GetString("IDS_DIS"));

                    m_popup.ShowPopup();

                    if (m_popup.Result == MagPopup.PopupResult.Yes && isScanInProgress)
                    {
                        btnScanStart.IsEnabled = false;
                        RequestScanStop();
                    }
                }
                
            }
        }

        /// <summary>
        /// Walks the visual tree depth first and lazily. Each child of type T is yielded before its
        /// own descendants, so nested matches are returned too. A null root yields nothing.
        /// </summary>
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject obj) where T : DependencyObject
        {
            if (obj != null)
            {
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    var child = VisualTreeHelper.GetChild(obj, i);
                    if (child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (var childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Recovery uses the read-scan command for the full scan and the integrity-check command in
        /// any other mode. The blocking start passes true here, where scan starts pass false,
        /// matching the true that RecoverScanErrDone passes on completion.
        /// </summary>
        private void btnRecovery_Click(object sender, RoutedEventArgs e)
        {
            MagLogger.LOG_INF(GetType().Name, "Recovery is started.");
            uimWrapper.NotifyBlockingOperationStarted(FeatureID, true, ResourceManager.GetString("IDS_DIS_RECOVERY_ON_PROGRESS"));

            if (progIndex == eProgIndex.FullTest)
            {
                MagUserControlBase.SetFeatureUsage(eFeatureUsage.DIS_FullScanRecoveryButtonClicked);
                RecoverReadScanErr();
            }
            else
            {
                MagUserControlBase.SetFeatureUsage(eFeatureUsage.DIS_ShortScanRecoveryButtonClicked);
                RecoverIntegCheckErr();
            }

            

        }

        /// <summary>
        /// Writes the selected drive's self-test logs to a CSV file chosen in a save dialog and
        /// reports the outcome in a popup. A missing drive, a cancelled dialog or a null log list
        /// each give the save-failed text.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            MagLogger.LOG_INF(GetType().Name, "Self-Test Export.");
            MagPopup popup = new MagPopup(this, MagPopup.LayoutType.OneTextOneButton);
            popup.PopupTitle = ResourceManager.GetString("IDS_SAVE");

            DISContextValues cxt = null;
            DriveInfo drive = null;
            cxt = DataContext as DISContextValues;
            if (cxt == null || (drive = cxt.SelectedDrive) == null)
            {
                popup.PopupMessage = ResourceManager.GetString("IDS_SAVE_FAIL");
                popup.ShowPopup();
                return;
            }

            DateTime dt = DateTime.Now;
            var sfd = new SaveFileDialog();
            sfd.Filter = "Comma Separated Values(*.csv) | *.csv || ";
            // The default name is the self-test label, an underscore and the current date as
            // yyyyMMdd.
            sfd.FileName = ResourceManager.GetString("IDS_SMART_SELFTEST") + "_" + dt.ToString("yyyyMMdd");
            if (sfd.ShowDialog() == true)
            {
                MagUserControlBase.SetFeatureUsage(eFeatureUsage.DIS_SelfTestLogExportButtonClicked);
                // FileMode.Create truncates an existing file with that name.
                FileStream str = new FileStream(sfd.FileName, FileMode.Create, FileAccess.ReadWrite);
                StreamWriter writer = new StreamWriter(str, System.Text.Encoding.UTF8);

                // A null log list closes the new, still empty file and reports failure.
                if (drive.SelfTestLogList == null)
                {
                    writer.Close();
                    str.Close();

                    popup.PopupMessage = ResourceManager.GetString("IDS_SAVE_FAIL");
                    popup.ShowPopup();
                    return;
                }

                // result holds a resource key that is looked up only when the popup is shown.
                string result = "IDS_SAVE_SUCCESS";
                try
                {
                    writer.Write(ResourceManager.GetString("IDS_SMART_SELFTEST") + "," + dt.ToString("yyyy.MM.dd"));
                    writer.WriteLine();

                    writer.Write(ResourceManager.GetString("IDS_MODEL_NAME") + "," + drive.ModelName);
                    writer.WriteLine();

                    // Layout: the result label starts the third row, and the first log's number
                    // and option continue it. Each later log's first line starts with one empty
                    // cell, and its status, hours and LBA lines start with two. Replacing ':' with
                    // ',' splits each "label : value" string into two cells.
                    writer.Write(ResourceManager.GetString("IDS_RESULT"));
                    foreach (var log in drive.SelfTestLogList)
                    {
                        writer.Write("," + log.LogNumber + ",");
                        writer.Write(log.Option.Replace(":", ","));
                        writer.WriteLine();

                        writer.Write(",," + log.Status.Replace(":", ","));
                        writer.WriteLine();

                        writer.Write(",," + log.PowerOnHours.Replace(":", ","));
                        writer.WriteLine();

                        writer.Write(",," + log.FailingLBA.Replace(":", ","));
                        writer.WriteLine();
                    }    

                    // Flushing inside the try makes a write that fails on flush count as a save
                    // failure.
                    writer.Flush();
                }
                catch (Exception)
                {
                    result = "IDS_SAVE_FAIL";
                }

                try
                {
                    writer.Close();
                    str.Close();
                }
                catch (IOException)
                {
                    // Closing writes what a failed write left once more; the file is released anyway.
                    result = "IDS_SAVE_FAIL";
                }

                popup.PopupMessage = ResourceManager.GetString(result);
                popup.ShowPopup();
            }
            else
            {
                popup.PopupMessage = ResourceManager.GetString("IDS_SAVE_FAIL");
                popup.ShowPopup();
            }
        }
        #endregion

        #region Strings
        /// <summary>
        /// Fills labels from resource strings and sets up the self-test mode picker with Short and
        /// Extended, Short preselected.
        /// </summary>
        private void InitializeStrings()
        {
            txtTitle.Text           = ResourceManager.GetString("IDS_DIS");
            txtDesc1.Text           = ResourceManager.GetString("IDS_DIS_DESCRIPTION");

            // Select SSD
            txtSelectDrive.Text     = ResourceManager.GetString("IDS_SELECT_DRIVE");

            // Select Scan Mode
            btnShortScan.Content    = ResourceManager.GetString("IDS_SHORT_SCAN");
            btnFullScan.Content     = ResourceManager.GetString("IDS_FULL_SCAN");
            btnSMART.Content        = ResourceManager.GetString("IDS_SMART_SELFTEST");

            btnScanStart.Content    = ResourceManager.GetString("IDS_START");
            btnScanStart.Tag        = ResourceManager.GetString("IDS_STOP");

            // Result
            txtResultsTitle.Text    = ResourceManager.GetString("IDS_RESULT");
            txtDescPrepare.Text     = ResourceManager.GetString("IDS_PREPARE");
            txtDescBad.Text         = ResourceManager.GetString("IDS_BAD");
            txtDescGood.Text        = ResourceManager.GetString("IDS_GOOD");  
            
            btnRecovery.Content     = ResourceManager.GetString("IDS_DIS_RECOVERY");
            btnRecovery.Tag         = ResourceManager.GetString("IDS_DIS_RECOVERY");

            btnExport.Content       = ResourceManager.GetString("IDS_EXPORT");
            
            // Not Support
            txtNotSupport.Text      = ResourceManager.GetString("IDS_NOT_SUPPORTED_SSD");

            //Self-Test - Test Mode
            txtSelectMode.Text = ResourceManager.GetString("IDS_DIS_SELECT_SCAN_MODE");
            txtSelftestResultsTitle.Text = ResourceManager.GetString("IDS_RESULT");
            txtNoSelftestResult.Text = ResourceManager.GetString("IDS_DIS_NO_RESULT_SELFTEST");
            // The item order must follow eSelfTestMode, because cbSelfTestMode_SelectionChanged
            // casts the selected index straight to that enum.
            cbSubMode.ItemsSource = new ObservableCollection<SelfTestModeInfo>
            {
                new SelfTestModeInfo {Mode = eSelfTestMode.Short },
                new SelfTestModeInfo {Mode = eSelfTestMode.Extended }
            };
            cbSubMode.SelectedIndex = (int)eSelfTestMode.Short;
        }
        #endregion
        // Implements from IMagCommon
        public void BlockingOperationStartedNotice(uint featId)
        {
            // Block all pages
            if (featId != FeatureID)
            {
                // Only another feature's blocking operation blocks this page; its own scans are
                // tracked by isScanInProgress. A hidden page is refreshed later through ShowView,
                // RequestDiskInfo, RequestDiskInfoDone and then SetResultView.
                m_blockingOperation = true;

                if (IsViewOnDisplay())
                    SetResultView();
            }
        }

        public void BlockingOperationCompletedNotice(uint featId)
        {
            // Unblock all pages
            if (featId != FeatureID)
            {
                // Counterpart of the start notice: lifts the block set by another feature's
                // operation.
                m_blockingOperation = false;

                if (IsViewOnDisplay())
                    SetResultView();
            }
        }

        /// <summary>
        /// Stores the new drive position. While the page is displayed and drives exist, it requests
        /// that drive's disk info or shows the not-supported layer. Negative positions are ignored.
        /// </summary>
        public void DriveSelectedNotice(int arrangedIndex)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                DISContextValues cxt = DataContext as DISContextValues;
                if (cxt == null)
                    return;
                if (arrangedIndex < 0)
                    return;

                // The position is stored even while the page is hidden, so ShowView later requests
                // the right drive.
                cxt.DriveIndex = arrangedIndex;

                if (cxt.DriveInfoList.Count > 0 && IsViewOnDisplay())
                {
                    if (m_driveList.m_deviceList[arrangedIndex].m_isFeatSupported)
                    {
                        RequestDiskInfo(arrangedIndex);

                        ShowContentsView(true);
                    }
                    else
                        ShowContentsView(false);
                }
            }), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Replaces both lists from a fresh device scan and installs a new context with the first
        /// drive selected. Every DriveInfo is new, so progress, logs and unit states held by the
        /// old objects are not carried over.
        /// </summary>
        public void DriveListScanNotice(UIMPW.UIMPW_DeviceAndFeatInfo drivelist)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                // m_driveList keeps its list instance and is refilled in place.
                m_driveList.m_deviceList.Clear();
                foreach (var item in drivelist.m_deviceList) m_driveList.m_deviceList.Add(item);
                DISContextValues cxt = new DISContextValues();

                ObservableCollection<DriveInfo> driveInfoList = new ObservableCollection<DriveInfo>();
               
                foreach (var item in drivelist.m_deviceList)
                {
                    var driveInfo = new DriveInfo();
                    driveInfo.ModelName = item.m_mn;

                    if (item.m_isFeatSupported)
                    {
                        // Unit lists get RESULT_BLK_COUNT entries only for drives that support the
                        // feature; unsupported drives keep empty lists.
                        for (int j = 0; j < RESULT_BLK_COUNT; ++j)
                        {
                            driveInfo.FullAnalysisUnitList.Add(new AnalysisUnit { Status = eUnitStatus.Init });
                            driveInfo.ShortAnalysisUnitList.Add(new AnalysisUnit { Status = eUnitStatus.Init});
                        }
                    }

                    driveInfoList.Add(driveInfo);

                }
                cxt.DriveInfoList = driveInfoList;
               
                cxt.DriveIndex = 0;
                // Assigning DataContext last publishes the finished context in one step.
                DataContext = cxt;

            }), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Runs when the page appears. It requests disk info for the current drive or shows the
        /// not-supported layer, then shows a parked toast if it belongs to that drive. With the
        /// simulation on, it asks the mock instead.
        /// </summary>
        public void ShowView(bool alreadyFullScanned)
        {
            if (!ResourceManager.UseDummy())
            {
                MagLogger.LOG_INF(GetType().Name, "Enter Diagnostic Scan screen " + m_blockingOperation);

                ShowViewAnim(layout);

                DISContextValues cxt = DataContext as DISContextValues;
                if (cxt == null)
                    return;

                // With no drives yet there is nothing to request, and the parked toast is not
                // checked.
                if (m_driveList.m_deviceList.Count == 0)
                    return;

                if (m_driveList.m_deviceList[cxt.DriveIndex].m_isFeatSupported)
                {
                    RequestDiskInfo(cxt.DriveIndex);

                    ShowContentsView(true);
                }
                else
                    ShowContentsView(false);

                // The parked toast is consumed only here, and only when its drive is the current
                // one; otherwise it stays parked.
                if (isPendingToastToShow && pendingToastIndex == cxt.DriveIndex && IsViewOnDisplay())
                {
                    isPendingToastToShow = false;
                    pendingToastIndex = -1;


                    m_toastPopup = new MagToastPopup(this, pendingToastType);
                    Dispatcher.Invoke((Action)(() =>
                    {
                        // The toast is shown at Render priority after it is created.
                        m_toastPopup.ShowToast(-1, pendingToastMsg);
                    }), DispatcherPriority.Render);
                        
                }


            }
            else
                RequestInfo();
        }

        public void HideView()
        {
            // Hides the page and closes any toast on screen; a parked toast stays parked.
            HideViewAnim(layout);

            if (m_toastPopup != null && !m_toastPopup.IsClosed)
                m_toastPopup.Close();
        }

        public void BlockingOperationToastClosed()
        {

        }

        private void ShowContentsView(bool isSupported)
        {
            // The not-supported layer covers the content when the drive lacks the feature.
            this.layoutNotSupport.Visibility = isSupported ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Each call clears the alert text and leaves the recovery button enabled but hidden.
        /// Completed_HasError and Recovery_Failed then show the button, the latter disabled.
        /// Default, Scanning and unlisted values leave the text empty.
        /// </summary>
        private void ShowScanAlert(eScanAlert type)
        {
            this.txtScanAlert.Text = "";
            btnRecovery.IsEnabled = true;
            this.btnRecovery.Visibility = Visibility.Hidden;

            switch (type)
            {
                default:
                case eScanAlert.Default:
                    break;
                case eScanAlert.Scanning:
                    break;
                case eScanAlert.Prepare:
                    this.txtScanAlert.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF"));
                    this.txtScanAlert.Text = ResourceManager.GetString("IDS_PREPARE_TO_SCAN");
                    break;
                case eScanAlert.Completed_NoError:
                    this.txtScanAlert.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#00AAFF"));
                    this.txtScanAlert.Text = ResourceManager.GetString("IDS_DIS_RESULT_GOOD");
                    break;
                case eScanAlert.Completed_HasError:
                    this.txtScanAlert.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#E91A32"));
                    this.txtScanAlert.Text = ResourceManager.GetString("IDS_DIS_RESULT_BAD");
                    this.btnRecovery.Visibility = Visibility.Visible;
                    break;
                case eScanAlert.Recovery_Failed:
                    this.txtScanAlert.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#E91A32"));
                    this.txtScanAlert.Text = ResourceManager.GetString("IDS_DIS_RECOVERY_FAIL_AND_RETRY_NOTI");
                    this.btnRecovery.Visibility = Visibility.Visible;
                    this.btnRecovery.IsEnabled = false;
                    break;
            }
        }

        #region Local Test
        /// <summary>
        /// Simulated full scan on the worker thread. Unit changes go through Dispatcher.Invoke.
        /// Invoke is synchronous, so the lambda reads the loop's i before the loop advances it.
        /// Progress is i divided by the unit count times 100, so unit 50 of 200 reports 25.
        /// </summary>
        private void DoScan(object sender, DoWorkEventArgs e)
        {
            DriveInfo drive = e.Argument as DriveInfo;

            Dispatcher.Invoke((Action)(() =>
            {
                ShowScanAlert(eScanAlert.Prepare);
            }));

            foreach (var item in drive.FullAnalysisUnitList)
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    item.Status = eUnitStatus.Init;
                }));
            }

            for (int i = 0; i < drive.FullAnalysisUnitList.Count; ++i)
            {
                // Cancellation is checked before each unit, so CancelAsync stops the loop at the
                // next unit boundary.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // For test
                Dispatcher.Invoke((Action)(()=>
                {
                    drive.FullAnalysisUnitList[i].Status = eUnitStatus.Prepared;
                }));

                (sender as BackgroundWorker).ReportProgress((int)(((double)i / drive.FullAnalysisUnitList.Count) * 100));

                // A short pause between units paces the simulated scan.
                Thread.Sleep(1);
                
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the control's thread
        /// through the click handler.
        /// </summary>
        void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progressBar.Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs when DoScan returns: fills the bar, shows the completed alert and clears the flag,
        /// so the next click starts again.
        /// </summary>
        void ScanCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                this.progressBar.Progress = 100;
                ShowScanAlert(eScanAlert.Completed_NoError);
                isScanInProgress = false;
            }));
        }
        #endregion

        private void cbDrives_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking every previewed key as handled keeps keys from reaching the drive list, so
            // the keyboard cannot change its selection.
            e.Handled = true;
        }
        private void _this_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every previewed key for this handler's element is marked handled as well.
            e.Handled = true;
        }
    }
}
