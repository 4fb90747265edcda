/*
 * Declares a 256-byte native C++ class layout; only the first eight bytes are named.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 256), NativeCppClass]
[UnsafeValueType]
struct CmjWildcatFileSearch
{
    private Int64 m_nativeData;
};
