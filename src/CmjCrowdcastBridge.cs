/*
 * Declares a 56-byte sequential value type matching a native C++ class.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 56), NativeCppClass]
struct CmjCrowdcastBridge
{
    private Int64 m_nativeData;
};
