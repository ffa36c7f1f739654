/*
 * Off-screen layout of the comparison list, used only to render the PNG export, with a header
 * stamped with the creation time. The setter fills its own collection with ShallowCopy results
 * whose GraphGaugeWidth is set to 211. CalculateDesiredHeight gives the caller the total height to
 * render.
 */
using MagRes;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace HOMEP
{
    /// <summary>
    /// DriveComparisonExport.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DriveComparisonExport : UserControl
    {
        private ObservableCollection<DriveComparisonInfo> driveCompInfoList = new ObservableCollection<DriveComparisonInfo>();
        public ObservableCollection<DriveComparisonInfo> DriveCompInfoList {
            get
            {
                return driveCompInfoList;
            }
            set
            {
                // The list is cleared first, so repeated assignments replace the items rather than
                // append to them.
                driveCompInfoList.Clear();

                foreach(DriveComparisonInfo original in value)
                {
                    DriveComparisonInfo copyInfo = original.ShallowCopy();
                    copyInfo.GraphGaugeWidth = 211;
                    driveCompInfoList.Add(copyInfo);
                }

                this.lbDriveInfo.ItemsSource = driveCompInfoList;
                this.lbDriveInfo.UpdateLayout();
            }
        }

        public DriveComparisonExport()
        {
            InitializeComponent();

            DateTime dateTime = System.DateTime.Now;
            this.txtResultsTime.Text = dateTime.ToString("yyyy.MM.dd. HH:mm:ss");
        }

        public double CalculateDesiredHeight()
        {
            // Header and content are measured at the fixed Width with unbounded height, and their
            // desired heights are summed to fit the full list.
            this.layoutContent.Measure(new Size(this.Width, Double.PositiveInfinity));
            this.layoutHeader.Measure(new Size(this.Width, Double.PositiveInfinity));
            return this.layoutContent.DesiredSize.Height + this.layoutHeader.DesiredSize.Height;
        }
    }
}
