/*
 * Declares a 16-byte sequential value type matching a native C++ class.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
struct CmjWildcatComApiContext
{
    private Int64 m_nativeData;
};
