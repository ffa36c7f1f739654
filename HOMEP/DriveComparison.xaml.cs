/*
 * Shows a scrollable list of drive comparison entries and exports the whole list as a PNG image.
 * Scrolling moves in fixed steps of DRIVE_INFO_HEIGHT_WITH_MARGIN with an eased animation. The
 * scrollbar's repeat buttons and the mouse wheel call ScrollToUp or ScrollToDown, which work out a
 * target offset and pass it to ScrollViewerAnimation. OnLoaded wires those buttons up once the
 * list holds more than four items. The isStoryboardCompleted flag is cleared before each animation
 * and set again in Sb_Completed, so no new step starts while one is running, and layoutShadow
 * accepts hit tests during a drag or animation.
 */
using MagRes;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace HOMEP
{
    /// <summary>
    /// DriveComparison.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DriveComparison : MagUserControlBase
    {
        private ObservableCollection<DriveComparisonInfo> driveInfoList;
        public ObservableCollection<DriveComparisonInfo> DriveInfoList
        {
            get { return driveInfoList; }
            set
            {
                // Only assigning a new collection rebinds lbDriveInfo and forces a layout pass.
                // OnLoaded reads DriveInfoList.Count without a null check.
                driveInfoList = value;
                this.lbDriveInfo.ItemsSource = DriveInfoList;
                this.lbDriveInfo.UpdateLayout();
            }
        }

        /// <summary>
        /// Scroll step in device-independent units; the scroll methods snap offsets to multiples of
        /// it, e.g. offset 250 gives 250 % 118 = 14, so up goes to 236 and down goes to 354.
        /// </summary>
        private double DRIVE_INFO_HEIGHT_WITH_MARGIN = 118;
        /// <summary>
        /// True when no scroll animation is running; both scroll methods return early while it is
        /// false.
        /// </summary>
        private bool isStoryboardCompleted = true;

        public DriveComparison()
        {
            InitializeComponent();
            InitializeStrings();
        }

        private void InitializeStrings()
        {
            this.txtTitle.Text = ResourceManager.GetString("IDS_RESULTS");
            this.btnExport.Content = ResourceManager.GetString("IDS_EXPORT");
            this.btnExport.Tag = ResourceManager.GetString("IDS_EXPORT");
        }

        /// <summary>
        /// Set only when the thumb is found, and checked so the scrollbar handlers are not attached
        /// again on a later OnLoaded.
        /// </summary>
        private bool isRegistered = false;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // More than four items means the list overflows, matching the Count - 4 limit in
            // ScrollToDown; the last container gets a bottom margin of 43 and the bottom shadow is
            // shown.
            if (DriveInfoList.Count > 4)
            {
                // ContainerFromIndex yields null when that container has not been generated, so
                // the margin is skipped in that case.
                var lbi = lbDriveInfo.ItemContainerGenerator.ContainerFromIndex(DriveInfoList.Count - 1) as ListBoxItem;

                if (lbi != null)
                {
                    lbi.Margin = new Thickness(0, 0, 0, 43);
                }

                imgBottomShadow.Visibility = Visibility.Visible;

                if (!isRegistered)
                {
                    // The scrollbar is taken from the ScrollViewer template by its part name, and
                    // its thumb and buttons are then searched by name in its visual tree.
                    ScrollBar bar = svDriveInfo.Template.FindName("PART_VerticalScrollBar", svDriveInfo) as ScrollBar;
                
                    if (bar != null)
                    {
                        var thumb = this.FindVisualChildByName<Thumb>(bar, "thumb");
                        if (thumb != null)
                        {
                            thumb.DragStarted += Thumb_DragStarted;
                            thumb.DragCompleted += Thumb_DragCompleted;

                            isRegistered = true;
                        }

                        // Line-up and page-up both call ScrollToUp, so either button moves exactly
                        // one step.
                        var btnLineUp = this.FindVisualChildByName<RepeatButton>(bar, "btnLineUp");
                        if (btnLineUp != null)
                        {
                            btnLineUp.Click += ScrollToUp;
                        }

                        var btnPageUp = this.FindVisualChildByName<RepeatButton>(bar, "btnPageUp");
                        if (btnPageUp != null)
                        {
                            btnPageUp.Click += ScrollToUp;
                        }

                        var btnLineDown = this.FindVisualChildByName<RepeatButton>(bar, "btnLineDown");
                        if (btnLineDown != null)
                        {
                            btnLineDown.Click += ScrollToDown;
                        }

                        var btnPageDown = this.FindVisualChildByName<RepeatButton>(bar, "btnPageDown");
                        if (btnPageDown != null)
                        {
                            btnPageDown.Click += ScrollToDown;
                        }
                    }
                }
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            DateTime dateTime = System.DateTime.Now.Date;
            System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog();
            fileDialog.Filter = "PNG Image File(*.png) | *.png";
            // The default file name is a resource string plus today's date as yyyyMMdd.
            fileDialog.FileName = ResourceManager.GetString("IDS_HOME_DRIVE_COMPARE") + "_" + dateTime.ToString("yyyyMMdd");
            if(fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                RenderTargetBitmap bitmap = null;

                try
                {
                    // A separate view is rendered instead of this control, so the whole list is
                    // drawn rather than only the scrolled-in part.
                    DriveComparisonExport exportView = new DriveComparisonExport();
                    exportView.DriveCompInfoList = this.driveInfoList;
                    exportView.txtResultsTitle.Text = this.txtTitle.Text;

                    // The export view is never placed in a window, so Measure, Arrange and
                    // UpdateLayout must run before Render to give it a laid-out size. At 96 DPI
                    // one unit becomes one pixel, and the height is truncated to int.
                    Size size = new Size(exportView.Width, exportView.CalculateDesiredHeight());
                    exportView.Measure(size);
                    exportView.Arrange(new Rect(new Point(0, 0), size));
                    exportView.UpdateLayout();
                    bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96d, 96d, System.Windows.Media.PixelFormats.Default);

                    bitmap.Render(exportView);

                    BitmapEncoder bitmapEncoder = new PngBitmapEncoder();
                    bitmapEncoder.Frames.Add(BitmapFrame.Create(bitmap));

                    // File.Create overwrites an existing file of the same name.
                    using (FileStream stream = File.Create(fileDialog.FileName))
                    {
                        bitmapEncoder.Save(stream);
                    }
                }
                catch(Exception ex)
                {
                    MagRes.MagLogger.LOG_ERR("Home", "DriveComparison export Failed: " + ex.Message);
                    MagPopup FailPopup = new MagPopup(this, MagPopup.LayoutType.OneTextOneButton);
                    FailPopup.PopupTitle = MagRes.ResourceManager.GetString("IDS_SAVE");
                    FailPopup.PopupMessage = MagRes.ResourceManager.GetString("IDS_SAVE_FAIL");
                    FailPopup.ShowPopup();
                    return;
                }
                finally
                {
                    // The bitmap is cleared and a full garbage collection is forced so its render
                    // memory is released right after the save.
                    if (bitmap != null)
                    {
                        bitmap.Clear();

                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                    }
                }

                MagRes.MagLogger.LOG_INF("Home", "DriveComparison export completed");

                MagPopup SavePopup = new MagPopup(this, MagPopup.LayoutType.OneTextOneButton);
                SavePopup.PopupTitle = MagRes.ResourceManager.GetString("IDS_SAVE");
                SavePopup.PopupMessage = MagRes.ResourceManager.GetString("IDS_SAVE_SUCCESS");
                SavePopup.ShowPopup();
            }
        }

        //Find Child
        private T FindVisualChildByName<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            // Depth-first search that tests each child first, then descends into it, and returns
            // the first T whose Name matches. It returns null if nothing matches.
            T childInstance = default(T);
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                childInstance = child as T;

                if (childInstance != null && childInstance.Name == name)
                {
                    break;
                }

                // The recursive result overwrites childInstance, so a T with the wrong name found
                // earlier is not returned.
                childInstance = FindVisualChildByName<T>(child, name);

                if (childInstance != null)
                {
                    break;
                }
            }
            return childInstance;
        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Invoke runs synchronously on the UI thread; layoutShadow stays hit-testable only
            // between drag start and drag completion.
            this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
            {
                this.layoutShadow.IsHitTestVisible = true;
            }));
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
            {                
                this.layoutShadow.IsHitTestVisible = false;
            }));
        }

        private void lbDriveInfo_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if(e.Handled == false)
            {
                // Marking the event handled stops the ScrollViewer's own wheel scrolling. Any
                // positive delta moves one step up and any other delta moves one step down,
                // whatever its size.
                e.Handled = true;

                if (e.Delta > 0)
                {
                    this.ScrollToUp(null, null);
                }
                else
                {
                    this.ScrollToDown(null, null);
                }
            }
        }

        private void ScrollToUp(object sender, System.Windows.RoutedEventArgs e)
        {
            double verticalOffset = this.svDriveInfo.VerticalOffset;

            // Does nothing while an animation runs or when already at the top; the 0.01 tolerance
            // treats tiny offsets as zero.
            if (!this.isStoryboardCompleted || verticalOffset < 0.01)
            {
                return;
            }
            this.isStoryboardCompleted = false;

            this.layoutShadow.IsHitTestVisible = true;

            // An offset between steps snaps back to the previous step boundary, e.g. 250 to 236;
            // an offset already on a boundary moves one full step, e.g. 236 to 118.
            if ((int)verticalOffset % DRIVE_INFO_HEIGHT_WITH_MARGIN > 0)
            {
                verticalOffset -= (int)verticalOffset % DRIVE_INFO_HEIGHT_WITH_MARGIN;
            }
            else
            {
                verticalOffset -= DRIVE_INFO_HEIGHT_WITH_MARGIN;
            }

            this.ScrollViewerAnimation(this.svDriveInfo.VerticalOffset, verticalOffset);
        }

        private void ScrollToDown(object sender, System.Windows.RoutedEventArgs e)
        {
            // Number of steps past the first four rows, e.g. 7 items allow 3 steps, a maximum
            // offset of 354.
            int scrollMaxOffset = this.lbDriveInfo.Items.Count - 4;

            // Stops while animating, when there are four or fewer items, or when the offset
            // divided by the step equals the maximum exactly, e.g. 354 / 118 = 3 with 7 items.
            if (!this.isStoryboardCompleted || scrollMaxOffset <= 0 || (int)this.svDriveInfo.VerticalOffset / DRIVE_INFO_HEIGHT_WITH_MARGIN == scrollMaxOffset)
            {
                return;
            }
            this.isStoryboardCompleted = false;

            this.layoutShadow.IsHitTestVisible = true;

            double verticalOffset = this.svDriveInfo.VerticalOffset;
            // An offset between steps snaps forward to the next boundary, e.g. 250 to 354; an
            // offset on a boundary adds one full step.
            if ((int)verticalOffset % DRIVE_INFO_HEIGHT_WITH_MARGIN > 0)
            {
                verticalOffset += DRIVE_INFO_HEIGHT_WITH_MARGIN - (int)verticalOffset % DRIVE_INFO_HEIGHT_WITH_MARGIN;
            }
            else
            {
                verticalOffset += DRIVE_INFO_HEIGHT_WITH_MARGIN;
            }
            this.ScrollViewerAnimation(this.svDriveInfo.VerticalOffset, verticalOffset);
        }

        /// <summary>
        /// Animates the MagScrollViewer current-vertical-offset property on svDriveInfo from the
        /// current offset to the target. It uses a circle ease-out over 0.5 s after a 0.16 s delay.
        /// Sb_Completed then clears the busy state.
        /// </summary>
        private void ScrollViewerAnimation(double from, double to)
        {
            try
            {
                CircleEase easing = new CircleEase();
                easing.EasingMode = EasingMode.EaseOut;

                DoubleAnimation doubleAnimation = new System.Windows.Media.Animation.DoubleAnimation();
                doubleAnimation.EasingFunction = easing;

                doubleAnimation.From = from;
                doubleAnimation.To = to;

                doubleAnimation.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(0.5));
                doubleAnimation.BeginTime = TimeSpan.FromSeconds(0.16);

                Storyboard sb = new Storyboard()
                {
                    Children = {
                        doubleAnimation
                    },
                };

                sb.Completed += Sb_Completed;
                Storyboard.SetTarget(doubleAnimation, this.svDriveInfo);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(MagRes.Themes.MagScrollViewer.CurrentVerticalOffsetProperty));
                sb.Begin();
            }
            catch
            {

            }
        }

        private void Sb_Completed(object sender, EventArgs e)
        {
            this.isStoryboardCompleted = true;

            this.layoutShadow.IsHitTestVisible = false;
        }

        private void MagUserControlBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks every key event handled in the preview phase, so key input does not reach the
            // list or the scroll viewer inside.
            e.Handled = true;
        }
    }
}
