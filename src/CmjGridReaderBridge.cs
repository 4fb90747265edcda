using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

/// <summary>
/// The format at +8, then the event tables.
/// </summary>
[StructLayout(LayoutKind.Explicit), NativeCppClass]
struct CmjGridReaderBridge
{
    [FieldOffset(16)]
    internal SmjEventTable EventHandlers;
    [FieldOffset(16 + 8 * (int)EmjEventId.Count)]
    internal SmjEventTable EventContexts;

    internal enum EmjFormat
    {
        Unknown,
        Csv,
        Excel
    };

    /// <summary>
    /// An int, and strings at +4 and +8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct SmjCreateOptions
    {
        private Int32 m_nativeData;
    };

    /// <summary>
    /// Keeps an owning holder pointer at +0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
    internal struct CmjSheet
    {
        private Int32 m_nativeData;

        internal enum EmjCellType
        {
        };
    };
};

/// <summary>
/// Keeps an owning holder pointer at +0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
struct CmjFormatConverterBridge
{
    private Int32 m_nativeData;
};

/// <summary>
/// One flag byte: remove fields.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1)]
struct SmjConversionOptions
{
    private Byte m_nativeData;
};

/// <summary>
/// Handler holders at +4 to +24, a std.wb at +28, the client holder at +92 and the host at +96.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 100), NativeCppClass]
struct CmjRemoteSocketBridge
{
    private Int32 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
struct CmjRemoteSocketHost
{
    private Int32 m_nativeData;
};
