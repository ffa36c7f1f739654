/*
 * Drives a RAPID mode feature by sending JSON command messages through the UIMPW singleton and
 * handling each reply through PO.RAPIDCallbackDelHandler. Every request method subscribes one
 * handler to that delegate before pushing its message, and every handler removes itself as its
 * first step, so one request is paired with the next reply that delegate delivers. Handlers turn
 * the reply's state and error code into the public m_rapid* flags, per-drive statuses in
 * context.POInfoList, resource-string messages from GetRAPIDMessage and m_rapidErrorMsgMap, popups
 * marshalled onto PO's dispatcher, and a byte-coded record written through WriteRAPIDT3Data. UI
 * objects are only touched inside Dispatcher.Invoke lambdas, because the handlers may run off the
 * UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CLI;
using System.Text;
using MagRes;
using static POP.POMsg;

using Newtonsoft.Json;


namespace POP
{
    public class RAPID
    {
        /// <summary>
        /// The public flags below are read by other code and are reset as a group at the start of
        /// GetRAPIDStatusCallback, so after a status query they describe only the latest reply.
        /// </summary>
        public bool m_rapidEnabled = false;
        /// <summary>
        /// UInt32.MaxValue means no drive index is recorded. Handlers store RAPID_RES_INDEX here,
        /// and the enable handler compares each POInfoList entry's Index against it.
        /// </summary>
        public uint m_rapidEnabledIndex = UInt32.MaxValue;
        public bool m_rapidNotAvailableSystem = false;
        public bool m_rapidDisplayWarning = false;
        public bool m_rapidStateChanged = false;
        public string m_rapidSystemDescStr = "";
        /// <summary>
        /// Owner view. It supplies the callback delegate, the dispatcher, the tbRAPID control and
        /// the pending-popup fields used when the view is not on display.
        /// </summary>
        private PerformanceOptimization       PO;
        /// <summary>
        /// Taken from PO.DataContext with an 'as' cast, so it is null if the DataContext is some
        /// other type. Only RapidUpdateFailed checks for null; the handlers dereference it
        /// directly.
        /// </summary>
        private POContextValues               context;
        private UIMPW                         uimWrapper = UIMPW.Instance;

        /// <summary>
        /// Must be given a PO whose DataContext is already a POContextValues, because context is
        /// captured once here and is not refreshed later.
        /// </summary>
        public RAPID(PerformanceOptimization PO)
        {
            this.PO              = PO;
            this.context         = PO.DataContext as POContextValues;
        }
        /// <summary>
        /// Queries the current state. The handler is attached before the push, so a reply that
        /// comes back at once still finds GetRAPIDStatusCallback on the delegate.
        /// </summary>
        public void GetRAPIDState()
        {
            POMsg.POPresMsg POPresCmd = new POMsg.POPresMsg();
            POPresCmd.PO_CMD_TYPE = POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_RAPID_STATUS;

            string jsonPOPresCmd = JsonConvert.SerializeObject(POPresCmd, Formatting.Indented);
            PO.RAPIDCallbackDelHandler  += GetRAPIDStatusCallback;
            this.uimWrapper.PushMessageP2F(POMsg.POCommon.GetGUID(), jsonPOPresCmd);
        }
        /// <summary>
        /// Maps a reply to a localized message and returns "" when the state is ENABLED or when no
        /// branch matches. RAPID_ECODE is read two ways. For the not-available states it is
        /// compared with eRAPIDSystemErrorType bytes; for ENABLE_FAILED and ERROR it is cast to
        /// eRAPID_STATUS. Example: NOT_AVAILABLE_SYSTEM with ECODE 2 gives
        /// IDS_RAPID_RAM_INCOMPATIBLE. ERROR with ECODE 44 casts to eRAPID_STATUS_CLEANUP_REQUIRED
        /// and gives IDS_RAPID_COMPONENT_MISSING_DISABLE_AND_RE_ENABLE.
        /// </summary>
        private string GetRAPIDMessage(POMsg.POFeatMsg.RAPID_INFO rapidInfo)
        {
            if (rapidInfo.RAPID_RES_VAL != POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ENABLED)
            {
                if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_NOT_AVAILABLE_SYSTEM ||
                     rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ENABLED_NOT_AVAILABLE_SYSTEM)
                {
                    // ECODE 3 means disk space and 4 means file system, matching the explicit enum
                    // values. ECODE 0 (Success) or any other value skips all four tests and falls
                    // through to the final "".
                    if (rapidInfo.RAPID_ECODE == (byte)eRAPIDSystemErrorType.eRAPIDSystemErrorType_CPU_Error)
                        return MagRes.ResourceManager.GetString("IDS_RAPID_CPU_INCOMPATIBLE");
                    else if (rapidInfo.RAPID_ECODE == (byte)eRAPIDSystemErrorType.eRAPIDSystemErrorType_RAM_Error)
                        return MagRes.ResourceManager.GetString("IDS_RAPID_RAM_INCOMPATIBLE");
                    else if (rapidInfo.RAPID_ECODE == (byte)eRAPIDSystemErrorType.eRAPIDSystemErrorType_FileSystem_Error)
                        return MagRes.ResourceManager.GetString("IDS_RAPID_FS_INCOMPATIBLE");
                    else if (rapidInfo.RAPID_ECODE == (byte)eRAPIDSystemErrorType.eRAPIDSystemErrorType_DISK_Space_Error)
                        return MagRes.ResourceManager.GetString("IDS_RAPID_FREE_SPACE_INCOMPATIBLE");
                }
                else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_DLL_LOAD_FAILED)
                {
                    return MagRes.ResourceManager.GetString("IDS_CANNOT_RUN_RAPID");
                }
                else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_NO_DISK_FOUND)
                {
                    return MagRes.ResourceManager.GetString("IDS_CANNOT_FIND_RAPID_DISK");
                }
                else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_NEED_UNINSTALL)
                {
                    return MagRes.ResourceManager.GetString("IDS_SAT_STATUS_DIS");
                }
                else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ENABLE_FAILED)
                {
                    // Only code 11 (FATAL_ERROR_ENABLE) gets its own message. Every other code,
                    // including ones absent from the map, gets the generic install-failure string.
                    eRAPID_STATUS code = (eRAPID_STATUS)(rapidInfo.RAPID_ECODE);
                    if (code == eRAPID_STATUS.eRAPID_STATUS_FATAL_ERROR_ENABLE)
                    {
                        // Indexing without a ContainsKey check cannot throw here, because
                        // FATAL_ERROR_ENABLE is a key of the static map.
                        return MagRes.ResourceManager.GetString(m_rapidErrorMsgMap[code]);
                    }
                    return MagRes.ResourceManager.GetString("IDS_SAT_INSTALL_FAILURE");
                }
                else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ERROR)
                {
                    eRAPID_STATUS status = (eRAPID_STATUS)(rapidInfo.RAPID_ECODE);
                    // The ContainsKey guard prevents a KeyNotFoundException for codes without an
                    // entry. Example: ECODE 0 (UNKNOWN) or 6 (UNAVAILABLE) yields "".
                    if (m_rapidErrorMsgMap.ContainsKey(status))
                        return MagRes.ResourceManager.GetString(m_rapidErrorMsgMap[status]);
                }
            }
            // Also reached for states that have no branch above, such as DISK_INFO_FAILED,
            // NOT_ENABLED or NOT_ENABLED_AND_READY.
            return "";
        }
        /// <summary>
        /// Handles the reply to GetRAPIDState. Resetting every flag first means any state not
        /// matched below, such as NOT_ENABLED, leaves the object in the "not enabled, no warning"
        /// default. The else-if order matters: ERROR with ECODE 44 is caught by the NO_DISK_FOUND
        /// branch before the general ERROR branch can see it.
        /// </summary>
        private void GetRAPIDStatusCallback(POMsg.POFeatMsg.RAPID_INFO rapidInfo)
        {
            m_rapidEnabledIndex              = UInt32.MaxValue;
            m_rapidEnabled                   = false;
            m_rapidNotAvailableSystem        = false;
            m_rapidDisplayWarning            = false;
            m_rapidStateChanged              = false;
            m_rapidSystemDescStr             = "";

            // Detaching the handler means a later reply meant for another request does not run
            // this handler again.
            PO.RAPIDCallbackDelHandler  -= GetRAPIDStatusCallback;

            if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ENABLED)
            {
                // The drive reporting enabled becomes the recorded index. The record passes an
                // empty second argument and the success state 2.
                m_rapidEnabledIndex = rapidInfo.RAPID_RES_INDEX;

                m_rapidEnabled              = true;
                uimWrapper.WriteRAPIDT3Data(rapidInfo.RAPID_RES_SN, "", (byte)eRAPID_T3_STATE.STATE_SUCCESS);
            }
            else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ENABLED_NOT_AVAILABLE_SYSTEM)
            {
                // Enabled but flagged as running on an unsupported system. The warning text comes
                // from the ECODE system-error byte (CPU, RAM, disk space or file system).
                m_rapidEnabledIndex = rapidInfo.RAPID_RES_INDEX;

                m_rapidEnabled              = true;
                m_rapidNotAvailableSystem   = true;
                m_rapidDisplayWarning       = true;
                m_rapidSystemDescStr        = GetRAPIDMessage(rapidInfo);
                uimWrapper.WriteRAPIDT3Data(rapidInfo.RAPID_RES_SN, "", (byte)eRAPID_T3_STATE.STATE_FAILURE);
            }
            else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_NOT_AVAILABLE_SYSTEM)
            {
                // Not enabled, so m_rapidEnabled stays false and the index stays UInt32.MaxValue
                // from the reset above.
                m_rapidNotAvailableSystem   = true;
                m_rapidDisplayWarning       = true;
                m_rapidSystemDescStr        = GetRAPIDMessage(rapidInfo);
                uimWrapper.WriteRAPIDT3Data(rapidInfo.RAPID_RES_SN, "", (byte)eRAPID_T3_STATE.STATE_FAILURE);
            }
            else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_NO_DISK_FOUND ||
                        (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ERROR && rapidInfo.RAPID_ECODE == (uint)eRAPID_STATUS.eRAPID_STATUS_CLEANUP_REQUIRED))
            {
                // Reports enabled without recording an index. The popup text is the state message
                // followed by the uninstall instruction. Example: for ERROR with ECODE 44 it is
                // the component-missing string, a newline, then IDS_RAPID_UNINSTALL.
                m_rapidEnabled = true;
                m_rapidDisplayWarning = true;
                m_rapidSystemDescStr = GetRAPIDMessage(rapidInfo);
                string popupMessage = m_rapidSystemDescStr + "\n" + MagRes.ResourceManager.GetString("IDS_RAPID_UNINSTALL");
                string popupTitle = MagRes.ResourceManager.GetString("IDS_RAPID_MODE");
                // Unlike RapidDisplayError, this popup is shown even when the view is not on
                // display. Dispatcher.Invoke is synchronous, so the failure record below is
                // written only after the lambda returns.
                PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {

                    new MagRes.MagPopup(PO, MagRes.MagPopup.LayoutType.OneTextOneButton)
                    {
                        PopupTitle = popupTitle,
                        PopupMessage = popupMessage,

                    }.ShowPopup();
                }));
                uimWrapper.WriteRAPIDT3Data(rapidInfo.RAPID_RES_SN, "", (byte)eRAPID_T3_STATE.STATE_FAILURE);
            }
            else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_NEED_UNINSTALL)
            {
                // Records the reported index as enabled. The message is IDS_SAT_STATUS_DIS, taken
                // from the NEED_UNINSTALL branch of GetRAPIDMessage.
                m_rapidEnabledIndex = rapidInfo.RAPID_RES_INDEX;
                m_rapidEnabled = true;
                m_rapidDisplayWarning = true;
                m_rapidSystemDescStr = GetRAPIDMessage(rapidInfo);
                uimWrapper.WriteRAPIDT3Data(rapidInfo.RAPID_RES_SN, "", (byte)eRAPID_T3_STATE.STATE_FAILURE);
            }
            else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ERROR || rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_DISK_INFO_FAILED
                || rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_DLL_LOAD_FAILED)
            {
                // Flags stay at their reset values here; only the description string is filled.
                // For DISK_INFO_FAILED, GetRAPIDMessage returns "", so the error popup is shown
                // with an empty message.
                m_rapidSystemDescStr = GetRAPIDMessage(rapidInfo);
                // RapidDisplayError performs its own dispatcher Invoke. Invoking from the UI
                // thread runs the nested lambda inline, so the two levels do not deadlock.
                PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    RapidDisplayError(m_rapidSystemDescStr);
                })); 

                // Codes 4 and 5 (installed or uninstalled, reboot pending) show the message but
                // write no failure record. All other ERROR, DISK_INFO_FAILED and DLL_LOAD_FAILED
                // replies write state 4.
                eRAPID_STATUS status = (eRAPID_STATUS)(rapidInfo.RAPID_ECODE);
                if (status != eRAPID_STATUS.eRAPID_STATUS_INSTALLED_NOT_REBOOTED
                        && status != eRAPID_STATUS.eRAPID_STATUS_UNINSTALLED_NOT_REBOOTED)
                {
                    uimWrapper.WriteRAPIDT3Data(rapidInfo.RAPID_RES_SN, "", (byte)eRAPID_T3_STATE.STATE_FAILURE);
                }
            }
        }
        /// <summary>
        /// Starts enabling or disabling. A blocking-operation notice with a splash string is raised
        /// before the command is sent. For enable, context.SelectedDrive must be non-null, and its
        /// Index is cast to byte, which keeps only the low eight bits. The disable command carries
        /// no disk index.
        /// </summary>
        public void ChangeRAPIDState(bool enable)
        {
            if (enable)
            {
                MagLogger.LOG_INF("RAPID", "RAPID enable started.");

                this.uimWrapper.NotifyBlockingOperationStarted(PO.FeatureID, true, MagRes.ResourceManager.GetString("IDS_SAT_ENABLE_SPLASH"));

                POMsg.POPresMsg POPresCmd   = new POMsg.POPresMsg();
                POPresCmd.PO_CMD_TYPE       = POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_RAPID_ENABLE;
                POPresCmd.PO_DISK_INDEX     = (byte)this.context.SelectedDrive.Index;

                string jsonPOPresCmd = JsonConvert.SerializeObject(POPresCmd, Formatting.Indented);
                // Each call adds one more handler, so two enable requests in a row leave two
                // subscriptions until replies remove them.
                PO.RAPIDCallbackDelHandler  += SetRAPIDEnableCallback;
                this.uimWrapper.PushMessageP2F(POMsg.POCommon.GetGUID(), jsonPOPresCmd);
            }
            else
            {
                MagLogger.LOG_INF("RAPID", "RAPID disable started.");

                this.uimWrapper.NotifyBlockingOperationStarted(PO.FeatureID, true, MagRes.ResourceManager.GetString("IDS_SAT_DISABLE_SPLASH"));

                POMsg.POPresMsg POPresCmd   = new POMsg.POPresMsg();
                POPresCmd.PO_CMD_TYPE       = POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_RAPID_DISABLE;

                string jsonPOPresCmd = JsonConvert.SerializeObject(POPresCmd, Formatting.Indented);
                PO.RAPIDCallbackDelHandler  += SetRAPIDDisableCallback;
                this.uimWrapper.PushMessageP2F(POMsg.POCommon.GetGUID(), jsonPOPresCmd);
            }
        }
        /// <summary>
        /// Handles the enable reply. Feature usage is recorded before the result is checked, so it
        /// is counted whatever the outcome. States other than the four handled below change nothing
        /// else.
        /// </summary>
        private void SetRAPIDEnableCallback(POMsg.POFeatMsg.RAPID_INFO rapidInfo)
        {
            MagRes.MagUserControlBase.SetFeatureUsage(MagRes.eFeatureUsage.RapidModeOn);
            PO.RAPIDCallbackDelHandler -= SetRAPIDEnableCallback;

            if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ENABLED)
            {
                m_rapidEnabledIndex = rapidInfo.RAPID_RES_INDEX;
                m_rapidEnabled = true;
                PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // The recorded drive is marked Enabled, and every other Supported drive
                    // becomes NotAvailable; unsupported drives are left as they are. Example: with
                    // Supported drives 0, 1 and 2 and index 1, drive 1 becomes Enabled and drives
                    // 0 and 2 become NotAvailable.
                    foreach (PerformanceOptimizationInfo info in context.POInfoList)
                    {
                        if (info.Index == m_rapidEnabledIndex)
                        {
                            info.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.Enabled;
                        }
                        else if (info.RAPIDSupport == PerformanceOptimizationInfo.eRAPIDSupport.Supported)
                        {
                            info.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.NotAvailable;
                        }
                    }
                    // Runs inside the UI lambda because it writes tbRAPID.IsEnabled and opens a
                    // popup.
                    RapidStateChanged(true);
                }));
                uimWrapper.WriteRAPIDT3Data(rapidInfo.RAPID_RES_SN, "", (byte)eRAPID_T3_STATE.ENABLE_SUCCESS);
            }
            else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ENABLE_FAILED_NEED_UNINSTALL)
            {
                // Treated as enabled for the drive list. The warning text is the reply's
                // RAPID_RES_DESC as sent, not a resource lookup. No restart popup appears and
                // m_rapidStateChanged is not set.
                m_rapidEnabledIndex = rapidInfo.RAPID_RES_INDEX;
                m_rapidEnabled = true;
                m_rapidDisplayWarning = true;
                m_rapidSystemDescStr = rapidInfo.RAPID_RES_DESC;
                PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    foreach (PerformanceOptimizationInfo info in context.POInfoList)
                    {
                        if (info.Index == m_rapidEnabledIndex)
                        {
                            info.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.Enabled;
                        }
                        else if (info.RAPIDSupport == PerformanceOptimizationInfo.eRAPIDSupport.Supported)
                        {
                            info.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.NotAvailable;
                        }
                    }
                }));

                uimWrapper.WriteRAPIDT3Data(rapidInfo.RAPID_RES_SN, "", (byte)eRAPID_T3_STATE.ENABLE_FAILURE);
            }
            else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ENABLE_FAILED)
            {
                // Enable failed, so every Supported drive is returned to Disabled. The message
                // uses the ENABLE_FAILED rules: ECODE 11 gives the fatal-enable string, anything
                // else the install-failure string.
                PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    foreach (PerformanceOptimizationInfo info in context.POInfoList)
                    {
                        if (info.RAPIDSupport == PerformanceOptimizationInfo.eRAPIDSupport.Supported)
                        {
                            info.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.Disabled;
                        }
                    }
                    RapidDisplayError( GetRAPIDMessage(rapidInfo));
                }));
                uimWrapper.WriteRAPIDT3Data(rapidInfo.RAPID_RES_SN, "", (byte)eRAPID_T3_STATE.ENABLE_FAILURE);
            }
            else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ERROR)
            {
                // Same reset as ENABLE_FAILED, but the message comes from the m_rapidErrorMsgMap
                // lookup and is "" for codes without an entry.
                PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    foreach (PerformanceOptimizationInfo info in context.POInfoList)
                    {
                        if (info.RAPIDSupport == PerformanceOptimizationInfo.eRAPIDSupport.Supported)
                        {
                            info.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.Disabled;
                        }
                    }
                    RapidDisplayError(GetRAPIDMessage(rapidInfo));
                }));
                uimWrapper.WriteRAPIDT3Data(rapidInfo.RAPID_RES_SN, "", (byte)eRAPID_T3_STATE.ENABLE_FAILURE);
            }
        }
        /// <summary>
        /// Must run on the UI thread. It marks that a change happened, sets the tbRAPID control's
        /// IsEnabled to the argument, and shows a warning timer popup with the enable or disable
        /// restart text and the value 20.
        /// </summary>
        private void RapidStateChanged(bool enabled)
        {
            m_rapidStateChanged = true;
            PO.tbRAPID.IsEnabled = enabled;
            string warningMsg;
            if (enabled)
            {
                warningMsg = MagRes.ResourceManager.GetString("IDS_RAPID_COMPLETE_ENABLE_AFTER_RESTART");
            }
            else
            {
                warningMsg = MagRes.ResourceManager.GetString("IDS_RAPID_COMPLETE_DISABLE_AFTER_RESTART");
            }
            new MagPopupTimer(PO, MagPopupTimer.eType.Warning).ShowPopup(20, warningMsg);

        }
        /// <summary>
        /// Shows the popup only while PO reports its view on display. Otherwise it stores the title
        /// and message in PO's pending fields with m_bRAPIDDisableRAPID false, so a second call
        /// before they are consumed overwrites the first message.
        /// </summary>
        private void RapidDisplayError(string warningmsg)
        {
            string popupTitle = MagRes.ResourceManager.GetString("IDS_RAPID_MODE");
            PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (PO.IsViewOnDisplay())
                {
                    MagPopup popup = new MagPopup(PO, MagPopup.LayoutType.OneTextOneButton)
                    {
                        PopupTitle = popupTitle,
                        PopupMessage = warningmsg,
                    };

                    popup.ShowPopup();
                }
                else
                {
                    PO.m_bRAPIDPopupPending = true;
                    PO.m_bRAPIDDisableRAPID = false;
                    PO.m_RAPIDPopupTitle = popupTitle;
                    PO.m_RAPIDPopupMessage = warningmsg;
                }
            }));
        }
        /// <summary>
        /// Handles the disable reply. Only NOT_ENABLED and ERROR are acted on, and no record is
        /// written through WriteRAPIDT3Data on either path.
        /// </summary>
        private void SetRAPIDDisableCallback(POMsg.POFeatMsg.RAPID_INFO rapidInfo)
        {
            MagRes.MagUserControlBase.SetFeatureUsage(MagRes.eFeatureUsage.RapidModeOff);
            PO.RAPIDCallbackDelHandler -= SetRAPIDDisableCallback;

            if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_NOT_ENABLED)
            {
                // Disable succeeded. The index returns to its "none" sentinel, and every Supported
                // drive shows Disabled before the restart popup.
                m_rapidEnabledIndex         = UInt32.MaxValue;
                m_rapidEnabled              = false;
                PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                 {
                     foreach (PerformanceOptimizationInfo info in context.POInfoList)
                     {
                         if (info.RAPIDSupport == PerformanceOptimizationInfo.eRAPIDSupport.Supported)
                         {
                             info.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.Disabled;
                         }
                     }
                     RapidStateChanged(false);
                 }));

            }
            else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ERROR)
            {
                PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // Disable failed, so the selected drive is put back to Enabled; the other
                    // drives keep whatever status they had.
                    context.SelectedDrive.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.Enabled;
                    RapidDisplayError(GetRAPIDMessage(rapidInfo));
                }));
            }
        }
        /// <summary>
        /// Requests disabling as part of an update. Unlike ChangeRAPIDState, it raises no
        /// blocking-operation notice.
        /// </summary>
        public void RAPIDUpdateDisable()
        {
            MagLogger.LOG_INF("RAPID", "RAPID update disable started.");

            POMsg.POPresMsg  POPresCmd = new POMsg.POPresMsg();
            POPresCmd.PO_CMD_TYPE      = POPresMsg.ePOP2FCmd_Type.ePOP2FCmd_RAPID_UPDATE_DISABLE;

            string jsonPOPresCmd = JsonConvert.SerializeObject(POPresCmd, Formatting.Indented);
            PO.RAPIDCallbackDelHandler  += SetRAPIDUpdateDisableCallback;
            this.uimWrapper.PushMessageP2F(POMsg.POCommon.GetGUID(), jsonPOPresCmd);
        }

        /// <summary>
        /// Handles the update-disable reply. In the two success states UpdateRapid is called with a
        /// last argument of true, and in ERROR with false. A false return shows the update-failed
        /// popup, but the state reset and the UPDATE_COMPLETE record that follow still run.
        /// </summary>
        private void SetRAPIDUpdateDisableCallback(POMsg.POFeatMsg.RAPID_INFO rapidInfo)
        {
            PO.RAPIDCallbackDelHandler -= SetRAPIDUpdateDisableCallback;

            if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_NOT_ENABLED_AND_READY)
            {
                PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if ( !uimWrapper.UpdateRapid(context.SelectedDrive.SerialNumber, "RAPID", false, true))
                    {
                        RapidUpdateFailed();
                    }
                    m_rapidEnabledIndex = UInt32.MaxValue;
                    m_rapidEnabled = false;
                    foreach (PerformanceOptimizationInfo info in context.POInfoList)
                    {
                        if (info.RAPIDSupport == PerformanceOptimizationInfo.eRAPIDSupport.Supported)
                        {
                            info.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.Disabled;
                        }
                        // GetRAPIDMessage has no branch for NOT_ENABLED_AND_READY, so every
                        // drive's m_warningMsg is set to "" here.
                        info.m_warningMsg = GetRAPIDMessage(rapidInfo);
                    }

                    // Sets the flag and control directly instead of calling RapidStateChanged,
                    // because this path shows the generic restart string rather than the enable or
                    // disable one.
                    m_rapidStateChanged = true;
                    PO.tbRAPID.IsEnabled = false;
                    // This nested Invoke is issued from the UI thread, so it runs inline before
                    // the record below is written.
                    PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        string warningMsg = MagRes.ResourceManager.GetString("IDS_RAPID_COMPLETE_AFTER_RESTART");
                        new MagPopupTimer(PO, MagPopupTimer.eType.Warning).ShowPopup(20, warningMsg);
                    }));
                    // The record uses the selected drive's serial number and RapidUpdateVer with
                    // state 0. Other paths pass RAPID_RES_SN and "".
                    this.uimWrapper.WriteRAPIDT3Data(context.SelectedDrive.SerialNumber, context.SelectedDrive.RapidUpdateVer, (byte)eRAPID_T3_STATE.UPDATE_COMPLETE);
                }));
            }
            else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_NOT_ENABLED)
            {
                // Same reset as the branch above, except each drive's warning is the reply's
                // RAPID_RES_DESC. m_rapidStateChanged and tbRAPID are left unchanged.
                PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (!uimWrapper.UpdateRapid(context.SelectedDrive.SerialNumber, "RAPID", false, true))
                    {
                        RapidUpdateFailed();
                    }
                    m_rapidEnabledIndex = UInt32.MaxValue;
                    m_rapidEnabled = false;
                    foreach (PerformanceOptimizationInfo info in context.POInfoList)
                    {
                        if (info.RAPIDSupport == PerformanceOptimizationInfo.eRAPIDSupport.Supported)
                        {
                            info.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.Disabled;
                        }
                        info.m_warningMsg = rapidInfo.RAPID_RES_DESC;
                    }

                    string warningMsg = MagRes.ResourceManager.GetString("IDS_RAPID_COMPLETE_AFTER_RESTART");
                    new MagPopupTimer(PO, MagPopupTimer.eType.Warning).ShowPopup(20, warningMsg);

                    this.uimWrapper.WriteRAPIDT3Data(context.SelectedDrive.SerialNumber, context.SelectedDrive.RapidUpdateVer, (byte)eRAPID_T3_STATE.UPDATE_COMPLETE);

                }));
            }
            else if (rapidInfo.RAPID_RES_VAL == POMsg.POFeatMsg.eRAPIDState.eRAPIDState_ERROR)
            {
                // Update-disable failed, so the selected drive stays Enabled. The same mapped
                // message is stored on that drive and shown in the error popup.
                PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (!uimWrapper.UpdateRapid(context.SelectedDrive.SerialNumber, "RAPID", false, false))
                    {
                        RapidUpdateFailed();
                    }
                    context.SelectedDrive.RAPIDStatus = PerformanceOptimizationInfo.eRAPIDStatus.Enabled;
                    context.SelectedDrive.m_warningMsg = GetRAPIDMessage(rapidInfo);
                    RapidDisplayError(GetRAPIDMessage(rapidInfo));
                }));
            }
        }

        /// <summary>
        /// Public and also called from inside the handlers' UI lambdas, where its own Invoke runs
        /// inline. It sets RapidUpdateAvailable back to true when a selected drive exists, then
        /// shows a fixed title and message whatever the cause.
        /// </summary>
        public void RapidUpdateFailed()
        {
            PO.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (context != null && context.SelectedDrive != null)
                {
                    context.SelectedDrive.RapidUpdateAvailable = true;
                }

                string popupTitle = MagRes.ResourceManager.GetString("IDS_RAPID_MODE_UPDATE");
                string popupMsg = MagRes.ResourceManager.GetString("IDS_NO_INTERNET_SCENARIO");

                MagPopup popup = new MagPopup(PO, MagPopup.LayoutType.OneTextOneButton)
                {
                    PopupTitle = popupTitle,
                    PopupMessage = popupMsg,

                };

                popup.ShowPopup();

            }));
        }
        /// <summary>
        /// Static table of eRAPID_STATUS codes to resource keys, shared by all instances. UNKNOWN
        /// and UNAVAILABLE have no entry, so lookups other than the FATAL_ERROR_ENABLE one must
        /// check ContainsKey first. Several codes share a key: 18, 19 and 21 all map to the
        /// drive-removed string, and 41 and 42 both map to the enable-retry string.
        /// </summary>
        static Dictionary<eRAPID_STATUS, string> m_rapidErrorMsgMap = new Dictionary<eRAPID_STATUS, string>()
        {
            {eRAPID_STATUS.eRAPID_STATUS_ENABLED,      "IDS_SAT_STATUS_EN" },
            {eRAPID_STATUS.eRAPID_STATUS_NOT_YET_ENABLED,  "IDS_SAT_STATUS_NOT_YET_EN" },
            {eRAPID_STATUS.eRAPID_STATUS_INSTALLED_NOT_REBOOTED,  "IDS_SAT_STATUS_EDONE_PR" },
            {eRAPID_STATUS.eRAPID_STATUS_UNINSTALLED_NOT_REBOOTED,    "IDS_SAT_STATUS_UDONE_PR" },
            {eRAPID_STATUS.eRAPID_STATUS_INSTALLED_AND_DISABLED,  "IDS_SAT_STATUS_DIS" },
            {eRAPID_STATUS.eRAPID_INSTALLATION_FAILURE,  "IDS_SAT_INSTALL_FAILURE" },
            {eRAPID_STATUS.eRAPID_UNINSTALLATION_SUCCESS,  "IDS_SAT_UNINSTALL_SUCCESS" },
            {eRAPID_STATUS.eRAPID_UNINSTALLATION_FAILURE,  "IDS_SAT_UNINSTALL_FAILURE" },
            {eRAPID_STATUS.eRAPID_INSTALLATION_FAILURE_ANOTHER_MSI_OPERATION_IN_PROGRESS,   "IDS_RAPID_RETRY_OPERATION"},
            {eRAPID_STATUS.eRAPID_CPU_INCOMPATIBLE,                         "IDS_RAPID_CPU_INCOMPATIBLE" },
            {eRAPID_STATUS.eRAPID_RAM_INCOMPATIBLE,                         "IDS_RAPID_RAM_INCOMPATIBLE"},
            {eRAPID_STATUS.eRAPID_FREESPACE_INCOMPATIBLE,           "IDS_RAPID_FREE_SPACE_INCOMPATIBLE"},
            {eRAPID_STATUS.eRAPID_FILESYSTEM_INCOMPATIBLE,          "IDS_RAPID_FS_INCOMPATIBLE" },
            {eRAPID_STATUS.eRAPID_STATUS_FATAL_ERROR_ENABLE,         "IDS_RAPID_STATUS_FATAL_ERR_ENABLE"},
            {eRAPID_STATUS.eRAPID_STATUS_FATAL_ERROR_DISABLE,       "IDS_RAPID_STATUS_FATAL_ERR_DISABLE"},
            {eRAPID_STATUS.eRAPID_STATUS_DISABLED_DUE_TO_LOW_MEMORY,           "IDS_RAPID_INSTALLED_AND_DISABLED_DUE_TO_LOW_MEMORY"},
            {eRAPID_STATUS.eRAPID_STATUS_DISABLED_TARGET_DRIVE_WAS_REMOVED,       "IDS_RAPID_DISABLED_TARGET_DRIVE_WAS_REMOVED" },
            {eRAPID_STATUS.eRAPID_STATUS_DISABLED_TEMPORARY_PERMANENT_FAILURES,    "IDS_RAPID_DISABLED_TARGET_DRIVE_WAS_REMOVED" },
            {eRAPID_STATUS.eRAPID_STATUS_DISABLED_TARGET_DRIVE_NOT_FOUND,         "IDS_RAPID_DISABLED_TARGET_DRIVE_NOT_FOUND"},
            {eRAPID_STATUS.eRAPID_STATUS_DISABLED_TEMPORARY_SUSPENSION,           "IDS_RAPID_DISABLED_TARGET_DRIVE_WAS_REMOVED" },
            {eRAPID_STATUS.eRAPID_STATUS_ENABLE_IN_PROGRESS,            "IDS_SAT_ENABLE_SPLASH" },
            {eRAPID_STATUS.eRAPID_STATUS_DISABLE_IN_PROGRESS, "IDS_SAT_DISABLE_SPLASH" },
            {eRAPID_STATUS.eRAPID_STATUS_SFMODE_ERROR, "IDS_SAT_SFMODE_ERROR" },
             {eRAPID_STATUS.eRAPID_STATUS_OPERATION_CANCEL_ERROR, "IDS_SAT_OPERATION_CANCEL_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_OPERATION_SUSPENDED_ERROR, "IDS_SAT_OPERATION_SUSPENDED_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_DAMAGED_SYSFILE_ERROR, "IDS_SAT_DAMAGED_SYSFILE_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_SERVICEPACK_ISSUE_ERROR, "IDS_SAT_SERVICEPACK_ISSUE_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_SSD_REMOVED_ERROR, "IDS_SAT_SSD_REMOVED_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_RAPIDMODE_PKGISSUE_ERROR, "IDS_SAT_RAPIDMODE_PKGISSUE_ERROR" },
            { eRAPID_STATUS.eRAPID_STATUS_SYSTEMPOLICY_ISSUE_ERROR, "IDS_SAT_SYSTEMPOLICY_ISSUE_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_FILE_CORRUPTION_ISSUE_ERROR, "IDS_SAT_FILE_CORRUPTION_ISSUE_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_TEMP_FOLDER_ISSUE_ERROR, "IDS_SAT_TEMP_FOLDER_ISSUE_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_PREVIOUS_VERSION_ENABLE_ERROR, "IDS_SAT_PREVIOUS_VERSION_ENABLE_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_PREVIOUS_VERSION_DISABLE_ERROR, "IDS_SAT_PREVIOUS_VERSION_DISABLE_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_REMOTE_DESKTOP_ERROR, "IDS_SAT_REMOTE_DESKTOP_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_SAFE_MODE_ERROR, "IDS_SAT_SAFE_MODE_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_ALREADY_DISABLED_ERROR, "IDS_SAT_ALREADY_DISABLED_ERROR" },
            {eRAPID_STATUS.eRAPID_STATUS_WINDOWS_INSTALLER_ERROR, "IDS_SAT_WINDOWS_INSTALLER_ERROR" },
            { eRAPID_STATUS.eRAPID_STATUS_RESTOREPOINT_FAILURE_USERINPUT_NO, "IDS_SAT_RP_CREATE_FAILURE_USERINPUT_NO" },
            {eRAPID_STATUS.eRAPID_STATUS_ENABLE_FAIL_TRY_AGAIN, "IDS_RAPID_ENABLE_FAIL_TRY_AGAIN" },
            {eRAPID_STATUS.eRAPID_STATUS_ENABLE_FAIL_CONTACT_AS_CENTER, "IDS_RAPID_ENABLE_FAIL_TRY_AGAIN" },
            {eRAPID_STATUS.eRAPID_STATUS_DISABLE_FAIL_CONTACT_AS_CENTER, "IDS_RAPID_DISABLE_FAIL_TRY_AGAIN" },
            {eRAPID_STATUS.eRAPID_STATUS_CLEANUP_REQUIRED, "IDS_RAPID_COMPONENT_MISSING_DISABLE_AND_RE_ENABLE" },
            {eRAPID_STATUS.eRAPID_STATUS_REBOOT_REQUIRE_AFTER_CLEANUP, "IDS_RAPID_REBOOT_REQUIRE_AFTER_CLEANUP" },
            {eRAPID_STATUS.eRAPID_STATUS_REBOOT_REQUIRE_BEFORE_ENABLE_RESTORE_POINT, "IDS_RAPID_REBOOT_REQUIRE_AFTER_RESTORE_POINT_SET" },
        };
        /// <summary>
        /// Values are implicit and count up from 0 in declaration order, and RAPID_ECODE is cast
        /// straight to this type. Inserting or reordering a member therefore shifts every later
        /// code. Example: CLEANUP_REQUIRED is 44 and FATAL_ERROR_ENABLE is 11.
        /// </summary>
        public enum eRAPID_STATUS : uint
        {
            eRAPID_STATUS_UNKNOWN,
            eRAPID_STATUS_ENABLED,
            eRAPID_STATUS_NOT_YET_ENABLED,
            eRAPID_STATUS_INSTALLED_AND_DISABLED,
            eRAPID_STATUS_INSTALLED_NOT_REBOOTED,
            eRAPID_STATUS_UNINSTALLED_NOT_REBOOTED,
            eRAPID_STATUS_UNAVAILABLE,
            eRAPID_INSTALLATION_FAILURE,
            eRAPID_UNINSTALLATION_SUCCESS,
            eRAPID_UNINSTALLATION_FAILURE,
            eRAPID_INSTALLATION_FAILURE_ANOTHER_MSI_OPERATION_IN_PROGRESS,
            eRAPID_STATUS_FATAL_ERROR_ENABLE,
            eRAPID_STATUS_FATAL_ERROR_DISABLE,
            eRAPID_CPU_INCOMPATIBLE,
            eRAPID_RAM_INCOMPATIBLE,
            eRAPID_FREESPACE_INCOMPATIBLE,
            eRAPID_FILESYSTEM_INCOMPATIBLE,
            eRAPID_STATUS_DISABLED_DUE_TO_LOW_MEMORY,
            eRAPID_STATUS_DISABLED_TARGET_DRIVE_WAS_REMOVED,
            eRAPID_STATUS_DISABLED_TEMPORARY_PERMANENT_FAILURES,
            eRAPID_STATUS_DISABLED_TARGET_DRIVE_NOT_FOUND,
            eRAPID_STATUS_DISABLED_TEMPORARY_SUSPENSION,
            eRAPID_STATUS_ENABLE_IN_PROGRESS,
            eRAPID_STATUS_DISABLE_IN_PROGRESS,
            eRAPID_STATUS_SFMODE_ERROR,
            eRAPID_STATUS_OPERATION_CANCEL_ERROR,
            eRAPID_STATUS_OPERATION_SUSPENDED_ERROR,
            eRAPID_STATUS_DAMAGED_SYSFILE_ERROR,
            eRAPID_STATUS_SERVICEPACK_ISSUE_ERROR,
            eRAPID_STATUS_SSD_REMOVED_ERROR,
            eRAPID_STATUS_RAPIDMODE_PKGISSUE_ERROR,
            eRAPID_STATUS_SYSTEMPOLICY_ISSUE_ERROR,
            eRAPID_STATUS_FILE_CORRUPTION_ISSUE_ERROR,
            eRAPID_STATUS_TEMP_FOLDER_ISSUE_ERROR,
            eRAPID_STATUS_PREVIOUS_VERSION_ENABLE_ERROR,
            eRAPID_STATUS_PREVIOUS_VERSION_DISABLE_ERROR,
            eRAPID_STATUS_REMOTE_DESKTOP_ERROR,
            eRAPID_STATUS_SAFE_MODE_ERROR,
            eRAPID_STATUS_ALREADY_DISABLED_ERROR,
            eRAPID_STATUS_WINDOWS_INSTALLER_ERROR,
            eRAPID_STATUS_RESTOREPOINT_FAILURE_USERINPUT_NO,
            eRAPID_STATUS_ENABLE_FAIL_TRY_AGAIN,
            eRAPID_STATUS_ENABLE_FAIL_CONTACT_AS_CENTER,
            eRAPID_STATUS_DISABLE_FAIL_CONTACT_AS_CENTER,
            eRAPID_STATUS_CLEANUP_REQUIRED,
            eRAPID_STATUS_REBOOT_REQUIRE_AFTER_CLEANUP,
            eRAPID_STATUS_REBOOT_REQUIRE_BEFORE_ENABLE_RESTORE_POINT,
        };
        /// <summary>
        /// Explicit byte values compared against RAPID_ECODE for the not-available-system states in
        /// GetRAPIDMessage; Success (0) has no message.
        /// </summary>
        enum eRAPIDSystemErrorType : byte
        {
            eRAPIDSystemErrorType_Success = 0,
            eRAPIDSystemErrorType_CPU_Error = 1,
            eRAPIDSystemErrorType_RAM_Error = 2,
            eRAPIDSystemErrorType_DISK_Space_Error = 3,
            eRAPIDSystemErrorType_FileSystem_Error = 4,
        };
        /// <summary>
        /// Cast to byte and passed as the last argument of WriteRAPIDT3Data. Status queries use 2
        /// or 4, enable replies 1 or 3, and update-disable completion 0.
        /// </summary>
        enum eRAPID_T3_STATE : byte
        {
            UPDATE_COMPLETE = 0,
            ENABLE_SUCCESS = 1,
            STATE_SUCCESS = 2,
            ENABLE_FAILURE = 3,
            STATE_FAILURE = 4
        };
    }
}
