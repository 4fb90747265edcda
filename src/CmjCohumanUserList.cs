/*
 * Declares a 320-byte native C++ class layout; only the first eight bytes are named.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 320), NativeCppClass]
[UnsafeValueType]
struct CmjCohumanUserList
{
    private Int64 m_nativeData;
};
