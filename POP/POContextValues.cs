/*
 * Holds the list of per-drive optimization records and an index into it, and exposes the record at
 * that index as SelectedDrive for data binding. SelectedDrive is computed from both, so changing
 * the index or replacing the list also raises a change notice for it. Update forces the same
 * refresh after the list has been edited in place.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace POP
{
    public class POContextValues : INotifyPropertyChanged
    {
        private int driveIndex = 0;
        public int DriveIndex
        {
            get { return driveIndex; }
            set
            {
                // Negative values are ignored, so the index keeps its last value. Values past the
                // end are accepted and make SelectedDrive return null.
                if(value >= 0 )
                {
                    driveIndex = value;
                    NotifyPropertyChanged("DriveIndex");
                    NotifyPropertyChanged("SelectedDrive");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        public void Update()
        {
            NotifyPropertyChanged("SelectedDrive");
        }
        private ObservableCollection<PerformanceOptimizationInfo> infoList = new ObservableCollection<PerformanceOptimizationInfo>();
        public ObservableCollection<PerformanceOptimizationInfo> POInfoList
        {
            get { return infoList; }
            set
            {
                infoList = value;
                NotifyPropertyChanged("POInfoList");
                NotifyPropertyChanged("SelectedDrive");
            }
        }
        public PerformanceOptimizationInfo SelectedDrive
        {
            get
            {
                // Returns null for an empty list or an out-of-range index instead of throwing. For
                // example, Count 2 with index 2 gives null.
                if (infoList.Count == 0 || infoList.Count <= driveIndex)
                    return null;
                return infoList[driveIndex];
            }
        }
    }
}
