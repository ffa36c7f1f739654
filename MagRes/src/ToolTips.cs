/*
 * Tool tips shown next to a control: MagToolTip closes on the next click elsewhere,
 * MagIconToolTip and MagVolumeToolTip stay until HideToolTip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MagRes
{
    public class MagToolTip
    {
        protected readonly Popup popup;
        private readonly TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 320 };

        public MagToolTip(FrameworkElement target)
        {
            // StaysOpen false makes the popup close on the next click outside it.
            popup = new Popup
            {
                PlacementTarget = target,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true,
                Child = new Border
                {
                    Background = Brushes.LightYellow,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(8),
                    Child = text,
                },
            };
        }

        public bool IsClosed
        {
            // This is also true after the popup has closed itself on an outside click.
            get { return !popup.IsOpen; }
        }

        public void ShowToolTip(string message)
        {
            text.Text = message;
            // Calling this while the tip is open only replaces the text.
            popup.IsOpen = true;
        }

        public void HideToolTip()
        {
            popup.IsOpen = false;
        }
    }

    public class MagIconToolTip : MagToolTip
    {
        public MagIconToolTip(Button icon)
            : base(icon)
        {
            // StaysOpen true keeps the tip open through outside clicks, so only HideToolTip closes
            // it.
            popup.StaysOpen = true;
        }
    }

    public class MagVolumeToolTip : MagToolTip
    {
        public MagVolumeToolTip(FrameworkElement owner, Grid volume)
            : base(volume)
        {
            popup.StaysOpen = true;
        }

        public bool IsHidden
        {
            get { return IsClosed; }
        }

        /// <summary>
        /// Shows the volume's name and size; false when the volume is not on screen.
        /// </summary>
        public bool ShowToolTip(string volume, string size)
        {
            // PresentationSource is null when the target is not connected to a shown window, and
            // then the tip is not opened.
            if (PresentationSource.FromVisual(popup.PlacementTarget) == null)
            {
                return false;
            }
            // The name and the size go on two lines.
            ShowToolTip(volume + "\n" + size);
            return true;
        }
    }
}
