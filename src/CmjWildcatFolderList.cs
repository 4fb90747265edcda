/*
 * Declares a 248-byte native C++ class layout; only the first eight bytes are named.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 248), NativeCppClass]
[UnsafeValueType]
struct CmjWildcatFolderList
{
    private Int64 m_nativeData;
};
