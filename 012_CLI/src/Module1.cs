using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace CLI
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate void F2PMessageEventDelegate(sbyte* A_0, sbyte* A_1);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void FeatureUpdateEventDelegate([MarshalAs(UnmanagedType.U1)] bool A_0, UInt32 A_1);
}
