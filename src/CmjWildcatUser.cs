using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Elnerex.Wildcat.RestClient;

/// <summary>
/// Declares layouts for two native C++ classes, a 184-byte user and a 16-byte holder; each names
/// only its first eight bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 184), NativeCppClass]
[UnsafeValueType]
struct CmjWildcatUser
{
    private Int64 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
struct CmjWildcatUserHolder
{
    private Int64 m_nativeData;
};
