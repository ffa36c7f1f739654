/*
 * Declares the cdecl delegate types through which the native engine calls back into managed code.
 * UIMPW turns instances of them into function pointers with Marshal.GetFunctionPointerForDelegate
 * and registers each pointer for its callback type. Text reaches managed code as raw sbyte
 * pointers, and booleans arrive as one byte.
 */
using System;
    using System.Runtime.InteropServices;

    namespace CLI
    {
        #region DELEGATES

        /// <summary>
        /// Both arguments are raw byte pointers, so the handler runs in an unsafe context and must
        /// read the text itself.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate void F2PMessageEventDelegate(sbyte* guid, sbyte* message);

        /// <summary>
        /// U1 marshals the flag as one byte instead of the default four-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void FeatureUpdateEventDelegate([MarshalAs(UnmanagedType.U1)] bool isSuccess, UInt32 featID);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate void UIMNoticeEventDelegate(eUIM_NOTICE notice, sbyte* message);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void GetFeatureUsageEventDelegate(int value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void FirmwareUpdateEventDelegate(int value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void UIMNotiBlockStartEventDelegate(uint value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void UIMNotiBlockCompleteEventDelegate(uint value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void NotifyNetworkStateEventDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void UpdateBalloonEventDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void MagicianUpdateEventDelegate(
            [MarshalAs(UnmanagedType.U1)] Boolean value);
        #endregion

}
