/*
 * Declares a 136-byte native C++ class layout; only the first eight bytes are named.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 136), NativeCppClass]
[UnsafeValueType]
struct CmjMftItemsList
{
    private Int64 m_nativeData;
};
