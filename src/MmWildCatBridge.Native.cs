/*
 * Connects native remote-file bridge structures to managed remote place objects. Native info
 * structs are copied field by field: strings go through AssignString and plain values are assigned
 * directly. Each service's Create*Place method reads account, folder or URL fields from its
 * bridge, builds a managed place, and gives it a host wrapper around the bridge's native host.
 * HoldPlace then wraps that place in a native object holder, and later calls reach the place again
 * through GetPlace, so a place must be created and stored before any capability, sharing or dialog
 * call. Task callbacks come in with the bridge as an untyped handlerData pointer, are cast back,
 * and are dispatched through the bridge's parallel handler and context tables indexed by
 * EmjEventId.
 */
using System.Threading;
using System.Threading.Tasks;
using Elnerex.Wildcat.RestClient.RemoteFiles;

/// <summary>
/// Native bridge functions shared by the remote file bridges.
/// </summary>
internal partial class Module1 {
  #region native structure conversion
  //-----------------------------------------------------------------------------------------------------------

  /// <summary>
  /// Assigns one error info structure to another.
  /// </summary>
  internal static unsafe SmjRemoteErrorInfo* AssignErrorInfo(SmjRemoteErrorInfo* target, SmjRemoteErrorInfo* source) {
    // Code is a plain value; the two string fields go through AssignString instead of raw field
    // copies.
    target->Code = source->Code;
    AssignString(&target->Message, &source->Message);
    AssignString(&target->Details, &source->Details);
    return target;
  }

  /// <summary>
  /// Copy-constructs an authorization info structure.
  /// </summary>
  internal static unsafe SmjRemoteAuthorizationInfo* ConstructAuthorizationInfo(SmjRemoteAuthorizationInfo* target, SmjRemoteAuthorizationInfo* source) {
    // The body matches AssignAuthorizationInfo field for field, so a string field added to the
    // structure has to be added to both methods.
    AssignString(&target->UserName, &source->UserName);
    AssignString(&target->Password, &source->Password);
    AssignString(&target->Domain, &source->Domain);
    AssignString(&target->Url, &source->Url);
    AssignString(&target->AccessToken, &source->AccessToken);
    AssignString(&target->RefreshToken, &source->RefreshToken);
    AssignString(&target->TokenType, &source->TokenType);
    return target;
  }

  /// <summary>
  /// Assigns one authorization info structure to another.
  /// </summary>
  internal static unsafe SmjRemoteAuthorizationInfo* AssignAuthorizationInfo(SmjRemoteAuthorizationInfo* target, SmjRemoteAuthorizationInfo* source) {
    AssignString(&target->UserName, &source->UserName);
    AssignString(&target->Password, &source->Password);
    AssignString(&target->Domain, &source->Domain);
    AssignString(&target->Url, &source->Url);
    AssignString(&target->AccessToken, &source->AccessToken);
    AssignString(&target->RefreshToken, &source->RefreshToken);
    AssignString(&target->TokenType, &source->TokenType);
    return target;
  }

  /// <summary>
  /// Initializes a copy link introduction result with both choices off.
  /// </summary>
  internal static unsafe SmjCopyLinkIntroductionResult* InitCopyLinkIntroductionResult(SmjCopyLinkIntroductionResult* target) {
    // Both flags start false, so a caller reading the struct sees "no action chosen" until a
    // dialog result is written into it.
    target->CopyLink = false;
    target->ShareMindManagerCloud = false;
    return target;
  }

  /// <summary>
  /// Copy-constructs a copy link introduction result.
  /// </summary>
  internal static unsafe SmjCopyLinkIntroductionResult* InitCopyLinkIntroductionResult(SmjCopyLinkIntroductionResult* target, SmjCopyLinkIntroductionResult* source) {
    // This overload takes a source and copies both flags, which makes it identical to
    // AssignCopyLinkIntroductionResult.
    target->CopyLink = source->CopyLink;
    target->ShareMindManagerCloud = source->ShareMindManagerCloud;
    return target;
  }

  /// <summary>
  /// Assigns one copy link introduction result to another.
  /// </summary>
  internal static unsafe SmjCopyLinkIntroductionResult* AssignCopyLinkIntroductionResult(SmjCopyLinkIntroductionResult* target, SmjCopyLinkIntroductionResult* source) {
    target->CopyLink = source->CopyLink;
    target->ShareMindManagerCloud = source->ShareMindManagerCloud;
    return target;
  }

  /// <summary>
  /// Indicates if the item has both an id and a name.
  /// </summary>
  internal static unsafe bool IsCclItemValid(SmjCCLItemInfo* item) {
    // Both Id and Name must be non-empty; an item with an Id but an empty Name is invalid. The
    // casts reinterpret the CStringW fields as CSimpleStringW so that IsEmptyString can read them.
    return !IsEmptyString((ATL.CSimpleStringW*)&item->Id) && !IsEmptyString((ATL.CSimpleStringW*)&item->Name);
  }

  /// <summary>
  /// Copy-constructs an item info structure.
  /// </summary>
  internal static unsafe SmjCCLItemInfo* ConstructCclItemInfo(SmjCCLItemInfo* target, SmjCCLItemInfo* source) {
    // The four strings go through AssignString, while IsFolder, Modified and Size are assigned as
    // values. Keep this in step with AssignCclItemInfo, which sets the same seven fields.
    AssignString(&target->Id, &source->Id);
    AssignString(&target->Name, &source->Name);
    AssignString(&target->ParentId, &source->ParentId);
    target->IsFolder = source->IsFolder;
    AssignString(&target->Url, &source->Url);
    target->Modified = source->Modified;
    target->Size = source->Size;
    return target;
  }

  /// <summary>
  /// Assigns one item info structure to another.
  /// </summary>
  internal static unsafe SmjCCLItemInfo* AssignCclItemInfo(SmjCCLItemInfo* target, SmjCCLItemInfo* source) {
    AssignString(&target->Id, &source->Id);
    AssignString(&target->Name, &source->Name);
    AssignString(&target->ParentId, &source->ParentId);
    target->IsFolder = source->IsFolder;
    AssignString(&target->Url, &source->Url);
    target->Modified = source->Modified;
    target->Size = source->Size;
    return target;
  }
  #endregion

  #region remote file bridge
  //-----------------------------------------------------------------------------------------------------------

  /// <summary>
  /// Gets the native bridge host.
  /// </summary>
  internal static unsafe ImjRemoteBridgeHost* GetHost(CmjRemoteFileBridge* bridge) {
    // Returns the raw host pointer. The Create*Place methods wrap the same bridge->Base.Host in a
    // CmjRemoteFileClientHost for the managed place.
    return bridge->Host;
  }

  internal static unsafe bool RemoteIdOnlyPossibilities(CmjRemoteFileBridge* bridge) {
    return true;
  }

  /// <summary>
  /// Native-callable trampoline. handlerData is the bridge pointer that was registered together
  /// with this callback; it is cast back and forwarded to the bridge overload, which raises
  /// TaskStarted. handlerData must really point at a CmjRemoteFileBridge.
  /// </summary>
  internal static unsafe void OnTaskStarted(CmjCliObjectHolder* taskHolder, void* handlerData) {
    OnTaskStarted((CmjRemoteFileBridge*)handlerData, taskHolder);
  }

  /// <summary>
  /// Same pattern as OnTaskStarted, forwarding to the overload that raises TaskProgress.
  /// </summary>
  internal static unsafe void OnTaskProgress(CmjCliObjectHolder* taskHolder, void* handlerData) {
    OnTaskProgress((CmjRemoteFileBridge*)handlerData, taskHolder);
  }

  /// <summary>
  /// Forwards to the overload that raises the generic TaskCompleted event, not PlaceTaskCompleted.
  /// </summary>
  internal static unsafe void OnTaskCompleted(CmjCliObjectHolder* taskHolder, void* handlerData) {
    OnTaskCompleted((CmjRemoteFileBridge*)handlerData, taskHolder);
  }

  internal static unsafe void OnTaskCanceled(CmjCliObjectHolder* taskHolder, void* handlerData) {
    OnTaskCanceled((CmjRemoteFileBridge*)handlerData, taskHolder);
  }

  internal static unsafe void OnTaskFinished(CmjCliObjectHolder* taskHolder, void* handlerData) {
    OnTaskFinished((CmjRemoteFileBridge*)handlerData, taskHolder);
  }

  /// <summary>
  /// Forwards to the overload that raises TaskFailed; the handler gets the task holder and can read
  /// the failure from it.
  /// </summary>
  internal static unsafe void OnTaskFailed(CmjCliObjectHolder* taskHolder, void* handlerData) {
    OnTaskFailed((CmjRemoteFileBridge*)handlerData, taskHolder);
  }

  internal static unsafe void OnUploadCompleted(CmjCliObjectHolder* taskHolder, void* handlerData) {
    OnUploadCompleted((CmjRemoteFileBridge*)handlerData, taskHolder);
  }

  internal static unsafe void OnDownloadCompleted(CmjCliObjectHolder* taskHolder, void* handlerData) {
    OnDownloadCompleted((CmjRemoteFileBridge*)handlerData, taskHolder);
  }

  /// <summary>
  /// Both holders are forwarded, but the bridge overload passes only eventArgsHolder on to the
  /// registered handler.
  /// </summary>
  internal static unsafe void OnTaskEvent(CmjCliObjectHolder* objectHolder, CmjCliObjectHolder* eventArgsHolder, void* handlerData) {
    OnTaskEvent((CmjRemoteFileBridge*)handlerData, objectHolder, eventArgsHolder);
  }

  /// <summary>
  /// The service-specific trampolines cast handlerData to the derived bridge type and reach the
  /// event tables through its Base member, so handlerData must point at a CmjBoxFileBridge here.
  /// </summary>
  internal static unsafe void OnBoxTaskCompleted(CmjCliObjectHolder* taskHolder, void* handlerData) {
    OnBoxTaskCompleted((CmjBoxFileBridge*)handlerData, taskHolder);
  }

  internal static unsafe void OnOneDriveTaskCompleted(CmjCliObjectHolder* taskHolder, void* handlerData) {
    OnOneDriveTaskCompleted((CmjOneDriveFileBridge*)handlerData, taskHolder);
  }

  internal static unsafe void OnSharePointTaskCompleted(CmjCliObjectHolder* taskHolder, void* handlerData) {
    OnSharePointTaskCompleted((CmjSharePointFileBridge*)handlerData, taskHolder);
  }

  internal static unsafe void OnMindManagerCloudTaskCompleted(CmjCliObjectHolder* taskHolder, void* handlerData) {
    OnMindManagerCloudTaskCompleted((CmjMindManagerCloudFileBridge*)handlerData, taskHolder);
  }

  /// <summary>
  /// Every call returns the same shared runtime class, which is created once in the static field
  /// below.
  /// </summary>
  internal static unsafe CRuntimeClass* GetRuntimeClass() {
    return GetBridgeRuntimeClass();
  }

  /// <summary>
  /// The static readonly initializer runs once, when the type is initialized, so all bridges share
  /// this single allocation.
  /// </summary>
  private static readonly unsafe CRuntimeClass* s_pBridgeRuntimeClass = CreateBridgeRuntimeClass();

  private static unsafe CRuntimeClass* CreateBridgeRuntimeClass() {
    // Only m_nObjectSize is filled in, and it is taken from sizeof(CmjRemoteFileBridge).
    CRuntimeClass* runtimeClass = (CRuntimeClass*)@new((uint)sizeof(CRuntimeClass));
    runtimeClass->m_nObjectSize = sizeof(CmjRemoteFileBridge);
    return runtimeClass;
  }

  internal static unsafe CRuntimeClass* GetBridgeRuntimeClass() {
    return s_pBridgeRuntimeClass;
  }

  /// <summary>
  /// Indicates if a remote place is attached.
  /// </summary>
  internal static unsafe bool HasPlace(CmjRemoteFileBridge* bridge) {
    // GetPlace dereferences the holder without a null check, so this is the test to make before
    // calling anything that goes through GetPlace.
    return bridge->PlaceHolder != null;
  }

  internal static unsafe int GetPendingTaskCount(CmjRemoteFileBridge* bridge) {
    return 0;
  }

  internal static unsafe bool IsCheckOutSupported(CmjRemoteFileBridge* bridge) {
    // The capability queries cast the place to IRemoteFilePlace. A place that does not implement
    // the interface makes the cast throw InvalidCastException, and the exception is not caught
    // here.
    return ((IRemoteFilePlace)GetPlace(bridge)).IsCheckOutSupported;
  }

  internal static unsafe bool IsCheckOutRequired(CmjRemoteFileBridge* bridge) {
    return ((IRemoteFilePlace)GetPlace(bridge)).IsCheckOutRequired;
  }

  internal static unsafe bool IsManualLockSupported(CmjRemoteFileBridge* bridge) {
    return ((IRemoteFilePlace)GetPlace(bridge)).IsManualLockSupported;
  }

  internal static unsafe bool IsLockSupported(CmjRemoteFileBridge* bridge) {
    return ((IRemoteFilePlace)GetPlace(bridge)).IsLockSupported;
  }

  internal static unsafe bool IsOverrideSupported(CmjRemoteFileBridge* bridge) {
    return ((IRemoteFilePlace)GetPlace(bridge)).IsOverrideSupported;
  }

  internal static unsafe bool IsDiscardCheckOutSupported(CmjRemoteFileBridge* bridge) {
    return ((IRemoteFilePlace)GetPlace(bridge)).IsDiscardCheckOutSupported;
  }

  internal static unsafe bool IsVersionSupported(CmjRemoteFileBridge* bridge) {
    return ((IRemoteFilePlace)GetPlace(bridge)).IsVersionSupported;
  }

  /// <summary>
  /// Shares a file.
  /// </summary>
  internal static unsafe void ShareFile(CmjRemoteFileBridge* bridge, ATL.CStringW* fileId) {
    // Installs the REST synchronization context on the calling thread before the place call, so
    // the place's work runs under that context.
    Elnerex.IO.Utilities.RestSyncronizationContext.SetSynchronizationContext();
    ((IRemoteFilePlace)GetPlace(bridge)).ShareFile(ToManaged(fileId), RemoteRequestHost.Empty);
  }

  /// <summary>
  /// Manages the permissions of a file.
  /// </summary>
  internal static unsafe void ManagePermissions(CmjRemoteFileBridge* bridge, ATL.CStringW* fileId) {
    // Sets the same synchronization context first, as ShareFile does, before handing the managed
    // file id to the place.
    Elnerex.IO.Utilities.RestSyncronizationContext.SetSynchronizationContext();
    ((IRemoteFilePlace)GetPlace(bridge)).ManagePermissions(ToManaged(fileId), RemoteRequestHost.Empty);
  }

  /// <summary>
  /// Shows the copy link introduction and returns the user's choices.
  /// </summary>
  internal static unsafe SmjCopyLinkIntroductionResult* ShowCopyLinkIntroduction(CmjRemoteFileBridge* bridge, SmjCopyLinkIntroductionResult* result, ATL.CStringW* fileId) {
    Elnerex.IO.Utilities.RestSyncronizationContext.SetSynchronizationContext();
    // Both choices are cleared before the dialog, so if the place call throws, the caller's struct
    // holds false rather than stale values.
    result->CopyLink = false;
    result->ShareMindManagerCloud = false;
    CopyLinkIntroductionResult introduction = ((IRemoteFilePlace)GetPlace(bridge)).ShowCopyLinkIntroduction(ToManaged(fileId));
    // The managed result's fields are copied back one by one into the caller's native struct,
    // which is also returned to allow chaining.
    result->CopyLink = introduction.CopyLink;
    result->ShareMindManagerCloud = introduction.ShareMindManagerCloud;
    return result;
  }

  /// <summary>
  /// Indicates if the place handles its errors itself.
  /// </summary>
  internal static unsafe bool SupportsErrorHandling(CmjRemoteFileBridge* bridge) {
    // An `is` test returns false instead of throwing, both when the place lacks the interface and
    // when the held object is null.
    return GetPlace(bridge) is IRemoteFilePlaceErrorHandling;
  }

  internal static unsafe bool TryRaiseTaskEvent(CmjRemoteFileBridge* bridge, CmjCliObjectHolder* task, EmjEventId eventId) {
    // Uses the bridge's own handler and context tables; the bool says whether a handler was
    // registered.
    return TryRaiseTaskEvent(task, eventId, &bridge->EventHandlers, &bridge->EventContexts);
  }

  internal static unsafe void RaiseTaskEvent(CmjRemoteFileBridge* bridge, CmjCliObjectHolder* task, EmjEventId eventId) {
    RaiseTaskEvent(task, eventId, &bridge->EventHandlers, &bridge->EventContexts);
  }

  /// <summary>
  /// Each OnX bridge overload maps its callback to exactly one EmjEventId and raises it on the
  /// bridge's tables; an event with no registered handler is silently skipped.
  /// </summary>
  internal static unsafe void OnTaskCanceled(CmjRemoteFileBridge* bridge, CmjCliObjectHolder* taskHolder) {
    RaiseTaskEvent(taskHolder, EmjEventId.TaskCanceled, &bridge->EventHandlers, &bridge->EventContexts);
  }

  internal static unsafe void OnTaskFinished(CmjRemoteFileBridge* bridge, CmjCliObjectHolder* taskHolder) {
    RaiseTaskEvent(taskHolder, EmjEventId.TaskFinished, &bridge->EventHandlers, &bridge->EventContexts);
  }

  internal static unsafe void OnUploadCompleted(CmjRemoteFileBridge* bridge, CmjCliObjectHolder* taskHolder) {
    RaiseTaskEvent(taskHolder, EmjEventId.UploadCompleted, &bridge->EventHandlers, &bridge->EventContexts);
  }

  internal static unsafe void OnDownloadCompleted(CmjRemoteFileBridge* bridge, CmjCliObjectHolder* taskHolder) {
    RaiseTaskEvent(taskHolder, EmjEventId.DownloadCompleted, &bridge->EventHandlers, &bridge->EventContexts);
  }

  internal static unsafe void OnTaskStarted(CmjRemoteFileBridge* bridge, CmjCliObjectHolder* taskHolder) {
    RaiseTaskEvent(taskHolder, EmjEventId.TaskStarted, &bridge->EventHandlers, &bridge->EventContexts);
  }

  internal static unsafe void OnTaskProgress(CmjRemoteFileBridge* bridge, CmjCliObjectHolder* taskHolder) {
    RaiseTaskEvent(taskHolder, EmjEventId.TaskProgress, &bridge->EventHandlers, &bridge->EventContexts);
  }

  internal static unsafe void OnTaskCompleted(CmjRemoteFileBridge* bridge, CmjCliObjectHolder* taskHolder) {
    RaiseTaskEvent(taskHolder, EmjEventId.TaskCompleted, &bridge->EventHandlers, &bridge->EventContexts);
  }

  internal static unsafe void OnTaskFailed(CmjRemoteFileBridge* bridge, CmjCliObjectHolder* taskHolder) {
    RaiseTaskEvent(taskHolder, EmjEventId.TaskFailed, &bridge->EventHandlers, &bridge->EventContexts);
  }

  /// <summary>
  /// The handler gets the event args holder.
  /// </summary>
  internal static unsafe void OnTaskEvent(CmjRemoteFileBridge* bridge, CmjCliObjectHolder* objectHolder, CmjCliObjectHolder* eventArgsHolder) {
    // The registered handler receives eventArgsHolder, not objectHolder, as its task argument.
    RaiseTaskEvent(eventArgsHolder, EmjEventId.TaskEvent, &bridge->EventHandlers, &bridge->EventContexts);
  }

  /// <summary>
  /// Calls the handler that the host registered for the event with the task holder and the
  /// handler's context, and says whether there was one.
  /// </summary>
  internal static unsafe bool TryRaiseTaskEvent(CmjCliObjectHolder* task, EmjEventId eventId, SmjEventTable* handlers, SmjEventTable* contexts) {
    // Entries holds raw addresses. The slot for eventId is reinterpreted as an unmanaged function
    // pointer taking (holder, context). A handler and its context share one index in the two
    // parallel tables, so for TaskProgress both come from Entries[(int)EmjEventId.TaskProgress].
    // eventId must lie within the tables' length.
    var handler = (delegate*<CmjCliObjectHolder*, void*, void>)(void*)handlers->Entries[(int)eventId];
    // An empty slot means the host registered nothing for this event, so the method returns false
    // without calling anything.
    if (handler == null) {
      return false;
    }
    handler(task, (void*)contexts->Entries[(int)eventId]);
    return true;
  }

  internal static unsafe void RaiseTaskEvent(CmjCliObjectHolder* task, EmjEventId eventId, SmjEventTable* handlers, SmjEventTable* contexts) {
    // The bool is discarded, so raising an event with no handler does nothing.
    TryRaiseTaskEvent(task, eventId, handlers, contexts);
  }

  /// <summary>
  /// Waits for a task, cancelling it when the native cancel flag is raised.
  /// </summary>
  internal static unsafe bool WaitForTask(Task task, CancellationTokenSource cts, std.atomic_bool* cancelFlag, int pollIntervalMs) {
    // Polls instead of blocking, so the native flag can be seen. With pollIntervalMs 100 and the
    // flag set at 250 ms, the checks at 0, 100 and 200 ms see false and the check at about 300 ms
    // cancels, so a cancel is noticed within one interval.
    while (!task.IsCompleted) {
      // Reads the native atomic flag with sequentially consistent ordering on every pass.
      if (LoadAtomic((std.atomic_base_bool*)cancelFlag, std.memory_order.memory_order_seq_cst)) {
        // Cancel only signals the token. The loop breaks without waiting, so the status read below
        // may still be Running, and the method then returns false.
        cts.Cancel();
        break;
      }
      // pollIntervalMs must be non-negative, because a negative value cast to uint becomes a very
      // large number.
      Sleep((uint)pollIntervalMs);
    }
    // A faulted task leads to a false return after its exception has been read.
    if (task.Status == TaskStatus.Faulted) {
      // observe the exception so it is not rethrown on finalization
      _ = task.Exception;
    }
    // Only RanToCompletion counts as success. Canceled, Faulted, or still running after a cancel
    // break all return false.
    return task.Status == TaskStatus.RanToCompletion;
  }

  internal static unsafe bool CopyDriveItemToLocal(CmjRemoteFileBridge* bridge, ATL.CStringW* driveId, ATL.CStringW* itemId, ATL.CStringW* destPath, std.atomic_bool* cancelFlag) {
    return false;
  }
  #endregion

  #region webdav file bridge
  //-----------------------------------------------------------------------------------------------------------

  internal static unsafe bool WebDavIdOnlyPossibilities(CmjWebDavFileBridge* bridge) {
    return false;
  }

  /// <summary>
  /// Creates the WebDAV place.
  /// </summary>
  internal static unsafe CmjCliObjectHolder* CreateWebDavPlace(CmjWebDavFileBridge* bridge) {
    // The WebDAV place is built from the bridge's Url alone.
    WebDavPlace place = new WebDavPlace(ToManaged(&bridge->Url));
    // Each place gets its own CmjRemoteFileClientHost wrapper around the bridge's native host
    // pointer.
    place.Host = new CmjRemoteFileClientHost(bridge->Base.Host);
    // HoldPlace returns null if the holder allocation fails, and that null is passed straight back
    // to the native caller.
    return HoldPlace(place);
  }

  internal static unsafe bool WebDavIsCleanupSupported(CmjWebDavFileBridge* bridge) {
    return false;
  }

  internal static unsafe void WebDavLoadSettings(CmjWebDavFileBridge* bridge, ATL.CStringW* registryLocation) {
  }

  internal static unsafe void WebDavSaveSettings(CmjWebDavFileBridge* bridge, ATL.CStringW* registryLocation) {
  }

  internal static unsafe bool WebDavIsCacheIdentifierAvailable(CmjWebDavFileBridge* bridge) {
    return false;
  }
  #endregion

  #region sharepoint file bridge
  //-----------------------------------------------------------------------------------------------------------

  internal static unsafe bool SharePointIsOnlineConfigured(CmjSharePointFileBridge* bridge) {
    // Reads the configured flag from the native bridge without touching the place, so it works
    // before a place exists. SharePointIsOnline and SharePointPlaceIsOnline ask the place instead.
    return bridge->IsOnline;
  }

  internal static unsafe bool SharePointIsOnline(CmjSharePointFileBridge* bridge) {
    // Goes through &bridge->Base to reach the shared place holder, then casts to the SharePoint
    // place interface.
    return ((ISharePointRemoteFilePlace)GetPlace(&bridge->Base)).IsSharepointOnline;
  }

  internal static unsafe bool IsOnlineDomainAddress(ATL.CStringW* address) {
    return SharePointUtilities.IsOnlineDomainAddress(ToManaged(address));
  }

  internal static unsafe bool IsInternalItemAddress(ATL.CStringW* address) {
    return SharePointUtilities.IsInternalItemAddress(ToManaged(address));
  }

  internal static unsafe bool IsShareLinkItemAddress(ATL.CStringW* address, bool isEncoded) {
    return SharePointUtilities.IsShareLinkItemAddress(ToManaged(address), isEncoded);
  }

  internal static unsafe bool IsSiteAddress(ATL.CStringW* address, int requestTimeout) {
    // No cancellation token is passed; requestTimeout is the only limit handed to the check.
    CancellationToken? cancellationToken = null;
    return SharePointUtilities.IsSiteAddress(ToManaged(address), requestTimeout, cancellationToken);
  }

  /// <summary>
  /// Creates the SharePoint place.
  /// </summary>
  internal static unsafe CmjCliObjectHolder* CreateSharePointPlace(CmjSharePointFileBridge* bridge) {
    bool isOnline = bridge->IsOnline;
    // The configured IsOnline flag is handed to the place constructor together with the URL.
    SharePointPlace place = new SharePointPlace(ToManaged(&bridge->Url), isOnline);
    place.Host = new CmjRemoteFileClientHost(bridge->Base.Host);
    return HoldPlace(place);
  }

  internal static unsafe bool SharePointIsPlaceAddress(CmjSharePointFileBridge* bridge, ATL.CStringW* address, bool checkHostOnly) {
    // checkHostOnly is passed through unchanged to the place's address check.
    return ((ISharePointRemoteFilePlace)GetPlace(&bridge->Base)).IsPlaceAddress(ToManaged(address), checkHostOnly);
  }

  internal static unsafe bool SharePointPlaceIsOnline(CmjSharePointFileBridge* bridge) {
    return ((ISharePointRemoteFilePlace)GetPlace(&bridge->Base)).IsSharepointOnline;
  }

  internal static unsafe void OnSharePointTaskCompleted(CmjSharePointFileBridge* bridge, CmjCliObjectHolder* taskHolder) {
    // Service-specific completions raise PlaceTaskCompleted on the Base tables, which is a
    // separate slot from the generic TaskCompleted.
    RaiseTaskEvent(taskHolder, EmjEventId.PlaceTaskCompleted, &bridge->Base.EventHandlers, &bridge->Base.EventContexts);
  }
  #endregion

  #region box file bridge
  //-----------------------------------------------------------------------------------------------------------

  /// <summary>
  /// Creates the Box place.
  /// </summary>
  internal static unsafe CmjCliObjectHolder* CreateBoxPlace(CmjBoxFileBridge* bridge) {
    // The Box place is built from both the account id and the folder id.
    BoxPlace place = new BoxPlace(ToManaged(&bridge->AccountId), ToManaged(&bridge->FolderId));
    place.Host = new CmjRemoteFileClientHost(bridge->Base.Host);
    return HoldPlace(place);
  }

  internal static unsafe void OnBoxTaskCompleted(CmjBoxFileBridge* bridge, CmjCliObjectHolder* taskHolder) {
    RaiseTaskEvent(taskHolder, EmjEventId.PlaceTaskCompleted, &bridge->Base.EventHandlers, &bridge->Base.EventContexts);
  }
  #endregion

  #region onedrive file bridge
  //-----------------------------------------------------------------------------------------------------------

  internal static unsafe bool OneDriveIsConfigured(CmjOneDriveFileBridge* bridge) {
    // OneDrive counts as configured as soon as AccountId is non-empty.
    return !IsEmptyString((ATL.CSimpleStringW*)&bridge->AccountId);
  }

  /// <summary>
  /// Creates the OneDrive place.
  /// </summary>
  internal static unsafe CmjCliObjectHolder* CreateOneDrivePlace(CmjOneDriveFileBridge* bridge) {
    OneDrivePlace place = new OneDrivePlace(ToManaged(&bridge->AccountId));
    place.Host = new CmjRemoteFileClientHost(bridge->Base.Host);
    return HoldPlace(place);
  }

  internal static unsafe void OnOneDriveTaskCompleted(CmjOneDriveFileBridge* bridge, CmjCliObjectHolder* taskHolder) {
    RaiseTaskEvent(taskHolder, EmjEventId.PlaceTaskCompleted, &bridge->Base.EventHandlers, &bridge->Base.EventContexts);
  }
  #endregion

  #region dropbox file bridge
  //-----------------------------------------------------------------------------------------------------------

  /// <summary>
  /// Creates the Dropbox place.
  /// </summary>
  internal static unsafe CmjCliObjectHolder* CreateDropboxPlace(CmjDropboxFileBridge* bridge) {
    DropboxPlace place = new DropboxPlace(ToManaged(&bridge->AccountId), ToManaged(&bridge->FolderId));
    place.Host = new CmjRemoteFileClientHost(bridge->Base.Host);
    return HoldPlace(place);
  }

  internal static unsafe bool DropboxIsConfigured(CmjDropboxFileBridge* bridge) {
    // By De Morgan's rule this is true when either field is non-empty: an empty AccountId with a
    // non-empty FolderId gives true, and only both empty gives false. This differs from OneDrive
    // and Google Drive, which look at AccountId alone.
    return !(IsEmptyString((ATL.CSimpleStringW*)&bridge->AccountId) && IsEmptyString((ATL.CSimpleStringW*)&bridge->FolderId));
  }
  #endregion

  #region google drive file bridge
  //-----------------------------------------------------------------------------------------------------------

  internal static unsafe bool GoogleDriveIsConfigured(CmjGoogleDriveFileBridge* bridge) {
    return !IsEmptyString((ATL.CSimpleStringW*)&bridge->AccountId);
  }

  /// <summary>
  /// Creates the Google Drive place.
  /// </summary>
  internal static unsafe CmjCliObjectHolder* CreateGoogleDrivePlace(CmjGoogleDriveFileBridge* bridge) {
    // Like OneDrive, the Google Drive place needs only the account id.
    GoogleDrivePlace place = new GoogleDrivePlace(ToManaged(&bridge->AccountId));
    place.Host = new CmjRemoteFileClientHost(bridge->Base.Host);
    return HoldPlace(place);
  }
  #endregion

  #region mindmanager cloud file bridge
  //-----------------------------------------------------------------------------------------------------------

  internal static unsafe bool CloudIdOnlyPossibilities(CmjMindManagerCloudFileBridge* bridge) {
    return true;
  }

  /// <summary>
  /// Creates the cloud place.
  /// </summary>
  internal static unsafe CmjCliObjectHolder* CreateCloudPlace(CmjMindManagerCloudFileBridge* bridge) {
    // The cloud place is built from UserName and AccountId, in that order.
    MindManagerCloudPlace place = new MindManagerCloudPlace(ToManaged(&bridge->UserName), ToManaged(&bridge->AccountId));
    place.Host = new CmjRemoteFileClientHost(bridge->Base.Host);
    return HoldPlace(place);
  }

  internal static unsafe bool CloudIsConfigured(CmjMindManagerCloudFileBridge* bridge) {
    // The same either-or rule as Dropbox, applied to UserName and AccountId.
    return !(IsEmptyString((ATL.CSimpleStringW*)&bridge->UserName) && IsEmptyString((ATL.CSimpleStringW*)&bridge->AccountId));
  }

  /// <summary>
  /// Shows the share introduction and returns the user's choices.
  /// </summary>
  internal static unsafe CmjMindManagerCloudFileBridge.SmjShareIntroductionResult* ShowShareIntroduction(CmjMindManagerCloudFileBridge* bridge, CmjMindManagerCloudFileBridge.SmjShareIntroductionResult* result) {
    Elnerex.IO.Utilities.RestSyncronizationContext.SetSynchronizationContext();
    // Both choices are cleared before the dialog, following the same pattern as
    // ShowCopyLinkIntroduction, so an exception leaves false values.
    result->AllowShare = false;
    result->DontShowAgain = false;
    // Casts the place to the cloud place interface; a bridge holding some other kind of place
    // makes this cast throw.
    ShareIntroductionResult introduction = ((IMindManagerCloudRemoteFilePlace)GetPlace(&bridge->Base)).ShowShareIntroduction();
    result->AllowShare = introduction.AllowShare;
    result->DontShowAgain = introduction.DontShowAgain;
    return result;
  }

  internal static unsafe void ShowShareInvalidLicense(ImjRemoteBridgeHost* host) {
    // These take a host pointer rather than a bridge, so they need no place. Each builds a fresh
    // CmjRemoteFileClientHost for the static call.
    MindManagerCloudPlace.ShowShareInvalidLicense(new CmjRemoteFileClientHost(host));
  }

  internal static unsafe void ShowShareDisabled(ImjRemoteBridgeHost* host) {
    MindManagerCloudPlace.ShowShareDisabled(new CmjRemoteFileClientHost(host));
  }

  internal static unsafe void OnMindManagerCloudTaskCompleted(CmjMindManagerCloudFileBridge* bridge, CmjCliObjectHolder* taskHolder) {
    // Raises PlaceTaskCompleted on the cloud bridge's Base tables, like the other service-specific
    // completions.
    RaiseTaskEvent(taskHolder, EmjEventId.PlaceTaskCompleted, &bridge->Base.EventHandlers, &bridge->Base.EventContexts);
  }

  internal static unsafe void CloudLoadSettings(CmjMindManagerCloudFileBridge* bridge, ATL.CStringW* registryLocation) {
  }

  internal static unsafe void CloudSaveSettings(CmjMindManagerCloudFileBridge* bridge, ATL.CStringW* registryLocation) {
  }
  #endregion

  #region utility methods
  //-----------------------------------------------------------------------------------------------------------

  private static unsafe string ToManaged(ATL.CStringW* value) {
    // new string(char*) reads up to the first null character, so any text after an embedded null
    // is dropped.
    return new string(GetStringBuffer((ATL.CSimpleStringW*)value));
  }

  internal static unsafe CmjCliObjectHolder* GetPlaceHolder(CmjRemoteFileBridge* bridge) {
    return bridge->PlaceHolder;
  }

  private static unsafe object GetPlace(CmjRemoteFileBridge* bridge) {
    // Follows PlaceHolder to its Root and returns the managed target. There is no null check, so
    // HasPlace must be true before this is called.
    return GetObjectTarget(&GetPlaceHolder(bridge)->Root);
  }

  /// <summary>
  /// Wraps a managed place into a newly allocated native object holder.
  /// </summary>
  private static unsafe CmjCliObjectHolder* HoldPlace(object place) {
    // The same 12u size is passed to delete below, so the allocation and the release match.
    CmjCliObjectHolder* holder = (CmjCliObjectHolder*)@new(12u);
    // A failed allocation returns null instead of throwing, and the Create*Place methods pass that
    // null on.
    if (holder == null) {
      return null;
    }
    // The flag lets finally free the raw memory only if InitObjectHolder threw. On success the
    // holder belongs to the caller and must not be deleted here.
    bool constructed = false;
    try {
      CmjCliObjectHolder* result = InitObjectHolder(holder, place, true);
      constructed = true;
      return result;
    }
    finally {
      if (!constructed) {
        delete((void*)holder, 12u);
      }
    }
  }
  #endregion
}
