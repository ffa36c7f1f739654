/*
 * What every page offers its host, and the page base class: the feature id, whether the page is
 * on display, its show/hide animation, and the calls a page makes to the program that hosts it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CLI;

namespace MagRes
{
    public interface IMagCommon
    {
        void RegisterCallback();
        void BlockingOperationStartedNotice(uint featId);
        void BlockingOperationCompletedNotice(uint featId);
        void DriveSelectedNotice(int arrangedIndex);
        void DriveListScanNotice(UIMPW.UIMPW_DeviceAndFeatInfo drivelist);
        void ShowView(bool alreadyFullScanned);
        void HideView();
        void BlockingOperationToastClosed();
    }

    /// <summary>
    /// The program hosting the pages; MagUserControlBase.Host is set once at start.
    /// </summary>
    public interface IMagHost
    {
        void DriveSelected(int arrangedIndex);
        void ShowUpdateView();
        void ShowHelpUpdateIndicator(bool show);
    }

    public class MagUserControlBase : UserControl
    {
        public static IMagHost Host { get; set; }

        private bool onDisplay;

        public uint FeatureID { get; set; }

        public bool IsViewOnDisplay()
        {
            return onDisplay;
        }

        public void ShowViewAnim(FrameworkElement layout)
        {
            onDisplay = true;
            layout.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300)));
        }

        public void HideViewAnim(FrameworkElement layout)
        {
            onDisplay = false;
        }

        public void NotifyDriveSelected(int arrangedIndex)
        {
            Host.DriveSelected(arrangedIndex);
        }

        public void ShowUpdateView()
        {
            Host.ShowUpdateView();
        }

        public void ShowHelpUpdateIndicator(bool show)
        {
            Host.ShowHelpUpdateIndicator(show);
        }

        /// <summary>
        /// Usage reporting is not rebuilt: the usage is written to the log.
        /// </summary>
        public static void SetFeatureUsage(eFeatureUsage usage)
        {
            MagLogger.LOG_INF("FeatureUsage", usage.ToString());
        }
    }
}
