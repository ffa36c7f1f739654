/*
 * The main window: a menu entry per page and one content area. Each page is created once and
 * kept; switching hides the old page and shows the new one. At start the engine's drive and
 * feature list goes to every page, each with its feature id and its drives' support for that
 * feature. The window relays the engine's blocking notices and a page's drive choice to every
 * page, shows the help update badge, and answers a page's request for the update view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CLI;
using MagRes;

namespace MagMain
{
    public partial class MainWindow : Window, IMagHost
    {
        private readonly UIMPW uim = UIMPW.Instance;
        private readonly List<KeyValuePair<string, MagUserControlBase>> pages = new List<KeyValuePair<string, MagUserControlBase>>();
        private readonly HOMEP.DriveComparison home = new HOMEP.DriveComparison();
        private readonly RadioButton homeEntry;
        private readonly Ellipse helpBadge = new Ellipse { Width = 8, Height = 8, Margin = new Thickness(6, 0, 0, 0), Fill = Brushes.OrangeRed, Visibility = Visibility.Collapsed };
        private UIMPW.UIMPW_DeviceAndFeatInfo drives;
        private int selectedDrive;
        private MagUserControlBase current;

        public MainWindow()
        {
            InitializeComponent();
            Title = ResourceManager.GetString("IDS_QUAVILOR_MAGICIAN");
            MagUserControlBase.Host = this;

            homeEntry = AddMenu("IDS_HOME_DRIVE_COMPARE", home);
            homeEntry.IsEnabled = false;
            AddPage("IDS_DRIVE_DETAILS", "DriveDetails", new DDP.DriveDetails());
            AddPage("IDS_DIS", "DiagnosticScan", new DISP.DiagnosticScan());
            AddPage("IDS_PB", "PerformanceBenchmark", new PBP.PerformanceBenchmark());
            AddPage("IDS_PO", "PerformanceOptimization", new POP.PerformanceOptimization());
            AddPage("IDS_DS", "DataSecurity", new DSP.DataSecurity());
            AddPage("IDS_INFORMATION", "SystemCompatibility", new SCP.SystemInformation());
            AddPage("IDS_SE", "SecureErase", new SEP.SecureErase());
            AddPage("IDS_HELP_TITLE", "Help", new HELPP.Help()).Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { new TextBlock { Text = ResourceManager.GetString("IDS_HELP_TITLE") }, helpBadge },
            };

            uim.UIM_NotiBlockStartCallbackEvent += (featId, silent, message) =>
                Relay(page => page.BlockingOperationStartedNotice((uint)featId));
            uim.UIM_NotiBlockCompCallbackEvent += (featId, silent, message, type) =>
                Relay(page => page.BlockingOperationCompletedNotice((uint)featId));
        }

        private RadioButton AddPage(string titleId, string feature, MagUserControlBase page)
        {
            pages.Add(new KeyValuePair<string, MagUserControlBase>(feature, page));
            return AddMenu(titleId, page);
        }

        private RadioButton AddMenu(string titleId, MagUserControlBase page)
        {
            RadioButton entry = new RadioButton { Content = ResourceManager.GetString(titleId), Margin = new Thickness(0, 4, 0, 4) };
            entry.Checked += (sender, e) => Show(page);
            menu.Children.Add(entry);
            return entry;
        }

        private void Relay(Action<IMagCommon> notice)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (KeyValuePair<string, MagUserControlBase> page in pages)
                {
                    notice((IMagCommon)page.Value);
                }
            }));
        }

        /// <summary>
        /// The engine's first scan runs off the UI thread; each page gets the drive list on the UI
        /// thread, where its data is bound.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                drives = uim.GetDeviceAndFeatInfo();
                Dispatcher.Invoke(new Action(() =>
                {
                    foreach (KeyValuePair<string, MagUserControlBase> page in pages)
                    {
                        UIMPW.UIMPW_FeatInfoAndSupportedDevices feature = drives.m_featInfoList.Find(f => f.m_feat.m_name == page.Key);
                        page.Value.FeatureID = feature.m_feat.m_id;
                        ((IMagCommon)page.Value).RegisterCallback();
                        ((IMagCommon)page.Value).DriveListScanNotice(ForFeature(feature));
                    }
                    menu.IsEnabled = true;
                }));

                // The drive comparison loads its list when it is first shown, so it opens once its data is in.
                HOMEP.DriveComparisonInfo.Request(list => Dispatcher.BeginInvoke(new Action(() =>
                {
                    home.DriveInfoList = list;
                    homeEntry.IsEnabled = true;
                    homeEntry.IsChecked = true;
                })));
            });
        }

        private UIMPW.UIMPW_DeviceAndFeatInfo ForFeature(UIMPW.UIMPW_FeatInfoAndSupportedDevices feature)
        {
            UIMPW.UIMPW_DeviceAndFeatInfo list = drives;
            list.m_deviceList = new List<UIMPW.UIMPW_DeviceInfo>();
            foreach (UIMPW.UIMPW_DeviceInfo device in drives.m_deviceList)
            {
                UIMPW.UIMPW_DeviceInfo entry = device;
                entry.m_isFeatSupported = feature.m_supportedDevices != null && feature.m_supportedDevices.Contains(device.m_index);
                list.m_deviceList.Add(entry);
            }
            return list;
        }

        private void Show(MagUserControlBase page)
        {
            if (current != null)
            {
                (current as IMagCommon)?.HideView();
                current.Visibility = Visibility.Collapsed;
            }
            if (!content.Children.Contains(page))
            {
                content.Children.Add(page);
            }
            page.Visibility = Visibility.Visible;
            current = page;
            (page as IMagCommon)?.ShowView(false);
        }

        public void DriveSelected(int arrangedIndex)
        {
            selectedDrive = arrangedIndex;
            Relay(page => page.DriveSelectedNotice(arrangedIndex));
        }

        /// <summary>
        /// Names the selected drive's new firmware and its notice, or, for a drive with no new
        /// firmware, its current firmware as the latest version.
        /// </summary>
        public void ShowUpdateView()
        {
            UIMPW.UIMPW_DeviceInfo drive = drives.m_deviceList[selectedDrive];
            bool latest = string.IsNullOrEmpty(drive.m_newFwName);
            new MagPopup(this, MagPopup.LayoutType.OneTextOneButton)
            {
                PopupTitle = latest ? drive.m_fr : drive.m_newFwName,
                PopupMessage = latest ? ResourceManager.GetString("IDS_LATEST_VERSION") : drive.m_fwNotice,
            }.ShowPopup();
        }

        public void ShowHelpUpdateIndicator(bool show)
        {
            helpBadge.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
