/*
 * Declares a 368-byte native C++ class layout; only the first eight bytes are named.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 368), NativeCppClass]
[UnsafeValueType]
struct CmjWildcatFolder
{
    private Int64 m_nativeData;
};
