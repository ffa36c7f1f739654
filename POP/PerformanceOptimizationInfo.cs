/*
 * Holds one drive's state for the optimization screen and derives the flags the view binds to.
 * Callers set the raw states: RAPIDSupport, RAPIDStatus, TrimStatus, POStatus, BtnAllEnable and
 * the warning flags. Computed properties such as IsRapidEnabled, IsTrimSupported or IsPOBtnEnabled
 * read those states on demand, so each setter raises change notices for the computed names that
 * depend on it. BtnAllEnable is ANDed into every button flag, so one assignment switches off all
 * controls for a drive. Update re-raises the derived names together after a batch of changes.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Windows;

namespace POP
{
    public class PerformanceOptimizationInfo : INotifyPropertyChanged
    {
        public enum ePerformanceOptimizationStyle
        {
            StandardPerformanceOptimization = 0,
            OptimizeDriveScreen,
        }

        /// <summary>
        /// Supported is zero, so a new instance reads as supported until a caller sets otherwise.
        /// </summary>
        public enum eRAPIDSupport : int
        {
            Supported = 0,
            NotSupported,
        }
        /// <summary>
        /// Disabled is zero and is the default for a new instance.
        /// </summary>
        public enum eRAPIDStatus : int
        {
            Disabled = 0,
            NotAvailable,
            Enabled,
        }

        /// <summary>
        /// The default is Unknown. IsTrimEnabled is true only for Enabled, so Unknown and
        /// NotSupported both read as off.
        /// </summary>
        public enum eTrimStatus
        {
            Unknown = 0,
            NotSupported,
            Disabled,
            Enabled,
        }

        /// <summary>
        /// NotSupported is zero, so a new instance shows the not-supported panel and hides the TRIM
        /// section until POStatus is assigned.
        /// </summary>
        public enum ePerformanceOptimizationStatus
        {
            NotSupported = 0,
            Error,
            Enabled,
            Windows8AndAbove
        }
        /// <summary>
        /// Master switch that every button flag ANDs in; the constructor sets it true.
        /// </summary>
        private bool btnAllEnable;

        private eRAPIDSupport rapidSupport;
        private eRAPIDStatus rapidStatus;

        /// <summary>
        /// Backing field for m_bRAPIDDisplayWarning, whose setter raises the notices for the panels
        /// that read it.
        /// </summary>
        private bool bRAPIDDisplayWarning;
        
        /// <summary>
        /// Starts with warnings off and both button switches on. The enum fields keep their zero
        /// values: RAPID Supported but Disabled, TRIM Unknown, optimization NotSupported.
        /// </summary>
        public PerformanceOptimizationInfo()
        {
            m_bRAPIDDisplayWarning = false;
            m_bRAPIDNotAvailableSystem = false;
            m_systemNoticeWarning = false;

            btnAllEnable = true;
            poBtnEnable = true;
        }

        private bool rapidUpdateAvailable;
        private eTrimStatus trimStatus;

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Raises notices for the derived flags so bound controls re-read every getter. This covers
        /// flags whose inputs (such as m_bRAPIDNotAvailableSystem) change without a notice of their
        /// own.
        /// </summary>
        public void Update()
        {
            NotifyPropertyChanged("IsRapidSupported");
            NotifyPropertyChanged("IsRapidEnabled");
            NotifyPropertyChanged("IsRapidUpdateAvailable");
            NotifyPropertyChanged("IsRapidToggleAvailable");
            NotifyPropertyChanged("IsRapidErrorOrNotSupported");
            NotifyPropertyChanged("IsTrimSupported");
            NotifyPropertyChanged("IsTrimEnabled");
            NotifyPropertyChanged("IsTrimBtnEnabled");
            NotifyPropertyChanged("IsWindows8AndAbove");
            NotifyPropertyChanged("IsPOOthers");
            NotifyPropertyChanged("IsPOSupported");
            NotifyPropertyChanged("IsPONotSupported");
            NotifyPropertyChanged("IsPOOtherCategory");
            NotifyPropertyChanged("IsPOError");
            NotifyPropertyChanged("RapidErrorMsg");
        }

        /// <summary>
        /// Lets a list or combo box bound to these records show the model name without an item
        /// template.
        /// </summary>
        public override string ToString()
        {
            return ModelName;
        }

        /// <summary>
        /// Raises notices for all four button flags, because each one reads this switch.
        /// </summary>
        public bool BtnAllEnable
        {
            get { return this.btnAllEnable; }
            set {
                this.btnAllEnable = value;
                NotifyPropertyChanged("IsRapidToggleAvailable");
                NotifyPropertyChanged("IsRapidUpdateBtnEnable");
                NotifyPropertyChanged("IsTrimBtnEnabled");
                NotifyPropertyChanged("IsPOBtnEnabled");
            }
        }
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }

        public eRAPIDSupport RAPIDSupport
        {
            get { return this.rapidSupport; }
            set {
                this.rapidSupport = value;
                NotifyPropertyChanged("IsRapidSupported");
                NotifyPropertyChanged("IsRapidEnabled");
                NotifyPropertyChanged("IsRapidUpdateAvailable");
                NotifyPropertyChanged("IsRapidErrorOrNotSupported");
            }
        }
        public eRAPIDStatus RAPIDStatus
        {
            get { return this.rapidStatus; }
            set {
                this.rapidStatus = value;
                NotifyPropertyChanged("IsRapidSupported");
                NotifyPropertyChanged("IsRapidEnabled");
                NotifyPropertyChanged("IsRapidUpdateAvailable");
                NotifyPropertyChanged("IsRapidToggleAvailable");
                NotifyPropertyChanged("IsRapidErrorOrNotSupported");
            }
        }

        /// <summary>
        /// True for every value except NotSupported.
        /// </summary>
        public bool IsRapidSupported
        {
            get {
                if (RAPIDSupport == eRAPIDSupport.NotSupported)
                    return false;
                else
                    return true;
            }
        }
        /// <summary>
        /// Depends only on the master switch and the status, not on RAPIDSupport. For example,
        /// Disabled with BtnAllEnable true gives true, while NotAvailable always gives false.
        /// </summary>
        public bool IsRapidToggleAvailable
        {
            get {
                if (BtnAllEnable && RAPIDStatus != eRAPIDStatus.NotAvailable)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Any one of the three conditions is enough. The warning flag alone makes the panel
        /// visible even for a supported, enabled drive.
        /// </summary>
        public Visibility IsRapidErrorOrNotSupported
        {
            get {
                if (RAPIDSupport == eRAPIDSupport.NotSupported || RAPIDStatus == eRAPIDStatus.NotAvailable || m_bRAPIDDisplayWarning)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        

        /// <summary>
        /// The getter needs both Supported and Enabled. The setter writes only RAPIDStatus, so
        /// setting true on a NotSupported drive still reads false. False maps to Disabled, never to
        /// NotAvailable.
        /// </summary>
        public bool IsRapidEnabled
        {
            get {
                if (RAPIDSupport == eRAPIDSupport.Supported && RAPIDStatus == eRAPIDStatus.Enabled)
                    return true;
                else
                    return false;
            }
            set { RAPIDStatus = (value ? eRAPIDStatus.Enabled : eRAPIDStatus.Disabled); }
        }
        public bool m_bRAPIDDisplayWarning
        {
            get { return this.bRAPIDDisplayWarning; }
            set
            {
                this.bRAPIDDisplayWarning = value;
                NotifyPropertyChanged("IsRapidErrorOrNotSupported");
                NotifyPropertyChanged("IsRapidUpdateAvailable");
            }
        }
        /// <summary>
        /// No change notice; HasWarningMsg reads it on demand.
        /// </summary>
        public bool m_bRAPIDNotAvailableSystem { get; set; }
        
        public bool RapidUpdateAvailable
        {
            get { return this.rapidUpdateAvailable; }
            set {
                this.rapidUpdateAvailable = value;
                NotifyPropertyChanged("IsRapidUpdateAvailable");
                NotifyPropertyChanged("IsRapidUpdateBtnEnable");
            }
        }

        /// <summary>
        /// Visible only when RAPID is on, no warning is raised and an update exists. For example,
        /// Supported + Enabled + RapidUpdateAvailable true with the warning false gives Visible;
        /// setting the warning true hides it.
        /// </summary>
        public Visibility IsRapidUpdateAvailable
        {
            get {
                if (IsRapidEnabled && m_bRAPIDDisplayWarning == false && RapidUpdateAvailable == true)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Unlike the visibility above, this does not require RAPID to be enabled; it needs only
        /// the master switch and the update flag.
        /// </summary>
        public bool IsRapidUpdateBtnEnable
        {
            get { return (BtnAllEnable && rapidUpdateAvailable); }
        }

        public string RapidUpdateVer { get; set; }
        public string RapidUpdateNotice { get; set; }
        /// <summary>
        /// True in two cases: enabled with the warning flag set, or supported while the system is
        /// flagged unavailable or the status is NotAvailable. For example, Supported + Disabled +
        /// m_bRAPIDNotAvailableSystem true gives true. No setter raises a notice for this name.
        /// </summary>
        public bool HasWarningMsg {
            get {
                if ((RAPIDStatus == eRAPIDStatus.Enabled && m_bRAPIDDisplayWarning == true)
                    ||
                    (RAPIDSupport == eRAPIDSupport.Supported && (m_bRAPIDNotAvailableSystem == true || RAPIDStatus == eRAPIDStatus.NotAvailable)))
                    return true;
                return false;
            }
        }
        public string m_warningMsg { get; set; }

        private string rapidErrorMsg = "";
        public string RapidErrorMsg
        {
            get { return this.rapidErrorMsg; }
            set
            {
                this.rapidErrorMsg = value;
                NotifyPropertyChanged("RapidErrorMsg");
            }
        }
        /// <summary>
        /// //TRIM
        /// </summary>
        public eTrimStatus TrimStatus
        {
            get { return this.trimStatus; }
            set { this.trimStatus = value;
            NotifyPropertyChanged("IsTrimSupported");
            NotifyPropertyChanged("IsTrimEnabled");
            }
        }

        /// <summary>
        /// Driven by POStatus, not TrimStatus: visible for Error, Enabled and Windows8AndAbove. The
        /// POStatus and TrimStatus setters raise a notice for it, and Update refreshes it as well.
        /// </summary>
        public Visibility IsTrimSupported
        {
            get {
                if (POStatus != ePerformanceOptimizationStatus.NotSupported)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }              

        public bool IsTrimBtnEnabled
        {
            get { return this.BtnAllEnable; }
           
        }
        public bool IsTrimEnabled
        {
            get {
                if (TrimStatus == eTrimStatus.Enabled)
                    return true;
                return false;
            }
            // False maps to Disabled, never to NotSupported or Unknown.
            set { TrimStatus = (value ? eTrimStatus.Enabled : eTrimStatus.Disabled); }
        }
        private string latestResultTime = "";
        public string LatestResultTime
        {
            get
            {
                // With no result recorded, shows the localized IDS_NO_RESULT text from MagRes
                // instead of an empty string.
                if (string.IsNullOrEmpty(this.latestResultTime))
                    return MagRes.ResourceManager.GetString("IDS_NO_RESULT");
                // Spaces and hyphens become ". ". For example, "YYYY-MM-DD hh:mm" is shown as
                // "YYYY. MM. DD. hh:mm". The stored value is left unchanged.
                return latestResultTime.Replace(" ", ". ").Replace("-", ". ");
            }
            set { 
                latestResultTime = value;
                NotifyPropertyChanged("LatestResultTime");
            }
        }

        public uint Index { get; set; }
        private ePerformanceOptimizationStatus poStatus;
        public ePerformanceOptimizationStatus POStatus
        {
            get { return this.poStatus; }
            set {
                this.poStatus = value;
                NotifyPropertyChanged("IsTrimSupported");
                NotifyPropertyChanged("IsPOError");
                NotifyPropertyChanged("IsPONotSupported");
                NotifyPropertyChanged("IsWindows8AndAbove");
                NotifyPropertyChanged("IsPOOtherCategory");
                NotifyPropertyChanged("IsPOSupported");
            }
        }

        public Visibility IsPOError
        {
            get
            {
                if(POStatus == ePerformanceOptimizationStatus.Error)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Visible only for Error and Enabled.
        /// </summary>
        public Visibility IsPOSupported
        {
            get
            {
                if (POStatus == ePerformanceOptimizationStatus.NotSupported || POStatus == ePerformanceOptimizationStatus.Windows8AndAbove)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public Visibility IsPONotSupported
        {
            get
            {
                if (POStatus == ePerformanceOptimizationStatus.NotSupported)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }

        }
        public Visibility IsWindows8AndAbove
        {
            get
            {
                if (POStatus == ePerformanceOptimizationStatus.Windows8AndAbove)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }

        }
        /// <summary>
        /// The exact complement of IsPOSupported: visible for NotSupported and Windows8AndAbove.
        /// </summary>
        public Visibility IsPOOtherCategory
        {
            get
            {
                if (POStatus == ePerformanceOptimizationStatus.Windows8AndAbove || POStatus == ePerformanceOptimizationStatus.NotSupported)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }

        }

        private bool poBtnEnable;
        /// <summary>
        /// Per-feature switch for the optimization button; its setter raises a notice only for the
        /// combined IsPOBtnEnabled.
        /// </summary>
        public bool POBtnEnable
        {
            get { return this.poBtnEnable; }
            set { this.poBtnEnable = value;
            NotifyPropertyChanged("IsPOBtnEnabled");
            }
        }
        /// <summary>
        /// Enabled only when both the master switch and the per-feature switch are true.
        /// </summary>
        public bool IsPOBtnEnabled{
            get { return this.BtnAllEnable && this.poBtnEnable; }
        }

        public bool m_systemNoticeWarning { get; set; }

        /// <summary>
        /// Created up front so bindings to ProgressInfo.* have a target from the start. Assigning a
        /// new object raises a notice so those bindings attach to the replacement.
        /// </summary>
        private ProgressInformation progressInfo = new ProgressInformation();
        public ProgressInformation ProgressInfo
        {
            get { return this.progressInfo; }
            set { this.progressInfo = value;
            NotifyPropertyChanged("ProgressInfo");
            }
        }
    }
}
