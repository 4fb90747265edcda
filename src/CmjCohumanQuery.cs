/*
 * Declares a 360-byte native C++ class layout; only the first eight bytes are named.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


[StructLayout(LayoutKind.Sequential, Size = 360), NativeCppClass]
[UnsafeValueType]
struct CmjCohumanQuery
{
    private Int64 m_nativeData;
};
