/*
 * Declares two native C++ class layouts: an 8-byte base that its Int64 field fills, and a 160-byte
 * cache.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Elnerex.Wildcat.RestClient;

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
struct CmjWildcatModelCacheBase
{
    private Int64 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 160), NativeCppClass]
struct CmjWildcatModelCache
{
    private Int64 m_nativeData;
};
