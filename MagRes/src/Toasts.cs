/*
 * Toasts: small windows at the lower right of the owner's window that tell the result of an
 * operation. A click closes them; ShowToast can also close them after some seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MagRes
{
    public class MagToastPopup : MagPopupBase
    {
        private const int PopupPositionY = 628;
        private readonly TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 340, Foreground = Brushes.White };

        public bool IsClosed { get; private set; }

        /// <summary>
        /// The toast's default left offset from the owner window.
        /// </summary>
        public int popupPositionX { get; } = 807;

        public MagToastPopup(ContentControl owner, eToastType type)
            : base(owner)
        {
            ShowActivated = false;
            Topmost = Owner == null;
            Brush background = type == eToastType.Success ? Brushes.SeaGreen
                : type == eToastType.Error ? Brushes.Firebrick
                : type == eToastType.Warning ? Brushes.DarkOrange
                : type == eToastType.OnGoing ? Brushes.SteelBlue
                : Brushes.DimGray;
            Frame(background).Children.Add(text);
            MouseLeftButtonUp += (sender, e) => Close();
            Closed += (sender, e) => IsClosed = true;
        }

        public MagToastPopup(ContentControl owner, string message, PopupType popupType, eToastType type)
            : this(owner, type)
        {
            text.Text = message;
            Place(popupPositionX, PopupPositionY);
        }

        /// <summary>
        /// Shows the message; seconds above zero close the toast after that time, -1 keeps it.
        /// </summary>
        public void ShowToast(int seconds, string message)
        {
            ShowToast(popupPositionX, PopupPositionY, message);
            if (seconds > 0)
            {
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    Close();
                };
                timer.Start();
            }
        }

        /// <summary>
        /// Shows the message at x, y from the owner window's top left corner.
        /// </summary>
        public void ShowToast(int x, int y, string message)
        {
            text.Text = message;
            Place(x, y);
            Show();
        }

        private void Place(int x, int y)
        {
            if (Owner != null)
            {
                Left = Owner.Left + x;
                Top = Owner.Top + y;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
    }

    public class MagToast : MagToastPopup
    {
        public MagToast(Window owner, string message, eToastType type)
            : base(owner, message, PopupType.TOAST, type)
        {
        }
    }
}
