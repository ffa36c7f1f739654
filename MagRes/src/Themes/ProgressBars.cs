/*
 * The progress bars of the pages: a bar with the progress, the running and remaining times and a
 * message, drawn by state. The timer counts the running time from TimerStart (or from the time
 * given to TimerResume) and the remaining time down from the estimate.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MagRes.Themes
{
    public class MagProgressBar : UserControl
    {
        /// <summary>
        /// Maximum is 100, so Progress is a percentage.
        /// </summary>
        private readonly ProgressBar bar = new ProgressBar { Height = 8, Maximum = 100 };
        private readonly TextBlock info = new TextBlock();
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private DateTime started;
        private TimeSpan offset;
        private TimeSpan estimate;
        private eProgressState state;
        private double progress;
        private TimeSpan progressTime;
        private TimeSpan remainedTime;
        private string message = "";

        public MagProgressBar()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(bar);
            panel.Children.Add(info);
            Content = panel;
            timer.Tick += (sender, e) =>
            {
                // Each second the running and remaining times go through their setters, and each
                // setter redraws the bar and text.
                ProgressTime = RunningTime;
                // The remaining time stops at zero once the running time passes the estimate, and
                // at zero it is left out of the text.
                RemainedTime = estimate > RunningTime ? estimate - RunningTime : TimeSpan.Zero;
            };
        }

        public eProgressState State
        {
            get { return state; }
            set { state = value; Refresh(); }
        }

        public double Progress
        {
            get { return progress; }
            set { progress = value; Refresh(); }
        }

        public TimeSpan ProgressTime
        {
            get { return progressTime; }
            set { progressTime = value; Refresh(); }
        }

        public TimeSpan RemainedTime
        {
            get { return remainedTime; }
            set { remainedTime = value; Refresh(); }
        }

        public string Message
        {
            get { return message; }
            set { message = value ?? ""; Refresh(); }
        }

        /// <summary>
        /// The time counted by the timer, which stays at its last value once stopped.
        /// </summary>
        public TimeSpan RunningTime
        {
            // While running, the time since the last start is added to the time carried in offset.
            // Once stopped, offset alone is the total.
            get { return timer.IsEnabled ? offset + (DateTime.Now - started) : offset; }
        }

        public void SetProgress(double value)
        {
            Progress = value;
        }

        public void TimerStart()
        {
            // This starts from zero with a zero estimate, so no remaining time is ever shown.
            TimerStart(TimeSpan.Zero);
        }

        public void TimerStart(TimeSpan estimatedTime)
        {
            TimerResume(TimeSpan.Zero, estimatedTime);
        }

        public void TimerResume(TimeSpan elapsed, TimeSpan remaining)
        {
            offset = elapsed;
            // The estimate is the full duration. For example, elapsed 2 minutes with 8 remaining
            // gives 10, so at a running time of 3 minutes, 7 remain.
            estimate = elapsed + remaining;
            started = DateTime.Now;
            timer.Start();
        }

        public void TimerStop()
        {
            // RunningTime is read before Stop while the timer is still enabled. Read afterwards,
            // it would return the old offset and lose the time since the start.
            offset = RunningTime;
            timer.Stop();
        }

        private void Refresh()
        {
            // A restricted bar shows empty whatever its progress.
            bar.Value = state == eProgressState.Restricted ? 0 : progress;
            bar.Foreground = state == eProgressState.Error ? Brushes.Firebrick
                : state == eProgressState.ProgressingWithError || state == eProgressState.Restricted ? Brushes.DarkOrange
                : Brushes.SteelBlue;

            // The "0" format rounds, so 42.6 shows as 43%. hh is the TimeSpan's hours component,
            // so times of a day or more wrap around.
            string percent = string.Format("{0:0}%", progress);
            string times = percent + string.Format(@"  {0:hh\:mm\:ss}", progressTime);
            if (remainedTime > TimeSpan.Zero)
            {
                times += string.Format(@"  / {0:hh\:mm\:ss}", remainedTime);
            }
            // Restricted and Error show only the message, and Default shows the percentage and
            // message. Other states also show the running time, plus the remaining time while it
            // is above zero.
            info.Text = state == eProgressState.Restricted || state == eProgressState.Error
                ? message
                : ((state == eProgressState.Default ? percent : times) + "  " + message).Trim();
        }
    }

    public class DISProgressBar : MagProgressBar
    {
    }

    public class PBProgressBar : MagProgressBar
    {
    }

    public class SEProgressBar : MagProgressBar
    {
    }

    public class TrimProgressBar : MagProgressBar
    {
    }
}
