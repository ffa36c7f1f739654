/*
 * Holds the screen's bindable state: the drive list and index, the USB list and index, and the
 * derived SelectedDrive and SelectedUsb. Every setter raises PropertyChanged for itself and for
 * the matching derived property, so bindings on either one refresh. Replacing a list raises a
 * notification, while changes inside a list surface through ObservableCollection's own events.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;


namespace SEP
{
    public class SEContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private int driveIndex;

        /// <summary>
        /// Negative values are ignored, so setting -1 leaves the previous index in place and raises
        /// no notification.
        /// </summary>
        public int DriveIndex
        {
            get { return driveIndex; }
            set 
            {
                if (value >= 0)
                {
                    driveIndex = value;
                    this.NotifyPropertyChanged("DriveIndex");
                    this.NotifyPropertyChanged("SelectedDrive");
                }
            }
        }
        
        private ObservableCollection<DriveInfo> driveInfoList = new ObservableCollection<DriveInfo>();

        /// <summary>
        /// The setter swaps the whole collection, so anything holding the old instance no longer
        /// sees changes.
        /// </summary>
        public ObservableCollection<DriveInfo> DriveInfoList
        {
            get { return driveInfoList; }
            set 
            { 
                driveInfoList = value;
                this.NotifyPropertyChanged("DriveInfoList");
                this.NotifyPropertyChanged("SelectedDrive");
            }
        }

        /// <summary>
        /// Returns null when the list is empty or DriveIndex is at or past its end; for example, an
        /// index of 3 with three drives gives null.
        /// </summary>
        public DriveInfo SelectedDrive
        {
            get
            {
                if (DriveInfoList.Count == 0 || DriveInfoList.Count <= DriveIndex) return null;

                return DriveInfoList?.ElementAt(DriveIndex);
            }
        }

        private int usbIndex;

        /// <summary>
        /// Unlike DriveIndex, this accepts -1, which callers use to mean no volume is selected.
        /// </summary>
        public int UsbIndex
        {
            get { return usbIndex; }
            set 
            { 
                usbIndex = value;
                this.NotifyPropertyChanged("UsbIndex");
                this.NotifyPropertyChanged("SelectedUsb");
            }
        }

        private ObservableCollection<UsbInfo> usbInfoList = new ObservableCollection<UsbInfo>();

        public ObservableCollection<UsbInfo> UsbInfoList
        {
            get { return usbInfoList; }
            set 
            { 
                usbInfoList = value;
                this.NotifyPropertyChanged("UsbInfoList");
                this.NotifyPropertyChanged("SelectedUsb");
            }
        }

        /// <summary>
        /// Returns null for a null list, a negative index, or an index past the end, so a UsbIndex
        /// of -1 safely yields no selection.
        /// </summary>
        public UsbInfo SelectedUsb
        {
            get
            {
                if (UsbInfoList == null || UsbIndex < 0 || UsbInfoList.Count <= UsbIndex) return null;

                return UsbInfoList.ElementAt(UsbIndex);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
