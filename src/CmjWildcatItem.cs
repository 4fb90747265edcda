/*
 * Declares a 152-byte native C++ class layout; managed code sees only its first eight bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Elnerex.Wildcat.RestClient;

[StructLayout(LayoutKind.Sequential, Size = 152), NativeCppClass]
[UnsafeValueType]
struct CmjWildcatItem
{
    private Int64 m_nativeData;
};
