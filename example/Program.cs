// Does the host's part: starts the module, attaches a OneDrive place to a bridge, downloads a drive
// item from the stand-in drive (the folder that REMOTE_DRIVE_ROOT names) and uninitializes.
// Usage: MmWildcatBridge.Example <accountId> <driveId> <itemId> <destinationPath>
using System;
using System.IO;

internal static class Program
{
    private static unsafe ATL.CStringW* NewString(string text)
    {
        return Module1.SetString((ATL.CStringW*)Module1.@new(4u), text);
    }

    private static unsafe int Main(string[] args)
    {
        // Exit codes: 2 for a wrong argument count, 1 when the download reports false, 0 when it
        // succeeds.
        if (args.Length != 4)
        {
            Console.Error.WriteLine("usage: MmWildcatBridge.Example <accountId> <driveId> <itemId> <destinationPath>");
            return 2;
        }
        // The UI host is initialized before any bridge work and uninitialized only after the
        // bridge's holder is reset at the end.
        Module1.RegisterAtExit();
        Module1.InitializeUiHost((ImjRemoteApplicationHost*)Module1.@new(4u));
        Module1.SetUiColorScheme(EmjColorScheme.MmDocumentColorSchemeDefault);

        // The account id and host are filled in before CreateOneDrivePlace is called, and its
        // result becomes the bridge's place holder.
        CmjOneDriveFileBridge* bridge = (CmjOneDriveFileBridge*)Module1.@new((uint)sizeof(CmjOneDriveFileBridge));
        Module1.SetString(&bridge->AccountId, args[0]);
        bridge->Base.Host = (ImjRemoteBridgeHost*)Module1.@new(4u);
        Console.WriteLine("configured: " + Module1.OneDriveIsConfigured(bridge));
        bridge->Base.PlaceHolder = Module1.CreateOneDrivePlace(bridge);

        // The feature queries take the base part of the bridge rather than the OneDrive bridge
        // itself.
        CmjRemoteFileBridge* place = &bridge->Base;
        Console.WriteLine("check out supported: " + Module1.IsCheckOutSupported(place));
        Console.WriteLine("check out required: " + Module1.IsCheckOutRequired(place));
        Console.WriteLine("manual lock supported: " + Module1.IsManualLockSupported(place));
        Console.WriteLine("lock supported: " + Module1.IsLockSupported(place));
        Console.WriteLine("override supported: " + Module1.IsOverrideSupported(place));
        Console.WriteLine("discard check out supported: " + Module1.IsDiscardCheckOutSupported(place));
        Console.WriteLine("version supported: " + Module1.IsVersionSupported(place));

        // This one-byte atomic flag is handed to the copy as its cancel flag; nothing in Main ever
        // sets it.
        std.atomic_bool* cancelFlag = (std.atomic_bool*)Module1.@new(1u);
        bool downloaded = Module1.OneDriveCopyDriveItemToLocal(bridge, NewString(args[1]), NewString(args[2]), NewString(args[3]), cancelFlag);
        // File.Exists is checked separately from downloaded, so a file already at the destination
        // path is reported even when the copy returned false.
        Console.WriteLine("downloaded: " + downloaded + ", " + (File.Exists(args[3]) ? new FileInfo(args[3]).Length + " bytes at " + args[3] : "no file"));

        // Resets the unique_ptr at byte offset 4 of the bridge to null before the UI host is
        // uninitialized.
        Module1.ResetPointer((std.unique_ptr_CmjCliObjectHolder*)((byte*)bridge + 4), 0);
        Module1.UninitializeUiHost();
        return downloaded ? 0 : 1;
    }
}
