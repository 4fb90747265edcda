/*
 * Declares an 8-byte native C++ class layout that its single Int64 field fills.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
struct CmjMftRestClient
{
    private Int64 m_nativeData;
};
