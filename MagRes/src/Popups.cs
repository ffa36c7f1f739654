/*
 * The program's popup windows: MagPopupBase (a borderless window owned by the page's window),
 * MagPopup (a modal message with one, two or three buttons), MagPopupWindowBase (a modal window
 * around any content) and MagPopupTimer (a warning that closes itself after a countdown).
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MagRes
{
    /// <summary>
    /// The base of every popup here. It is a borderless window that cannot be resized, is kept out
    /// of the taskbar and sizes itself to its content.
    /// </summary>
    public class MagPopupBase : Window
    {
        public MagPopupBase(ContentControl owner)
        {
            // Window.GetWindow finds the window that holds owner, or returns owner itself when it
            // is a Window. The popup is owned only by a window that has already loaded, so before
            // the page is shown Owner stays null and the subclasses center on the screen instead.
            Window window = Window.GetWindow(owner);
            if (window != null && window.IsLoaded)
            {
                Owner = window;
            }
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        /// <summary>
        /// The window's frame: a bordered panel holding the given elements one under another.
        /// </summary>
        protected StackPanel Frame(Brush background)
        {
            // Frame replaces Content, so a second call discards the first panel. Callers add their
            // elements to the returned panel.
            StackPanel panel = new StackPanel { Margin = new Thickness(16) };
            Content = new Border
            {
                Background = background,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Child = panel,
            };
            return panel;
        }
    }

    public class MagPopup : MagPopupBase
    {
        public enum LayoutType
        {
            OneTextOneButton,
            Yesno,
            YesNo2
        }

        public enum PopupResult
        {
            No,
            Yes,
            Pause
        }

        private readonly TextBlock title = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 10) };
        private readonly TextBlock message = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 420 };
        private readonly StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

        /// <summary>
        /// Result starts as No, the first enum value, so a popup closed without a button click
        /// reports No.
        /// </summary>
        public PopupResult Result { get; private set; }

        public string PopupTitle
        {
            get { return title.Text; }
            // The title shows both in the frame's bold text block and as the window's Title.
            set { title.Text = value; Title = value; }
        }

        public string PopupMessage
        {
            get { return message.Text; }
            set { message.Text = value; }
        }

        public MagPopup(ContentControl owner, LayoutType layout)
            : base(owner)
        {
            // Owner was set, or left null, by the base constructor, so the placement depends on
            // whether the owner's window had loaded.
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            StackPanel panel = Frame(Brushes.White);
            panel.Children.Add(title);
            panel.Children.Add(message);
            panel.Children.Add(buttons);

            // In Yesno, stop maps to Yes and cancel to No, and Pause is a third outcome the caller
            // reads from Result.
            if (layout == LayoutType.Yesno)
            {
                AddButton("IDS_STOP", PopupResult.Yes);
                AddButton("IDS_PAUSE", PopupResult.Pause);
                AddButton("IDS_CANCEL", PopupResult.No);
            }
            else if (layout == LayoutType.YesNo2)
            {
                AddButton("IDS_YES", PopupResult.Yes);
                AddButton("IDS_NO", PopupResult.No);
            }
            else
            {
                AddButton("IDS_OK", PopupResult.Yes);
            }
        }

        private void AddButton(string textId, PopupResult result)
        {
            // The label comes from the string table, and an id missing there shows as the id
            // itself.
            Button button = new Button { Content = ResourceManager.GetString(textId), MinWidth = 80, Margin = new Thickness(8, 16, 0, 0) };
            button.Click += (sender, e) =>
            {
                // Result is set before Close, so it is already in place when ShowDialog returns to
                // the caller.
                Result = result;
                Close();
            };
            buttons.Children.Add(button);
        }

        public void ShowPopup()
        {
            // ShowDialog blocks until a button closes the window; Result is read after it returns.
            ShowDialog();
        }
    }

    public class MagPopupWindowBase : MagPopupBase
    {
        private readonly ContentControl content = new ContentControl();

        /// <summary>
        /// The owner here is a Window, and GetWindow in the base constructor returns it as it is.
        /// </summary>
        public MagPopupWindowBase(Window owner)
            : base(owner)
        {
            // ToolWindow replaces the base's borderless style, so this window gets a title bar
            // with a close button.
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            // The content control is the window's whole content, so PopupContent swaps what is
            // shown while the window stays as it is.
            Content = content;
        }

        public string PopupTitle
        {
            get { return Title; }
            set { Title = value; }
        }

        public double PopupWidth
        {
            get { return Width; }
            // The width is fixed while the height still follows the content. Setting PopupWidth
            // after PopupHeight switches SizeToContent back to Height, so the content decides the
            // height again.
            set { SizeToContent = SizeToContent.Height; Width = value; }
        }

        public double PopupHeight
        {
            get { return Height; }
            // Manual sizing keeps both this height and any width already set.
            set { SizeToContent = SizeToContent.Manual; Height = value; }
        }

        public object PopupContent
        {
            get { return content.Content; }
            set { content.Content = value; }
        }

        public void ShowPopup()
        {
            ShowDialog();
        }
    }

    public class MagPopupTimer : MagPopupBase
    {
        public enum eType
        {
            Warning
        }

        private readonly TextBlock message = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 420 };
        private readonly TextBlock countdown = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };

        public MagPopupTimer(ContentControl owner, eType type)
            : base(owner)
        {
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            StackPanel panel = Frame(Brushes.LightYellow);
            panel.Children.Add(message);
            panel.Children.Add(countdown);
            // A click anywhere in the popup closes it before the countdown ends.
            MouseLeftButtonUp += (sender, e) => Close();
        }

        /// <summary>
        /// Shows the message, counting down from seconds; the popup closes at zero or on a click.
        /// </summary>
        public void ShowPopup(int seconds, string text)
        {
            message.Text = text;
            // Example: with seconds 3 the popup shows 3, then 2, 1 and 0 at one-second ticks, and
            // closes on the third tick. With 0 or less, the first tick, one second later, closes
            // it.
            countdown.Text = seconds.ToString();
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (sender, e) =>
            {
                countdown.Text = (--seconds).ToString();
                if (seconds <= 0)
                {
                    timer.Stop();
                    Close();
                }
            };
            // Stopping the timer on Closed keeps a popup closed by a click from ticking on and
            // calling Close again.
            Closed += (sender, e) => timer.Stop();
            timer.Start();
            // Show does not block, so ShowPopup returns while the countdown runs.
            Show();
        }
    }
}
