/*
 * Carries the progress of a running operation for binding: a numeric progress value, a time span,
 * message text and a MagRes.eProgressState. Every setter stores its value unchecked and raises a
 * change notice under its own property name, so any range or scale is up to the caller.
 */
using System;
using System.ComponentModel;

namespace POP
{
    public class ProgressInformation : INotifyPropertyChanged
    {
        /// <summary>
        /// Stored as given, with no clamping; callers choose the scale the view expects.
        /// </summary>
        private double progress;
        public double Progress
        {
            get { return this.progress; }
            set {
                this.progress = value;
                NotifyPropertyChanged("Progress");
            }
        }

        private TimeSpan progressTime;
        public TimeSpan ProgressTime
        {
            get { return this.progressTime; }
            set {
                this.progressTime = value;
                NotifyPropertyChanged("ProgressTime");
            }
        }

        private String message = "";
        public String Message
        {
            get { return this.message; }
            set {
                this.message = value;
                NotifyPropertyChanged("Message");
            }
        }

        private MagRes.eProgressState state;
        public MagRes.eProgressState State {
            get { return this.state; }
            set { 
                this.state = value;
                NotifyPropertyChanged("State");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string propertyName)
        {
            // Copying the handler to a local before the null check keeps a handler removed between
            // the check and the call from causing a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
