/*
 * Declares a 176-byte native C++ class layout; managed code sees only its first eight bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Elnerex.Wildcat.RestClient;

[StructLayout(LayoutKind.Sequential, Size = 176), NativeCppClass]
[UnsafeValueType]
struct CmjWildcatContact
{
    private Int64 m_nativeData;
};
