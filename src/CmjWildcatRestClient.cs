using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Elnerex.Wildcat.RestClient;

/// <summary>
/// Declares the 128-byte public native REST client layout that client notifications keep a pointer
/// to.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 128), NativeCppClass]
[UnsafeValueType]
public struct CmjWildcatRestClient
{
    private Int64 m_nativeData;
};
