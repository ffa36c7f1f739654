/*
 * Tracks a drive's progress for binding. The constructor starts it with zero progress, zero times,
 * an empty message and the Default (idle) state.
 */
namespace PBP
{
    using System;
    using System.ComponentModel;

    public class ProgressInformation : INotifyPropertyChanged
    {
        private MagRes.eProgressState state;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Only State raises PropertyChanged. Changes to Progress, the times and Message reach a
        /// bound view only when it re-reads them, such as after the whole object is replaced.
        /// </summary>
        public double Progress { get; set; }

        public MagRes.eProgressState State
        {
            get => state;
            set
            {
                state = value;
                NotifyPropertyChanged("State");
            }
        }

        public TimeSpan ProgressTime { get; set; }

        public TimeSpan EstimatedTime { get; set; }

        public string Message { get; set; }

        public ProgressInformation()
        {
            Progress = 0;
            ProgressTime = TimeSpan.FromSeconds(0);
            EstimatedTime = TimeSpan.FromSeconds(0);
            Message = "";
            State = MagRes.eProgressState.Default;
        }
    }
}
