/*
 * Static helpers that let native bridge structures, reached through raw pointers and fixed byte
 * offsets, drive managed remote-file, socket, format-conversion and grid-reading objects. They
 * also supply the native container operations those bridges need. The three CopyDriveItemToLocal
 * methods unwrap a managed place from a gcroot handle, start an async download and block in
 * WaitForTask, turning a zero flag, a false wait or any exception into false. A hash map with a
 * block free list keeps its element count and rehash thresholds at fixed offsets, and
 * ConstructAtlMap, SetOptimalLoad, UpdateRehashThresholds, FreeNode and FreePlexes all share those
 * fields. A vector of 40-byte items keeps its first, last and end pointers at offsets 0, 4 and 8.
 * Two bucketed tables keep their nodes on a doubly linked list with a first/last pair per bucket,
 * and the socket bridge detaches its event handlers before it releases its client holder.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Elnerex.IO.Grid;
using Elnerex.IO.Utilities.Converters;
using Elnerex.Wildcat.RestClient.RemoteFiles;
using Elnerex.Wildcat.RestClient.RemoteSocket;

// ReSharper disable InconsistentNaming
// ReSharper disable once CheckNamespace
internal partial class Module1
{
    /// <summary>
    /// Returns the download's own bool result only when the int at offset 4 of the bridge is
    /// nonzero, WaitForTask returns true and nothing throws; every other path returns false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool OneDriveCopyDriveItemToLocal(CmjOneDriveFileBridge* c, ATL.CStringW* driveId, ATL.CStringW* itemId, ATL.CStringW* destPath, std.atomic_bool* cancelFlag)
    {
        // A zero int at offset 4 of the bridge ends the call before any managed object is touched.
        if (*(int*)((byte*)c + 4) == 0)
        {
            return false;
        }

        try
        {
            // The managed place is the gcroot target 4 bytes into the placeholder that
            // GetPlaceHolder returns; a target of another type throws in the cast, and the catch
            // below turns that into false.
            var place = (OneDrivePlace)GetObjectTarget((gcroot_Object*)((byte*)GetPlaceHolder((CmjRemoteFileBridge*)c) + 4));
            // The source and the native cancel flag both go to WaitForTask, while only the token
            // goes to the download.
            CancellationTokenSource ctSource = new CancellationTokenSource();
            CancellationToken ctToken = ctSource.Token;
            // Each native string is copied into a new managed string before the call, so the
            // download does not read the native buffers.
            var task = place.DownloadCCLFileAsync(new string(GetStringBuffer((ATL.CSimpleStringW*)driveId)), new string(GetStringBuffer((ATL.CSimpleStringW*)itemId)), new string(GetStringBuffer((ATL.CSimpleStringW*)destPath)), ctToken);
            // Result is read only after WaitForTask reports true. On false the call returns at once and
            // the task is left without its result being read.
            if (!WaitForTask(task, ctSource, cancelFlag, 50))
            {
                return false;
            }

            // If the download faulted, reading Result throws an AggregateException here, and the
            // empty catch turns it into false.
            return task.Result;
        }
        catch (Exception)
        {
        }

        return false;
    }

    /// <summary>
    /// Same steps as OneDriveCopyDriveItemToLocal, with the gcroot target cast to SharePointPlace;
    /// a target of another type throws in the cast, and the catch returns false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SharePointCopyDriveItemToLocal(CmjSharePointFileBridge* c, ATL.CStringW* driveId, ATL.CStringW* itemId, ATL.CStringW* destPath, std.atomic_bool* cancelFlag)
    {
        if (*(int*)((byte*)c + 4) == 0)
        {
            return false;
        }

        try
        {
            var place = (SharePointPlace)GetObjectTarget((gcroot_Object*)((byte*)GetPlaceHolder((CmjRemoteFileBridge*)c) + 4));
            CancellationTokenSource ctSource = new CancellationTokenSource();
            CancellationToken ctToken = ctSource.Token;
            var task = place.DownloadCCLFileAsync(new string(GetStringBuffer((ATL.CSimpleStringW*)driveId)), new string(GetStringBuffer((ATL.CSimpleStringW*)itemId)), new string(GetStringBuffer((ATL.CSimpleStringW*)destPath)), ctToken);
            // This keeps the same rule as the OneDrive path: a false from WaitForTask returns false
            // without reading task.Result.
            if (!WaitForTask(task, ctSource, cancelFlag, 50))
            {
                return false;
            }

            return task.Result;
        }
        catch (Exception)
        {
        }

        return false;
    }

    /// <summary>
    /// Same steps as OneDriveCopyDriveItemToLocal, with the gcroot target cast to
    /// MindManagerCloudPlace; a failed cast, a false wait or a faulted task all end in false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CloudCopyDriveItemToLocal(CmjMindManagerCloudFileBridge* c, ATL.CStringW* driveId, ATL.CStringW* itemId, ATL.CStringW* destPath, std.atomic_bool* cancelFlag)
    {
        if (*(int*)((byte*)c + 4) == 0)
        {
            return false;
        }

        try
        {
            var place = (MindManagerCloudPlace)GetObjectTarget((gcroot_Object*)((byte*)GetPlaceHolder((CmjRemoteFileBridge*)c) + 4));
            CancellationTokenSource ctSource = new CancellationTokenSource();
            CancellationToken ctToken = ctSource.Token;
            var task = place.DownloadCCLFileAsync(new string(GetStringBuffer((ATL.CSimpleStringW*)driveId)), new string(GetStringBuffer((ATL.CSimpleStringW*)itemId)), new string(GetStringBuffer((ATL.CSimpleStringW*)destPath)), ctToken);
            // A false from WaitForTask returns false here too. Result is only read after WaitForTask succeeds.
            if (!WaitForTask(task, ctSource, cancelFlag, 50))
            {
                return false;
            }

            return task.Result;
        }
        catch (Exception)
        {
        }

        return false;
    }

    /// <summary>
    /// Zeroes the map fields and stores the bin count at 8, the three load factors at 12, 16 and 20
    /// and the block size at 36. The high threshold at 24 starts at -1, all bits set as uint.
    /// SetOptimalLoad then recomputes both thresholds from the bin count without rehashing.
    /// </summary>
    internal static unsafe ATL.CAtlMap* ConstructAtlMap(ATL.CAtlMap* c, uint nBins, float fOptimalLoad, float fLoThreshold, float fHiThreshold, uint nBlockSize)
    {
        *(int*)c = 0;
        *(int*)((byte*)c + 4) = 0;
        *(int*)((byte*)c + 8) = (int)nBins;
        *(float*)((byte*)c + 12) = fOptimalLoad;
        *(float*)((byte*)c + 16) = fLoThreshold;
        *(float*)((byte*)c + 20) = fHiThreshold;
        *(int*)((byte*)c + 24) = -1;
        *(int*)((byte*)c + 28) = 0;
        *(int*)((byte*)c + 32) = 0;
        *(int*)((byte*)c + 36) = (int)nBlockSize;
        *(int*)((byte*)c + 40) = 0;
        *(int*)((byte*)c + 44) = 0;
        // bRehashNow is false because the map holds no elements yet; only the thresholds at 24 and
        // 28 are recomputed.
        SetOptimalLoad(c, fOptimalLoad, fLoThreshold, fHiThreshold, false);
        return c;
    }

    /// <summary>
    /// Iterator step: reads the node address stored in *pos, moves *pos to the node FindNextNode
    /// returns, and returns the address 4 bytes into the current node, just past the string at
    /// offset 0 that FreeNode destroys. A zero position makes ThrowComError raise before any node
    /// is read.
    /// </summary>
    internal static unsafe int* GetNextValue(ATL.CAtlMap* c, __POSITION** pos)
    {
        uint position = (uint)*(int*)pos;
        if (position == 0u)
        {
            ThrowComError(unchecked((int)0x80004005));
        }

        var pNode = (ATL.CAtlMap.CNode*)position;
        *(int*)pos = (int)FindNextNode(c, pNode);
        return (int*)((byte*)pNode + 4);
    }

    internal static unsafe void DestroyContainer(std.vector_SmjCCLItemInfo* c)
    {
        Tidy(c);
    }

    /// <summary>
    /// Move constructor: takes first, last and end from _Right and zeroes each in _Right, so
    /// afterward only c refers to the buffer and _Right is an empty vector.
    /// </summary>
    internal static unsafe std.vector_SmjCCLItemInfo* ConstructVector(std.vector_SmjCCLItemInfo* c, std.vector_SmjCCLItemInfo* _Right)
    {
        int end = *(int*)((byte*)_Right + 8);
        *(int*)((byte*)_Right + 8) = 0;
        int last = *(int*)((byte*)_Right + 4);
        *(int*)((byte*)_Right + 4) = 0;
        int first = *(int*)_Right;
        *(int*)_Right = 0;
        *(int*)c = first;
        *(int*)((byte*)c + 4) = last;
        *(int*)((byte*)c + 8) = end;
        return c;
    }

    /// <summary>
    /// Zero first, last and end mean there is no buffer, with a size and capacity of zero.
    /// </summary>
    internal static unsafe std.vector_SmjCCLItemInfo* ConstructVector(std.vector_SmjCCLItemInfo* c)
    {
        *(int*)c = 0;
        *(int*)((byte*)c + 4) = 0;
        *(int*)((byte*)c + 8) = 0;
        return c;
    }

    /// <summary>
    /// Returns the same address as sbyte*; no data is read.
    /// </summary>
    internal static unsafe sbyte* dsb(std.vt* _Source)
    {
        return (sbyte*)_Source;
    }

    /// <summary>
    /// Returns the address of the stored element. Example: first 1000, last 1080 and end 1120 hold
    /// two 40-byte items with room for one more, so EmplaceBack builds at 1080.
    /// </summary>
    internal static unsafe SmjCCLItemInfo* PushBack(std.vector_SmjCCLItemInfo* c, SmjCCLItemInfo* e)
    {
        uint last = (uint)*(int*)((byte*)c + 4);
        // When last differs from end there is spare capacity, and the element is built in place.
        // Otherwise EmplaceReallocate takes the full-buffer path.
        if ((int)last != *(int*)((byte*)c + 8))
        {
            return EmplaceBack(c, e);
        }

        return EmplaceReallocate(c, last, e);
    }

    /// <summary>
    /// Stores the three load factors and recomputes the thresholds. With bRehashNow it rehashes to
    /// PickSize(count) only when the count at offset 4 is above the high threshold at 24 or below
    /// the low one at 28, compared as unsigned.
    /// </summary>
    internal static unsafe void SetOptimalLoad(ATL.CAtlMap* c, float fOptimalLoad, float fLoThreshold, float fHiThreshold, [MarshalAs(UnmanagedType.U1)] bool bRehashNow)
    {
        *(float*)((byte*)c + 12) = fOptimalLoad;
        *(float*)((byte*)c + 16) = fLoThreshold;
        *(float*)((byte*)c + 20) = fHiThreshold;
        UpdateRehashThresholds(c);
        if (bRehashNow)
        {
            uint count = (uint)*(int*)((byte*)c + 4);
            if (count > (uint)*(int*)((byte*)c + 24) || count < (uint)*(int*)((byte*)c + 28))
            {
                Rehash(c, PickSize(c, count));
            }
        }
    }

    /// <summary>
    /// Copy-constructs e at last, then advances last by the 40-byte item size and returns the old
    /// last. The caller must already know that last differs from end, as PushBack checks.
    /// </summary>
    internal static unsafe SmjCCLItemInfo* EmplaceBack(std.vector_SmjCCLItemInfo* c, SmjCCLItemInfo* e)
    {
        ConstructCclItemInfo((SmjCCLItemInfo*)*(int*)((byte*)c + 4), e);
        int last = *(int*)((byte*)c + 4);
        *(int*)((byte*)c + 4) = last + 40;
        return (SmjCCLItemInfo*)last;
    }

    /// <summary>
    /// Returns a node to the map's free list: its string at offset 0 is destroyed, its link at
    /// offset 8 takes the old free-list head from 44, and the node becomes the new head. A null
    /// node makes ThrowComError raise first.
    /// </summary>
    internal static unsafe void FreeNode(ATL.CAtlMap* c, ATL.CAtlMap.CNode* pNode)
    {
        if (pNode == null)
        {
            ThrowComError(unchecked((int)0x80004005));
        }

        DestroyString((ATL.CStringW*)pNode);
        *(int*)((byte*)pNode + 8) = *(int*)((byte*)c + 44);
        *(int*)((byte*)c + 44) = (int)pNode;
        *(int*)((byte*)c + 4) = *(int*)((byte*)c + 4) - 1;
        uint count = (uint)*(int*)((byte*)c + 4);
        // Shrinking needs the count to fall below the low threshold while the int at 32 is zero.
        // Example: 100 bins and a low factor of 0.25 give a threshold of 25, so freeing down to 24
        // items rehashes.
        if (count < (uint)*(int*)((byte*)c + 28) && *(int*)((byte*)c + 32) == 0)
        {
            Rehash(c, PickSize(c, count));
        }

        // Once the last element is gone, every block is released. Free-list nodes live inside
        // those blocks, so FreePlexes clears the free list as well.
        if (*(int*)((byte*)c + 4) == 0)
        {
            FreePlexes(c);
        }
    }

    /// <summary>
    /// Clears the free-list head at 44, then walks the block chain from offset 40, where each
    /// block's first int is the next block, freeing each block and finally zeroing the chain head.
    /// </summary>
    internal static unsafe void FreePlexes(ATL.CAtlMap* c)
    {
        *(int*)((byte*)c + 44) = 0;
        uint blocks = (uint)*(int*)((byte*)c + 40);
        if (blocks != 0u)
        {
            var block = (ATL.CAtlPlex*)blocks;
            ATL.CAtlPlex* next;
            do
            {
                // next is read before free, because the block's memory cannot be read afterward.
                next = (ATL.CAtlPlex*)*(int*)block;
                free((void*)block);
                block = next;
            }
            while (next != null);

            *(int*)((byte*)c + 40) = 0;
        }
    }

    /// <summary>
    /// The high threshold at 24 is the high factor times the bin count, and the low threshold at 28
    /// is the low factor times the bin count, both truncated to unsigned. Example: 17 bins with
    /// factors 2.25 and 0.25 give 38 and 4. 4 is under 17, so the low threshold becomes 0 and no
    /// count can fall below it.
    /// </summary>
    internal static unsafe void UpdateRehashThresholds(ATL.CAtlMap* c)
    {
        float bins = (float)(double)(uint)*(int*)((byte*)c + 8);
        *(uint*)((byte*)c + 24) = (uint)((double)*(float*)((byte*)c + 20) * bins);
        uint loThreshold = (uint)((double)*(float*)((byte*)c + 16) * bins);
        *(int*)((byte*)c + 28) = (int)loThreshold;
        if (loThreshold < 17u)
        {
            *(int*)((byte*)c + 28) = 0;
        }
    }

    /// <summary>
    /// Compares two zero-terminated UTF-16 strings unit by unit and returns true only when every
    /// unit matches up to a shared terminator. Example: with "ab" and "ac", 'b' &lt; 'c' at the
    /// second unit leaves the loop and returns false. "abc" against "ab" meets 'c' &gt; 0 and
    /// returns false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AreStringsEqual(char* str1, char* str2)
    {
        char* p1 = str1;
        char* p2 = str2;
        while (*p1 >= *p2)
        {
            if (*p1 > *p2)
            {
                return false;
            }

            if (*p1 == 0)
            {
                return true;
            }

            p1++;
            p2++;
        }

        return false;
    }

    /// <summary>
    /// Folds each code unit into hash * 33 + unit, up to the terminator, in unsigned 32-bit
    /// arithmetic. Example: "ab" gives 97, then 97 * 33 + 98 = 3299. An empty string hashes to 0,
    /// and a null pointer makes ThrowComError raise.
    /// </summary>
    internal static unsafe uint HashString(char* str)
    {
        if (str == null)
        {
            ThrowComError(unchecked((int)0x80004005));
        }

        uint hash = 0u;
        for (char* p = str; *p != 0; p++)
        {
            hash = hash * 33u + *p;
        }

        return hash;
    }

    /// <summary>
    /// Guard cleanup: a nonzero vector pointer at offset 0 is passed to Tidy, and a zero pointer
    /// leaves everything untouched.
    /// </summary>
    internal static unsafe void ReleaseBuffer(std.tidy_guard_vector_SmjCCLItemInfo* c)
    {
        uint vector = (uint)*(int*)c;
        if (vector != 0u)
        {
            Tidy((std.vector_SmjCCLItemInfo*)vector);
        }
    }

    /// <summary>
    /// Only the string at the start of the pair is destroyed.
    /// </summary>
    internal static unsafe void DestroyPair(ATL.CAtlMap.CPair* c)
    {
        DestroyString((ATL.CStringW*)c);
    }

    /// <summary>
    /// Copy-constructs e at the backout's end pointer at offset 4 and advances that pointer by 40,
    /// so DestroyRange, which walks from offset 0 to offset 4, includes the new item.
    /// </summary>
    internal static unsafe void EmplaceBack(std.uninitialized_backout_SmjCCLItemInfo* c, SmjCCLItemInfo* e)
    {
        ConstructCclItemInfo((SmjCCLItemInfo*)*(int*)((byte*)c + 4), e);
        *(int*)((byte*)c + 4) = *(int*)((byte*)c + 4) + 40;
    }

    /// <summary>
    /// Destroys every 40-byte item from the start at offset 0 up to, but not including, the end at
    /// offset 4; equal pointers destroy nothing. No memory is freed here.
    /// </summary>
    internal static unsafe void DestroyRange(std.uninitialized_backout_SmjCCLItemInfo* c)
    {
        var last = (SmjCCLItemInfo*)*(int*)((byte*)c + 4);
        var item = (SmjCCLItemInfo*)*(int*)c;
        while (item != last)
        {
            DestroyCclItemInfo(item);
            item = (SmjCCLItemInfo*)((byte*)item + 40);
        }
    }

    /// <summary>
    /// Points first and last at a new buffer and end at first plus _Newcapacity * 40, leaving the
    /// vector empty. Example: capacity 3 at address 1000 gives end 1120. The previous three
    /// pointers are overwritten without being read.
    /// </summary>
    internal static unsafe void ReserveCapacity(std.vector_SmjCCLItemInfo* c, uint _Newcapacity)
    {
        SmjCCLItemInfo* data = Allocate((std.allocator_SmjCCLItemInfo*)c, _Newcapacity);
        *(int*)c = (int)data;
        *(int*)((byte*)c + 4) = (int)data;
        *(int*)((byte*)c + 8) = (int)_Newcapacity * 40 + (int)data;
    }

    /// <summary>
    /// Grows the capacity by half again, clamped to GetMaxSize and raised to _Newsize when that is
    /// larger. Example: capacity 10 and _Newsize 11 give 15. Capacity 0 and _Newsize 1 give 1,
    /// because half of 0 adds nothing.
    /// </summary>
    internal static unsafe uint CalculateGrowth(std.vector_SmjCCLItemInfo* c, uint _Newsize)
    {
        uint capacity = (uint)((*(int*)((byte*)c + 8) - *(int*)c) / 40);
        uint maxSize = GetMaxSize(c);
        uint half = capacity >> 1;
        // Written as capacity > maxSize - half so that the test cannot overflow the way capacity +
        // half could.
        if (capacity > maxSize - half)
        {
            return maxSize;
        }

        uint geometric = half + capacity;
        if (geometric >= _Newsize)
        {
            return geometric;
        }

        return _Newsize;
    }

    /// <summary>
    /// 107374182 is the largest count whose byte size still fits in 32 bits: 107374182 * 40 =
    /// 4294967280.
    /// </summary>
    internal static unsafe uint GetMaxSize(std.vector_SmjCCLItemInfo* c)
    {
        return 107374182u;
    }

    internal static unsafe void EmplaceBackCopy(std.uninitialized_backout_SmjCCLItemInfo* c, SmjCCLItemInfo* e)
    {
        ConstructCclItemInfo((SmjCCLItemInfo*)*(int*)((byte*)c + 4), e);
        *(int*)((byte*)c + 4) = *(int*)((byte*)c + 4) + 40;
    }

    internal static unsafe void EmplaceBackMove(std.uninitialized_backout_SmjCCLItemInfo* c, SmjCCLItemInfo* e)
    {
        MoveConstructCclItemInfo((SmjCCLItemInfo*)*(int*)((byte*)c + 4), e);
        *(int*)((byte*)c + 4) = *(int*)((byte*)c + 4) + 40;
    }

    internal static unsafe SmjCCLItemInfo* Allocate(std.allocator_SmjCCLItemInfo* c, uint _Count)
    {
        // Counts above the 40-byte limit call ThrowBadArrayNewLength, because the multiplication
        // below would otherwise wrap.
        if (_Count > 107374182u)
        {
            ThrowBadArrayNewLength();
        }

        uint size = _Count * 40u;
        void* memory;
        // A zero count yields null without allocating. Requests of 4096 bytes or more go through
        // AllocateAligned, and smaller ones go through @new.
        if (size == 0u)
        {
            memory = null;
        }
        else if (size >= 4096u)
        {
            memory = AllocateAligned(size);
        }
        else
        {
            memory = @new(size);
        }

        return (SmjCCLItemInfo*)memory;
    }

    /// <summary>
    /// Nothing is copied; c is returned unchanged, and AssignRemoteFileBaseUtilities does the same.
    /// </summary>
    internal static unsafe CmjRemoteFileBaseUtilities* CopyRemoteFileBaseUtilities(CmjRemoteFileBaseUtilities* c, CmjRemoteFileBaseUtilities* other)
    {
        return c;
    }

    internal static unsafe CmjRemoteFileBaseUtilities* AssignRemoteFileBaseUtilities(CmjRemoteFileBaseUtilities* c, CmjRemoteFileBaseUtilities* other)
    {
        return c;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsSupportedByWebAppClient(ATL.CStringW* filename)
    {
        return RemoteFileUtils.IsSupportedByWebAppClient(new string(GetStringBuffer((ATL.CSimpleStringW*)filename)));
    }

    internal static unsafe void DestroyWebDavUtilitiesBridge(CmjWebDavUtilitiesBridge* c)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CanConnectToServer(ATL.CStringW* address)
    {
        return WebDavUtilities.CanConnectToServer(new string(GetStringBuffer((ATL.CSimpleStringW*)address)));
    }

    internal static unsafe void DestroyRemoteSocketHost(CmjRemoteSocketHost* c)
    {
    }

    internal static unsafe void dtw(CmjRemoteSocketHost* c, double totalMilliseconds)
    {
    }

    internal static unsafe CmjRemoteSocketHost* CopyRemoteSocketHost(CmjRemoteSocketHost* c, CmjRemoteSocketHost* other)
    {
        return c;
    }

    internal static unsafe CmjRemoteSocketHost* AssignRemoteSocketHost(CmjRemoteSocketHost* c, CmjRemoteSocketHost* other)
    {
        return c;
    }

    /// <summary>
    /// Offset 92 holds a pointer to a holder whose gcroot, 4 bytes in, reaches the
    /// RemoteSocketClient. With no holder the result is false and no managed code runs.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsConnected(CmjRemoteSocketBridge* c)
    {
        uint client = (uint)*(int*)((byte*)c + 92);
        var flag = false;
        if (client != 0u)
        {
            flag = ((RemoteSocketClient)GetObjectTarget((gcroot_Object*)(client + 4u))).Connected;
        }

        return flag;
    }

    /// <summary>
    /// The host pointer is only stored at offset 96; DestroyRemoteSocketBridge does not release it.
    /// </summary>
    internal static unsafe void SetHost(CmjRemoteSocketBridge* c, CmjRemoteSocketHost* pHost)
    {
        *(int*)((byte*)c + 96) = (int)pHost;
    }

    internal static unsafe void DestroyString(std.wd* c)
    {
        DestroyString((ATL.CStringW*)c);
    }

    /// <summary>
    /// For each of the six handler holders at offsets 4 through 24, unsubscribes the delegate from
    /// the matching client event and then resets the holder. The delegate is read from the holder's
    /// gcroot before the reset releases the holder.
    /// </summary>
    internal static unsafe void DetachHandlers(CmjRemoteSocketBridge* c)
    {
        uint client = (uint)*(int*)((byte*)c + 92);
        if (client == 0u)
        {
            return;
        }

        var receivedHandler = (CmjRemoteSocketBridge*)((byte*)c + 4);
        // Only the received-handler slot is tested. The slots at 8 to 24 are then read without a
        // null check, so they are expected to be set whenever the one at 4 is.
        if (*(int*)receivedHandler == 0)
        {
            return;
        }

        var remoteSocketClient = (RemoteSocketClient)GetObjectTarget((gcroot_Object*)(client + 4u));
        remoteSocketClient.OnReceivedEvent -= (EventHandler)GetObjectTarget((gcroot_Object*)(*(int*)receivedHandler + 4));
        ResetPointer((std.unique_ptr_CmjCliObjectHolder*)receivedHandler, 0);
        var errorHandler = (CmjRemoteSocketBridge*)((byte*)c + 8);
        remoteSocketClient.OnError -= (EventHandler)GetObjectTarget((gcroot_Object*)(*(int*)errorHandler + 4));
        ResetPointer((std.unique_ptr_CmjCliObjectHolder*)errorHandler, 0);
        var connectedHandler = (CmjRemoteSocketBridge*)((byte*)c + 12);
        remoteSocketClient.OnConnected -= (EventHandler)GetObjectTarget((gcroot_Object*)(*(int*)connectedHandler + 4));
        ResetPointer((std.unique_ptr_CmjCliObjectHolder*)connectedHandler, 0);
        var disconnectedHandler = (CmjRemoteSocketBridge*)((byte*)c + 16);
        remoteSocketClient.OnDisconnected -= (EventHandler)GetObjectTarget((gcroot_Object*)(*(int*)disconnectedHandler + 4));
        ResetPointer((std.unique_ptr_CmjCliObjectHolder*)disconnectedHandler, 0);
        var reconnectingHandler = (CmjRemoteSocketBridge*)((byte*)c + 20);
        remoteSocketClient.OnReconnecting -= (EventHandler)GetObjectTarget((gcroot_Object*)(*(int*)reconnectingHandler + 4));
        ResetPointer((std.unique_ptr_CmjCliObjectHolder*)reconnectingHandler, 0);
        var reconnectFailedHandler = (CmjRemoteSocketBridge*)((byte*)c + 24);
        remoteSocketClient.OnReconnectFailed -= (EventHandler)GetObjectTarget((gcroot_Object*)(*(int*)reconnectFailedHandler + 4));
        ResetPointer((std.unique_ptr_CmjCliObjectHolder*)reconnectFailedHandler, 0);
    }

    internal static unsafe void DestroyRemoteSocketBridge(CmjRemoteSocketBridge* c)
    {
        // Handlers are detached while the client at offset 92 is still held. The client is
        // released last, because DetachHandlers reads it.
        DetachHandlers(c);
        Clear((std.wb*)((byte*)c + 28));
        var client = (CmjRemoteSocketBridge*)((byte*)c + 92);
        if (*(int*)client != 0)
        {
            ResetPointer((std.unique_ptr_CmjCliObjectHolder*)client, 0);
        }
    }

    internal static unsafe void DestroyContainer(std.wh* c)
    {
        Tidy(c);
    }

    internal static unsafe void DestroyContainer(std.wj* c)
    {
        Tidy(c);
    }

    /// <summary>
    /// Reads the maximum load factor at offset 0, the size at 8 and the bucket count at 28, and
    /// tests the load after one more insert. Example: a factor of 1.0 with 8 items in 8 buckets
    /// gives 9 / 8 = 1.125, so it returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NeedsRehash(std.wb* c)
    {
        float maxLoadFactor = *(float*)c;
        float size = (float)(double)(uint)(*(int*)((byte*)c + 8) + 1);
        float bucketCount = (float)(double)(uint)*(int*)((byte*)c + 28);
        return maxLoadFactor < (double)size / bucketCount;
    }

    /// <summary>
    /// Links _Newnode into the doubly linked list just before _Insert_before (next at offset 0,
    /// prev at 4) and bumps the size at offset 8. It then updates the 8-byte bucket chosen by
    /// _Hashval masked with the int at offset 24. Example: mask 7 and hash 13 select bucket 5.
    /// </summary>
    internal static unsafe std.wo* InsertNodeBefore(std.wb* c, uint _Hashval, std.wo* _Insert_before, std.wo* _Newnode)
    {
        var prevSlot = (std.wo*)((byte*)_Insert_before + 4);
        var prev = (std.wo*)*(int*)prevSlot;
        *(int*)((byte*)c + 8) = *(int*)((byte*)c + 8) + 1;
        *(int*)_Newnode = (int)_Insert_before;
        *(int*)((byte*)_Newnode + 4) = (int)prev;
        *(int*)prev = (int)_Newnode;
        *(int*)prevSlot = (int)_Newnode;
        var buckets = (std.vz*)*(int*)((byte*)c + 12);
        var bucket = (std.vz*)((byte*)buckets + (*(int*)((byte*)c + 24) & (int)_Hashval) * 8);
        uint first = (uint)*(int*)bucket;
        // A bucket whose first entry equals the list head at offset 4 is empty, so the node
        // becomes both first and last. If the node went in front of the bucket's first, it becomes
        // first. If it went right after the bucket's last, it becomes last. Otherwise it sits
        // inside the bucket's range and the pair stays as it is.
        if ((int)first == *(int*)((byte*)c + 4))
        {
            *(int*)bucket = (int)_Newnode;
            *(int*)((byte*)bucket + 4) = (int)_Newnode;
        }
        else if (first == (uint)_Insert_before)
        {
            *(int*)bucket = (int)_Newnode;
        }
        else if ((uint)*(int*)((byte*)bucket + 4) == (uint)prev)
        {
            *(int*)((byte*)bucket + 4) = (int)_Newnode;
        }

        return _Newnode;
    }

    internal static unsafe std.wo* Erase(std.wb* c, std.wo* _Plist)
    {
        // The node's key is rehashed to find its bucket, and the node is taken out of that bucket
        // before EraseNode unlinks it from the list and frees it.
        uint hash = HashKey((int*)((byte*)_Plist + 8));
        // Example: mask 15 and a key hash of 37 remove the node from bucket 5.
        RemoveFromBucket(c, _Plist, (uint)*(int*)((byte*)c + 24) & hash);
        return EraseNode((std.wj*)((byte*)c + 4), _Plist);
    }

    /// <summary>
    /// Frees the 20-byte node stored at offset 4 when it is set, without calling DestroyValue as
    /// DeallocateNode does.
    /// </summary>
    internal static unsafe void DestroyPendingNode(std.wp* c)
    {
        uint node = (uint)*(int*)((byte*)c + 4);
        if (node != 0u)
        {
            delete((void*)node, 20u);
        }
    }

    /// <summary>
    /// 214748364 is the largest count of 20-byte nodes whose byte size fits in 32 bits: 214748364 *
    /// 20 = 4294967280.
    /// </summary>
    internal static unsafe uint GetMaxSize(std.wj* c)
    {
        return 214748364u;
    }

    /// <summary>
    /// Destroys the data 4 bytes into the node's value at offset 8, then frees the node's 20 bytes,
    /// the same size Allocate(std.wn*) uses.
    /// </summary>
    internal static unsafe void DeallocateNode(std.wn* _Al, std.wo* _Ptr)
    {
        var value = (std.wi*)((byte*)_Ptr + 8);
        DestroyValue((std.wt*)((byte*)value + 4));
        delete((void*)_Ptr, 20u);
    }

    /// <summary>
    /// 1073741823 is the largest count of 4-byte entries whose byte size, count &lt;&lt; 2, fits in
    /// 32 bits.
    /// </summary>
    internal static unsafe uint GetMaxSize(std.wh* c)
    {
        return 1073741823u;
    }

    /// <summary>
    /// Clears the table the guard points at when its pointer at offset 0 is nonzero.
    /// </summary>
    internal static unsafe void ReleaseClearGuard(std.wb._Clear_guard* c)
    {
        uint target = (uint)*(int*)c;
        if (target != 0u)
        {
            Clear((std.wb*)target);
        }
    }

    /// <summary>
    /// Returns uninitialized storage for _Count 4-byte entries, with the same size split as the
    /// other Allocate overloads. Example: 1024 entries are 4096 bytes and take the aligned path.
    /// </summary>
    internal static unsafe std.vz* Allocate(std.wr* c, uint _Count)
    {
        // Counts over the limit call ThrowBadArrayNewLength before the shift, which would otherwise wrap.
        if (_Count > 1073741823u)
        {
            ThrowBadArrayNewLength();
        }

        uint size = _Count << 2;
        void* memory;
        if (size == 0u)
        {
            memory = null;
        }
        else if (size >= 4096u)
        {
            memory = AllocateAligned(size);
        }
        else
        {
            memory = @new(size);
        }

        return (std.vz*)memory;
    }

    internal static unsafe std.wo* Allocate(std.wn* c, uint _Count)
    {
        // Counts over the node limit call ThrowBadArrayNewLength before the multiplication by 20.
        if (_Count > 214748364u)
        {
            ThrowBadArrayNewLength();
        }

        uint size = _Count * 20u;
        void* memory;
        if (size == 0u)
        {
            memory = null;
        }
        else if (size >= 4096u)
        {
            memory = AllocateAligned(size);
        }
        else
        {
            memory = @new(size);
        }

        return (std.wo*)memory;
    }

    /// <summary>
    /// Allocates one node as the list head and points its next and prev at itself, which is the
    /// empty-list shape that InsertNodeBefore compares against. The rest of the head's 20 bytes
    /// stays uninitialized.
    /// </summary>
    internal static unsafe void AllocateHeadNode(std.wj* c)
    {
        std.wo* head = Allocate((std.wn*)c, 1u);
        *(int*)head = (int)head;
        *(int*)((byte*)head + 4) = (int)head;
        *(int*)c = (int)head;
    }

    /// <summary>
    /// Smallest bucket count that keeps _For_size items within the maximum load factor at offset 0,
    /// computed as ceil(size / factor). Example: 10 items at 0.75 give 13.33, so 14.
    /// </summary>
    internal static unsafe uint GetMinimumBucketCount(std.wb* c, uint _For_size)
    {
        float maxLoadFactor = *(float*)c;
        return (uint)(float)Math.Ceiling((float)((float)_For_size / (double)maxLoadFactor));
    }

    internal static unsafe void dwa(std.wu* c)
    {
    }

    /// <summary>
    /// The single option byte starts at zero, which ToIConversionOptions reads as RemoveFields
    /// false.
    /// </summary>
    internal static unsafe SmjConversionOptions* InitConversionOptions(SmjConversionOptions* c)
    {
        *(sbyte*)c = 0;
        return c;
    }

    internal static unsafe SmjConversionOptions* CopyConversionOptions(SmjConversionOptions* c, SmjConversionOptions* other)
    {
        *(byte*)c = *(byte*)other;
        return c;
    }

    /// <summary>
    /// Maps the native option byte onto managed options only for format values 0 and 1. Those
    /// produce RTFConversionOptions with RemoveFields set when the byte is nonzero; every other
    /// format returns null.
    /// </summary>
    internal static unsafe IConversionOptions ToIConversionOptions(SmjConversionOptions* options, ConversionFormat format)
    {
        IConversionOptions result = null;
        if ((int)format == 0 || (int)format == 1)
        {
            var rtfOptions = new RTFConversionOptions();
            rtfOptions.RemoveFields = *(byte*)options != 0;
            result = rtfOptions;
        }

        return result;
    }

    /// <summary>
    /// The bridge's first 4 bytes serve as the holder slot, and MoveHolder takes spConverter's
    /// holder into it.
    /// </summary>
    internal static unsafe CmjFormatConverterBridge* MoveConstructFormatConverter(CmjFormatConverterBridge* c, std.unique_ptr_CmjCliObjectHolder* spConverter)
    {
        MoveHolder((std.unique_ptr_CmjCliObjectHolder*)c, spConverter);
        return c;
    }

    /// <summary>
    /// Starts LoadConversionLibrary on the thread pool and returns at once; the task and its bool
    /// result are not observed.
    /// </summary>
    internal static void PreloadConversionLibrary()
    {
        Task.Run<bool>(new Func<bool>(LoadConversionLibrary));
    }

    internal static void dwi()
    {
    }

    /// <summary>
    /// Takes _Right's pointer and zeroes _Right. Any pointer c held before is overwritten without
    /// DeleteFormatConverter.
    /// </summary>
    internal static unsafe std.unique_ptr_CmjFormatConverterBridge* MovePointer(std.unique_ptr_CmjFormatConverterBridge* c, std.unique_ptr_CmjFormatConverterBridge* _Right)
    {
        var converter = (CmjFormatConverterBridge*)*(int*)_Right;
        *(int*)_Right = 0;
        *(int*)c = (int)converter;
        return c;
    }

    /// <summary>
    /// The new pointer is stored before the old converter is deleted, so c does not refer to a
    /// converter while it is being torn down.
    /// </summary>
    internal static unsafe void ResetPointer(std.unique_ptr_CmjFormatConverterBridge* c, CmjFormatConverterBridge* _Ptr)
    {
        var previous = (CmjFormatConverterBridge*)*(int*)c;
        *(int*)c = (int)_Ptr;
        if (previous != null)
        {
            DeleteFormatConverter(previous, 1u);
        }
    }

    /// <summary>
    /// Deletes the held converter with flag 1, so its memory is freed; a zero pointer does nothing.
    /// The slot itself is not cleared.
    /// </summary>
    internal static unsafe void DestroyPointer(std.unique_ptr_CmjFormatConverterBridge* c)
    {
        uint converter = (uint)*(int*)c;
        if (converter != 0u)
        {
            DeleteFormatConverter((CmjFormatConverterBridge*)converter, 1u);
        }
    }

    /// <summary>
    /// The format is the int at offset 8 of the bridge.
    /// </summary>
    internal static unsafe CmjGridReaderBridge.EmjFormat GetFormat(CmjGridReaderBridge* c)
    {
        return (CmjGridReaderBridge.EmjFormat)(*(int*)((byte*)c + 8));
    }

    /// <summary>
    /// pHandlerData is treated as the grid reader bridge, and the arguments are reordered for the
    /// two-parameter overload.
    /// </summary>
    internal static unsafe void OnGridReaderTaskCompleted(CmjCliObjectHolder* pTaskHolder, void* pHandlerData)
    {
        OnGridReaderTaskCompleted((CmjGridReaderBridge*)pHandlerData, pTaskHolder);
    }

    /// <summary>
    /// Copies the int at offset 0 and assigns the strings at 4 and 8 through AssignString;
    /// AssignCreateOptions performs the same steps.
    /// </summary>
    internal static unsafe CmjGridReaderBridge.SmjCreateOptions* CopyCreateOptions(CmjGridReaderBridge.SmjCreateOptions* c, CmjGridReaderBridge.SmjCreateOptions* src)
    {
        *(int*)c = *(int*)src;
        AssignString((ATL.CStringW*)((byte*)c + 4), (ATL.CStringW*)((byte*)src + 4));
        AssignString((ATL.CStringW*)((byte*)c + 8), (ATL.CStringW*)((byte*)src + 8));
        return c;
    }

    internal static unsafe CmjGridReaderBridge.SmjCreateOptions* AssignCreateOptions(CmjGridReaderBridge.SmjCreateOptions* c, CmjGridReaderBridge.SmjCreateOptions* src)
    {
        *(int*)c = *(int*)src;
        AssignString((ATL.CStringW*)((byte*)c + 4), (ATL.CStringW*)((byte*)src + 4));
        AssignString((ATL.CStringW*)((byte*)c + 8), (ATL.CStringW*)((byte*)src + 8));
        return c;
    }

    /// <summary>
    /// Values 0 through 10 carry over by number, and anything outside that range becomes the
    /// default, 0. Example: 3 maps to cell type 3, while 11 and -1 both map to 0.
    /// </summary>
    internal static CmjGridReaderBridge.CmjSheet.EmjCellType ToCellType(GridValueType type)
    {
        int value = (int)type;
        if (value < 0 || value > 10)
        {
            return default(CmjGridReaderBridge.CmjSheet.EmjCellType);
        }

        return (CmjGridReaderBridge.CmjSheet.EmjCellType)value;
    }

    internal static unsafe CmjGridReaderBridge.CmjSheet* MoveConstructSheet(CmjGridReaderBridge.CmjSheet* c, std.unique_ptr_CmjCliObjectHolder* spSheet)
    {
        MoveHolder((std.unique_ptr_CmjCliObjectHolder*)c, spSheet);
        return c;
    }

    /// <summary>
    /// Returns Unknown when ReadFactory gives no format or throws. A format value of 1 maps to Csv,
    /// and any other value maps to Excel.
    /// </summary>
    internal static unsafe CmjGridReaderBridge.EmjFormat DetectFormat(ATL.CStringW* path)
    {
        var format = CmjGridReaderBridge.EmjFormat.Unknown;
        try
        {
            ReadFormat? readFormat = ReadFactory.GetFormat(new string(GetStringBuffer((ATL.CSimpleStringW*)path)));
            if (readFormat.HasValue)
            {
                format = (int)readFormat.Value == 1
                    ? CmjGridReaderBridge.EmjFormat.Csv
                    : CmjGridReaderBridge.EmjFormat.Excel;
            }
        }
        catch (Exception)
        {
        }

        return format;
    }

    internal static unsafe void DestroyContainer(std.xg* c)
    {
        Tidy((std.xl*)c);
    }

    internal static unsafe std.unique_ptr_CmjSheet* MovePointer(std.unique_ptr_CmjSheet* c, std.unique_ptr_CmjSheet* _Right)
    {
        var sheet = (CmjGridReaderBridge.CmjSheet*)*(int*)_Right;
        *(int*)_Right = 0;
        *(int*)c = (int)sheet;
        return c;
    }

    internal static unsafe void DestroyContainer(std.xl* c)
    {
        Tidy(c);
    }

    internal static unsafe void DestroyContainer(std.xm* c)
    {
        Tidy(c);
    }

    internal static unsafe void DestroyContainer(std.xo* c)
    {
        Tidy(c);
    }

    internal static unsafe void DestroyContainer(std.vector_unique_ptr_CmjSheet* c)
    {
        Tidy(c);
    }

    internal static unsafe void DestroyContainer(std.xr* c)
    {
        Tidy(c);
    }

    /// <summary>
    /// Deletes the held sheet with flag 1, so its 4 bytes are freed; a zero pointer does nothing.
    /// </summary>
    internal static unsafe void DestroyPointer(std.unique_ptr_CmjSheet* c)
    {
        uint sheet = (uint)*(int*)c;
        if (sheet != 0u)
        {
            DeleteSheet((CmjGridReaderBridge.CmjSheet*)sheet, 1u);
        }
    }

    internal static unsafe ATL.CStringW* PushBack(std.vector_CStringW* c, ATL.CStringW* e)
    {
        uint last = (uint)*(int*)((byte*)c + 4);
        // Spare capacity lets the element be built in place. A full buffer goes to EmplaceReallocate.
        if ((int)last != *(int*)((byte*)c + 8))
        {
            return EmplaceBack(c, e);
        }

        return EmplaceReallocate(c, last, e);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NeedsRehash(std.xe* c)
    {
        float maxLoadFactor = *(float*)c;
        float size = (float)(double)(uint)(*(int*)((byte*)c + 8) + 1);
        float bucketCount = (float)(double)(uint)*(int*)((byte*)c + 28);
        // This is the same load check as NeedsRehash(std.wb*): it returns true when one more element
        // would exceed the maximum load factor.
        return maxLoadFactor < (double)size / bucketCount;
    }

    /// <summary>
    /// Performs the same list splice and bucket update as InsertNodeBefore(std.wb*), for the std.xe
    /// table and its std.xz nodes.
    /// </summary>
    internal static unsafe std.xz* InsertNodeBefore(std.xe* c, uint _Hashval, std.xz* _Insert_before, std.xz* _Newnode)
    {
        var prevSlot = (std.xz*)((byte*)_Insert_before + 4);
        var prev = (std.xz*)*(int*)prevSlot;
        *(int*)((byte*)c + 8) = *(int*)((byte*)c + 8) + 1;
        *(int*)_Newnode = (int)_Insert_before;
        *(int*)((byte*)_Newnode + 4) = (int)prev;
        *(int*)prev = (int)_Newnode;
        *(int*)prevSlot = (int)_Newnode;
        var buckets = (std.wz*)*(int*)((byte*)c + 12);
        var bucket = (std.wz*)((byte*)buckets + (*(int*)((byte*)c + 24) & (int)_Hashval) * 8);
        uint first = (uint)*(int*)bucket;
        if ((int)first == *(int*)((byte*)c + 4))
        {
            *(int*)bucket = (int)_Newnode;
            *(int*)((byte*)bucket + 4) = (int)_Newnode;
        }
        else if (first == (uint)_Insert_before)
        {
            *(int*)bucket = (int)_Newnode;
        }
        else if ((uint)*(int*)((byte*)bucket + 4) == (uint)prev)
        {
            *(int*)((byte*)bucket + 4) = (int)_Newnode;
        }

        return _Newnode;
    }

    /// <summary>
    /// Raises GridReaderTaskCompleted for the task holder and passes the bridge's own handler and
    /// context lists.
    /// </summary>
    internal static unsafe void OnGridReaderTaskCompleted(CmjGridReaderBridge* c, CmjCliObjectHolder* pTaskHolder)
    {
        RaiseTaskEvent(pTaskHolder, EmjEventId.GridReaderTaskCompleted, &c->EventHandlers, &c->EventContexts);
    }

    /// <summary>
    /// Loads the conversion library so that the first conversion does not wait for it; false when
    /// it cannot be loaded.
    /// </summary>
    internal static bool LoadConversionLibrary()
    {
        try
        {
            // Running the static constructor of RTFConversionOptions makes its type load now; any
            // exception it throws is caught and reported as false.
            RuntimeHelpers.RunClassConstructor(typeof(RTFConversionOptions).TypeHandle);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Deletes a converter bridge: its holder is released, and its 4 bytes when bit 0 of flags is set.
    /// </summary>
    internal static unsafe void DeleteFormatConverter(CmjFormatConverterBridge* c, uint flags)
    {
        ResetPointer((std.unique_ptr_CmjCliObjectHolder*)c, 0);
        if ((flags & 1u) != 0u)
        {
            delete(c, 4u);
        }
    }

    /// <summary>
    /// Releases the sheet's holder and, when bit 0 of flags is set, frees its 4 bytes, the same as
    /// DeleteFormatConverter.
    /// </summary>
    internal static unsafe void DeleteSheet(CmjGridReaderBridge.CmjSheet* c, uint flags)
    {
        ResetPointer((std.unique_ptr_CmjCliObjectHolder*)c, 0);
        if ((flags & 1u) != 0u)
        {
            delete(c, 4u);
        }
    }

    /// <summary>
    /// Destroys the four strings only. The item's own 40 bytes belong to the vector or backout
    /// range that holds it and are not freed here.
    /// </summary>
    internal static unsafe void DestroyCclItemInfo(SmjCCLItemInfo* c)
    {
        DestroyString(&c->Id);
        DestroyString(&c->Name);
        DestroyString(&c->ParentId);
        DestroyString(&c->Url);
    }

    /// <summary>
    /// Move-constructs c from other, which is left empty.
    /// </summary>
    internal static unsafe SmjCCLItemInfo* MoveConstructCclItemInfo(SmjCCLItemInfo* c, SmjCCLItemInfo* other)
    {
        *c = *other;
        *other = default(SmjCCLItemInfo);
        // After the bitwise copy other is all zeros, so it no longer shares string data with c.
        return c;
    }
}
