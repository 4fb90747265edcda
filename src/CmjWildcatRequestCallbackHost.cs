using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

/// <summary>
/// Declares the 40-byte public native layout that request callbacks point to as their host.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40), NativeCppClass]
[UnsafeValueType]
public struct CmjWildcatRequestCallbackHost
{
    private Int64 m_nativeData;
};
