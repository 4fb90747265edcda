/*
 * Declares a 64-byte sequential value type matching a native C++ class.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 64), NativeCppClass]
struct CmjIntercomConversation
{
    private Int64 m_nativeData;
};
