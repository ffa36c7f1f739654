/*
 * A single process-wide instance holds a native UI manager handle and relays calls from the native
 * side to managed subscribers through events. The private constructor creates the native manager,
 * runs the Register calls in a fixed order, then builds the per-GUID view message dictionary and
 * its lock. Each relay method copies its event to a local, checks it for null and invokes it with
 * raw numbers cast to managed enums or ANSI pointers turned into strings. F2PMessageCallback
 * instead finds a handler by GUID in the shared dictionary under the lock and calls it outside the
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace CLI
{   
    public partial class UIMPW
    {
        public event UIM_NotiBlockStartCallbackDelegate UIM_NotiBlockStartCallbackEvent;

        /// <summary>
        /// Returns the instance built once per AppDomain by the static field initializer, so every
        /// caller shares one native manager and one handler dictionary.
        /// </summary>
        public unsafe static UIMPW Instance
        {
            get { return m_instance; }
        }

        private static UIMPW m_instance = new UIMPW();

        /// <summary>
        /// Always throws; being private, it blocks making a second instance through copying.
        /// </summary>
        private UIMPW(UIMPW other)
        {
            throw new InvalidOperationException("singleton cannot be copy-constructed");
        }

        private unsafe UIMPW()
        {
            // m_uim keeps the native pointer returned here for the lifetime of the singleton.
            m_uim = Module1.CreateNew_UI_Manager();
            RegisterNoticeUIMCallbackFunc();
            RegisterNotiBlockStartCbFunc();
            RegisterNotiBlockCompleteCbFunc();
            RegisterBalloonCallbackFunc();
            RegisterPrepareExitCallbackFunc();
            RegisterMagicianUpdateCbFunc();
            RegisterFeatureUpdateCbFunc();
            RegisterFirmwareUpdateCbFunc();
            RegisterNetworkStateCbFunc();
            RegisterGetFeatureUsageCbFunc();
            RegisterDisplayInitFailErrorCbFunc();
            m_dicViewMessageCallback = new Dictionary<string, W2AMessageCallbackDelegate>();
            m_msgLock = new object();

            return;
        }
        /// <summary>
        /// Casts the raw id without range checks, so featID 5 arrives as (eBUILT_IN_FEAT_ID)5, a
        /// value past ADD_FEAT_BASE_INDEX with no named member; silent is always true and the
        /// message always empty.
        /// </summary>
        public void FromUIM_NotifyBlockingOperationStarted(UInt32 featID)
        {
            // Reading the event into a local first means a subscriber that unsubscribes on another
            // thread between the null check and the call cannot cause a NullReferenceException.
            UIM_NotiBlockStartCallbackDelegate startCallback = this.UIM_NotiBlockStartCallbackEvent;
            if (startCallback != null)
            {
                startCallback((eBUILT_IN_FEAT_ID)featID, true, "");
            }
        }

        public event UIM_NotiBlockCompCallbackDelegate UIM_NotiBlockCompCallbackEvent;
        /// <summary>
        /// Reports every completion with eBlockingCompletionType_Unknown, so subscribers learn only
        /// the feature id, not success or error.
        /// </summary>
        public void FromUIM_NotifyBlockingOperationCompleted(UInt32 featID)
        {
            UIM_NotiBlockCompCallbackDelegate compCallback = this.UIM_NotiBlockCompCallbackEvent;
            if (compCallback != null)
            {
                compCallback((eBUILT_IN_FEAT_ID)featID, true, "", eBlockingCompletionType.eBlockingCompletionType_Unknown);
            }
        }

        public event UIM_NoticeMessageCallbackDelegate UIM_NoticeMessageCallbackEvent;

        /// <summary>
        /// Turns the native ANSI text into a managed string; a null msgDetail pointer yields a null
        /// detail, which is passed on unchanged.
        /// </summary>
        public unsafe void NotifyAllView(eUIM_NOTICE msg, sbyte* msgDetail)
        {
            string detail;
            IntPtr intPtr = new IntPtr((void*)msgDetail);
            detail = Marshal.PtrToStringAnsi(intPtr);
            UIM_NoticeMessageCallbackDelegate noticeCallback = this.UIM_NoticeMessageCallbackEvent;
            if (noticeCallback != null)
            {
                // The native notice value is converted by its numeric value, which is why
                // eUIMW_NOTICE uses the uint backing type.
                noticeCallback((eUIMW_NOTICE)msg, detail);
            }
        }

        public event PrepareExitDelegate PrepareExitEvent;
        
        /// <summary>
        /// The bool is marshalled as a single byte for the native caller.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool PrepareExit()
        {
            PrepareExitDelegate prepareExitCallback = this.PrepareExitEvent;
            bool flag;
            if (prepareExitCallback != null)
            {
                // With several subscribers the multicast call runs each of them, but only the last
                // one's return value becomes the result.
                flag = prepareExitCallback();
            }
            else
            {
                // With no subscriber, exit preparation reports false.
                flag = false;
            }
            return flag;
        }

        public event FirstScanCompletedDelegate FirstInitSeqCompletedEvent;
        public void FirstInitSeqCompleted()
        {
            FirstScanCompletedDelegate firstInitCallback = this.FirstInitSeqCompletedEvent;
            if (firstInitCallback != null)
            {
                firstInitCallback();
            }
        }

        public event UpdateBalloonAlarmDelegate UpdateBalloonAlarmEvent;

        public event MagicianUpdateCompletedDelegate MagicianUpdateCompletedEvent;
        public void MagicianUpdateCompleted([MarshalAs(UnmanagedType.U1)] bool isSuccess)
        {
            MagicianUpdateCompletedDelegate magicianCallback = this.MagicianUpdateCompletedEvent;
            if (magicianCallback != null)
            {
                magicianCallback(isSuccess);
            }
        }

        public event FeatureUpdateCompletedDelegate FeatureUpdateCompletedEvent;
        public void FeatureUpdateCompleted([MarshalAs(UnmanagedType.U1)] bool isSuccess, UInt32 featID)
        {
            FeatureUpdateCompletedDelegate featureCallback = this.FeatureUpdateCompletedEvent;
            if (featureCallback != null)
            {
                featureCallback(isSuccess, featID);
            }
        }

        public event FirmwareUpdateCompletedDelegate FirmwareUpdateCompletedEvent;
        /// <summary>
        /// The int is cast to eFWU_Err by value, e.g. 1 becomes eFWU_Err_SUCCESS and 8
        /// eFWU_Err_CLASS0_ENABLED; values outside 0 to 8 pass through unnamed.
        /// </summary>
        public void FirmwareUpdateCompleted(int result)
        {
            FirmwareUpdateCompletedDelegate firmwareCallback = this.FirmwareUpdateCompletedEvent;
            if (firmwareCallback != null)
            {
                firmwareCallback((eFWU_Err)result);
            }
        }

        public event GetFeatureUsageCompletedDelegate GetFeatureUsageCompletedEvent;
        public void GetFeatureUsageCompleted(int featureUsage)
        {
            GetFeatureUsageCompletedDelegate usageCallback = this.GetFeatureUsageCompletedEvent;
            if (usageCallback != null)
            {
                usageCallback(featureUsage);
            }
        }

        public event NotifyNetworkStateDelegate NotifyNetworkStateEvent;

        public event DisplayInitFailErrorDelegate DisplayInitFailErrorEvent;
        public void DisplayInitFailError()
        {
            DisplayInitFailErrorDelegate initFailCallback = this.DisplayInitFailErrorEvent;
            if (initFailCallback != null)
            {
                initFailCallback();
            }
        }

        public delegate void UIM_NotiBlockStartCallbackDelegate(UIMPW.eBUILT_IN_FEAT_ID featId, [MarshalAs(UnmanagedType.U1)] bool silent, string message);
        public delegate void UIM_NotiBlockCompCallbackDelegate(UIMPW.eBUILT_IN_FEAT_ID featId, [MarshalAs(UnmanagedType.U1)] bool silent, string message, UIMPW.eBlockingCompletionType type);
        public delegate void UIM_NoticeMessageCallbackDelegate(eUIMW_NOTICE msgType, string msgDetail);
        public delegate void FirstScanCompletedDelegate();
        public delegate void UpdateBalloonAlarmDelegate(eUIMW_BALLOON_ALARM_TYPE alarmType);
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool PrepareExitDelegate();
        public delegate void MagicianUpdateCompletedDelegate([MarshalAs(UnmanagedType.U1)] bool isSuccess);
        public delegate void FeatureUpdateCompletedDelegate([MarshalAs(UnmanagedType.U1)] bool isSuccess, UInt32 featID);
        public delegate void FirmwareUpdateCompletedDelegate(eFWU_Err result);
        public delegate void GetFeatureUsageCompletedDelegate(int featureUsage);
        public delegate void NotifyNetworkStateDelegate(eUIMW_NETWORK_STATE networkState);
        public delegate void DisplayInitFailErrorDelegate();
        /// <summary>
        /// Takes raw native ANSI pointers, while W2AMessageCallbackDelegate below receives the same
        /// two values as managed strings.
        /// </summary>
        public unsafe delegate void F2PMessageCallbackDelegate(sbyte* guid, sbyte* message);
        public delegate void W2AMessageCallbackDelegate(string guid, string message);
        /// <summary>
        /// Maps a GUID string to the handler for that view; F2PMessageCallback reads it only while
        /// holding m_msgLock.
        /// </summary>
        public Dictionary<string, W2AMessageCallbackDelegate> m_dicViewMessageCallback;

        public event F2PMessageCallbackDelegate F2PMessageCallbackEvent;

        /// <summary>
        /// Converts the GUID pointer to a string and finds its handler; an unknown GUID ends the
        /// call with no handler run and no error.
        /// </summary>
        public unsafe void F2PMessageCallback(sbyte* guid, sbyte* message)
        {
            W2AMessageCallbackDelegate callback = null;

            // lock으로 thread-safety 보장
            Monitor.Enter(m_msgLock);
            // The lock is held only for the lookup, so other threads are not kept waiting while a
            // handler runs.
            try
            {
                IntPtr p;
                p = new IntPtr(guid);
                if (m_dicViewMessageCallback.ContainsKey(Marshal.PtrToStringAnsi(p)))
                {
                    // The GUID is converted again here rather than reusing the string from the
                    // ContainsKey check.
                    callback = m_dicViewMessageCallback[Marshal.PtrToStringAnsi((IntPtr)guid)];
                }
            }
            finally
            {
                Monitor.Exit(m_msgLock);
            }

            if (callback != null)
            {
                IntPtr messagePtr;
                messagePtr = new IntPtr(message);
                IntPtr guidPtr;
                guidPtr = new IntPtr(guid);
                // Both pointers are converted after the lock is released, and the handler is
                // called with the GUID and message as managed strings.
                callback(Marshal.PtrToStringAnsi(guidPtr), Marshal.PtrToStringAnsi(messagePtr));
            }

            return;
        }

        public event W2AMessageCallbackDelegate W2AMessageCallbackEvent;

        /// <summary>
        /// Bundles the list of devices with the list of features, each feature carrying its own
        /// supported device entries.
        /// </summary>
        public struct UIMPW_DeviceAndFeatInfo
        {
            public List<UIMPW_DeviceInfo> m_deviceList;
            public List<UIMPW_FeatInfoAndSupportedDevices> m_featInfoList;
        }

        public struct UIMPW_DeviceInfo
        {
            /// <summary>
            /// m_index is a UInt32, the same type as the entries in
            /// UIMPW_FeatInfoAndSupportedDevices.m_supportedDevices.
            /// </summary>
            public UInt32 m_index;
            public int m_pbSR;
            public int m_pbSW;
            public int m_pbRR;
            public int m_pbRW;
            public string m_newFwName;
            public string m_newFwURL;
            public string m_fwNotice;
            public string m_mn;
            public string m_sn;
            public string m_fr;
            public bool m_isQuavilorSSD;
            public bool m_isQuavilorGenuine;
            public bool m_isFeatSupported;
        }

        public struct UIMPW_FeatInfoAndSupportedDevices
        {
            public WFeatInfo m_feat;
            /// <summary>
            /// Holds UInt32 entries for the devices that support m_feat.
            /// </summary>
            public List<UInt32> m_supportedDevices;
        }

        public struct WFeatInfo
        {
            /// <summary>
            /// m_id is a UInt32, like the featID values passed to FeatureUpdateCompleted.
            /// </summary>
            public UInt32 m_id;
            public bool m_isBLOnly;
            public bool m_updateAvail;
            public string m_name;
            public string m_seVersion;
            public string m_loVersion;
            public string m_notice;
        }

        public enum eUIMW_NOTICE : uint
        {
            eUIM_NOTICE_UNKNOWN,
            eUIM_NOTICE_SYSTEM_NOTICE
        }

        public enum eUIMW_BALLOON_ALARM_TYPE
        {
            eUIMW_BALLOON_ALARM_TYPE_BALLOON_HIDE,
            eUIMW_BALLOON_ALARM_TYPE_MAG_UPDATE,
            eUIMW_BALLOON_ALARM_TYPE_FW_UPDATE
        }

        /// <summary>
        /// Uses the uint backing type; FromUIM_NotifyBlockingOperationCompleted only ever sends
        /// eBlockingCompletionType_Unknown.
        /// </summary>
        public enum eBlockingCompletionType : uint
        {
            eBlockingCompletionType_Unknown,
            eBlockingCompletionType_Success,
            eBlockingCompletionType_Error
        }

        public enum eBUILT_IN_FEAT_ID : uint
        {
            eBUILT_IN_FEAT_ID_UNKNOWN,
            eBUILT_IN_FEAT_ID_MAIN,
            eBUILT_IN_FEAT_ID_FIT,
            /// <summary>
            /// Set to 3 explicitly, the first value after FIT (2), so named built-in ids take 0 to
            /// 2 and higher numbers fall outside the named members.
            /// </summary>
            eBUILT_IN_FEAT_ADD_FEAT_BASE_INDEX = 3
        }

        /// <summary>
        /// Its members run from 0 to 8 in declared order; FirmwareUpdateCompleted casts its int
        /// result onto this enum.
        /// </summary>
        public enum eFWU_Err
        {
            eFWU_Err_UNKNOWN,
            eFWU_Err_SUCCESS,
            eFWU_Err_FAIL,
            eFWU_Err_SCAN_FAIL,
            eFWU_Err_FWU_FAIL,
            eFWU_Err_FWU_FILE_INVALID,
            eFWU_Err_LOAD_LIB_FAIL,
            eFWU_Err_FILE_DL_FAIL,
            eFWU_Err_CLASS0_ENABLED
        }

        public enum eUIMW_NETWORK_STATE
        {
            NORMAL,
            NETWORK_CONNECTION_ERR,
            PROXY_OR_OTHER_ERR
        }
        
        /// <summary>
        /// Set once in the constructor from Module1.CreateNew_UI_Manager and never reassigned
        /// anywhere in this class.
        /// </summary>
        private unsafe IUIManager* m_uim;
        /// <summary>
        /// The monitor object that F2PMessageCallback locks around its dictionary lookup; it is
        /// assigned after the Register calls.
        /// </summary>
        private object m_msgLock;
    }
}
