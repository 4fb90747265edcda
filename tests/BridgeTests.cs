/*
 * Checks the bridge helpers in Module1 from managed code by building their native structs by hand.
 * Blocks from @new are written and read at fixed byte offsets, and pointers are stored as 32-bit
 * ints, so the tests assume a 32-bit process. Colour schemes are checked through the shared static
 * Appearence.ColorScheme, and lock queries through hand-set state and reason words. The socket
 * bridge is checked with a real loopback listener and a RemoteSocketClient whose events it holds.
 * The other tests cover format detection on temporary files, conversion options, the JSON helpers
 * and a serializer round trip.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using Elnerex.IO.Utilities.Converters;
using Elnerex.UI.WPF;
using Elnerex.Wildcat.RestClient.RemoteSocket;
using MmWildcatBridge;
using Newtonsoft.Json.Linq;
using Xunit;

public unsafe class BridgeTests
{
    [Fact]
    public void ColourSchemeMapsEachListedValueAndLeavesDefaultOtherwise()
    {
        Module1.SetUiColorScheme(EmjColorScheme.MmDocumentColorSchemeDefault);
        Assert.Equal(ColorScheme.Light, Appearence.ColorScheme);
        Module1.SetUiColorScheme(EmjColorScheme.MmDocumentColorSchemeDark);
        Assert.Equal(ColorScheme.Dark, Appearence.ColorScheme);
        // White also gives Dark, so two listed values share one scheme.
        Module1.SetUiColorScheme(EmjColorScheme.MmDocumentColorSchemeWhite);
        Assert.Equal(ColorScheme.Dark, Appearence.ColorScheme);
        // 7 is not a listed value, and the test expects Default rather than the Dark left by the
        // previous call, so the setter writes a value on every call.
        Module1.SetUiColorScheme((EmjColorScheme)7);
        Assert.Equal(ColorScheme.Default, Appearence.ColorScheme);
    }

    /// <summary>
    /// Views a 32-byte block as ints, with the state at int 5 (byte 20) and the reason at int 7
    /// (byte 28); the locker's name string sits at byte 12, as the copy test below shows.
    /// </summary>
    private static SmjRemoteMmLockInfo* LockInfo(int state, int reason)
    {
        int* info = (int*)Module1.@new(32u);
        info[5] = state;
        info[7] = reason;
        return (SmjRemoteMmLockInfo*)info;
    }

    [Fact]
    public void LockStateQueriesAndACopyKeepingStateAndReason()
    {
        // State codes are 0 unlocked, 1 pending, 2 locked, 3 expired and 4 failed; expired (3)
        // also counts as unavailable, but locked (2) does not.
        Assert.True(Module1.IsUnlocked(LockInfo(0, 0)));
        Assert.True(Module1.IsLockPending(LockInfo(1, 0)));
        Assert.True(Module1.IsLocked(LockInfo(2, 0)));
        Assert.True(Module1.IsLockExpired(LockInfo(3, 0)));
        Assert.True(Module1.IsLockUnavailable(LockInfo(3, 0)));
        Assert.False(Module1.IsLockUnavailable(LockInfo(2, 0)));
        // Under state 4, reason 4 is a conflict and 5 a cancel; IsLockFailed is false for a
        // cancel, and IsLockFailedWithOtherReason is true for 1 but false for the conflict reason
        // 4.
        Assert.True(Module1.IsLockFailed(LockInfo(4, 4)));
        Assert.False(Module1.IsLockFailed(LockInfo(4, 5)));
        Assert.True(Module1.IsLockFailedWithConflict(LockInfo(4, 4)));
        Assert.True(Module1.IsLockFailedWithCancel(LockInfo(4, 5)));
        Assert.True(Module1.IsLockFailedWithOtherReason(LockInfo(4, 1)));
        Assert.False(Module1.IsLockFailedWithOtherReason(LockInfo(4, 4)));

        SmjRemoteMmLockInfo* locked = LockInfo(2, 0);
        Module1.SetString((ATL.CStringW*)((byte*)locked + 12), "user1");
        // The copy into a fresh unlocked info carries the name at offset 12, so IsLockedBy matches
        // "user1" only; copying a 4/5 info over it then reads as a cancel, so state and reason are
        // overwritten as well.
        SmjRemoteMmLockInfo* copy = Module1.CopyRemoteMmLockInfo(LockInfo(0, 0), locked);
        Assert.True(Module1.IsLockedBy(copy, ModuleTests.NewString("user1")));
        Assert.False(Module1.IsLockedBy(copy, ModuleTests.NewString("user2")));
        Assert.True(Module1.IsLockFailedWithCancel(Module1.CopyRemoteMmLockInfo(copy, LockInfo(4, 5))));
    }

    [Fact]
    public void GridReaderTellsCsvFromSpreadsheetAndUnknown()
    {
        // A fresh GUID folder keeps files from earlier runs out of the detection.
        string folder = Path.Combine(Path.GetTempPath(), "grid-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "data.csv"), "a,b\n1,2\n");
        File.WriteAllBytes(Path.Combine(folder, "book"), new byte[] { 0x50, 0x4B, 0x03, 0x04, 0 });
        File.WriteAllText(Path.Combine(folder, "notes"), "plain text");
        Assert.Equal(CmjGridReaderBridge.EmjFormat.Csv, Module1.DetectFormat(ModuleTests.NewString(Path.Combine(folder, "data.csv"))));
        // "book" has no extension, so Excel has to be told from its leading bytes; plain text with
        // no extension, and a file that does not exist, both give Unknown rather than an error.
        Assert.Equal(CmjGridReaderBridge.EmjFormat.Excel, Module1.DetectFormat(ModuleTests.NewString(Path.Combine(folder, "book"))));
        Assert.Equal(CmjGridReaderBridge.EmjFormat.Unknown, Module1.DetectFormat(ModuleTests.NewString(Path.Combine(folder, "notes"))));
        Assert.Equal(CmjGridReaderBridge.EmjFormat.Unknown, Module1.DetectFormat(ModuleTests.NewString(Path.Combine(folder, "missing"))));
    }

    [Fact]
    public void RtfOptionsForFormatsZeroAndOneOnly()
    {
        // Byte 0 of the options block drives RemoveFields: false after InitConversionOptions, true
        // once set to 1; formats 0 and 1 give RTF options, and 2 gives null.
        SmjConversionOptions* options = Module1.InitConversionOptions((SmjConversionOptions*)Module1.@new(1u));
        Assert.False(((RTFConversionOptions)Module1.ToIConversionOptions(options, (ConversionFormat)0)).RemoveFields);
        *(byte*)options = 1;
        Assert.True(((RTFConversionOptions)Module1.ToIConversionOptions(options, (ConversionFormat)1)).RemoveFields);
        Assert.Null(Module1.ToIConversionOptions(options, (ConversionFormat)2));
        Assert.True(Module1.LoadConversionLibrary());
    }

    [Fact]
    public void SocketBridgeReportsConnectedAndDetachesItsHandlers()
    {
        // Port 0 lets the system pick a free port, which is read back after Start.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        RemoteSocketClient client = new RemoteSocketClient();
        int connectedCount = 0;
        // One counting handler is attached to all six events, so any event still wired after the
        // bridge is destroyed would raise the count.
        EventHandler handler = (sender, e) => connectedCount++;
        client.OnReceivedEvent += handler;
        client.OnError += handler;
        client.OnConnected += handler;
        client.OnDisconnected += handler;
        client.OnReconnecting += handler;
        client.OnReconnectFailed += handler;
        // A 100-byte bridge holds six unowned holders of the handler in the ints at offsets 4 to
        // 24, and at offset 92 an owned holder (true) of the client.
        byte* bridge = (byte*)Module1.@new(100u);
        for (int offset = 4; offset <= 24; offset += 4)
        {
            *(int*)(bridge + offset) = (int)Module1.InitObjectHolder((CmjCliObjectHolder*)Module1.@new(12u), handler, false);
        }
        *(int*)(bridge + 92) = (int)Module1.InitObjectHolder((CmjCliObjectHolder*)Module1.@new(12u), client, true);

        // Before Connect the client has no socket, so the bridge reports not connected.
        Assert.False(Module1.IsConnected((CmjRemoteSocketBridge*)bridge));
        client.Connect("127.0.0.1", port);
        Assert.Equal(1, connectedCount);
        Assert.True(Module1.IsConnected((CmjRemoteSocketBridge*)bridge));

        // After destruction the bridge reports not connected and offset 4 is zeroed; a second
        // Connect leaves the count at 1, so the handlers were taken off the client's events.
        Module1.DestroyRemoteSocketBridge((CmjRemoteSocketBridge*)bridge);
        Assert.False(Module1.IsConnected((CmjRemoteSocketBridge*)bridge));
        Assert.Equal(0, *(int*)(bridge + 4));
        client.Connect("127.0.0.1", port);
        Assert.Equal(1, connectedCount);
        listener.Stop();
    }

    [Fact]
    public void JsonBoolMemberPresentAndAbsent()
    {
        JToken token = JToken.Parse("{\"enabled\": true}");
        Assert.True(JsonUtilities.GetBoolValue(token, "enabled"));
        // A member that is absent reads as false, not as an error.
        Assert.False(JsonUtilities.GetBoolValue(token, "missing"));
    }

    [Fact]
    public void Utf8StreamIsWrittenIntoTheBufferWithATerminator()
    {
        sbyte* buffer = (sbyte*)Module1.@new(16u);
        buffer[6] = 0x7F;
        JsonUtilities.Utf8StreamToCString(new MemoryStream(Encoding.UTF8.GetBytes("h\u00e9llo")), buffer);
        Assert.Equal("h\u00e9llo", new string(buffer, 0, 6, Encoding.UTF8));
        Assert.Equal(0, buffer[6]);
    }

    [Fact]
    public void SyncItemDataRoundTrips()
    {
        // A UTC value is used so the date keeps the same ticks through the serializer and the
        // values compare equal.
        var item = new WildcatFileItemData { LastAccessedDate = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
        var serializer = new DataContractSerializer(typeof(WildcatFileItemData));
        var stream = new MemoryStream();
        serializer.WriteObject(stream, item);
        stream.Position = 0;
        Assert.Equal(item.LastAccessedDate, ((WildcatFileItemData)serializer.ReadObject(stream)).LastAccessedDate);
    }
}
