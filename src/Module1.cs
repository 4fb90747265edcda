/*
 * Copies, assigns and queries native structures by fixed byte offsets, sizes and frees native
 * buffers, and keeps managed objects alive through GCHandle values stored as 32-bit ints. Task
 * callbacks arrive as a holder plus an opaque data pointer. That pointer is recast to the bridge
 * and forwarded to an overload that raises the matching event id through RaiseTaskEvent. A holder
 * owns one GCHandle and may dispose its target when reset, and ResetPointer and the move helpers
 * pass that ownership from slot to slot. A static callback registry, a locked HashSet behind a
 * GCHandle, is built by the static initializer, and RegisterAtExit arranges for OnModuleExit to
 * release it together with the UI host.
 */
using Elnerex.UI.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

internal partial class Module1
{
	internal static void ThrowComError(int hr)
	{
		// This method throws for every hr it is given, success codes included; only this one value
		// takes the memory-exception path, since AfxThrowMemoryException does not return.
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}
		AfxThrowOleException(hr);
	}

	internal unsafe static void RegisterAtExit()
	{
		// Hands OnModuleExit to the managed at-exit list as a function pointer, so the UI host and
		// the callback registry are released when the module shuts down.
		_atexit_m((delegate*<void>)(&OnModuleExit));
	}

	internal unsafe static CmjAddInUi* CopyAddInUi(CmjAddInUi* self, CmjAddInUi* other)
	{
		// Copies no fields and returns self; AssignAddInUi, CopyRemoteApplicationHost and the two
		// log-manager helpers behave the same way.
		return self;
	}

	internal unsafe static CmjAddInUi* AssignAddInUi(CmjAddInUi* self, CmjAddInUi* other)
	{
		return self;
	}

	internal static void SetUiColorScheme(EmjColorScheme colorScheme)
	{
		// Any value not matched by the switch leaves the scheme at ColorScheme.Default.
		ColorScheme scheme = ColorScheme.Default;
		// The document's default scheme maps to the light UI, while both the dark and the white
		// document schemes map to the dark UI.
		switch (colorScheme)
		{
		case EmjColorScheme.MmDocumentColorSchemeDefault:
			scheme = ColorScheme.Light;
			break;
		case EmjColorScheme.MmDocumentColorSchemeDark:
		case EmjColorScheme.MmDocumentColorSchemeWhite:
			scheme = ColorScheme.Dark;
			break;
		}
		Appearence.ColorScheme = scheme;
	}

	internal unsafe static void InitializeUiHost(ImjRemoteApplicationHost* pApplicationHost)
	{
		// Pairs with UninitializeUiHost, which OnModuleExit calls at shutdown.
		CmjApplicationUiHost.Initialize(pApplicationHost);
	}

	internal static void UninitializeUiHost()
	{
		CmjApplicationUiHost.Uninitialize();
	}

	internal unsafe static void DestroyObject(CObject* self)
	{
	}

	internal unsafe static void SerializeObject(CObject* self, CArchive* archive)
	{
	}

	internal unsafe static void FreeObject(void* pointer)
	{
		// Unlike DestroyObject, which does nothing, this returns the block itself to the native
		// allocator.
		delete(pointer);
	}

	internal unsafe static void AssertValidObject(CObject* self)
	{
	}

	internal unsafe static void DumpObject(CObject* self, CDumpContext* dumpContext)
	{
	}

	[return: MarshalAs(UnmanagedType.U4)]
	internal unsafe static uint HashString(std.cy* self, ATL.CStringW* value)
	{
		// The byte count is twice the character count because the buffer holds UTF-16 characters;
		// a two-character string gives 4 bytes.
		uint byteCount = (uint)(GetStringLength((ATL.CSimpleStringW*)value) << 1);
		byte* bytes = (byte*)GetStringBuffer((ATL.CSimpleStringW*)value);
		// This is 32-bit FNV-1a: start from the offset basis, then for each byte XOR it in and
		// multiply by the prime, letting the product wrap modulo 2^32. An empty string returns
		// 2166136261 unchanged.
		uint hash = 2166136261u;
		for (uint index = 0u; index < byteCount; index++)
		{
			hash = (bytes[index] ^ hash) * 16777619u;
		}
		return hash;
	}

	internal unsafe static SmjZapTopicInfo* CopyZapTopicInfo(SmjZapTopicInfo* self, SmjZapTopicInfo* info)
	{
		// The strings are constructed, not assigned, so self is treated as raw memory;
		// CopyCaptureItemInfo and CopyCoeditResourceMetadataInfo follow the same rule.
		ConstructZapTopicInfo(self, info);
		return self;
	}

	internal unsafe static SmjCaptureItemInfo* CopyCaptureItemInfo(SmjCaptureItemInfo* self, SmjCaptureItemInfo* itemInfo)
	{
		ConstructCaptureItemInfo(self, itemInfo);
		return self;
	}

	internal unsafe static SmjCaptureDestinationInfo* CopyCaptureDestinationInfo(SmjCaptureDestinationInfo* self, SmjCaptureDestinationInfo* info)
	{
		// Unlike ConstructCaptureDestinationInfo, this assigns into strings that already exist in
		// self. The two strings sit at +4 and +8 and the byte flag at +12, inside a 16-byte
		// element.
		AssignString((ATL.CStringW*)((nint)self + 4), (ATL.CStringW*)((nint)info + 4));
		AssignString((ATL.CStringW*)((nint)self + 8), (ATL.CStringW*)((nint)info + 8));
		*(byte*)((nint)self + 12) = *(byte*)((nint)info + 12);
		return self;
	}

	/// <summary>
	/// Makes the same three copies as CopyCaptureDestinationInfo, without returning self.
	/// </summary>
	internal unsafe static void AssignCaptureDestinationInfo(SmjCaptureDestinationInfo* self, SmjCaptureDestinationInfo* info)
	{
		AssignString((ATL.CStringW*)((nint)self + 4), (ATL.CStringW*)((nint)info + 4));
		AssignString((ATL.CStringW*)((nint)self + 8), (ATL.CStringW*)((nint)info + 8));
		*(byte*)((nint)self + 12) = *(byte*)((nint)info + 12);
	}

	internal unsafe static SmjRemoteMmLockInfo* CopyRemoteMmLockInfo(SmjRemoteMmLockInfo* self, SmjRemoteMmLockInfo* source)
	{
		// Goes through assignment, so the strings in self must already be constructed.
		AssignRemoteMmLockInfo(self, source);
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsUnlocked(SmjRemoteMmLockInfo* self)
	{
		// The state word at offset 20 drives every lock query below, which test it for 0, 1, 2, 3
		// and 4 in turn.
		return *(int*)((nint)self + 20) == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLockPending(SmjRemoteMmLockInfo* self)
	{
		return *(int*)((nint)self + 20) == 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLocked(SmjRemoteMmLockInfo* self)
	{
		return *(int*)((nint)self + 20) == 2;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLockedBy(SmjRemoteMmLockInfo* self, ATL.CStringW* userId)
	{
		// Requires state 2 and a match of the string at offset 12 against userId; the && skips the
		// string compare whenever the state differs.
		return *(int*)((nint)self + 20) == 2 && CompareString((ATL.CStringW*)((nint)self + 12), GetStringBuffer((ATL.CSimpleStringW*)userId)) == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLockUnavailable(SmjRemoteMmLockInfo* self)
	{
		// Both 3 and 4 count as unavailable, so expired and failed locks answer true alike; 0, 1,
		// 2 and any other value answer false.
		switch (*(int*)((nint)self + 20))
		{
		case 3:
		case 4:
			return true;
		default:
			return false;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLockExpired(SmjRemoteMmLockInfo* self)
	{
		return *(int*)((nint)self + 20) == 3;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLockFailed(SmjRemoteMmLockInfo* self)
	{
		// The failure reason lives at offset 28. State 4 with reason 4 counts as a failure here
		// and also as a conflict. State 4 with reason 5 is excluded here, and only
		// IsLockFailedWithCancel accepts it.
		return *(int*)((nint)self + 20) == 4 && *(int*)((nint)self + 28) != 5;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLockFailedWithOtherReason(SmjRemoteMmLockInfo* self)
	{
		// Reasons 4 and 5 have their own queries, so this accepts every other reason for state 4.
		// For example, state 4 with reason 2 answers true here and false in the conflict and
		// cancel checks.
		if (*(int*)((nint)self + 20) != 4)
		{
			return false;
		}
		switch (*(int*)((nint)self + 28))
		{
		case 4:
		case 5:
			return false;
		default:
			return true;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLockFailedWithConflict(SmjRemoteMmLockInfo* self)
	{
		return *(int*)((nint)self + 20) == 4 && *(int*)((nint)self + 28) == 4;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLockFailedWithCancel(SmjRemoteMmLockInfo* self)
	{
		return *(int*)((nint)self + 20) == 4 && *(int*)((nint)self + 28) == 5;
	}

	internal unsafe static void AssignRemoteMmLockInfo(SmjRemoteMmLockInfo* self, SmjRemoteMmLockInfo* source)
	{
		// The three strings at 4, 8 and 12 are assigned, then four ints at 16 to 28 are copied,
		// which carry the state word and failure reason read by the queries above.
		AssignString((ATL.CStringW*)((nint)self + 4), (ATL.CStringW*)((nint)source + 4));
		AssignString((ATL.CStringW*)((nint)self + 8), (ATL.CStringW*)((nint)source + 8));
		AssignString((ATL.CStringW*)((nint)self + 12), (ATL.CStringW*)((nint)source + 12));
		*(int*)((nint)self + 16) = *(int*)((nint)source + 16);
		*(int*)((nint)self + 20) = *(int*)((nint)source + 20);
		*(int*)((nint)self + 24) = *(int*)((nint)source + 24);
		*(int*)((nint)self + 28) = *(int*)((nint)source + 28);
	}

	internal unsafe static SmjRemoteMmLockRequest* CopyRemoteMmLockRequest(SmjRemoteMmLockRequest* self, SmjRemoteMmLockRequest* source)
	{
		AssignRemoteMmLockRequest(self, source);
		return self;
	}

	internal unsafe static void AssignRemoteMmLockRequest(SmjRemoteMmLockRequest* self, SmjRemoteMmLockRequest* source)
	{
		// Copies the same three strings and the int at 16 as the lock info does, but no state or
		// reason words.
		AssignString((ATL.CStringW*)((nint)self + 4), (ATL.CStringW*)((nint)source + 4));
		AssignString((ATL.CStringW*)((nint)self + 8), (ATL.CStringW*)((nint)source + 8));
		AssignString((ATL.CStringW*)((nint)self + 12), (ATL.CStringW*)((nint)source + 12));
		*(int*)((nint)self + 16) = *(int*)((nint)source + 16);
	}

	internal unsafe static SmjLicenseInfo.SmjProduct* InitProduct(SmjLicenseInfo.SmjProduct* self)
	{
		*(sbyte*)self = 0;
		// The byte at offset 0 and the string at offset 4 are the only fields that the product
		// helpers below touch.
		ConstructString((ATL.CStringW*)((nint)self + 4));
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasProduct(SmjLicenseInfo* self, ATL.CStringW* product)
	{
		// The product table starts at offset 20 of the licence info; passing null as pStatus makes
		// bmw only test for the key.
		return bmw((std.cz*)((nint)self + 20), product, null);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool TryGetProduct(SmjLicenseInfo* self, ATL.CStringW* product, SmjLicenseInfo.SmjProduct* pStatus)
	{
		// pStatus receives the found product by assignment, so its string must already be
		// constructed, for example through InitProduct.
		return bmw((std.cz*)((nint)self + 20), product, pStatus);
	}

	internal unsafe static void DestroyProduct(SmjLicenseInfo.SmjProduct* self)
	{
		// Only the string needs release; the byte at offset 0 has nothing to free.
		DestroyString((ATL.CStringW*)((nint)self + 4));
	}

	internal unsafe static SmjLicenseInfo.SmjProduct* InitProduct(SmjLicenseInfo.SmjProduct* self, SmjLicenseInfo.SmjProduct* source)
	{
		*(byte*)self = *(byte*)source;
		// CopyProduct does exactly the same, building a new string in self from the source's.
		ConstructString((ATL.CStringW*)((nint)self + 4), (ATL.CStringW*)((nint)source + 4));
		return self;
	}

	internal unsafe static SmjLicenseInfo.SmjProduct* CopyProduct(SmjLicenseInfo.SmjProduct* self, SmjLicenseInfo.SmjProduct* source)
	{
		*(byte*)self = *(byte*)source;
		ConstructString((ATL.CStringW*)((nint)self + 4), (ATL.CStringW*)((nint)source + 4));
		return self;
	}

	/// <summary>
	/// Assignment goes through AssignString because the target string already exists. The Init overloads use
	/// ConstructString because they build a new string.
	/// </summary>
	internal unsafe static SmjLicenseInfo.SmjProduct* AssignProduct(SmjLicenseInfo.SmjProduct* self, SmjLicenseInfo.SmjProduct* source)
	{
		*(byte*)self = *(byte*)source;
		AssignString((ATL.CStringW*)((nint)self + 4), (ATL.CStringW*)((nint)source + 4));
		return self;
	}

	internal unsafe static SmjLicenseInfo.SmjProduct* AssignProductImplicit(SmjLicenseInfo.SmjProduct* self, SmjLicenseInfo.SmjProduct* source)
	{
		*(byte*)self = *(byte*)source;
		// Same steps as AssignProduct.
		AssignString((ATL.CStringW*)((nint)self + 4), (ATL.CStringW*)((nint)source + 4));
		return self;
	}

	internal unsafe static SmjCoeditResourceMetadataInfo* CopyCoeditResourceMetadataInfo(SmjCoeditResourceMetadataInfo* self, SmjCoeditResourceMetadataInfo* source)
	{
		ConstructCoeditResourceMetadataInfo(self, source);
		return self;
	}

	internal unsafe static SmjRemoteMetadataInfo* CopyRemoteMetadataInfo(SmjRemoteMetadataInfo* self, SmjRemoteMetadataInfo* source)
	{
		*(int*)((nint)self + 4) = *(int*)((nint)source + 4);
		return self;
	}

	internal unsafe static void AssignRemoteMetadataInfo(SmjRemoteMetadataInfo* self, SmjRemoteMetadataInfo* source)
	{
		*(int*)((nint)self + 4) = *(int*)((nint)source + 4);
	}

	internal unsafe static void DestroyRemoteMetadataInfo(SmjRemoteMetadataInfo* self)
	{
	}

	internal unsafe static void DestroySetShowPromotionalContentStatusInfo(SmjSetShowPromotionalContentStatusInfo* self)
	{
	}

	internal unsafe static ATL.CStringW* GetServerId(CmjDesktopServerBridge* self)
	{
		// Returns a pointer into the bridge, not a copy, so it stays valid only as long as the
		// bridge does.
		return (ATL.CStringW*)((nint)self + 4);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasAccessToken(CmjDesktopServerBridge* self)
	{
		// A token counts as present whenever the string at offset 112 is non-empty; its contents
		// are not checked.
		return !IsEmptyString((ATL.CSimpleStringW*)((nint)self + 112));
	}

	internal unsafe static ATL.CStringW* GetAccessToken(CmjDesktopServerBridge* self)
	{
		return (ATL.CStringW*)((nint)self + 112);
	}

	internal unsafe static ATL.dd* GetAccessTokenInfo(CmjDesktopServerBridge* self)
	{
		// The token details sit right after the token string, at offset 120.
		return (ATL.dd*)((nint)self + 120);
	}

	internal unsafe static CmjCliObjectHolder* GetTaskHolder(CmjDesktopServerBridge* self)
	{
		// The holder pointer is stored as a 32-bit int at offset 12 and cast back here.
		return (CmjCliObjectHolder*)*(int*)((nint)self + 12);
	}

	internal unsafe static void OnCheckFiles(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		// pHandlerData is taken to be the bridge. Each wrapper below recasts it and swaps the
		// argument order to reach the overload of the same name that takes the bridge first.
		OnCheckFiles((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnCheckFolderSecurity(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnCheckFolderSecurity((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnCheckMapSecurity(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnCheckMapSecurity((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnCheckMapInUse(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnCheckMapInUse((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnConfirmDeleteQuickAccessFolder(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnConfirmDeleteQuickAccessFolder((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnConfirmOverwriteMap(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnConfirmOverwriteMap((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnConfirmOverwriteFile(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnConfirmOverwriteFile((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnSelectFolder(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnSelectFolder((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnInsertLink(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnInsertLink((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnDeleteLink(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnDeleteLink((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnFollowLink(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnFollowLink((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnFixUpLink(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnFixUpLink((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnCheckLaunchUrl(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnCheckLaunchUrl((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnLaunchUrl(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnLaunchUrl((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnDisplayWarningDialogForURL(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnDisplayWarningDialogForURL((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnFollowingTopic(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnFollowingTopic((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnUnfollowingTopic(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnUnfollowingTopic((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnNotificationReplyTopicFollowing(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnNotificationReplyTopicFollowing((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnNotificationReplyTopicUnfollowing(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnNotificationReplyTopicUnfollowing((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnPublicationNotificationOptionsChanged(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnPublicationNotificationOptionsChanged((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnEmailUser(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnEmailUser((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnChatWithUser(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnChatWithUser((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnVideoCallWithUser(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnVideoCallWithUser((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnVoiceCallWithUser(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnVoiceCallWithUser((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnGetProductLicense(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnGetProductLicense((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnActivateForRemoteResource(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnActivateForRemoteResource((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnShowFeedback(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnShowFeedback((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnShowTaskSyncNotification(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnShowTaskSyncNotification((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnRequestRemoteMmLocking(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnRequestRemoteMmLocking((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnRegisterRemoteMmUnlocking(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnRegisterRemoteMmUnlocking((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnChangePicturePassword(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
	{
		OnChangePicturePassword((CmjDesktopServerBridge*)pHandlerData, pTaskHolder);
	}

	internal unsafe static void OnShowGotoResource(CmjCliObjectHolder* pObjectHolder, CmjCliObjectHolder* pEventArgsHolder, void* pHandlerData)
	{
		OnShowGotoResource((CmjDesktopServerBridge*)pHandlerData, pObjectHolder, pEventArgsHolder);
	}

	/// <summary>
	/// Each overload below raises the event of its own name to the handlers registered on the
	/// bridge. OnGetProductLicense only raises its event and grants no licence.
	/// </summary>
	internal unsafe static void OnCheckFiles(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.CheckFiles, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnCheckFolderSecurity(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.CheckFolderSecurity, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnCheckMapSecurity(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.CheckMapSecurity, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnCheckMapInUse(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.CheckMapInUse, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnConfirmDeleteQuickAccessFolder(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.ConfirmDeleteQuickAccessFolder, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnConfirmOverwriteMap(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.ConfirmOverwriteMap, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnConfirmOverwriteFile(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.ConfirmOverwriteFile, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnSelectFolder(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.SelectFolder, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnInsertLink(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.InsertLink, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnDeleteLink(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.DeleteLink, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnFollowLink(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.FollowLink, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnFixUpLink(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.FixUpLink, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnCheckLaunchUrl(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.CheckLaunchUrl, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnLaunchUrl(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.LaunchUrl, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnDisplayWarningDialogForURL(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.DisplayWarningDialogForURL, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnFollowingTopic(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.FollowingTopic, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnUnfollowingTopic(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.UnfollowingTopic, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnNotificationReplyTopicFollowing(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.NotificationReplyTopicFollowing, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnNotificationReplyTopicUnfollowing(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.NotificationReplyTopicUnfollowing, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnPublicationNotificationOptionsChanged(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.PublicationNotificationOptionsChanged, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnEmailUser(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.EmailUser, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnChatWithUser(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.ChatWithUser, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnVideoCallWithUser(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.VideoCallWithUser, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnVoiceCallWithUser(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.VoiceCallWithUser, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnGetProductLicense(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.GetProductLicense, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnActivateForRemoteResource(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.ActivateForRemoteResource, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnShowFeedback(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.ShowFeedback, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnShowTaskSyncNotification(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.ShowTaskSyncNotification, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnRequestRemoteMmLocking(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.RequestRemoteMmLocking, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnRegisterRemoteMmUnlocking(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.RegisterRemoteMmUnlocking, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnChangePicturePassword(CmjDesktopServerBridge* self, CmjCliObjectHolder* pTaskHolder)
	{
		RaiseTaskEvent(pTaskHolder, EmjEventId.ChangePicturePassword, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void OnShowGotoResource(CmjDesktopServerBridge* self, CmjCliObjectHolder* pObjectHolder, CmjCliObjectHolder* pEventArgsHolder)
	{
		// Raised with the event-args holder, where the other overloads pass their task holder.
		RaiseTaskEvent(pEventArgsHolder, EmjEventId.ShowGotoResource, &self->EventHandlers, &self->EventContexts);
	}

	internal unsafe static void DestroyEventBase(CmjEventBase* self)
	{
	}

	internal unsafe static ImjRemoteApplicationHost* CopyRemoteApplicationHost(ImjRemoteApplicationHost* self, ImjRemoteApplicationHost* other)
	{
		return self;
	}

	internal unsafe static void DestroyContainer(std.dk* self)
	{
		Tidy(self);
	}

	internal unsafe static void DestroyContainer(std.dl* self)
	{
		// Only this overload goes through FreeHeadNode, which also frees the head block.
		FreeHeadNode(self);
	}

	internal unsafe static void DestroyContainer(std.dm* self)
	{
		Tidy(self);
	}

	internal unsafe static void DestroyContainer(std.vector_SmjCaptureDestinationInfo* self)
	{
		Tidy(self);
	}

	/// <summary>
	/// Starts with all three pointers null, so that if ConstructFromRange fails, the vector is left
	/// empty rather than holding garbage.
	/// </summary>
	internal unsafe static std.vector_SmjCaptureDestinationInfo* CopyVector(std.vector_SmjCaptureDestinationInfo* self, std.vector_SmjCaptureDestinationInfo* other)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		std.vector_SmjCaptureDestinationInfo* last = (std.vector_SmjCaptureDestinationInfo*)((nint)other + 4);
		// The element count is the byte distance from first to last shifted right by 4, because
		// each element is 16 bytes; a 48-byte span gives 3 elements.
		ConstructFromRange(self, (uint)(*(int*)last - *(int*)other >> 4), (SmjCaptureDestinationInfo**)other, (SmjCaptureDestinationInfo**)last);
		return self;
	}

	internal unsafe static void DestroyContainer(std.dp* self)
	{
		Tidy(self);
	}

	internal unsafe static void DestroyContainer(std.dq* self)
	{
		Tidy(self);
	}

	/// <summary>
	/// Frees the list's nodes through FreeNodes, then frees the 16-byte head node.
	/// </summary>
	internal unsafe static void FreeHeadNode(std.dl* self)
	{
		// The head pointer at offset 0 is read for both calls. The 16 bytes deleted match the node
		// size of Allocate(std.el*), which AllocateHeadNode(std.dl*) uses.
		FreeNodes((std.el*)self, (std.ek*)*(int*)self);
		delete((void*)*(int*)self, 16u);
	}

	internal unsafe static std.ec* InitCompare(std.ec* self)
	{
		*(float*)self = 0f;
		return self;
	}

	internal unsafe static void AllocateHeadNode(std.dm* self)
	{
		// One node is allocated, and both of its link fields at +0 and +4 point back at itself,
		// forming a ring of one whose value area is left unset.
		std.ei* node = Allocate((std.em*)self, 1u);
		*(std.ei**)node = node;
		*(std.ei**)((nint)node + 4) = node;
		*(std.ei**)self = node;
	}

	internal unsafe static std.eg* InitCompare(std.eg* self)
	{
		*(float*)self = 0f;
		return self;
	}

	internal unsafe static void AllocateHeadNode(std.dr* self)
	{
		// Builds the same self-linked head as above, but with a 28-byte node from
		// Allocate(std.eq*).
		std.ep* node = Allocate((std.eq*)self, 1u);
		*(std.ep**)node = node;
		*(std.ep**)((nint)node + 4) = node;
		*(std.ep**)self = node;
	}

	internal unsafe static std.ee* InitIterator(std.ee* self, std.ei* node, std.ej* list)
	{
		*(int*)self = (int)node;
		return self;
	}

	/// <summary>
	/// The limit 89478485 is 0xFFFFFFFF divided by 48. Any larger count would overflow count * 48
	/// in 32 bits, so ThrowBadArrayNewLength is raised instead. The other Allocate overloads use the
	/// same rule with their own element size: 28, 4, 16 or 20 bytes.
	/// </summary>
	internal unsafe static std.ei* Allocate(std.em* self, uint count)
	{
		// Worked example: count 100 needs 4800 bytes, at least 4096, so it goes through
		// AllocateAligned. Count 50 needs 2400 bytes and uses plain new, and count 0 returns null
		// without allocating.
		if (count > 89478485u)
		{
			ThrowBadArrayNewLength();
		}
		uint byteCount = count * 48u;
		void* buffer;
		if (byteCount == 0u)
		{
			buffer = null;
		}
		else if (byteCount >= 4096u)
		{
			buffer = AllocateAligned(byteCount);
		}
		else
		{
			buffer = @new(byteCount);
		}
		return (std.ei*)buffer;
	}

	internal unsafe static void ReleaseBuffer(std.tidy_guard_vector_SmjCaptureDestinationInfo* self)
	{
		// Tidy runs only when the guarded pointer at offset 0 is still set; a zero there means
		// nothing is left to release.
		uint buffer = (uint)(*(int*)self);
		if (buffer != 0u)
		{
			Tidy(buffer);
		}
	}

	internal unsafe static std.ep* Allocate(std.eq* self, uint count)
	{
		// 153391689 is 0xFFFFFFFF divided by 28, rounded down. 153391689 * 28 = 4294967292 still
		// fits, while one more element would wrap.
		if (count > 153391689u)
		{
			ThrowBadArrayNewLength();
		}
		uint byteCount = count * 28u;
		void* buffer;
		if (byteCount == 0u)
		{
			buffer = null;
		}
		else if (byteCount >= 4096u)
		{
			buffer = AllocateAligned(byteCount);
		}
		else
		{
			buffer = @new(byteCount);
		}
		return (std.ep*)buffer;
	}

	internal unsafe static void EmplaceBack(std.uninitialized_backout_SmjCaptureDestinationInfo* self, SmjCaptureDestinationInfo* value)
	{
		// The pointer at offset 4 marks the next free slot. It advances by 16 bytes only after
		// construction returns, so a throw leaves it just past the last fully built element.
		ConstructCaptureDestinationInfo((SmjCaptureDestinationInfo*)*(int*)((nint)self + 4), value);
		*(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 16;
	}

	internal unsafe static void DeallocateNode(std.em* allocator, std.ei* node)
	{
		// The value starts 8 bytes into the node and is destroyed first; then the 48-byte block,
		// the size Allocate(std.em*) hands out, is returned.
		DestroyCclItemInfo((std.eb*)((nint)node + 8));
		delete((void*)node, 48u);
	}

	internal unsafe static std.ct* Allocate(std.es* self, uint count)
	{
		// For 4-byte elements, 1073741823 is the largest count whose byte size, count << 2, fits
		// in 32 bits; 1024 elements reach the 4096-byte aligned path.
		if (count > 1073741823u)
		{
			ThrowBadArrayNewLength();
		}
		uint byteCount = count << 2;
		void* buffer;
		if (byteCount == 0u)
		{
			buffer = null;
		}
		else if (byteCount >= 4096u)
		{
			buffer = AllocateAligned(byteCount);
		}
		else
		{
			buffer = @new(byteCount);
		}
		return (std.ct*)buffer;
	}

	internal unsafe static void AllocateHeadNode(std.dl* self)
	{
		// A 16-byte node from Allocate(std.el*), linked to itself like the other head nodes;
		// FreeHeadNode later deletes it with the same size.
		std.ek* node = Allocate((std.el*)self, 1u);
		*(std.ek**)node = node;
		*(std.ek**)((nint)node + 4) = node;
		*(std.ek**)self = node;
	}

	internal unsafe static void ReserveCapacity(std.vector_SmjCaptureDestinationInfo* self, uint newCapacity)
	{
		// Sets first and last to the new buffer and end to buffer + newCapacity * 16, so a
		// capacity of 3 puts end 48 bytes in.
		SmjCaptureDestinationInfo* buffer = Allocate((std.ea*)self, newCapacity);
		*(int*)self = (int)buffer;
		*(int*)((nint)self + 4) = (int)buffer;
		*(int*)((nint)self + 8) = (int)((nint)buffer + (nint)newCapacity * 16);
	}

	internal unsafe static uint GetMaxSize(std.vector_SmjCaptureDestinationInfo* self)
	{
		// Equals the count limit in Allocate(std.ea*), 0xFFFFFFFF / 16 rounded down.
		return 268435455u;
	}

	internal unsafe static std.cu* Allocate(std.eu* self, uint count)
	{
		if (count > 1073741823u)
		{
			ThrowBadArrayNewLength();
		}
		uint byteCount = count << 2;
		void* buffer;
		if (byteCount == 0u)
		{
			buffer = null;
		}
		else if (byteCount >= 4096u)
		{
			buffer = AllocateAligned(byteCount);
		}
		else
		{
			buffer = @new(byteCount);
		}
		return (std.cu*)buffer;
	}

	internal unsafe static void AllocateHeadNode(std.dq* self)
	{
		// A 20-byte node from Allocate(std.eo*), self-linked like the other head nodes.
		std.en* node = Allocate((std.eo*)self, 1u);
		*(std.en**)node = node;
		*(std.en**)((nint)node + 4) = node;
		*(std.en**)self = node;
	}

	/// <summary>
	/// True when the keys differ. bmw walks a bucket while this holds and stops at the equal key;
	/// nothing sorts by it.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CompareKeys(std.eg* self, ATL.CStringW* key1, ATL.CStringW* key2)
	{
		return CompareString(key1, GetStringBuffer((ATL.CSimpleStringW*)key2)) != 0;
	}

	internal unsafe static void* AllocateAligned(uint byteCount)
	{
		// The 35 extra bytes are 31 for rounding up to a 32-byte boundary plus 4 for the stored
		// raw pointer.
		uint totalBytes = byteCount + 35u;
		// If adding 35 wraps past the top of the 32-bit range, the total becomes smaller than the
		// request. ThrowBadArrayNewLength is raised in that case.
		if (totalBytes <= byteCount)
		{
			ThrowBadArrayNewLength();
		}
		void* raw = @new(totalBytes);
		if (raw == null)
		{
			// A null block is handed to _invoke_watson rather than returned.
			_invoke_watson(null, null, null, 0u, UIntPtr.Zero);
		}
		// Example: raw 0x1000 gives 0x1023 & ~31 = 0x1020, with the raw pointer saved at 0x101C.
		// Raw 0x101C also gives 0x1020, leaving exactly the 4 bytes the saved pointer needs.
		void* aligned = (void*)(((nint)raw + 35) & ~(nint)31);
		*(int*)((nint)aligned - 4) = (int)(nint)raw;
		// The value saved at aligned - 4 is the only record of where the block from new begins.
		return aligned;
	}

	internal unsafe static void DestroyAllocator(std.fb* self)
	{
	}

	internal unsafe static void DestroyAllocator(std.fa* self)
	{
	}

	internal unsafe static std.ek* Allocate(std.el* self, uint count)
	{
		// With 16-byte elements, 256 of them reach 4096 bytes and switch to AllocateAligned.
		if (count > 268435455u)
		{
			ThrowBadArrayNewLength();
		}
		uint byteCount = count * 16u;
		void* buffer;
		if (byteCount == 0u)
		{
			buffer = null;
		}
		else if (byteCount >= 4096u)
		{
			buffer = AllocateAligned(byteCount);
		}
		else
		{
			buffer = @new(byteCount);
		}
		return (std.ek*)buffer;
	}

	internal unsafe static std.en* Allocate(std.eo* self, uint count)
	{
		// With 20-byte elements, 204 need 4080 bytes and use plain new, while 205 need 4100 and go
		// through AllocateAligned.
		if (count > 214748364u)
		{
			ThrowBadArrayNewLength();
		}
		uint byteCount = count * 20u;
		void* buffer;
		if (byteCount == 0u)
		{
			buffer = null;
		}
		else if (byteCount >= 4096u)
		{
			buffer = AllocateAligned(byteCount);
		}
		else
		{
			buffer = @new(byteCount);
		}
		return (std.en*)buffer;
	}

	internal unsafe static void DestroyValue(std.ef* self)
	{
		// The std.ef value is destroyed through the same routine as std.eb, by reinterpreting its
		// address.
		DestroyCclItemInfo((std.eb*)self);
	}

	internal unsafe static void DestroyValue(std.eb* self)
	{
		DestroyCclItemInfo(self);
	}

	internal unsafe static SmjCaptureDestinationInfo* Allocate(std.ea* self, uint count)
	{
		// Elements here are 16 bytes, the capture destination size, so this limit matches
		// GetMaxSize.
		if (count > 268435455u)
		{
			ThrowBadArrayNewLength();
		}
		uint byteCount = count * 16u;
		void* buffer;
		if (byteCount == 0u)
		{
			buffer = null;
		}
		else if (byteCount >= 4096u)
		{
			buffer = AllocateAligned(byteCount);
		}
		else
		{
			buffer = @new(byteCount);
		}
		return (SmjCaptureDestinationInfo*)buffer;
	}

	internal unsafe static CmjClientLogManager* CopyClientLogManager(CmjClientLogManager* self, CmjClientLogManager* other)
	{
		return self;
	}

	internal unsafe static CmjClientLogManager* AssignClientLogManager(CmjClientLogManager* self, CmjClientLogManager* other)
	{
		return self;
	}

	internal unsafe static CmjCliObjectBridge* MoveConstructBridge(CmjCliObjectBridge* self, std.unique_ptr_CmjCliObjectHolder* source)
	{
		// The source is nulled before ResetPointer runs, so only the bridge's slot at offset 4
		// owns the holder afterwards. ResetPointer releases whatever holder was in that slot
		// before.
		CmjCliObjectHolder* holder = (CmjCliObjectHolder*)*(int*)source;
		*(int*)source = 0;
		ResetPointer((std.unique_ptr_CmjCliObjectHolder*)((nint)self + 4), holder);
		return self;
	}

	internal unsafe static std.unique_ptr_CmjCliObjectHolder* MoveHolder(std.unique_ptr_CmjCliObjectHolder* self, std.unique_ptr_CmjCliObjectHolder* other)
	{
		// Ownership moves by nulling other; the holder itself is neither reset nor disposed.
		CmjCliObjectHolder* holder = (CmjCliObjectHolder*)*(int*)other;
		*(int*)other = 0;
		*(int*)self = (int)holder;
		return self;
	}

	internal unsafe static void ResetHolder(CmjCliObjectHolder* self)
	{
		// The ownership flag at offset 8 is cleared before Dispose, so a second reset, or one
		// re-entered from Dispose, does not dispose the target again.
		if (*(byte*)((nint)self + 8) != 0)
		{
			*(sbyte*)((nint)self + 8) = 0;
			IDisposable disposable = GetObjectTarget((gcroot_Object*)((nint)self + 4)) as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
		// The handle is emptied whether or not the holder owned the target. This drops the managed
		// reference but keeps the handle allocated.
		SetObjectTarget((gcroot_Object*)((nint)self + 4), null);
	}

	[SecuritySafeCritical]
	internal unsafe static CancellationTokenSource GetCancellationSource(gcroot_CancellationTokenSource* self)
	{
		// The gcroot stores GCHandle.ToIntPtr as a 32-bit int. The cast throws
		// InvalidCastException if the handle holds another type, and a null target returns null.
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
		return (CancellationTokenSource)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static CancellationTokenSource GetCancellationSourceConst(gcroot_CancellationTokenSource* self)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
		return (CancellationTokenSource)handle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static gcroot_CancellationTokenSource* SetCancellationSource(gcroot_CancellationTokenSource* self, CancellationTokenSource t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
		// Replaces the target inside the existing handle; no new handle is allocated, so the
		// stored int stays the same.
		handle.Target = t;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeCancellationSource(gcroot_CancellationTokenSource* self)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
		// The field is zeroed after Free so the gcroot no longer names a released handle;
		// GCHandle.FromIntPtr on that zero throws InvalidOperationException.
		handle.Free();
		*(int*)self = 0;
	}

	[SecuritySafeCritical]
	internal unsafe static Task GetTask(gcroot_Task* self)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
		return (Task)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static Task GetTaskConst(gcroot_Task* self)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
		return (Task)handle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static gcroot_Task* SetTask(gcroot_Task* self, Task t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
		handle.Target = t;
		return self;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeTask(gcroot_Task* self)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
		handle.Free();
		*(int*)self = 0;
	}

	[SecuritySafeCritical]
	internal unsafe static object GetObjectTarget(gcroot_Object* self)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
		// Untyped counterpart of the Get helpers above; callers such as RegisterCallback cast the
		// result themselves.
		return handle.Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static gcroot_Object* SetObjectTarget(gcroot_Object* self, object t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
		handle.Target = t;
		return self;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeObjectTarget(gcroot_Object* self)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)self));
		// ResetPointer uses this on a holder's handle, and OnModuleExit uses it on the registry's
		// handle.
		handle.Free();
		*(int*)self = 0;
	}

	internal unsafe static void DestroyCliUtilities(CmjCliUtilities* self)
	{
	}

	/// <summary>
	/// Built by the static initializer, so the registry exists before any Register or Unregister
	/// call; OnModuleExit sets it back to null.
	/// </summary>
	internal unsafe static CmjWildcatCallbackRegistry* s_pCallbackRegistry = CreateCallbackRegistry();

	/// <summary>
	/// The registry keeps the set of registered callbacks in the gcroot at +0.
	/// </summary>
	private unsafe static CmjWildcatCallbackRegistry* CreateCallbackRegistry()
	{
		// OnModuleExit deletes the block with the same 24-byte size.
		CmjWildcatCallbackRegistry* registry = (CmjWildcatCallbackRegistry*)@new(24u);
		*(int*)registry = (int)GCHandle.ToIntPtr(GCHandle.Alloc(new HashSet<CmjWildcatRequestCallback>()));
		return registry;
	}

	internal unsafe static void RegisterCallback(CmjWildcatCallbackRegistry* registry, CmjWildcatRequestCallback callback)
	{
		HashSet<CmjWildcatRequestCallback> callbacks = (HashSet<CmjWildcatRequestCallback>)GetObjectTarget((gcroot_Object*)registry);
		// Locking on the set itself serialises Register and Unregister across threads. Adding a
		// callback that is already present leaves one copy, since HashSet ignores duplicates.
		lock (callbacks)
		{
			callbacks.Add(callback);
		}
	}

	internal unsafe static void UnregisterCallback(CmjWildcatCallbackRegistry* registry, CmjWildcatRequestCallback callback)
	{
		HashSet<CmjWildcatRequestCallback> callbacks = (HashSet<CmjWildcatRequestCallback>)GetObjectTarget((gcroot_Object*)registry);
		lock (callbacks)
		{
			// Removing a callback that is not in the set changes nothing.
			callbacks.Remove(callback);
		}
	}

	/// <summary>
	/// The module-exit routine: releases the UI host and the callback registry.
	/// </summary>
	internal unsafe static void OnModuleExit()
	{
		UninitializeUiHost();
		CmjWildcatCallbackRegistry* registry = s_pCallbackRegistry;
		// The static is cleared before the handle is freed, so a later read of it finds null
		// instead of a freed registry.
		s_pCallbackRegistry = null;
		if (registry != null)
		{
			// Freeing the handle releases the managed reference to the HashSet and the callbacks
			// it holds; the 24-byte block is then deleted.
			FreeObjectTarget((gcroot_Object*)registry);
			delete(registry, 24u);
		}
	}

	/// <summary>
	/// The handle at +4 and the ownership flag at +8 make up the 12 bytes that ResetPointer
	/// deletes. ResetHolder disposes the target only when ownsTarget was true.
	/// </summary>
	internal unsafe static CmjCliObjectHolder* InitObjectHolder(CmjCliObjectHolder* self, object target, bool ownsTarget)
	{
		*(int*)((nint)self + 4) = (int)GCHandle.ToIntPtr(GCHandle.Alloc(target));
		*(bool*)((nint)self + 8) = ownsTarget;
		return self;
	}

	/// <summary>
	/// Points the owning holder pointer at holder. The old holder is reset, its handle freed and its
	/// 12 bytes given back.
	/// </summary>
	internal unsafe static void ResetPointer(std.unique_ptr_CmjCliObjectHolder* self, CmjCliObjectHolder* holder)
	{
		// The new holder is stored before the old one is released, so a Dispose called from
		// ResetHolder already sees the new pointer in place.
		CmjCliObjectHolder* previous = (CmjCliObjectHolder*)*(int*)self;
		*(int*)self = (int)holder;
		if (previous != null)
		{
			ResetHolder(previous);
			// ResetHolder only empties the handle; this line frees it, and the delete returns the
			// holder's 12 bytes.
			FreeObjectTarget((gcroot_Object*)((nint)previous + 4));
			delete(previous, 12u);
		}
	}

	internal unsafe static void ResetPointer(std.unique_ptr_CmjCliObjectHolder* self, int holder)
	{
		// Accepts the holder as a 32-bit int, the form in which holder pointers are stored, and
		// forwards to the pointer overload.
		ResetPointer(self, (CmjCliObjectHolder*)holder);
	}

	/// <summary>
	/// Looks the product up in the licence's product table and, when found and pStatus is given,
	/// copies it there.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool bmw(std.cz* self, ATL.CStringW* product, SmjLicenseInfo.SmjProduct* pStatus)
	{
		// The bucket array is at offset 12; when it is null the lookup fails at once.
		int* buckets = (int*)*(int*)((nint)self + 12);
		if (buckets == null)
		{
			return false;
		}
		// The mask at offset 24 picks the bucket. For example, mask 7 and hash 0x2B give bucket 3,
		// whose first and last node pointers sit at buckets[6] and buckets[7].
		uint bucket = HashString((std.cy*)self, product) & (uint)*(int*)((nint)self + 24);
		int node = buckets[bucket * 2u];
		// A first pointer equal to the sentinel at offset 4 marks an empty bucket.
		if (node == *(int*)((nint)self + 4))
		{
			return false;
		}
		// Walks forward through the next pointer at node+0, comparing the key at node+8. It gives
		// up once the bucket's last node has been checked without a match.
		while (CompareKeys((std.eg*)self, product, (ATL.CStringW*)(node + 8)))
		{
			if (node == buckets[bucket * 2u + 1u])
			{
				return false;
			}
			node = *(int*)node;
		}
		if (pStatus != null)
		{
			// The product value sits at node+12, after the next pointer and the key, and is copied
			// into pStatus by assignment.
			AssignProduct(pStatus, (SmjLicenseInfo.SmjProduct*)(node + 12));
		}
		return true;
	}

	private unsafe static void ConstructStringPair(void* self, void* source)
	{
		// Both strings are built fresh at offsets 4 and 8, so the target is treated as raw memory;
		// the Construct wrappers below share this step.
		ConstructString((ATL.CStringW*)((nint)self + 4), (ATL.CStringW*)((nint)source + 4));
		ConstructString((ATL.CStringW*)((nint)self + 8), (ATL.CStringW*)((nint)source + 8));
	}

	internal unsafe static void ConstructZapTopicInfo(SmjZapTopicInfo* self, SmjZapTopicInfo* info)
	{
		ConstructStringPair(self, info);
	}

	internal unsafe static void ConstructCaptureItemInfo(SmjCaptureItemInfo* self, SmjCaptureItemInfo* itemInfo)
	{
		ConstructStringPair(self, itemInfo);
	}

	internal unsafe static void ConstructCoeditResourceMetadataInfo(SmjCoeditResourceMetadataInfo* self, SmjCoeditResourceMetadataInfo* source)
	{
		ConstructStringPair(self, source);
	}

	internal unsafe static void ConstructCaptureDestinationInfo(SmjCaptureDestinationInfo* self, SmjCaptureDestinationInfo* info)
	{
		// Adds the byte at offset 12 after the two strings, completing the 16-byte element that
		// EmplaceBack places.
		ConstructStringPair(self, info);
		*(byte*)((nint)self + 12) = *(byte*)((nint)info + 12);
	}
}
