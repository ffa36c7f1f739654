/*
 * Holds the state shared by the over-provisioning screen: the list of detected drives, the index
 * of the chosen one, and a process-wide flag marking a blocking operation in progress. Setting
 * DriveIndex or DriveInfoList also raises a change event for SelectedDrive, so bound views re-read
 * the drive derived from both.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Threading;

namespace JALVATO
{
    public class OPContextValues : INotifyPropertyChanged
    {
        //
        // Over-provisioning blocking operation is running flag
        //
        private static int isBlockingOperationRunning;
        /// <summary>
        /// The backing int is static, so every instance and every thread sees one flag. The setter
        /// stores 1 or 0 with Interlocked.Exchange, and the getter treats only 1 as running.
        /// </summary>
        public static bool IsBlockingOperationRunning
        {
            get
            {
                return isBlockingOperationRunning == 1;
            }
            set
            {
                if (value)
                {
                    Interlocked.Exchange(ref isBlockingOperationRunning, 1);
                }
                else
                {
                    Interlocked.Exchange(ref isBlockingOperationRunning, 0);
                }
            }
        }

        #region "INotifyPropertyChanged"
        //
        // INotifyPropertyChanged
        //
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string name)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        //
        // Drive Index
        //
        private int driveIndex = 0;
        public int DriveIndex
        {
            get
            {
                return this.driveIndex;
            }
            set
            {
                this.driveIndex = value;
                NotifyPropertyChanged("DriveIndex");
                NotifyPropertyChanged("SelectedDrive");
            }
        }

        //
        // Drive List
        //
        private ObservableCollection<DriveInfo> driveInfoList = new ObservableCollection<DriveInfo>();
        public ObservableCollection<DriveInfo> DriveInfoList
        {
            get
            {
                return this.driveInfoList;
            }
            set
            {
                this.driveInfoList = value;
                NotifyPropertyChanged("DriveInfoList");
                NotifyPropertyChanged("SelectedDrive");
            }
        }

        //
        // 選択されたディスク
        //
        public DriveInfo SelectedDrive
        {
            get
            {
                try
                {
                    // An index outside the list, or a null list, throws, and the catch turns that
                    // into null. Bindings to SelectedDrive therefore get null instead of an
                    // exception, for example while the list is empty or being replaced.
                    return this.DriveInfoList[this.DriveIndex];
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
