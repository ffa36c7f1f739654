/*
 * Holds the bindable state of the diagnostic scan page: the drive list, the selected index and
 * the drive derived from both, which each setter re-announces. A DriveInfo keeps one drive's scan
 * information: the block grids of the short and full scans, the results of earlier scans, the
 * self-test log, and a ProgInfo per scan kind (eProgIndex) so a drive's scan survives switching.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MagRes;

namespace DISP
{
    /// <summary>
    /// Each setter re-announces SelectedDrive because it is computed from both DriveInfoList and
    /// DriveIndex. Adding or removing drives inside the same collection raises no SelectedDrive
    /// notice; only replacing the list or the index does.
    /// </summary>
    public class DISContextValues : INotifyPropertyChanged
    {
        private int driveIndex = 0;
        private ObservableCollection<DriveInfo> driveInfoList = new ObservableCollection<DriveInfo>();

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
                // A negative value, such as -1, is dropped with no notification, so the index
                // keeps its last value. There is no upper bound here; SelectedDrive handles an
                // index past the end.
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
            get { return driveInfoList; }
            set
            {
                // SelectedDrive reads Count on this list, so it expects a non-null collection.
                driveInfoList = value;
                NotifyPropertyChanged("DriveInfoList");
                NotifyPropertyChanged("SelectedDrive");
            }
        }

        public DriveInfo SelectedDrive
        {
            get
            {
                // Out-of-range indexes give null instead of throwing. Example: with two drives,
                // index 1 returns the second drive and index 2 returns null. An empty list returns
                // null for every index.
                if (DriveInfoList.Count <= DriveIndex)
                {
                    return null;
                }
                return DriveInfoList[DriveIndex];
            }
        }
    }

    /// <summary>
    /// Only ProgIndex and the two block-grid lists raise PropertyChanged. Every other property is a
    /// plain auto-property, so a binding does not see it change after it is read.
    /// </summary>
    public class DriveInfo : INotifyPropertyChanged
    {
        private eProgIndex progIndex;
        private ObservableCollection<AnalysisUnit> fullAnalysisUnitList = new ObservableCollection<AnalysisUnit>();
        private ObservableCollection<AnalysisUnit> shortAnalysisUnitList = new ObservableCollection<AnalysisUnit>();

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            // Returns the model name, which is null until ModelName is set.
            return ModelName;
        }

        public string ModelName { get; set; }
        public eDeviceType DeviceType { get; set; }
        public DISMsg.eNVMeDriverType NVMeDriverType { get; set; }
        public UInt64 Capacity { get; set; }
        public bool HasAvailVol { get; set; }
        public bool HasEnoughSpace { get; set; }
        public bool IsDiskLocked { get; set; }
        public UInt32 ShortExpectedTime { get; set; }
        public UInt32 ExtendedExpectedTime { get; set; }
        public bool FullScanExecuted { get; set; }
        public bool ShortScanExecuted { get; set; }
        /// <summary>
        /// The result lists are get-only but their contents are mutable. As plain List&lt;T&gt;
        /// they raise no change events, while SelfTestLogList raises collection-changed events as
        /// entries are added or removed.
        /// </summary>
        public List<ErrInfo> FullScanResultList { get; } = new List<ErrInfo>();
        public List<ErrInfo> ShortScanResultList { get; } = new List<ErrInfo>();
        public ObservableCollection<SelfTestLog> SelfTestLogList { get; } = new ObservableCollection<SelfTestLog>();
        /// <summary>
        /// Set separately from ProgIndex and raises no notification, so the scan that is running
        /// can differ from the scan shown.
        /// </summary>
        public eProgIndex RunningProgIndex { get; set; }

        /// <summary>
        /// One entry per scan kind, indexed by eProgIndex.
        /// </summary>
        public List<ProgInfo> ProgInfo { get; set; } = new List<ProgInfo> { new ProgInfo(), new ProgInfo(), new ProgInfo() };

        /// <summary>
        /// The scan kind on screen, which decides the block grid the page shows.
        /// </summary>
        public eProgIndex ProgIndex
        {
            get { return progIndex; }
            // Raises the notice even when the same value is assigned again.
            set { progIndex = value; NotifyPropertyChanged("ProgIndex"); }
        }

        public ObservableCollection<AnalysisUnit> FullAnalysisUnitList
        {
            get { return fullAnalysisUnitList; }
            set { fullAnalysisUnitList = value; NotifyPropertyChanged("FullAnalysisUnitList"); }
        }

        public ObservableCollection<AnalysisUnit> ShortAnalysisUnitList
        {
            get { return shortAnalysisUnitList; }
            set { shortAnalysisUnitList = value; NotifyPropertyChanged("ShortAnalysisUnitList"); }
        }
    }

    /// <summary>
    /// The progress of one scan kind on one drive.
    /// </summary>
    public class ProgInfo
    {
        /// <summary>
        /// Every field starts at its type's default: State and AlertType hold their zero member
        /// (Default for eScanAlert), and Progress holds 0. Message starts empty rather than null.
        /// </summary>
        public eProgressState State { get; set; }
        public double Progress { get; set; }
        public TimeSpan ProgressTime { get; set; }
        public TimeSpan RemainedTime { get; set; }
        public string Message { get; set; } = "";
        public eScanAlert AlertType { get; set; }
    }

    /// <summary>
    /// One block of the result grid.
    /// </summary>
    public class AnalysisUnit : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to Init, the zero member, so a new block starts as Init until Status is
        /// assigned.
        /// </summary>
        private eUnitStatus status;

        public event PropertyChangedEventHandler PropertyChanged;

        public eUnitStatus Status
        {
            get { return status; }
            set
            {
                status = value;
                // The notice lets a bound grid cell redraw when only this block's status changes,
                // without replacing the list.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status"));
            }
        }
    }

    public class ErrInfo
    {
        /// <summary>
        /// Status defaults to Init when only BlockNo is set.
        /// </summary>
        public int BlockNo { get; set; }
        public eUnitStatus Status { get; set; }
    }

    public class SelfTestLog
    {
        public string LogNumber { get; set; }
        public string Option { get; set; }
        public string Status { get; set; }
        public string PowerOnHours { get; set; }
        public string FailingLBA { get; set; }
    }

    public class SelfTestModeInfo
    {
        public eSelfTestMode Mode { get; set; }
    }

    /// <summary>
    /// The values 0 to 2 double as positions in DriveInfo.ProgInfo. Example:
    /// ProgInfo[(int)eProgIndex.FullTest] is the second entry. A new member would need a fourth
    /// ProgInfo in that list.
    /// </summary>
    public enum eProgIndex
    {
        ShortTest = 0,
        FullTest = 1,
        SMARTSelfTest = 2
    }

    public enum eSelfTestMode
    {
        Short = 0,
        Extended = 1
    }

    public enum eScanAlert
    {
        Default,
        Scanning,
        Prepare,
        Completed_NoError,
        Completed_HasError,
        Recovery_Failed
    }

    /// <summary>
    /// The order matters for defaults: Init is 0, so new AnalysisUnit and ErrInfo objects start
    /// there.
    /// </summary>
    public enum eUnitStatus
    {
        Init,
        Prepared,
        Good,
        Bad
    }

    public enum eDeviceType
    {
        Unknown,
        Sata,
        NVMe
    }

    /// <summary>
    /// Each name ends with its numeric value in hexadecimal, so a raw status code of 0 to 8 can be
    /// cast directly to a member.
    /// </summary>
    public enum NVMeSelfTestStatus : uint
    {
        OperationCompletedWithoutError_0h = 0,
        OperationWasAbortedByADeviceSelfTestCommand_1h = 1,
        OperationWasAbortedByAControllerLevelReset_2h = 2,
        OperationWasAbortedDueToARemovalOfANamespaceFromTheNamespaceInventory_3h = 3,
        OperationWasAbortedDueToTheProcessingOfAFormatNVMCommand_4h = 4,
        FatalErrorOrUnknownErrorOccurredAndTheOperationDidNotComplete_5h = 5,
        OperationCompletedWithFailedSegmentAndTheSegmentThatFailedIsNotKnown_6h = 6,
        OperationCompletedWithOneOrMoreFailedSegments_7h = 7,
        OperationWasAbortedForUnknownReason_8h = 8
    }

    /// <summary>
    /// Uses the same suffix scheme as NVMeSelfTestStatus, covering codes 0 to 8.
    /// </summary>
    public enum SATASelfTestStatus : uint
    {
        CompletedWithoutErrorOrNoSelfTestStatusIsAvailable_0h = 0,
        AbortedByTheHost_1h = 1,
        InterruptedByHostWithAHardwareOrSoftwareReset_2h = 2,
        FatalErrorOrUnknownTestErrorOccurredAndTheDeviceWasUnableToComplete_3h = 3,
        CompletedHavingFailedElementAndTheFailedElementIsNotKnown_4h = 4,
        CompletedHavingTheElectricalElementOfTheTestFailed_5h = 5,
        CompletedHavingTheServoAndOrSeekTestElementOfTheTestFailed_6h = 6,
        CompletedHavingTheReadElementOfTheTestFailed_7h = 7,
        CompletedHavingAFailedElementAndTheDeviceIsSuspectedOfHavingHandlingDamage_8h = 8
    }
}
