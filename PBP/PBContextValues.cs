/*
 * Holds the list of drives and the index of the chosen one, and derives SelectedDrive from both.
 * Every setter that can change the chosen drive also announces SelectedDrive, because that
 * property has no setter of its own to raise the event.
 */
namespace PBP
{
    using System;
    using System.ComponentModel;
    using System.Linq;

    public class PBContextValues : INotifyPropertyChanged
    {
        private int driveIndex = 0;

        private System.Collections.ObjectModel.ObservableCollection<DriveInfo> driveInfoList = new System.Collections.ObjectModel.ObservableCollection<DriveInfo>();

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public int DriveIndex
        {
            get { return driveIndex; }
            set
            {
                // A negative value is dropped without an event and the index is unchanged, while
                // an index past the end is kept and makes SelectedDrive null.
                if (value >= 0)
                {
                    driveIndex = value;
                    NotifyPropertyChanged("DriveIndex");
                    NotifyPropertyChanged("SelectedDrive");
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<DriveInfo> DriveInfoList
        {
            get
            {
                return driveInfoList;
            }
            set
            {
                driveInfoList = value;
                NotifyPropertyChanged("DriveInfoList");
                NotifyPropertyChanged("SelectedDrive");
            }
        }

        public DriveInfo SelectedDrive
        {
            get
            {
                // Returns null instead of throwing when the list is empty or the index is out of
                // range, for example index 3 with 3 drives.
                if (DriveInfoList.Count == 0 || DriveIndex < 0 || DriveInfoList.Count <= DriveIndex)
                {
                    return null;
                }

                return DriveInfoList.ElementAt(DriveIndex);
            }
        }
    }
}
