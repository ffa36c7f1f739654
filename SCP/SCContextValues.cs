/*
 * Holds the bindable state of the information screen: the drive list with its selected index, and
 * the system and drive summary trees. DriveIndex and DriveInfoList both raise a change for
 * SelectedDrive, which is computed from the two, so bindings on the selected drive stay current.
 * Information nodes nest through Members, and each node carries its Details rows for the
 * item/value table.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace SCP
{
    public class SCContextValues : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged only when there are subscribers, so changes made before binding
        /// do nothing.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        public event PropertyChangedEventHandler PropertyChanged;


        ObservableCollection<DriveInfo> driveInfoList = new ObservableCollection<DriveInfo>();
        private int driveIndex = 0;

        public SCContextValues()
        {
            SystemSummary = new Information();
            DriveSummary = new Information();
        }

        public int DriveIndex
        {
            get
            {
                return driveIndex;
            }
            set
            {
                // Negative values are ignored and keep the current index, so callers that need a
                // valid index must clamp first.
                if (value >= 0)
                {
                    driveIndex = value;
                    NotifyPropertyChanged("DriveIndex");
                    NotifyPropertyChanged("SelectedDrive");
                }
            }
        }
        public ObservableCollection<DriveInfo> DriveInfoList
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
                // Returns null when the index is past the end; for example, with 2 drives and
                // DriveIndex 2 there is no selected drive.
                if (DriveInfoList.Count == 0 || DriveInfoList.Count <= DriveIndex)
                    return null;

                return DriveInfoList.ElementAt<DriveInfo>(DriveIndex);
            }
        }

        public Information SystemSummary { get; set; }
        public Information DriveSummary { get; set; }
    }

    /// <summary>
    /// TreeView item을 그리기 위한 정보
    /// </summary>
    public class Information
    {
        public Information()
        {
            Details = new ObservableCollection<Detail>();
            Members = new ObservableCollection<Information>();
        }
        public string Key { get; set; }
        public ObservableCollection<Detail> Details { get; set; }
        public ObservableCollection<Information> Members { get; set; }
    }
    /// <summary>
    /// 요약 정보 Item <key, value>
    /// </summary>
    public class Detail
    {
        public string Item { get; set; }
        public string Value { get; set; }
    }
    /// <summary>
    /// The combo box has no item template, so the ToString result, the model name, is what it shows
    /// for each drive.
    /// </summary>
    public class DriveInfo
    {
        public override string ToString()
        {
            return ModelName;
        }
        public string ModelName { get; set; }
        public string SN { get; set; }

        public ObservableCollection<CompatibilityIssue> IssueList { get; set; }

    }
    /// <summary>
    /// Compatibility Issue Description
    /// </summary>
    public class Description
    {
        public string Desc { get; set; }
    }
    /// <summary>
    /// compatibilityIssue container
    /// </summary>
    public class CompatibilityIssue
    {
        public CompatibilityIssue()
        {
            Descriptions = new ObservableCollection<Description>();
        }

        public eType Type { get; set; }

        /// <summary>
        /// Gives an image resource path for each Type; Warning and every unlisted value use the
        /// same image.
        /// </summary>
        public string Icon
        {
            get
            {
                switch (Type)
                {
                    case eType.Notice:
                        return @"pack://application:,,,/MagRes;component/Images/ic_warning_s_notice.png";
                    case eType.Warning:
                        return @"pack://application:,,,/MagRes;component/Images/ic_warning_s.png";
                    case eType.Recommend:
                        return @"pack://application:,,,/MagRes;component/Images/ic_warning_s_recommended.png";
                    default:
                        return @"pack://application:,,,/MagRes;component/Images/ic_warning_s.png";
                }
                
            }
        }
        public string Category { get; set; }
        public string Target { get; set; }
        public ObservableCollection<Description> Descriptions { get; set; }
        public string Link { get; set; }
        public bool IsCommon { get; set; }
        public string Serial { get; set; }
        public string Model { get; set; }

    }

    public enum eType
    {
        Warning = 0,
        Notice = 1,
        Recommend = 2,
        None = 3
    }

    public enum eInterface : uint
    {
        eInterface_UNKNOWN,
        eInterface_SATA,
        eInterface_NVMe,
        eInterface_USB
    }
}
