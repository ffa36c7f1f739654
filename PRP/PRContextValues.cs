/*
 * Exposes drive data for binding: PRContextValues holds an observable list of DriveInfo and an
 * index, and resolves the indexed entry as SelectedDrive. Changing the index or replacing the list
 * re-announces SelectedDrive. DriveInfo raises notifications for its model name and support flag
 * only. The two uint enums give status and error codes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace PRP
{
    public class PRContextValues : INotifyPropertyChanged
    {
        private ObservableCollection<DriveInfo> driveInfoList = new ObservableCollection<DriveInfo>();
        private int driveIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public int DriveIndex
        {
            get { return this.driveIndex; }
            // Negative values are silently dropped and the old index is kept. There is no upper
            // bound check; SelectedDrive covers an out-of-range index.
            set { if (value >= 0) {
                    this.driveIndex = value;
                    this.NotifyPropertyChanged("DriveIndex");
                    // SelectedDrive is computed, so it must be announced here, or bound views keep
                    // showing the previous drive.
                    this.NotifyPropertyChanged("SelectedDrive");
                } }
        }
        public ObservableCollection<DriveInfo> DriveInfoList
        {
            get {
                return this.driveInfoList;
            }
            set
            {
                this.driveInfoList = value;
                // A new list can change what SelectedDrive resolves to even when the index stays
                // the same. Adding to the existing collection does not raise SelectedDrive.
                this.NotifyPropertyChanged("SelectedDrive");
                this.NotifyPropertyChanged("DriveInfoList");
            }
        }

        public DriveInfo SelectedDrive
        {
            get
            {
                // Example: with two drives and index 2, this returns null rather than throwing.
                if ((this.DriveInfoList.Count == 0) || (this.DriveInfoList.Count <= this.DriveIndex))
                {
                    return null;
                }
                else
                {
                    return this.DriveInfoList[this.DriveIndex];
                }
            }
        }
    }

    public class DriveInfo : INotifyPropertyChanged
    {
        public enum ePRState { ePRNotSupported, ePRSupported, ePROSDisk, ePRCompleted, ePRError };

        private string modelName = "";
        private bool isSupported = false;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public string ModelName
        {
            get { return this.modelName; }
            set { this.modelName = value;
                    this.NotifyPropertyChanged("ModelName"); }
        }

        /// <summary>
        /// A byte, unlike the context's int index, and it raises no notification.
        /// </summary>
        public byte DriveIndex { get; set; }

        /// <summary>
        /// Has no change notification, so a bound view is not refreshed when the state changes.
        /// </summary>
        public ePRState PRState { get; set; } = ePRState.ePRNotSupported;

        public bool IsSupported
        {
            get { return this.isSupported;  }
            set
            {
                this.isSupported = value;
                this.NotifyPropertyChanged("IsSupported");
            }
        }
    }

    public enum ePRC_Status : uint
    {
        ePRC_Status_not_supported = 0,
        ePRC_Status_supported = 1,
        ePRC_Status_os_disk = 2
    };
    public enum ePRC_Err : uint
    {
        ePRC_Err_UNKNOWN = 0,
        ePRC_Err_SUCCESS = 1,
        ePRC_Err_FAIL = 2,
        ePRC_Err_NOT_PSID_FORMAT = 3
    };
}
