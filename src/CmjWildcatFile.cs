/*
 * Declares a 424-byte native C++ class layout; only the first eight bytes are named.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 424), NativeCppClass]
[UnsafeValueType]
struct CmjWildcatFile
{
    private Int64 m_nativeData;
};
