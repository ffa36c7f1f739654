/*
 * Holds the bindable state shared by the drive screen: the drive list, the selected index and two
 * busy flags. SelectedDrive is not stored but read from DriveInfoList at DriveIndex, so each
 * setter that can change it also raises its notification. Update raises that notification after a
 * DriveInfo in the list has been edited in place.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace DDP
{
    /// <summary>
    /// 디스크 관리 관련 데이터.
    /// </summary>
    public class DDContextValues : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at 0, so SelectedDrive is the first drive as soon as the list holds one.
        /// </summary>
        private int driveIndex = 0;
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        
        /// <summary>
        /// 선택된 디스크 번호
        /// </summary>
        public int DriveIndex
        {
            get
            {
                return driveIndex;
            }
            set
            {
                // Negative values are dropped without notice and the previous index stays. Values
                // past the end of the list are accepted and make SelectedDrive null.
                if (value >= 0)
                {
                    driveIndex = value;
                    NotifyPropertyChanged("DriveIndex");
                    NotifyPropertyChanged("SelectedDrive");
                }
            }
        }

        /// <summary>
        /// 드라이브 목록
        /// </summary>
        private ObservableCollection<DriveInfo> driveInfoList = new ObservableCollection<DriveInfo>();
        public ObservableCollection<DriveInfo> DriveInfoList
        {
            get
            {
                return driveInfoList;
            }
            set
            {
                // DriveIndex is kept when the list is replaced. If the new list is shorter,
                // SelectedDrive becomes null until a valid index is set.
                driveInfoList = value;
                NotifyPropertyChanged("DriveInfoList");
                NotifyPropertyChanged("SelectedDrive");
            }
        }

        /// <summary>
        /// DriveInfoList에서 DriveInfo 한 개가 변경된 경우 호출.
        /// 선택된 DriveInfo도 갱신되었다는 알림.
        /// </summary>
        public void Update()
        {
            // Editing the properties of an item does not change which object SelectedDrive
            // returns, so bindings on it are refreshed only through this call.
            NotifyPropertyChanged("SelectedDrive");
        }

        /// <summary>
        /// 디스크 호출 시 사용
        /// </summary>
        public DriveInfo SelectedDrive
        {
            get
            {
                // Example: with 2 drives and DriveIndex 2, Count <= DriveIndex holds and null is
                // returned.
                if (DriveInfoList.Count == 0 || DriveInfoList.Count <= DriveIndex)
                {
                    return null;
                }
                else
                {
                    return DriveInfoList[DriveIndex];
                }
            }
        }


        /// <summary>
        /// 디시 SMART 갱신 시 사용.
        /// 프로그래스바 및 옵션 등 비활성화 기능
        /// </summary>
        private bool isBlockingOperation = false;
        public bool IsBlockingOperation
        {
            get
            {
                return isBlockingOperation;
            }
            set
            {
                isBlockingOperation = value;
                NotifyPropertyChanged("IsBlockingOperation");
            }
        }
        /// <summary>
        /// 디스크 선택시, SMART 선택시 사용.
        /// 프로그래스바 및 대기중 표시
        /// </summary>
        private bool isRequestInProgress = false;
        public bool IsRequestInProgress
        {
            get
            {
                return isRequestInProgress;
            }
            set
            {
                isRequestInProgress = value;
                NotifyPropertyChanged("IsRequestInProgress");
            }
        }
    }
}
