// Stand-in for the maker's remote file places. A place's drive is a local folder that the setting
// REMOTE_DRIVE_ROOT names (<root>/<driveId>/<itemId>); dialogs record what they were asked to show
// and answer with the choice that UserDialog holds, the user's click.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Elnerex.Wildcat.RestClient.RemoteFiles
{
    public interface IRemoteFileClientHost
    {
    }

    public sealed class RemoteRequestHost
    {
        public static readonly RemoteRequestHost Empty = new RemoteRequestHost();
    }

    public class CopyLinkIntroductionResult
    {
        public bool CopyLink { get; set; }
        public bool ShareMindManagerCloud { get; set; }
    }

    public class ShareIntroductionResult
    {
        public bool AllowShare { get; set; }
        public bool DontShowAgain { get; set; }
    }

    /// <summary>
    /// What the dialogs were asked to show, and the user's click they answer with.
    /// </summary>
    public static class UserDialog
    {
        public static readonly List<string> Shown = new List<string>();
        public static CopyLinkIntroductionResult CopyLinkChoice = new CopyLinkIntroductionResult();
        public static ShareIntroductionResult ShareChoice = new ShareIntroductionResult();

        internal static void Show(string dialog)
        {
            lock (Shown)
            {
                Shown.Add(dialog);
            }
        }
    }

    public interface IRemoteFilePlace
    {
        bool IsCheckOutSupported { get; }
        bool IsCheckOutRequired { get; }
        bool IsManualLockSupported { get; }
        bool IsLockSupported { get; }
        bool IsOverrideSupported { get; }
        bool IsDiscardCheckOutSupported { get; }
        bool IsVersionSupported { get; }
        void ShareFile(string fileId, RemoteRequestHost host);
        void ManagePermissions(string fileId, RemoteRequestHost host);
        CopyLinkIntroductionResult ShowCopyLinkIntroduction(string fileId);
    }

    public interface IRemoteFilePlaceErrorHandling
    {
    }

    public interface ISharePointRemoteFilePlace : IRemoteFilePlace
    {
        bool IsSharepointOnline { get; }
        bool IsPlaceAddress(string address, bool checkHostOnly);
    }

    public interface IMindManagerCloudRemoteFilePlace : IRemoteFilePlace
    {
        ShareIntroductionResult ShowShareIntroduction();
    }

    [Flags]
    internal enum PlaceFeatures
    {
        None = 0,
        CheckOut = 1,
        CheckOutRequired = 2,
        ManualLock = 4,
        Lock = 8,
        Override = 16,
        DiscardCheckOut = 32,
        Versions = 64
    }

    public abstract class RemoteFilePlace : IRemoteFilePlace
    {
        private readonly PlaceFeatures m_features;

        internal RemoteFilePlace(PlaceFeatures features)
        {
            m_features = features;
        }

        public IRemoteFileClientHost Host { get; set; }

        public bool IsCheckOutSupported => (m_features & PlaceFeatures.CheckOut) != 0;
        public bool IsCheckOutRequired => (m_features & PlaceFeatures.CheckOutRequired) != 0;
        public bool IsManualLockSupported => (m_features & PlaceFeatures.ManualLock) != 0;
        public bool IsLockSupported => (m_features & PlaceFeatures.Lock) != 0;
        public bool IsOverrideSupported => (m_features & PlaceFeatures.Override) != 0;
        public bool IsDiscardCheckOutSupported => (m_features & PlaceFeatures.DiscardCheckOut) != 0;
        public bool IsVersionSupported => (m_features & PlaceFeatures.Versions) != 0;

        public void ShareFile(string fileId, RemoteRequestHost host)
        {
            UserDialog.Show(GetType().Name + ".ShareFile " + fileId);
        }

        public void ManagePermissions(string fileId, RemoteRequestHost host)
        {
            UserDialog.Show(GetType().Name + ".ManagePermissions " + fileId);
        }

        public CopyLinkIntroductionResult ShowCopyLinkIntroduction(string fileId)
        {
            UserDialog.Show(GetType().Name + ".CopyLinkIntroduction " + fileId);
            return UserDialog.CopyLinkChoice;
        }

        /// <summary>
        /// Copies the drive item to destPath; false when the item is not on the drive.
        /// </summary>
        public Task<bool> DownloadCCLFileAsync(string driveId, string itemId, string destPath, CancellationToken token)
        {
            return Task.Run(async () =>
            {
                string source = Path.Combine(Environment.GetEnvironmentVariable("REMOTE_DRIVE_ROOT"), driveId, itemId);
                if (!File.Exists(source))
                {
                    return false;
                }
                using (FileStream input = File.OpenRead(source))
                using (FileStream output = File.Create(destPath))
                {
                    await input.CopyToAsync(output, 81920, token).ConfigureAwait(false);
                }
                return true;
            }, token);
        }
    }

    public class WebDavPlace : RemoteFilePlace
    {
        public WebDavPlace(string url) : base(PlaceFeatures.ManualLock | PlaceFeatures.Lock | PlaceFeatures.Override)
        {
        }
    }

    public class SharePointPlace : RemoteFilePlace, ISharePointRemoteFilePlace, IRemoteFilePlaceErrorHandling
    {
        private readonly Uri m_url;

        public SharePointPlace(string url, bool isOnline) : base(PlaceFeatures.CheckOut | PlaceFeatures.Lock | PlaceFeatures.DiscardCheckOut | PlaceFeatures.Versions)
        {
            m_url = new Uri(url);
            IsSharepointOnline = isOnline;
        }

        public bool IsSharepointOnline { get; }

        /// <summary>
        /// The address is on the place's host and, unless only the host is checked, under its path.
        /// </summary>
        public bool IsPlaceAddress(string address, bool checkHostOnly)
        {
            return Uri.TryCreate(address, UriKind.Absolute, out Uri uri)
                && string.Equals(uri.Host, m_url.Host, StringComparison.OrdinalIgnoreCase)
                && (checkHostOnly || uri.AbsolutePath.StartsWith(m_url.AbsolutePath, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class BoxPlace : RemoteFilePlace
    {
        public BoxPlace(string accountId, string folderId) : base(PlaceFeatures.Lock | PlaceFeatures.Versions)
        {
        }
    }

    public class OneDrivePlace : RemoteFilePlace
    {
        public OneDrivePlace(string accountId) : base(PlaceFeatures.Versions)
        {
        }
    }

    public class DropboxPlace : RemoteFilePlace
    {
        public DropboxPlace(string accountId, string folderId) : base(PlaceFeatures.Versions)
        {
        }
    }

    public class GoogleDrivePlace : RemoteFilePlace
    {
        public GoogleDrivePlace(string accountId) : base(PlaceFeatures.None)
        {
        }
    }

    public class MindManagerCloudPlace : RemoteFilePlace, IMindManagerCloudRemoteFilePlace, IRemoteFilePlaceErrorHandling
    {
        public MindManagerCloudPlace(string userName, string accountId) : base(PlaceFeatures.ManualLock | PlaceFeatures.Lock | PlaceFeatures.Versions)
        {
        }

        public ShareIntroductionResult ShowShareIntroduction()
        {
            UserDialog.Show("ShareIntroduction");
            return UserDialog.ShareChoice;
        }

        public static void ShowShareInvalidLicense(IRemoteFileClientHost host)
        {
            UserDialog.Show("ShareInvalidLicense");
        }

        public static void ShowShareDisabled(IRemoteFileClientHost host)
        {
            UserDialog.Show("ShareDisabled");
        }
    }

    public static class SharePointUtilities
    {
        public static bool IsOnlineDomainAddress(string address)
        {
            return Uri.TryCreate(address, UriKind.Absolute, out Uri uri) && uri.Host.EndsWith(".sharepoint.com", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsInternalItemAddress(string address)
        {
            return Uri.TryCreate(address, UriKind.Absolute, out Uri uri) && uri.AbsolutePath.IndexOf("/_layouts/", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// A share link's path starts with /:x:/, x the kind of item.
        /// </summary>
        public static bool IsShareLinkItemAddress(string address, bool isEncoded)
        {
            string text = isEncoded ? Uri.UnescapeDataString(address) : address;
            return Uri.TryCreate(text, UriKind.Absolute, out Uri uri) && Regex.IsMatch(uri.AbsolutePath, "^/:[a-z]:/", RegexOptions.IgnoreCase);
        }

        public static bool IsSiteAddress(string address, int requestTimeout, CancellationToken? cancellationToken)
        {
            return Uri.TryCreate(address, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && Regex.IsMatch(uri.AbsolutePath, "^/(sites|teams)/[^/]+", RegexOptions.IgnoreCase);
        }
    }

    public static class RemoteFileUtils
    {
        public static bool IsSupportedByWebAppClient(string filename)
        {
            switch (Path.GetExtension(filename).ToLowerInvariant())
            {
                case ".docx":
                case ".xlsx":
                case ".pptx":
                    return true;
                default:
                    return false;
            }
        }
    }

    public static class WebDavUtilities
    {
        /// <summary>
        /// Asks the server for its options over HTTP: true when it answers at all.
        /// </summary>
        public static bool CanConnectToServer(string address)
        {
            if (!Uri.TryCreate(address, UriKind.Absolute, out Uri uri))
            {
                return false;
            }
            HttpWebRequest request = WebRequest.CreateHttp(uri);
            request.Method = "OPTIONS";
            request.Timeout = 10000;
            try
            {
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException exception)
            {
                exception.Response?.Dispose();
                return exception.Response != null;
            }
        }
    }
}
