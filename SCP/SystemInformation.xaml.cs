/*
 * Fetches system and drive information and shows it, and lists compatibility notices for each
 * drive. ShowView sends a system-info request through UIMPW, or through a DummyMock in dummy mode.
 * RequestDone parses the JSON reply into the SCContextValues summaries and redraws the tree for
 * the current tab. System notices from the notice event become CompatibilityIssue entries in
 * cbIssuesList. DriveListScanNotice copies the matching ones into each DriveInfo, so a notice that
 * arrives after the drive list is not shown. Export sends the chosen CSV path on the same push
 * channel, and RequestDone reports the result as a toast.
 */
using CLI;
using MagRes;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static SCP.SCMsg;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using static CLI.UIMPW;
using static MagRes.NotiMsg_SysNotice;
using static SCP.SCMsg.SCFeatMsg;

namespace SCP
{
    /// <summary>
    /// SystemInformation.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SystemInformation : MagUserControlBase, IMagCommon
    {
        /// <summary>
        /// Shared singleton wrapper that carries every request, reply and notice used by this
        /// screen.
        /// </summary>
        UIMPW uimWrapper = UIMPW.Instance;

        /// <summary>
        /// Last drive list from DriveListScanNotice; the dispatched lambda reads it back to build
        /// the combo box entries.
        /// </summary>
        private UIMPW_DeviceAndFeatInfo m_Drivelist;
        /// <summary>
        /// At most one icon tooltip exists at a time: MouseEnter replaces it and MouseLeave hides
        /// it and clears it.
        /// </summary>
        private MagIconToolTip tooltip = null;
        /// <summary>
        /// Feedback text equal to this marker is replaced by two localized lines in NoticeFromUIM.
        /// </summary>
        private const string SC_NOTICE_NVME_DRIVER = "SC_NOTICE_NVME_DRIVER";

        /// <summary>
        /// Every compatibility notice from the latest system notice message, both common ones and
        /// drive-specific ones; NoticeFromUIM rebuilds it each time.
        /// </summary>
        IList<CompatibilityIssue> cbIssuesList = new List<CompatibilityIssue>();

        /// <summary>
        /// Strings are set before the DataContext is assigned, and the notice handler is subscribed
        /// for the whole life of the control.
        /// </summary>
        public SystemInformation()
        {
            InitializeComponent();
            InitializeStrings();
            DataContext = new SCContextValues();
            uimWrapper.UIM_NoticeMessageCallbackEvent += NoticeFromUIM;
        }

        public void RegisterCallback()
        {
            // Makes the two-argument RequestDone the handler for messages under this screen's
            // GUID, so replies to RequestInfo and export requests reach it.
            uimWrapper.RegisterMessageCallbackFunc(SCCommon.GetGUID(), RequestDone);
        }

        private void InitializeStrings()
        {
            txtTitle.Text = ResourceManager.GetString("IDS_INFORMATION");
            txtDesc.Text = ResourceManager.GetString("IDS_COMPATIBILITY_HEADER");
            txtCompatibilityTitle.Text = ResourceManager.GetString("IDS_COMPATIBILITY_ISSUE");
            txtSelectDrive.Text = ResourceManager.GetString("IDS_SELECT_DRIVE");
            btnSystem.Content = ResourceManager.GetString("IDS_SYSTEM_SUMMARY");
            btnDrive.Content = ResourceManager.GetString("IDS_DISK_SUMMARY");
            txtDetailsItemHeader.Text = ResourceManager.GetString("IDS_ITEM");
            txtDetailsValueHeader.Text = ResourceManager.GetString("IDS_VALUE");
            txtResultEmpty.Text = ResourceManager.GetString("IDS_NO_RESULT");
            btnExport.Content = ResourceManager.GetString("IDS_EXPORT");
            btnExport.Tag = ResourceManager.GetString("IDS_EXPORT");
        }



        /// <summary>
        /// Send Request message to UIM via PUSH message
        /// </summary>
        private void RequestInfo()
        {
            SCPresMsg msg = new SCPresMsg()
            {
                SC_CMD_TYPE = SCPresMsg.eSCP2FCmd_Type.eSCP2FCmd_REQ_SYS_INFO
            };

            string request = JsonConvert.SerializeObject(msg, Formatting.Indented);
            // In dummy mode the reply comes from DummyMock through the one-argument RequestDone
            // instead of the wrapper callback.
            if (ResourceManager.UseDummy() == false)
            {
                uimWrapper.PushMessageP2F(SCCommon.GetGUID(), request);
            }
            else
            {
                DummyMock dummy = new DummyMock();
                dummy.ScanDoneHandler += RequestDone;
                dummy.Scan();
            }
        }

        /// <summary>
        /// Handles every reply under this GUID; the RESP_TYPE in the JSON decides whether the
        /// message is system data or an export result.
        /// </summary>
        private void RequestDone(string guid, string message)
        {
            // An empty reply ends the pending blocking operation, logs it and shows a failure
            // popup; nothing else on the screen changes.
            if(string.IsNullOrEmpty(message))
            {
                uimWrapper.NotifyBlockingOperationCompleted(FeatureID, true, "", eBlockingCompletionType.eBlockingCompletionType_Unknown);
                MagLogger.LOG_ERR("SystemInformation", "System Information feature is not loaded correctly.");
                // Dispatcher.Invoke runs the popup on the UI thread, whichever thread delivered
                // the callback.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                {
                    new MagPopup(this, MagPopup.LayoutType.OneTextOneButton)
                    {
                        PopupTitle = ResourceManager.GetString("IDS_QUAVILOR_MAGICIAN"),
                        PopupMessage = ResourceManager.GetString("IDS_FAILED_TO_INITIALIZE")
                    }.ShowPopup();
                }));
                return;
            }

            SCFeatMsg msg = JsonConvert.DeserializeObject<SCFeatMsg>(message);
            switch (msg.RESP_TYPE)
            {
                case eSCF2PResp_Type.eSCF2PResp_SYS_INFO:
                    // Parsing runs before the tree is redrawn; both calls are dispatched
                    // synchronously, so the summaries are filled before the system tab is rebuilt.
                    ParseMessage(message);
                    ShowSystemInformation();
                    break;
                case eSCF2PResp_Type.eSCF2PResp_EXPORT_SUCCESS:
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        new MagToastPopup(this, eToastType.Normal).ShowToast(3, ResourceManager.GetString("IDS_SYS_INFO_EXPORT_SUCCESS"));
                    }));
                    break;
                case eSCF2PResp_Type.eSCF2PResp_EXPORT_ERROR:
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        new MagToastPopup(this, eToastType.Warning).ShowToast(3, ResourceManager.GetString("IDS_SYS_INFO_EXPORT_FAIL"));
                    }));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Entry point for DummyMock results, which always count as system data, so there is no
        /// response-type switch.
        /// </summary>
        private void RequestDone(string message)
        {
            ParseMessage(message);
            ShowSystemInformation();
        }

        /// <summary>
        /// Parse the json string and update the UI information.
        /// </summary>
        /// <param name="message"></param>
        private void ParseMessage(string message)
        {
            // Runs on the UI thread at Background priority, because it changes the bound context
            // and txNoCPissues.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                SCContextValues context = DataContext as SCContextValues;
                if (context == null)
                {
                    return;
                }

                // The drive summary and then the system summary are filled from the same parsed
                // object; any parse exception is ignored, the summaries keep whatever they held,
                // and the issue text check below still runs.
                try
                {
                    JObject reply = JObject.Parse(message);
                    JsonParser.ParseDriveSummary(context.DriveSummary, reply);
                    JsonParser.ParseSystemSummary(context.SystemSummary, reply);
                }
                catch
                {
                }

                if (context.SelectedDrive != null)
                {
                    if (context.SelectedDrive.IssueList == null ||
                        (context.SelectedDrive.IssueList != null && context.SelectedDrive.IssueList.Count == 0))
                    {
                        txNoCPissues.Text = ResourceManager.GetString("IDS_NO_COMPATIBILITY_ISSUE");
                    }
                }
            }));
        }

        private void cbDrives_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The issue list is cleared first, so a selection that is not a DriveInfo leaves no
            // stale issues on screen.
            icIssues.ItemsSource = null;

            DriveInfo info = cbDrives.SelectedItem as DriveInfo;
            if (info == null) return;

            //notify Drive InitScan

            if (IsViewOnDisplay())
            {
                // The new index is passed on only while IsViewOnDisplay holds; changes made while
                // the view is hidden are not passed on.
                NotifyDriveSelected(cbDrives.SelectedIndex);
            }

            icIssues.ItemsSource = info.IssueList;

            // A null issue list and an empty one both show the "no compatibility issue" text, and
            // any other list clears it.
            if (info.IssueList == null || (info.IssueList != null && (info.IssueList.Count == 0)))
            {
                txNoCPissues.Text = ResourceManager.GetString("IDS_NO_COMPATIBILITY_ISSUE");
            }
            else
            {
                txNoCPissues.Text = string.Empty;
            }
        }

        private void btnSystem_Click(object sender, RoutedEventArgs e)
        {
            ShowSystemInformation();
        }

        private void btnDrive_Click(object sender, RoutedEventArgs e)
        {
            ShowDriveInformation();
        }

        private void ShowSystemInformation()
        {
            // Rebuilds the tree for the system tab; the drive tab method below is the same except
            // that it uses DriveSummary and swaps the two button styles.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
            {
                btnSystem.Style = Resources["styleTabBtnSelected"] as Style;
                btnDrive.Style = Resources["styleTabBtnUnselected"] as Style;

                SCContextValues context = DataContext as SCContextValues;
                if (context == null)
                {
                    return;
                }

                // The tree is cleared before each rebuild, so switching tabs always starts with a
                // single fresh root.
                treeView.Items.Clear();

                TreeViewItem root = new TreeViewItem();
                root.Header = context.SystemSummary.Key;
                root.DataContext = context.SystemSummary.Details;
                root.IsExpanded = false;
                root.IsSelected = true;

                AddChildrenToTreeItem(root, context.SystemSummary.Members);

                treeView.Items.Add(root);

                // Only the root's child count decides what is shown: a root with details but no
                // members still switches to the no-result text.
                if (root.Items.Count != 0)
                {
                    SetVisibleTreeView();
                    // Details are loaded for the root directly, because it was marked selected
                    // before being added to the tree.
                    ShowDetails(root);
                }
                else
                {
                    SetHiddenTreeView();
                }
            }));
        }

        private void ShowDriveInformation()
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
            {
                btnSystem.Style = Resources["styleTabBtnUnselected"] as Style;
                btnDrive.Style = Resources["styleTabBtnSelected"] as Style;

                SCContextValues context = DataContext as SCContextValues;
                if (context == null)
                {
                    return;
                }

                treeView.Items.Clear();

                TreeViewItem root = new TreeViewItem();
                root.Header = context.DriveSummary.Key;
                root.DataContext = context.DriveSummary.Details;
                root.IsExpanded = false;
                root.IsSelected = true;

                AddChildrenToTreeItem(root, context.DriveSummary.Members);

                treeView.Items.Add(root);

                if (root.Items.Count != 0)
                {
                    SetVisibleTreeView();
                    ShowDetails(root);
                }
                else
                {
                    SetHiddenTreeView();
                }
            }));
        }

        /// <summary>
        /// Recursive and depth-first: each node's Details is stored in its DataContext, where
        /// ShowDetails reads it, and each child's own Members are added below it before the child
        /// is attached.
        /// </summary>
        private void AddChildrenToTreeItem(TreeViewItem root, ObservableCollection<Information> members)
        {
            foreach (var item in members)
            {
                TreeViewItem child = new TreeViewItem();
                child.Header = item.Key;
                child.DataContext = item.Details;
                AddChildrenToTreeItem(child, item.Members);
                root.Items.Add(child);
            }
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = e.NewValue as TreeViewItem;
            if (item == null) return;

            ShowDetails(item);
        }

        /// <summary>
        /// Scrolls the details list back to the top, so a new item's rows don't open at the
        /// previous item's scroll offset; a DataContext that is not a Detail collection clears the
        /// list.
        /// </summary>
        private void ShowDetails(TreeViewItem item)
        {
            svItemsList.ScrollToHome();
            icDetails.ItemsSource = item.DataContext as ObservableCollection<Detail>;
        }

        private void SetVisibleTreeView()
        {
            layoutTreeView.Visibility = Visibility.Visible;
            layoutResultEmpty.Visibility = Visibility.Hidden;
        }

        private void SetHiddenTreeView()
        {
            layoutTreeView.Visibility = Visibility.Hidden;
            layoutResultEmpty.Visibility = Visibility.Visible;
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            // The dialog opens in the user's Personal folder and offers CSV files first.
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.Filter = "CSV file (*.csv)|*.csv| All Files (*.*)|*.*";

            if (dlg.ShowDialog() == true)
            {
                // 요청 Req Msg 생성
                SCPresMsg msg = new SCPresMsg()
                {
                    SC_CMD_TYPE = SCPresMsg.eSCP2FCmd_Type.eSCP2FCmd_EXPORT_SYS_INFO,
                    SC_FILE_PATH = dlg.FileName
                };

                string request = JsonConvert.SerializeObject(msg, Formatting.Indented);
                // In dummy mode no export request is sent, so neither export toast appears.
                if (ResourceManager.UseDummy() == false)
                {
                    uimWrapper.PushMessageP2F(SCCommon.GetGUID(), request);
                }
            }
        }

        private void HyperLink_Click(object sender, RoutedEventArgs e)
        {
            // The link button's Content is bound to the issue's Link string, and the shell opens
            // that string; any exception from starting it is ignored.
            Button btn = sender as Button;
            if (btn == null) return;
            string val = btn.Content as string;

            try
            {
                System.Diagnostics.Process.Start(
                    new System.Diagnostics.ProcessStartInfo(val) { UseShellExecute = true }
                    );
            }
            catch
            { }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Marking the event handled stops further navigation handling for the hyperlink.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Icon_MouseEnter(object sender, MouseEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;

            string message = "";
            // Tag is bound to CompatibilityIssue.Type in the item template, so it unboxes directly
            // to eType; None leaves the tooltip message empty.
            eType type = (eType)btn.Tag;
            switch (type)
            {
                case eType.Notice:
                    message = ResourceManager.GetString("IDS_NOTICE");
                    break;
                case eType.Recommend:
                    message = ResourceManager.GetString("IDS_RECOMMEND");
                    break;
                case eType.Warning:
                    message = ResourceManager.GetString("IDS_STRONG_RECOMMEND");
                    break;
            }

            tooltip = new MagIconToolTip(btn);
            tooltip.ShowToolTip(message);
        }

        private void Icon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (tooltip != null)
            {
                tooltip.HideToolTip();
                tooltip = null;
            }
        }

        private void cbDrives_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key is swallowed here, so the keyboard can never change the drive selection.
            e.Handled = true;
        }

        private void MagUserControlBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled during the preview (tunnelling) phase, so no key press reaches any child of
            // this control.
            e.Handled = true;
        }

        public void BlockingOperationStartedNotice(uint featId)
        {
        }

        public void BlockingOperationCompletedNotice(uint featId)
        {
        }

        /// <summary>
        /// A negative index is clamped to 0 before it is stored, because the DriveIndex setter
        /// would otherwise ignore it and keep the old value.
        /// </summary>
        public void DriveSelectedNotice(int arrangedIndex)
        {
            SCContextValues context = DataContext as SCContextValues;
            if (context != null) {
                if (arrangedIndex < 0)
                {
                    arrangedIndex = 0;
                }
                context.DriveIndex = arrangedIndex;
            }
        }

        public void DriveListScanNotice(UIMPW_DeviceAndFeatInfo drivelist)
        {
            m_Drivelist = drivelist;

            // The whole list is rebuilt on the UI thread at ContextIdle priority and replaces
            // DriveInfoList at once, so the combo box rebinds a single time.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)(() =>
            {
                SCContextValues context = DataContext as SCContextValues;

                //1. Make Driveinfo List, CPI List
                ObservableCollection<DriveInfo> driveInfoList = new ObservableCollection<DriveInfo>();

                foreach (UIMPW_DeviceInfo device in m_Drivelist.m_deviceList)
                {
                    DriveInfo driveinfo = new DriveInfo();

                    driveinfo.ModelName = device.m_mn;

                    // Serials are trimmed and cut to their first 20 characters, the same rule
                    // NoticeFromUIM applies to notice serials, so the two compare equal; for
                    // example a 24-character serial keeps its first 20 characters.
                    string serial = device.m_sn.Trim();
                    if (serial.Length > 20)
                    {
                        serial = serial.Substring(0, 20);
                    }
                    driveinfo.SN = serial;

                    // Issues are matched against cbIssuesList as it is at this moment, and later
                    // notices don't update this drive.
                    driveinfo.IssueList = GetSysNoticesForThisDrive(driveinfo);

                    driveInfoList.Add(driveinfo);

                }

                context.DriveInfoList = driveInfoList;
                // Resetting to index 0 also raises SelectedDrive, which moves the bound combo box
                // to the first drive.
                context.DriveIndex = 0;

            }));
        }

        /// <summary>
        /// A drive gets every common issue, plus any issue whose model and serial both match it,
        /// ignoring case; an empty cbIssuesList gives an empty collection, never null.
        /// </summary>
        private ObservableCollection<CompatibilityIssue> GetSysNoticesForThisDrive(DriveInfo info)
        {
            ObservableCollection<CompatibilityIssue> notices = new ObservableCollection<CompatibilityIssue>();

            if (cbIssuesList != null && cbIssuesList.Count > 0)
            {
                foreach (CompatibilityIssue issue in cbIssuesList)
                {
                    if (issue.IsCommon == true)
                        notices.Add(issue);
                    else if (info.ModelName.Equals(issue.Model, StringComparison.CurrentCultureIgnoreCase) == true &&
                        info.SN.Equals(issue.Serial, StringComparison.CurrentCultureIgnoreCase) == true)
                        notices.Add(issue);
                }
                return notices;
            }
            else
            {
                return notices;
            }
        }

        private void NoticeFromUIM(UIMPW.eUIMW_NOTICE msgType, string msgDetail)
        {
            // Only system notices are handled; the list is cleared and refilled inside the
            // Background-priority dispatch, on the UI thread that reads it.
            if (msgType == UIMPW.eUIMW_NOTICE.eUIM_NOTICE_SYSTEM_NOTICE)
            {
                NotiMsg_SysNotice noticeSys = JsonConvert.DeserializeObject<NotiMsg_SysNotice>(msgDetail);
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                {
                    cbIssuesList.Clear();
                    if (noticeSys.SYS_NOTICE != null)
                    {
                        foreach (SystemNoticeInfo notiInfo in noticeSys.SYS_NOTICE)
                        {
                            CompatibilityIssue cpi = new CompatibilityIssue();
                            cpi.Type = GetCompIssueNoticeType(notiInfo.LEVEL);
                            cpi.Target = notiInfo.STATE;

                            cpi.Category = notiInfo.ITEM; //command나 attribute
                            string serial = notiInfo.SERIAL.Trim();
                            if (serial.Length > 20)
                            {
                                serial = serial.Substring(0, 20);
                            }
                            cpi.Serial = serial; //"serial number when there is issue to warn only against special drives, empty for all drives 

                            cpi.Model = notiInfo.MODEL;  //"model name when there is issue to warn only against special drives, empty for all drives"
                            cpi.IsCommon = notiInfo.COMMON;

                            cpi.Descriptions = new ObservableCollection<Description>();

                            if (notiInfo.FEEDBACK != null)
                            {
                                // FEEDBACK holds UTF-8 bytes; the decoded text is split on '\n',
                                // with one Description per line.
                                string fullMessage = System.Text.Encoding.UTF8.GetString(notiInfo.FEEDBACK);
                                if (fullMessage == SC_NOTICE_NVME_DRIVER) // NVMe 드라이버 정보를 가지고 있지 않은 경우임. 이 경우 FEATURE에서 별도로 메시지 전송
                                {
                                    // 메시지 명확화
                                    fullMessage = ResourceManager.GetString("IDS_SC_DRIVER_COMPATIBILITY")+"\n"+ResourceManager.GetString("IDS_SC_NVME_DRIVER_RECOMMENDATION");
                                }
                                string[] messages = fullMessage.Split('\n');

                                string link = string.Empty;
                                foreach (string message in messages)
                                {
                                    // Lines are lowered only for the prefix test; the stored link
                                    // and descriptions keep their original case.
                                    if (message.ToLower().StartsWith("https://") ||
                                        message.ToLower().StartsWith("http://"))
                                    {
                                        link = message;
                                    }
                                    else
                                    {
                                        Description desc = new Description();
                                        desc.Desc = message;
                                        cpi.Descriptions.Add(desc);
                                    }
                                }
                                cpi.Link = link;
                            }
                            cbIssuesList.Add(cpi);
                        }
                    }
                }));
            }
        }

                  

        /// <summary>
        /// Maps notice levels to icon types: the warning level becomes Notice, strong recommend
        /// becomes Warning, and any unlisted level becomes None.
        /// </summary>
        private eType GetCompIssueNoticeType(SystemNoticeInfo.eSYS_NOTICE_LEV level)
        {
            switch (level)
            {
                case NotiMsg_SysNotice.SystemNoticeInfo.eSYS_NOTICE_LEV.eSYS_NOTICE_LEV_WARNING:
                    return eType.Notice;
                case NotiMsg_SysNotice.SystemNoticeInfo.eSYS_NOTICE_LEV.eSYS_NOTICE_LEV_RECOMMEND:
                    return eType.Recommend;
                case NotiMsg_SysNotice.SystemNoticeInfo.eSYS_NOTICE_LEV.eSYS_NOTICE_LEV_STRONG_RECOMMED:
                    return eType.Warning;
                default:
                    return eType.None;
            }
        }

        public void ShowView(bool alreadyFullScanned)
        {
            MagLogger.LOG_INF("SystemInformation", "Enter Information screen");
            // Each time the view is shown, the entry animation runs and fresh system information
            // is requested.
            ShowViewAnim(layout);
            RequestInfo();
        }

        public void HideView()
        {
            HideViewAnim(layout);
        }

        public void BlockingOperationToastClosed() { }
    }
}
