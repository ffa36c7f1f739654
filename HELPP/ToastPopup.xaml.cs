/*
 * Shows a GDPR agreement notice in a window kept at a fixed offset from its owner window, or from
 * the main application window when there is no owner. The constructor subscribes to the owner's
 * visibility, state and location changes, and OnClosing unsubscribes them, with IsClosed stopping
 * updates from that point. The agree button closes the popup and then raises the bubbling
 * CloseToast routed event for anyone listening through CloseToast.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MagRes;

namespace HELPP
{
    /// <summary>
    /// Interaction logic for ToastPopup.xaml
    /// </summary>
    public partial class ToastPopup : MagPopupBase
    {
        public static readonly RoutedEvent CloseToastEvent = EventManager.RegisterRoutedEvent(
            "CloseToast", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToastPopup));

        public bool IsClosed { get; set; }
        public bool IsAnotherToast { get; set; }
        /// <summary>
        /// These are offsets from the anchor window's top-left corner, in WPF units.
        /// </summary>
        private readonly double OffsetX = 807;
        private readonly double OffsetY = 628;
        private bool _isReady;
        public bool IsReady
        {
            get => _isReady;
            // Setting true enables toggle; setting false leaves toggle's enabled state as it was.
            set
            {
                _isReady = value;
                if (_isReady)
                {
                    toggle.IsEnabled = true;
                }
            }
        }

        public event RoutedEventHandler CloseToast
        {
            add => AddHandler(CloseToastEvent, value);
            remove => RemoveHandler(CloseToastEvent, value);
        }

        public ToastPopup(ContentControl owner)
            : base(owner)
        {
            InitializeComponent();

            // Without an owner, no handlers are attached, so after this first placement the popup
            // follows no window.
            if (Owner != null)
            {
                Owner.IsVisibleChanged += OnIsVisibleChanged;
                Owner.StateChanged += OnStateChanged;
                Owner.LocationChanged += OnLocationChanged;
            }

            MovePopup();

            ConfigureStrings();
        }

        private void ConfigureStrings()
        {
            txtNotice.Text = ResourceManager.GetString("IDS_HELP_GDPR_AGREEMENT_TOAST");
            btnAgree.Content = ResourceManager.GetString("IDS_HELP_GDPR_AGREE");
            btnAgree.Tag = ResourceManager.GetString("IDS_HELP_GDPR_AGREE");
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Not allow to close with the key stroke
            e.Handled = true;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // The owner event handlers check this and return early once the popup is closing.
            IsClosed = true;

            if (Owner == null)
                return;

            Owner.LocationChanged -= OnLocationChanged;
            Owner.StateChanged -= OnStateChanged;
            Owner.IsVisibleChanged -= OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Owner == null || IsClosed)
                return;

            // The update is deferred through the dispatcher, so the owner's visibility is read
            // when the action runs, not when the event fired.
            Dispatcher?.BeginInvoke((Action) (() =>
            {
                Visibility = Owner.IsVisible ? Visibility.Visible : Visibility.Hidden;
            }));
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            if (Owner == null || IsClosed)
                return;

            // The popup mirrors the owner's WindowState, so minimizing the owner also minimizes
            // the popup.
            Dispatcher?.BeginInvoke((Action) (() => { WindowState = Owner.WindowState; }));
        }

        private void OnLocationChanged(object sender, EventArgs e)
        {
            MovePopup();
        }

        private void btnAgree_OnClick(object sender, RoutedEventArgs e)
        {
            // IsClosed is set before Close so the owner handlers stop at once; CloseToast is
            // raised only after the window has closed.
            IsClosed = true;
            Close();

            var args = new RoutedEventArgs(CloseToastEvent);
            RaiseEvent(args);
        }

        public void MovePopup()
        {
            if (Owner != null)
            {
                // An owner at Left 100, Top 50 puts the popup at Left 907 and Top 678, or Top 606
                // when IsAnotherToast is true.
                Top = Owner.Top + OffsetY - (IsAnotherToast ? 72 : 0);
                Left = Owner.Left + OffsetX;
                return;
            }

            Window mainWindow = null;
            // The anchor is the first window with the expected title and a null Tag. If none is
            // found, the position stays unchanged.
            foreach (Window w in Application.Current.Windows)
            {
                if (!w.Title.Equals("Quavilor Magician") || w.Tag != null)
                    continue;
                mainWindow = w;
                break;
            }

            if (mainWindow == null)
                return;

            Top = mainWindow.Top + OffsetY - (IsAnotherToast ? 72 : 0);
            Left = mainWindow.Left + OffsetX;
        }
    }
}
