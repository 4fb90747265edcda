/*
 * Declares a 296-byte native C++ class layout; only the first eight bytes are named.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 296), NativeCppClass]
[UnsafeValueType]
struct CmjWildcatUserList
{
    private Int64 m_nativeData;
};
