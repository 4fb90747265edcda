/*
 * A 24-byte opaque native id layout, plus the request type and error enums for REST calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 24), NativeCppClass]
struct CmjWildcatId
{
    private Int64 m_nativeData;
};

public enum EmjWildcatRestRequestType
{
};

public enum EmjWildcatRestError
{
};
