using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

/// <summary>
/// Server id at +4, task holder slot at +12, access token at +112, access token info at +120,
/// then the event tables.
/// </summary>
[StructLayout(LayoutKind.Explicit), NativeCppClass]
struct CmjDesktopServerBridge
{
    [FieldOffset(128)]
    internal SmjEventTable EventHandlers;
    [FieldOffset(128 + 8 * (int)EmjEventId.Count)]
    internal SmjEventTable EventContexts;
};

/// <summary>
/// Native host of the application; opaque here.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
struct ImjRemoteApplicationHost
{
    private Int32 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
struct CmjEventBase
{
    private Int32 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
struct CmjAddInUi
{
    private Int32 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
struct CmjClientLogManager
{
    private Int32 m_nativeData;
};

/// <summary>
/// Strings at +4, +8 and +12, ints at +16 to +28: the state at +20 and the reason at +28.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
struct SmjRemoteMmLockInfo
{
    private Int64 m_nativeData;
};

/// <summary>
/// Strings at +4, +8 and +12, an int at +16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20)]
struct SmjRemoteMmLockRequest
{
    private Int32 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 8)]
struct SmjRemoteMetadataInfo
{
    private Int64 m_nativeData;
};

/// <summary>
/// Strings at +4 and +8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
struct SmjCoeditResourceMetadataInfo
{
    private Int32 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 8)]
struct SmjSetShowPromotionalContentStatusInfo
{
    private Int64 m_nativeData;
};

/// <summary>
/// Strings at +4 and +8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
struct SmjZapTopicInfo
{
    private Int32 m_nativeData;
};

/// <summary>
/// Strings at +4 and +8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
struct SmjCaptureItemInfo
{
    private Int32 m_nativeData;
};

/// <summary>
/// Strings at +4 and +8, a flag byte at +12.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
struct SmjCaptureDestinationInfo
{
    private Int32 m_nativeData;
};

/// <summary>
/// The table of licensed products (a std.cz) starts at +20.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 52)]
struct SmjLicenseInfo
{
    private Int32 m_nativeData;

    /// <summary>
    /// A flag byte, and the product's string at +4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct SmjProduct
    {
        private Int32 m_nativeData;
    };
};

enum EmjColorScheme
{
    MmDocumentColorSchemeDefault,
    MmDocumentColorSchemeDark,
    MmDocumentColorSchemeWhite
};
