/*
 * Declares layouts for two native C++ classes, a 304-byte one and a 16-byte holder; each names
 * only its first eight bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 304), NativeCppClass]
[UnsafeValueType]
struct CmjWildcatRecord
{
    private Int64 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
struct CmjWildcatRecordHolder
{
    private Int64 m_nativeData;
};
