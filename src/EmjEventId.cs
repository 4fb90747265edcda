using System;
using System.Runtime.InteropServices;

/// <summary>
/// Ids of the events that the bridges raise to the handlers the host registered.
/// </summary>
enum EmjEventId
{
    TaskStarted,
    TaskProgress,
    TaskCompleted,
    TaskCanceled,
    TaskFinished,
    TaskFailed,
    UploadCompleted,
    DownloadCompleted,
    TaskEvent,
    PlaceTaskCompleted,
    CheckFiles,
    CheckFolderSecurity,
    CheckMapSecurity,
    CheckMapInUse,
    ConfirmDeleteQuickAccessFolder,
    ConfirmOverwriteMap,
    ConfirmOverwriteFile,
    SelectFolder,
    InsertLink,
    DeleteLink,
    FollowLink,
    FixUpLink,
    CheckLaunchUrl,
    LaunchUrl,
    DisplayWarningDialogForURL,
    FollowingTopic,
    UnfollowingTopic,
    NotificationReplyTopicFollowing,
    NotificationReplyTopicUnfollowing,
    PublicationNotificationOptionsChanged,
    EmailUser,
    ChatWithUser,
    VideoCallWithUser,
    VoiceCallWithUser,
    GetProductLicense,
    ActivateForRemoteResource,
    ShowFeedback,
    ShowTaskSyncNotification,
    RequestRemoteMmLocking,
    RegisterRemoteMmUnlocking,
    ChangePicturePassword,
    ShowGotoResource,
    GridReaderTaskCompleted,
    Count
};

/// <summary>
/// One entry per event id: the handler's function pointer, or the context handed to it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
unsafe struct SmjEventTable
{
    internal fixed Int64 Entries[(int)EmjEventId.Count];
};
