/*
 * Declares managed mirrors of native remote-file bridge objects so that code can reach their
 * fields through pointers at fixed byte offsets. Each bridge variant puts a CmjRemoteFileBridge
 * first and then appends its own string fields, such as an address, account or folder identifier.
 * The base keeps its place holder and host pointers as 4-byte integers, converts them through its
 * properties, and holds two event tables side by side. The remaining structs carry error,
 * authorization, introduction-dialog and item data, with opaque 4-byte types for native objects
 * whose contents are not accessed here.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

/// <summary>
/// Native host of the remote file bridges; opaque here.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
struct ImjRemoteBridgeHost
{
    private Int32 m_nativeData;
};

/// <summary>
/// Base of the remote file bridges: the place holder at +4 and the host at +8 are 4-byte slots.
/// </summary>
[StructLayout(LayoutKind.Explicit), NativeCppClass]
unsafe struct CmjRemoteFileBridge
{
    [FieldOffset(4)]
    private Int32 m_pPlaceHolder;
    [FieldOffset(8)]
    private Int32 m_pHost;
    [FieldOffset(16)]
    internal SmjEventTable EventHandlers;
    /// <summary>
    /// The offset leaves 8 bytes per event id for EventHandlers, which starts at 16, so
    /// EventContexts follows it directly; with 3 ids, for example, it would start at 40. Changing
    /// EmjEventId.Count therefore grows the base and shifts every variant field placed after it.
    /// </summary>
    [FieldOffset(16 + 8 * (int)EmjEventId.Count)]
    internal SmjEventTable EventContexts;

    internal CmjCliObjectHolder* PlaceHolder
    {
        // The getter and setter only reinterpret the 4-byte slot, so nothing here tracks ownership
        // or lifetime of the object it addresses.
        get { return (CmjCliObjectHolder*)m_pPlaceHolder; }
        set { m_pPlaceHolder = (Int32)value; }
    }

    internal ImjRemoteBridgeHost* Host
    {
        get { return (ImjRemoteBridgeHost*)m_pHost; }
        set { m_pHost = (Int32)value; }
    }
};

[StructLayout(LayoutKind.Sequential), NativeCppClass]
struct CmjWebDavFileBridge
{
    /// <summary>
    /// Base is the first field of a sequential struct, so it sits at offset 0 and a pointer to this
    /// bridge can be read as a CmjRemoteFileBridge pointer; the other variants below keep the same
    /// order.
    /// </summary>
    internal CmjRemoteFileBridge Base;
    internal ATL.CStringW Url;
};

[StructLayout(LayoutKind.Sequential), NativeCppClass]
struct CmjSharePointFileBridge
{
    internal CmjRemoteFileBridge Base;
    internal ATL.CStringW Url;
    internal Boolean IsOnline;
};

[StructLayout(LayoutKind.Sequential), NativeCppClass]
struct CmjBoxFileBridge
{
    internal CmjRemoteFileBridge Base;
    internal ATL.CStringW AccountId;
    internal ATL.CStringW FolderId;
};

[StructLayout(LayoutKind.Sequential), NativeCppClass]
struct CmjOneDriveFileBridge
{
    internal CmjRemoteFileBridge Base;
    internal ATL.CStringW AccountId;
};

[StructLayout(LayoutKind.Sequential), NativeCppClass]
struct CmjDropboxFileBridge
{
    internal CmjRemoteFileBridge Base;
    internal ATL.CStringW AccountId;
    internal ATL.CStringW FolderId;
};

[StructLayout(LayoutKind.Sequential), NativeCppClass]
struct CmjGoogleDriveFileBridge
{
    internal CmjRemoteFileBridge Base;
    internal ATL.CStringW AccountId;
};

[StructLayout(LayoutKind.Sequential), NativeCppClass]
struct CmjMindManagerCloudFileBridge
{
    internal CmjRemoteFileBridge Base;
    internal ATL.CStringW UserName;
    internal ATL.CStringW AccountId;

    [StructLayout(LayoutKind.Sequential)]
    internal struct SmjShareIntroductionResult
    {
        internal Boolean AllowShare;
        internal Boolean DontShowAgain;
    };
};

[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
struct CmjRemoteFileBaseUtilities
{
    /// <summary>
    /// Only the 4-byte size is reserved; managed code never reads the contents.
    /// </summary>
    private Int32 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
struct CmjWebDavUtilitiesBridge
{
    private Int32 m_nativeData;
};

[StructLayout(LayoutKind.Sequential)]
struct SmjRemoteErrorInfo
{
    internal Int32 Code;
    internal ATL.CStringW Message;
    internal ATL.CStringW Details;
};

[StructLayout(LayoutKind.Sequential)]
struct SmjRemoteAuthorizationInfo
{
    internal ATL.CStringW UserName;
    internal ATL.CStringW Password;
    internal ATL.CStringW Domain;
    internal ATL.CStringW Url;
    internal ATL.CStringW AccessToken;
    internal ATL.CStringW RefreshToken;
    internal ATL.CStringW TokenType;
};

[StructLayout(LayoutKind.Sequential)]
struct SmjCopyLinkIntroductionResult
{
    internal Boolean CopyLink;
    internal Boolean ShareMindManagerCloud;
};

/// <summary>
/// 40-byte item info; the vectors of it step by 40.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
struct SmjCCLItemInfo
{
    /// <summary>
    /// The string fields sit at 4-byte steps, so each CStringW here is taken to occupy 4 bytes.
    /// </summary>
    [FieldOffset(0)]
    internal ATL.CStringW Id;
    [FieldOffset(4)]
    internal ATL.CStringW Name;
    [FieldOffset(8)]
    internal ATL.CStringW ParentId;
    [FieldOffset(12)]
    internal Boolean IsFolder;
    [FieldOffset(16)]
    internal ATL.CStringW Url;
    /// <summary>
    /// Bytes 20 to 23 stay unused so that both Int64 values land on 8-byte boundaries at 24 and 32,
    /// ending exactly at the declared size of 40.
    /// </summary>
    [FieldOffset(24)]
    internal Int64 Modified;
    [FieldOffset(32)]
    internal Int64 Size;
};
