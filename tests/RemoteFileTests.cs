/*
 * Exercises the remote file bridges through the module: the capabilities each kind of place
 * reports, copying drive items to disk, dialogs that record what they show and return a preset
 * user choice, configuration and item checks, address classification, and a server reachability
 * check against a local socket. The static constructor builds a temporary drive folder and
 * publishes its path before any test runs. Bridges are raw blocks from Module1.@new, and each
 * place is created and stored in Base.PlaceHolder before the bridge is used.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elnerex.IO.Utilities;
using Elnerex.Wildcat.RestClient.RemoteFiles;
using Xunit;

public unsafe class RemoteFileTests
{
    /// <summary>
    /// Each run gets a fresh folder under the temp directory, so runs never share files.
    /// </summary>
    private static readonly string s_driveRoot = Path.Combine(Path.GetTempPath(), "drive-" + Guid.NewGuid().ToString("N"));

    static RemoteFileTests()
    {
        Directory.CreateDirectory(Path.Combine(s_driveRoot, "drive1"));
        File.WriteAllText(Path.Combine(s_driveRoot, "drive1", "small"), "contents");
        // 16 << 20 is 16,777,216 zero bytes, the item used for the cancel check.
        File.WriteAllBytes(Path.Combine(s_driveRoot, "drive1", "large"), new byte[16 << 20]);
        // The static constructor runs before any test of this class, so the variable is set before
        // any test calls the module.
        Environment.SetEnvironmentVariable("REMOTE_DRIVE_ROOT", s_driveRoot);
    }

    /// <summary>
    /// Allocates sizeof(T) bytes and runs no constructor; tests fill in only the fields they need.
    /// </summary>
    private static T* New<T>() where T : unmanaged
    {
        return (T*)Module1.@new((uint)sizeof(T));
    }

    private static CmjOneDriveFileBridge* NewOneDriveBridge()
    {
        CmjOneDriveFileBridge* bridge = New<CmjOneDriveFileBridge>();
        // The account id is set before the place is created from the bridge; a bridge with neither
        // fails the copy test below.
        Module1.SetString(&bridge->AccountId, "account");
        bridge->Base.PlaceHolder = Module1.CreateOneDrivePlace(bridge);
        return bridge;
    }

    [Fact]
    public void EachKindOfPlaceAnswersItsCapabilities()
    {
        CmjWebDavFileBridge* webDav = New<CmjWebDavFileBridge>();
        webDav->Base.PlaceHolder = Module1.CreateWebDavPlace(webDav);
        CmjSharePointFileBridge* sharePoint = New<CmjSharePointFileBridge>();
        Module1.SetString(&sharePoint->Url, "https://example.sharepoint.com/sites/team");
        sharePoint->IsOnline = true;
        sharePoint->Base.PlaceHolder = Module1.CreateSharePointPlace(sharePoint);
        CmjBoxFileBridge* box = New<CmjBoxFileBridge>();
        box->Base.PlaceHolder = Module1.CreateBoxPlace(box);
        CmjDropboxFileBridge* dropbox = New<CmjDropboxFileBridge>();
        dropbox->Base.PlaceHolder = Module1.CreateDropboxPlace(dropbox);
        CmjGoogleDriveFileBridge* googleDrive = New<CmjGoogleDriveFileBridge>();
        googleDrive->Base.PlaceHolder = Module1.CreateGoogleDrivePlace(googleDrive);
        CmjMindManagerCloudFileBridge* cloud = New<CmjMindManagerCloudFileBridge>();
        cloud->Base.PlaceHolder = Module1.CreateCloudPlace(cloud);
        CmjOneDriveFileBridge* oneDrive = NewOneDriveBridge();

        // A bare bridge never had a place created, so HasPlace is false.
        Assert.False(Module1.HasPlace(New<CmjRemoteFileBridge>()));
        Assert.True(Module1.HasPlace(&webDav->Base));
        Assert.True(Module1.IsOverrideSupported(&webDav->Base));
        Assert.False(Module1.IsVersionSupported(&webDav->Base));
        Assert.False(Module1.SupportsErrorHandling(&webDav->Base));
        Assert.True(Module1.IsCheckOutSupported(&sharePoint->Base));
        Assert.True(Module1.IsDiscardCheckOutSupported(&sharePoint->Base));
        Assert.False(Module1.IsCheckOutRequired(&sharePoint->Base));
        Assert.True(Module1.SupportsErrorHandling(&sharePoint->Base));
        Assert.True(Module1.SharePointPlaceIsOnline(sharePoint));
        // An address under the place's Url belongs to the place; a sibling site does not, unless
        // the last argument is true.
        Assert.True(Module1.SharePointIsPlaceAddress(sharePoint, ModuleTests.NewString("https://example.sharepoint.com/sites/team/doc.docx"), false));
        Assert.False(Module1.SharePointIsPlaceAddress(sharePoint, ModuleTests.NewString("https://example.sharepoint.com/sites/other"), false));
        Assert.True(Module1.SharePointIsPlaceAddress(sharePoint, ModuleTests.NewString("https://example.sharepoint.com/sites/other"), true));
        Assert.True(Module1.IsLockSupported(&box->Base));
        Assert.False(Module1.IsManualLockSupported(&box->Base));
        Assert.True(Module1.IsVersionSupported(&dropbox->Base));
        Assert.False(Module1.IsVersionSupported(&googleDrive->Base));
        Assert.True(Module1.IsManualLockSupported(&cloud->Base));
        Assert.True(Module1.SupportsErrorHandling(&cloud->Base));
        Assert.False(Module1.IsLockSupported(&oneDrive->Base));
        // Treating the WebDAV bridge as a SharePoint one is rejected with InvalidCastException.
        Assert.Throws<InvalidCastException>(() => Module1.SharePointIsOnline((CmjSharePointFileBridge*)webDav));
    }

    [Fact]
    public void DownloadArrivesStopsOnTheCancelFlagAndFailsForAMissingItem()
    {
        CmjOneDriveFileBridge* bridge = NewOneDriveBridge();
        std.atomic_bool* cancelFlag = New<std.atomic_bool>();
        string destination = Path.Combine(s_driveRoot, "copy");
        ATL.CStringW* drive = ModuleTests.NewString("drive1");
        ATL.CStringW* path = ModuleTests.NewString(destination);

        // A successful copy returns true and writes the item's text to destination.
        Assert.True(Module1.OneDriveCopyDriveItemToLocal(bridge, drive, ModuleTests.NewString("small"), path, cancelFlag));
        Assert.Equal("contents", File.ReadAllText(destination));
        Assert.False(Module1.OneDriveCopyDriveItemToLocal(bridge, drive, ModuleTests.NewString("missing"), path, cancelFlag));
        // A freshly allocated bridge has no account and no place, so its copy fails.
        Assert.False(Module1.OneDriveCopyDriveItemToLocal(New<CmjOneDriveFileBridge>(), drive, ModuleTests.NewString("small"), path, cancelFlag));

        *(byte*)cancelFlag = 1;
        // The byte written just above raises the cancel flag, so copying the 16 MiB item returns
        // false.
        Assert.False(Module1.OneDriveCopyDriveItemToLocal(bridge, drive, ModuleTests.NewString("large"), path, cancelFlag));
    }

    [Fact]
    public void DialogsRecordWhatTheyShowAndBringTheUsersChoiceBack()
    {
        CmjOneDriveFileBridge* bridge = NewOneDriveBridge();
        // The preset choice is what the dialog hands back instead of a user's answer.
        UserDialog.CopyLinkChoice = new CopyLinkIntroductionResult { CopyLink = true };
        SmjCopyLinkIntroductionResult* result = Module1.InitCopyLinkIntroductionResult(New<SmjCopyLinkIntroductionResult>());
        Module1.ShowCopyLinkIntroduction(&bridge->Base, result, ModuleTests.NewString("file1"));
        Assert.True(result->CopyLink);
        Assert.False(result->ShareMindManagerCloud);
        // Showing the dialog leaves a RestSyncronizationContext installed as this thread's current
        // context.
        Assert.IsType<RestSyncronizationContext>(SynchronizationContext.Current);

        CmjMindManagerCloudFileBridge* cloud = New<CmjMindManagerCloudFileBridge>();
        cloud->Base.PlaceHolder = Module1.CreateCloudPlace(cloud);
        UserDialog.ShareChoice = new ShareIntroductionResult { DontShowAgain = true };
        var share = New<CmjMindManagerCloudFileBridge.SmjShareIntroductionResult>();
        Module1.ShowShareIntroduction(cloud, share);
        // Only DontShowAgain was set in the preset choice, so AllowShare stays false.
        Assert.False(share->AllowShare);
        Assert.True(share->DontShowAgain);

        Module1.ShareFile(&bridge->Base, ModuleTests.NewString("file2"));
        // Passing null as the bridge still records the ShareDisabled entry in UserDialog.Shown.
        Module1.ShowShareDisabled(null);
        Assert.Contains("OneDrivePlace.CopyLinkIntroduction file1", UserDialog.Shown);
        Assert.Contains("OneDrivePlace.ShareFile file2", UserDialog.Shown);
        Assert.Contains("ShareDisabled", UserDialog.Shown);
    }

    [Fact]
    public void ConfiguredRulesAndItemConversions()
    {
        CmjDropboxFileBridge* dropbox = New<CmjDropboxFileBridge>();
        Assert.False(Module1.DropboxIsConfigured(dropbox));
        Module1.SetString(&dropbox->FolderId, "folder");
        // Dropbox counts as configured once FolderId is non-empty, and the cloud place does once
        // UserName is set.
        Assert.True(Module1.DropboxIsConfigured(dropbox));
        CmjMindManagerCloudFileBridge* cloud = New<CmjMindManagerCloudFileBridge>();
        Assert.False(Module1.CloudIsConfigured(cloud));
        Module1.SetString(&cloud->UserName, "user");
        Assert.True(Module1.CloudIsConfigured(cloud));
        CmjGoogleDriveFileBridge* googleDrive = New<CmjGoogleDriveFileBridge>();
        Assert.False(Module1.GoogleDriveIsConfigured(googleDrive));
        Assert.True(Module1.OneDriveIsConfigured(NewOneDriveBridge()));

        SmjCCLItemInfo* item = New<SmjCCLItemInfo>();
        Module1.SetString(&item->Id, "id");
        // An item with an Id but no Name is invalid.
        Assert.False(Module1.IsCclItemValid(item));
        Module1.SetString(&item->Name, "name");
        item->Size = 42;
        SmjCCLItemInfo* copy = Module1.ConstructCclItemInfo(New<SmjCCLItemInfo>(), item);
        // Destroying the source's Name after the copy leaves the copy valid, so
        // ConstructCclItemInfo gives the copy its own string.
        Module1.DestroyString(&item->Name);
        Assert.True(Module1.IsCclItemValid(copy));
        Assert.Equal(42, copy->Size);
    }

    [Fact]
    public void AddressChecksOnGoodAndBadInput()
    {
        Assert.True(Module1.IsOnlineDomainAddress(ModuleTests.NewString("https://example.sharepoint.com/sites/a")));
        // The domain must appear in the host; the same text in the path is rejected.
        Assert.False(Module1.IsOnlineDomainAddress(ModuleTests.NewString("https://example.com/sharepoint.com")));
        Assert.True(Module1.IsInternalItemAddress(ModuleTests.NewString("https://example.com/_layouts/15/Doc.aspx")));
        Assert.False(Module1.IsInternalItemAddress(ModuleTests.NewString("not an address")));
        // The percent-encoded share link passes with the flag true, while a plain path with the
        // flag false does not.
        Assert.True(Module1.IsShareLinkItemAddress(ModuleTests.NewString("https%3A%2F%2Fexample.com%2F%3Aw%3A%2Fg%2Fabc"), true));
        Assert.False(Module1.IsShareLinkItemAddress(ModuleTests.NewString("https://example.com/w/g/abc"), false));
        Assert.True(Module1.IsSiteAddress(ModuleTests.NewString("https://example.com/sites/team"), 1000));
        Assert.False(Module1.IsSiteAddress(ModuleTests.NewString("ftp://example.com/sites/team"), 1000));
        // The extension check ignores case, so DOCX is accepted.
        Assert.True(Module1.IsSupportedByWebAppClient(ModuleTests.NewString("report.DOCX")));
        Assert.False(Module1.IsSupportedByWebAppClient(ModuleTests.NewString("map.txt")));
    }

    [Fact]
    public void WebDavServerCheckAsksTheServer()
    {
        // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/dav/";
        // The server accepts one connection, reads up to 4096 bytes of the request, and answers
        // 200 with an empty body before closing.
        Task server = Task.Run(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                stream.Read(new byte[4096], 0, 4096);
                byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                stream.Write(response, 0, response.Length);
            }
        });
        Assert.True(Module1.CanConnectToServer(ModuleTests.NewString(address)));
        // Waits at most 10 seconds for the server task, so a stuck accept cannot hang the test.
        server.Wait(10000);
        listener.Stop();
        // With the listener stopped, the connection is refused and the check fails; an unparsable
        // address fails as well.
        Assert.False(Module1.CanConnectToServer(ModuleTests.NewString(address)));
        Assert.False(Module1.CanConnectToServer(ModuleTests.NewString("no address")));
    }
}
