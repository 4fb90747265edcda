/*
 * Declares an 8-byte native C++ class layout that its single Int64 field fills entirely.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Elnerex.Wildcat.RestClient;

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
struct CmjWildcatViewModelBase
{
    private Int64 m_nativeData;
};
