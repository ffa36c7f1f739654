/*
 * The rest of UIMPW: the callbacks its constructor registers with the engine, and the calls the
 * pages and the start make into the engine. Every delegate handed to the engine is kept in
 * m_nativeCallbacks, so the collector never frees a function pointer the engine still holds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace CLI
{
    /// <summary>
    /// The return value is also marshaled as one byte, so the engine receives the managed bool's
    /// answer directly.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate bool PrepareExitEventDelegate();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DisplayInitFailErrorEventDelegate();

    public partial class UIMPW
    {
        /// <summary>
        /// Register adds one entry per call, so registering the same type twice keeps both
        /// delegates alive.
        /// </summary>
        private List<Delegate> m_nativeCallbacks = new List<Delegate>();
        /// <summary>
        /// One delegate serves every guid. Each RegisterMessageCallback call passes the same
        /// function pointer, and F2PMessageCallback picks the view callback by guid. This field,
        /// not m_nativeCallbacks, keeps it alive.
        /// </summary>
        private F2PMessageEventDelegate m_f2pCallback;

        /// <summary>
        /// The delegate is stored before its pointer is taken and passed on, so it is already
        /// rooted when the engine can first call it.
        /// </summary>
        private unsafe void Register(eUIM_CALLBACK type, Delegate callback)
        {
            m_nativeCallbacks.Add(callback);
            m_uim->RegisterCallback(type, Marshal.GetFunctionPointerForDelegate(callback));
        }

        private unsafe void RegisterNoticeUIMCallbackFunc()
        {
            // NotifyAllView gets the notice enum and a raw pointer to its message text.
            Register(eUIM_CALLBACK.eUIM_CALLBACK_NOTICE, new UIMNoticeEventDelegate(NotifyAllView));
        }

        private void RegisterNotiBlockStartCbFunc()
        {
            // The engine's uint argument is passed straight to
            // FromUIM_NotifyBlockingOperationStarted.
            Register(eUIM_CALLBACK.eUIM_CALLBACK_BLOCK_START, new UIMNotiBlockStartEventDelegate(FromUIM_NotifyBlockingOperationStarted));
        }

        private void RegisterNotiBlockCompleteCbFunc()
        {
            Register(eUIM_CALLBACK.eUIM_CALLBACK_BLOCK_COMPLETE, new UIMNotiBlockCompleteEventDelegate(FromUIM_NotifyBlockingOperationCompleted));
        }

        /// <summary>
        /// The native balloon and network callbacks carry no value, so the events are raised with
        /// the first member of their enums.
        /// </summary>
        private void RegisterBalloonCallbackFunc()
        {
            Register(eUIM_CALLBACK.eUIM_CALLBACK_BALLOON, new UpdateBalloonEventDelegate(() =>
                UpdateBalloonAlarmEvent?.Invoke(eUIMW_BALLOON_ALARM_TYPE.eUIMW_BALLOON_ALARM_TYPE_BALLOON_HIDE)));
        }

        private void RegisterNetworkStateCbFunc()
        {
            Register(eUIM_CALLBACK.eUIM_CALLBACK_NETWORK_STATE, new NotifyNetworkStateEventDelegate(() =>
                NotifyNetworkStateEvent?.Invoke(eUIMW_NETWORK_STATE.NORMAL)));
        }

        private void RegisterPrepareExitCallbackFunc()
        {
            // The bool that PrepareExit returns goes back to the engine as its answer.
            Register(eUIM_CALLBACK.eUIM_CALLBACK_PREPARE_EXIT, new PrepareExitEventDelegate(PrepareExit));
        }

        private void RegisterMagicianUpdateCbFunc()
        {
            // The engine's one-byte flag reaches MagicianUpdateCompleted as a bool.
            Register(eUIM_CALLBACK.eUIM_CALLBACK_MAGICIAN_UPDATE, new MagicianUpdateEventDelegate(MagicianUpdateCompleted));
        }

        private void RegisterFeatureUpdateCbFunc()
        {
            Register(eUIM_CALLBACK.eUIM_CALLBACK_FEATURE_UPDATE, new FeatureUpdateEventDelegate(FeatureUpdateCompleted));
        }

        private void RegisterFirmwareUpdateCbFunc()
        {
            Register(eUIM_CALLBACK.eUIM_CALLBACK_FIRMWARE_UPDATE, new FirmwareUpdateEventDelegate(FirmwareUpdateCompleted));
        }

        private void RegisterGetFeatureUsageCbFunc()
        {
            Register(eUIM_CALLBACK.eUIM_CALLBACK_FEATURE_USAGE, new GetFeatureUsageEventDelegate(GetFeatureUsageCompleted));
        }

        private void RegisterDisplayInitFailErrorCbFunc()
        {
            Register(eUIM_CALLBACK.eUIM_CALLBACK_INIT_FAIL, new DisplayInitFailErrorEventDelegate(DisplayInitFailError));
        }

        /// <summary>
        /// Routes the engine's replies under guid to cb through F2PMessageCallback.
        /// </summary>
        public unsafe void RegisterMessageCallbackFunc(string guid, W2AMessageCallbackDelegate cb)
        {
            lock (m_msgLock)
            {
                // The indexer replaces a callback already stored under the same guid instead of
                // throwing, as Add would.
                m_dicViewMessageCallback[guid] = cb;
                // The delegate is created inside the lock, so concurrent callers share one
                // instance rather than racing to make two.
                if (m_f2pCallback == null)
                {
                    m_f2pCallback = new F2PMessageEventDelegate(F2PMessageCallback);
                }
            }
            // This call runs outside the lock. The dictionary entry is already in place by then,
            // so a reply that arrives right after registration finds its callback.
            m_uim->RegisterMessageCallback(guid, Marshal.GetFunctionPointerForDelegate(m_f2pCallback));
        }

        public unsafe void PushMessageP2F(string guid, string json)
        {
            // Passes the guid and JSON to the engine unchanged, and replies come back through the
            // callback registered for that guid.
            m_uim->PushMessageP2F(guid, json);
        }

        public unsafe void NotifyBlockingOperationStarted(uint featId, bool blockUi, string message)
        {
            m_uim->NotifyBlockingOperationStarted(featId, blockUi, message);
        }

        public unsafe void NotifyBlockingOperationCompleted(uint featId, bool silent, string message = "", eBlockingCompletionType type = eBlockingCompletionType.eBlockingCompletionType_Unknown)
        {
            // The completion type travels as its uint value. Callers that omit the optional
            // arguments send Unknown with an empty message.
            m_uim->NotifyBlockingOperationCompleted(featId, silent, message, (uint)type);
        }

        public unsafe void SMARTComplete()
        {
            m_uim->SMARTComplete();
        }

        public unsafe void WriteRAPIDT3Data(string serial, string version, byte state)
        {
            m_uim->WriteRAPIDT3Data(serial, version, state);
        }

        public unsafe bool UpdateRapid(string serial, string featureName, bool enable, bool reboot)
        {
            return m_uim->UpdateRapid(serial, featureName, enable, reboot);
        }

        /// <summary>
        /// The engine's drives and features; the engine sends its system notices before it
        /// returns them.
        /// </summary>
        public unsafe UIMPW_DeviceAndFeatInfo GetDeviceAndFeatInfo()
        {
            // The engine returns JSON text, which Json.NET maps onto UIMPW_DeviceAndFeatInfo by
            // property name.
            return JsonConvert.DeserializeObject<UIMPW_DeviceAndFeatInfo>(m_uim->GetDeviceAndFeatInfo());
        }
    }
}
