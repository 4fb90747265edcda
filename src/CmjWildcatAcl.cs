/*
 * Declares three native C++ class layouts: a 96-byte entry, a 24-byte holder and a 200-byte list.
 * Each layout names only its first eight bytes, and the other bytes are reserved by the declared
 * Size.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Elnerex.Wildcat.RestClient;

[StructLayout(LayoutKind.Sequential, Size = 96), NativeCppClass]
[UnsafeValueType]
struct CmjWildcatAcl
{
    private Int64 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 24), NativeCppClass]
struct CmjWildcatAclHolder
{
    private Int64 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 200), NativeCppClass]
[UnsafeValueType]
struct CmjWildcatAclList
{
    private Int64 m_nativeData;
};
