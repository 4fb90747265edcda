/*
 * Declares layouts for two native C++ classes, a 208-byte account and a 24-byte holder; each names
 * only its first eight bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Elnerex.Wildcat.RestClient;

[StructLayout(LayoutKind.Sequential, Size = 208), NativeCppClass]
[UnsafeValueType]
struct CmjWildcatAccount
{
    private Int64 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 24), NativeCppClass]
struct CmjWildcatAccountHolder
{
    private Int64 m_nativeData;
};
