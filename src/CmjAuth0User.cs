/*
 * Declares a 32-byte sequential value type matching a native C++ class.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 32), NativeCppClass]
struct CmjAuth0User
{
    private Int64 m_nativeData;
};
