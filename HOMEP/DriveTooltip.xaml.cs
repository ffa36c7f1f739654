/*
 * A borderless helper window acts as a tooltip placed beside a given image. Its owner is the
 * window that hosts the given control. ShowToolTip sets the text, moves the window next to the
 * image, shows it on first use only and plays sbShow. HideToolTip plays sbClose instead of
 * closing, so the same window is reused. IsHidden is set to true by Storyboard_Completed, or when
 * a storyboard cannot start.
 */
using MagRes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Threading;

namespace HOMEP
{
    /// <summary>
    /// DriveTooltip.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DriveTooltip : Window
    {
        public bool IsHidden { get; set; }

        private System.Windows.Controls.Image _img;
        private bool _wasShown;

        public DriveTooltip(ContentControl control, System.Windows.Controls.Image img)
        {
            InitializeComponent();

            // Setting Owner keeps the tooltip above its owner window and minimizes it along with
            // that window.
            this.Owner = Window.GetWindow(PresentationSource.FromVisual(control).RootVisual);
            _img = img;
        }

        public bool ShowToolTip(string message)
        {
            this.txt.Text = message;

            var source = PresentationSource.FromVisual(_img);
            // Returns false without showing anything when the image is not attached to a
            // presentation source.
            if(source == null)
            {
                return false;
            }

            //Tool Tip Manual Transform
            var transform = source.CompositionTarget.TransformFromDevice;
            // PointToScreen returns device pixels, and TransformFromDevice converts them to WPF
            // units for Top and Left. For example, at 150% scaling a screen X of 300 becomes 200.
            var point = transform.Transform(_img.PointToScreen(new System.Windows.Point(-7, 35)));
            this.Top = point.Y;
            this.Left = point.X;

            this.IsHidden = false;

            // Show is called only once; later calls only move the window and replay the animation.
            if (!this._wasShown)
            {
                this.Show();
                this._wasShown = true;
            }

            this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
            {
                try
                {
                    var sb = this.layout.Resources["sbShow"] as Storyboard;
                    this.BeginStoryboard(sb);
                }
                catch
                {
                    this.IsHidden = true;
                    this.Opacity = 1.0;
                }
            }));

            return true;
        }

        public void HideToolTip()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
            {
                try
                {
                    var sb = this.layout.Resources["sbClose"] as Storyboard;
                    this.BeginStoryboard(sb);
                }
                catch
                {
                    this.IsHidden = true;
                    this.Opacity = 0.0;
                }
            }));
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                this.IsHidden = true;
            }));
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key event is marked handled, so key input does nothing in this window.
            e.Handled = true;
        }
    }
}
