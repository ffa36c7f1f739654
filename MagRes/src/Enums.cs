/*
 * The enums the pages share: feature usage records, progress bar and toast states, popup kinds.
 */
namespace MagRes
{
    public enum eFeatureUsage
    {
        FEATURE_USAGE_SMART,
        MAG_USAGE_HELP,
        MAG_USAGE_HELP_UPDATE_CLOSE,
        PB_EXPORT,
        PO_START,
        PO_ENABLE_TRIM,
        PO_DISABLE_TRIM,
        PO_OPTIMIZE_DRIVE,
        RapidModeOn,
        RapidModeOff,
        DIS_FullScanButtonClicked,
        DIS_ShortScanButtonClicked,
        DIS_FullScanRecoveryButtonClicked,
        DIS_ShortScanRecoveryButtonClicked,
        DIS_ResumeScanButtonClicked,
        DIS_SMARTSelfTestExtendedButtonClicked,
        DIS_SMARTSelfTestShortButtonClicked,
        DIS_SelfTestLogExportButtonClicked
    }

    /// <summary>
    /// Default is the idle state a new progress starts in.
    /// </summary>
    public enum eProgressState
    {
        Default,
        Progressing,
        Paused,
        ProgressingWithError,
        Complete,
        Error,
        Restricted
    }

    public enum eToastType
    {
        Normal,
        Success,
        OnGoing,
        Warning,
        Error
    }

    public enum PopupType
    {
        TOAST
    }
}
