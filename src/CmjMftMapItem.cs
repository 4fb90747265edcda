/*
 * Declares layouts for two native C++ classes, a 136-byte one and a 16-byte holder; each names
 * only its first eight bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 136), NativeCppClass]
[UnsafeValueType]
struct CmjMftMapItem
{
    private Int64 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
struct CmjMftMapItemHolder
{
    private Int64 m_nativeData;
};
