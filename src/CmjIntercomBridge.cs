/*
 * Declares an 80-byte sequential value type matching a native C++ class.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


[StructLayout(LayoutKind.Sequential, Size = 80), NativeCppClass]
struct CmjIntercomBridge
{
    private Int64 m_nativeData;
};
