/*
 * Drives Module1's container helpers on memory laid out by hand. Blocks from @new are treated as
 * 32-bit pointer words, strings are written with SetString, and assertions read raw offsets back.
 * A capture destination info is 16 bytes, with strings at 4 and 8 and a flag byte at 12. An item
 * info is 40 bytes, and a map node is 16 bytes after a 4-byte block header. Vector copy and
 * release, list and vector teardown and growth, map thresholds, free-list reuse, rehash and
 * iteration, holder reset and move, and licence lookup are each checked by comparing these words
 * before and after the call.
 */
using System;
using Xunit;

public unsafe class ContainerTests
{
    /// <summary>
    /// Element i starts at 16 × i, with its name at 4, "name-path" at 8 and the byte i at 12.
    /// </summary>
    private static SmjCaptureDestinationInfo* NewDestinations(params string[] names)
    {
        byte* infos = (byte*)Module1.@new((uint)(16 * names.Length));
        for (int index = 0; index < names.Length; index++)
        {
            Module1.SetString((ATL.CStringW*)(infos + 16 * index + 4), names[index]);
            Module1.SetString((ATL.CStringW*)(infos + 16 * index + 8), names[index] + "-path");
            infos[16 * index + 12] = (byte)index;
        }
        return (SmjCaptureDestinationInfo*)infos;
    }

    /// <summary>
    /// Reads a string slot's buffer back as a managed string.
    /// </summary>
    private static string Text(void* slot)
    {
        return new string(Module1.GetStringBuffer((ATL.CSimpleStringW*)slot));
    }

    [Fact]
    public void CaptureDestinationVectorBuiltFromARangeAndCopiedKeepsItsStringsAndFlags()
    {
        SmjCaptureDestinationInfo* infos = NewDestinations("a", "b", "c");
        // The source vector's first and last words span 48 bytes, three 16-byte elements.
        std.vector_SmjCaptureDestinationInfo* range = (std.vector_SmjCaptureDestinationInfo*)Module1.@new(12u);
        *(int*)range = (int)infos;
        *((int*)range + 1) = (int)infos + 48;
        std.vector_SmjCaptureDestinationInfo* built = (std.vector_SmjCaptureDestinationInfo*)Module1.@new(16u);
        *((int*)built + 3) = 0x5151;
        Module1.CopyVector(built, range);
        Assert.Equal(0x5151, *((int*)built + 3));
        std.vector_SmjCaptureDestinationInfo* copy = (std.vector_SmjCaptureDestinationInfo*)Module1.@new(12u);
        Module1.CopyVector(copy, built);
        // The tidy guard points at built; ReleaseBuffer zeroes built's first word while copy keeps
        // elements of its own.
        std.tidy_guard_vector_SmjCaptureDestinationInfo* guard = (std.tidy_guard_vector_SmjCaptureDestinationInfo*)Module1.@new(4u);
        *(int*)guard = (int)built;
        Module1.ReleaseBuffer(guard);

        Assert.Equal(0, *(int*)built);
        byte* first = (byte*)*(int*)copy;
        // Both last and end are 48 bytes past first, so the copy holds exactly three elements with
        // no spare capacity.
        Assert.Equal(48, *((int*)copy + 1) - (int)first);
        Assert.Equal(48, *((int*)copy + 2) - (int)first);
        for (int index = 0; index < 3; index++)
        {
            Assert.Equal("abc".Substring(index, 1), Text(first + 16 * index + 4));
            Assert.Equal("abc".Substring(index, 1) + "-path", Text(first + 16 * index + 8));
            Assert.Equal(index, first[16 * index + 12]);
        }
    }

    [Fact]
    public void ListIsBuiltFilledAndDestroyed()
    {
        // The list's first word is the head node; a node has next at 0, prev at 4 and the item at
        // 8.
        std.dm* list = (std.dm*)Module1.@new(8u);
        Module1.AllocateHeadNode(list);
        int head = *(int*)list;
        for (int index = 0; index < 2; index++)
        {
            std.ei* node = Module1.Allocate((std.em*)list, 1u);
            Module1.SetString(&((SmjCCLItemInfo*)((byte*)node + 8))->Id, "item" + index);
            *(int*)node = head;
            *(int*)((byte*)node + 4) = *(int*)(head + 4);
            *(int*)*(int*)(head + 4) = (int)node;
            *(int*)(head + 4) = (int)node;
        }
        // The head's prev is the last node inserted, so it holds "item1".
        int second = *(int*)(head + 4);
        Assert.Equal("item1", Text((byte*)second + 8));

        Module1.DestroyContainer(list);
        // Destroying zeroes the head word, and the last node's Id slot reads 0 afterwards.
        Assert.Equal(0, *(int*)list);
        Assert.Equal(0, *(int*)((byte*)second + 8));

        // The third word of a 16-byte list is preset and survives both calls, so they touch only
        // the first two words.
        std.dl* small = (std.dl*)Module1.@new(16u);
        *((int*)small + 2) = 0x1234;
        Module1.AllocateHeadNode(small);
        Module1.DestroyContainer(small);
        Assert.Equal(0x1234, *((int*)small + 2));
    }

    [Fact]
    public void ItemInfoVectorGrowsPastItsCapacityAndKeepsItsItems()
    {
        std.vector_SmjCCLItemInfo* vector = (std.vector_SmjCCLItemInfo*)Module1.@new(12u);
        // After reserving 1 and pushing four 40-byte items, both last and end are 160 bytes past
        // first, so growth ends at a capacity of exactly 4.
        Module1.ReserveCapacity(vector, 1u);
        // One item block is reused for every push; each element still keeps its own id and size,
        // so PushBack copies the item.
        SmjCCLItemInfo* item = (SmjCCLItemInfo*)Module1.@new(40u);
        for (int index = 0; index < 4; index++)
        {
            Module1.SetString(&item->Id, "id" + index);
            item->Size = index;
            Module1.PushBack(vector, item);
        }
        SmjCCLItemInfo* first = (SmjCCLItemInfo*)*(int*)vector;
        Assert.Equal(160, *((int*)vector + 1) - (int)first);
        Assert.Equal(4 * 40, *((int*)vector + 2) - (int)first);
        for (int index = 0; index < 4; index++)
        {
            Assert.Equal("id" + index, Text(&first[index].Id));
            Assert.Equal(index, first[index].Size);
        }
        Module1.DestroyContainer(vector);
        Assert.Equal(0, *(int*)vector);
    }

    [Fact]
    public void AtlMapKeepsItsThresholdsAndReusesARemovedNode()
    {
        ATL.CAtlMap* map = (ATL.CAtlMap*)Module1.@new(48u);
        // Arguments are 17 bins, loads 0.75, 0.25 and 2.25, and block size 10; int 6 is 38, which
        // is 17 × 2.25 = 38.25 truncated, and int 7, for the low load 17 × 0.25 = 4.25, is
        // expected as 0.
        Module1.ConstructAtlMap(map, 17u, 0.75f, 0.25f, 2.25f, 10u);
        Assert.Equal(38, *((int*)map + 6));
        Assert.Equal(0, *((int*)map + 7));

        // The map's int 0 gets the bins and int 10 the block; a node holds the key at 0, the value
        // at 4, next at 8 and the hash at 12, and is pushed onto the front of bin hash % 17 while
        // int 1 counts the nodes.
        int* bins = (int*)Module1.@new(17u * 4u);
        byte* block = (byte*)Module1.@new(4u + 2u * 16u);
        *(int*)map = (int)bins;
        *((int*)map + 10) = (int)block;
        for (int index = 0; index < 2; index++)
        {
            byte* node = block + 4 + 16 * index;
            ATL.CStringW* key = Module1.SetString((ATL.CStringW*)node, "key" + index);
            *(int*)(node + 4) = index + 100;
            uint hash = Module1.HashString(Module1.GetStringBuffer((ATL.CSimpleStringW*)key));
            *(uint*)(node + 12) = hash;
            *(int*)(node + 8) = bins[hash % 17u];
            bins[hash % 17u] = (int)node;
            *((int*)map + 1) += 1;
        }

        // Walks the next links of node 0's bin (its hash is at block + 16) to unlink it, then
        // FreeNode puts it at the head of the free list in int 11 and the count drops to 1.
        int* link = &bins[*(uint*)(block + 16) % 17u];
        while (*link != (int)(block + 4))
        {
            link = (int*)(*link + 8);
        }
        *link = *(int*)(block + 12);
        Module1.FreeNode(map, (ATL.CAtlMap.CNode*)(block + 4));
        Assert.Equal((int)(block + 4), *((int*)map + 11));
        Assert.Equal(1, *((int*)map + 1));

        // Rehashing to 23 sets int 2 to 23; the scan puts the first non-empty bin into position,
        // which can only be key1 with value 101.
        Module1.Rehash(map, 23u);
        Assert.Equal(23, *((int*)map + 2));
        int* position = (int*)Module1.@new(4u);
        bins = (int*)*(int*)map;
        for (int bin = 0; bin < 23 && *position == 0; bin++)
        {
            *position = bins[bin];
        }
        Assert.Equal(101, *Module1.GetNextValue(map, (__POSITION**)position));
        // GetNextValue moves position on to 0 after the last node, and calling it again with 0
        // throws COleException.
        Assert.Equal(0, *position);
        Assert.Throws<COleException>(() => Module1.GetNextValue(map, (__POSITION**)position));
    }

    private sealed class Disposable : IDisposable
    {
        internal int Count;

        public void Dispose()
        {
            Count++;
        }
    }

    [Fact]
    public void HolderResetDisposesAnOwnedTargetOnceAndAMoveLeavesTheNeighbourSlotAlone()
    {
        Disposable target = new Disposable();
        CmjCliObjectHolder* holder = Module1.InitObjectHolder((CmjCliObjectHolder*)Module1.@new(12u), target, true);
        // Resetting twice disposes the owned target only once, and the holder's target is null
        // afterwards.
        Module1.ResetHolder(holder);
        Module1.ResetHolder(holder);
        Assert.Equal(1, target.Count);
        Assert.Null(Module1.GetObjectTarget(&holder->Root));

        Disposable owned = new Disposable();
        int* slots = (int*)Module1.@new(12u);
        slots[2] = (int)Module1.InitObjectHolder((CmjCliObjectHolder*)Module1.@new(12u), owned, true);
        slots[1] = 0x1234;
        // The move fills slot 0 from slot 2, zeroes slot 2 and leaves slot 1 alone; resetting slot
        // 0 with 0 then disposes the owned target and zeroes the slot.
        Module1.MoveHolder((std.unique_ptr_CmjCliObjectHolder*)slots, (std.unique_ptr_CmjCliObjectHolder*)(slots + 2));
        Assert.Equal(0x1234, slots[1]);
        Assert.Equal(0, slots[2]);
        Module1.ResetPointer((std.unique_ptr_CmjCliObjectHolder*)slots, 0);
        Assert.Equal(1, owned.Count);
        Assert.Equal(0, slots[0]);
    }

    [Fact]
    public void LicenceLookupRefusesCopiesNothingAndTellsKeysApart()
    {
        SmjLicenseInfo* info = (SmjLicenseInfo*)Module1.@new((uint)sizeof(SmjLicenseInfo));
        ATL.CStringW* product = ModuleTests.NewString("product");
        SmjLicenseInfo.SmjProduct* status = Module1.InitProduct((SmjLicenseInfo.SmjProduct*)Module1.@new(8u));
        // With an empty licence info both lookups fail, and TryGetProduct leaves the status's byte
        // 0 and int 1 at 0.
        Assert.False(Module1.HasProduct(info, product));
        Assert.False(Module1.TryGetProduct(info, product, status));
        Assert.Equal(0, *(byte*)status);
        Assert.Equal(0, *((int*)status + 1));

        ATL.CStringW* other = ModuleTests.NewString("other");
        // CompareKeys is false for two equal strings and true for different ones in either order,
        // so it reports "not equal" rather than an ordering.
        Assert.False(Module1.CompareKeys(null, product, ModuleTests.NewString("product")));
        Assert.True(Module1.CompareKeys(null, product, other));
        Assert.True(Module1.CompareKeys(null, other, product));
    }
}
