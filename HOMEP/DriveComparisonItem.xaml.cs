/*
 * The drive comparison's row, shared by the list and its export: hovering the drive image shows
 * the drive's model in a DriveTooltip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HOMEP
{
    public partial class DriveComparisonItem : ResourceDictionary
    {
        private DriveTooltip tooltip;

        public DriveComparisonItem()
        {
            InitializeComponent();
        }

        private void Drive_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image = (Image)sender;
            tooltip?.Close();
            tooltip = new DriveTooltip(Window.GetWindow(image), image);
            tooltip.ShowToolTip(((DriveComparisonInfo)image.DataContext).Model);
        }

        private void Drive_MouseLeave(object sender, MouseEventArgs e)
        {
            tooltip?.HideToolTip();
        }
    }
}
