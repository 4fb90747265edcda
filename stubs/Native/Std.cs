// Stand-in for the STL containers that the native module links, in their 32-bit layouts (every
// pointer a 4-byte slot): the types, and the helpers that build, grow and destroy them.
using System;
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct cy { private byte m_nativeData; } // hash functor of the licence products
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct cz { private byte m_nativeData; } // hash table of licence products: traits +0, std.dq list +4, buckets +12, mask +24, bucket count +28
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ct { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct cu { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct vector_SmjCaptureDestinationInfo { private byte m_nativeData; } // vector of 16-byte SmjCaptureDestinationInfo: first, last, end
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct dk { private byte m_nativeData; } // hash table: std.dm list +4, buckets +12
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct dl { private byte m_nativeData; } // list of 16-byte nodes: head, size
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct dm { private byte m_nativeData; } // list of 48-byte nodes, a std.eb at +8
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct unique_ptr_CmjCliObjectHolder { private byte m_nativeData; } // owning pointer to a CmjCliObjectHolder
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct dp { private byte m_nativeData; } // hash table: std.dr list +4, buckets +12
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct dq { private byte m_nativeData; } // list of 20-byte nodes: CStringW key +8, SmjLicenseInfo.SmjProduct +12
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct dr { private byte m_nativeData; } // list of 28-byte nodes
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ea { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct eb { private byte m_nativeData; } // an SmjCCLItemInfo
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ec { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ee { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct ef { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct eg { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 48)] internal struct ei { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ej { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct ek { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct el { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct em { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct en { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct eo { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct ep { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct eq { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct es { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct tidy_guard_vector_SmjCaptureDestinationInfo { private byte m_nativeData; } // guard holding the address of a std.vector_SmjCaptureDestinationInfo
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct eu { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct uninitialized_backout_SmjCaptureDestinationInfo { private byte m_nativeData; } // range under construction: first, last
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct fa { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct fb { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct vector_CStringW { private byte m_nativeData; } // vector of CStringW: first, last, end
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct vector_SmjCCLItemInfo { private byte m_nativeData; } // vector of 40-byte SmjCCLItemInfo: first, last, end
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct allocator_SmjCCLItemInfo { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct vt { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct tidy_guard_vector_SmjCCLItemInfo { private byte m_nativeData; } // guard holding the address of a std.vector_SmjCCLItemInfo
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct uninitialized_backout_SmjCCLItemInfo { private byte m_nativeData; } // range under construction: first, last
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct vz { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct wd { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct wh { private byte m_nativeData; } // vector of bucket entries: first, last, end
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct wi { private byte m_nativeData; } // node value: int key +0, std.wt +4
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct wj { private byte m_nativeData; } // list of 20-byte std.wo nodes: head, size
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct wn { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct wo { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct wp { private byte m_nativeData; } // node under construction: allocator, node +4
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct wr { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct wt { private byte m_nativeData; } // owning holder pointer +0
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct wu { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct unique_ptr_CmjFormatConverterBridge { private byte m_nativeData; } // owning pointer to a CmjFormatConverterBridge
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct wz { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct xe { private byte m_nativeData; } // hash table of 16-byte std.xz nodes
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct xg { private byte m_nativeData; }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct unique_ptr_CmjSheet { private byte m_nativeData; } // owning pointer to a CmjGridReaderBridge.CmjSheet
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct xl { private byte m_nativeData; } // hash table: std.xm list +4, std.xo buckets +12
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct xm { private byte m_nativeData; } // list of 16-byte nodes, CStringW key +8
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct xo { private byte m_nativeData; } // vector of bucket entries
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct vector_unique_ptr_CmjSheet { private byte m_nativeData; } // vector of std.unique_ptr_CmjSheet
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct xr { private byte m_nativeData; } // vector of CStringW
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct xz { private byte m_nativeData; }

    /// <summary>
    /// Unordered map of int keys: max load +0, std.wj list +4 (size +8), std.wh buckets +12 (two
    /// entries a bucket), mask +24, bucket count +28.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct wb
    {
        private byte m_nativeData;

        [StructLayout(LayoutKind.Sequential, Size = 4)]
        internal struct _Clear_guard
        {
            private byte m_nativeData;
        }
    }
}

internal partial class Module1
{
    /// <summary>
    /// Frees every node of a circular list but its head, destroying each value first, and leaves
    /// the head linked to itself.
    /// </summary>
    private static unsafe void FreeNodes(void* head, uint nodeSize, delegate*<byte*, void> destroyValue)
    {
        int node = *(int*)head;
        while (node != (int)head)
        {
            int next = *(int*)node;
            if (destroyValue != null)
            {
                destroyValue((byte*)node + 8);
            }
            delete((void*)node, nodeSize);
            node = next;
        }
        *(int*)head = (int)head;
        *(int*)((byte*)head + 4) = (int)head;
    }

    /// <summary>
    /// Frees every node of a list and its head, and leaves the list's head and size zero.
    /// </summary>
    private static unsafe void DestroyList(void* list, uint nodeSize, delegate*<byte*, void> destroyValue)
    {
        void* head = (void*)*(int*)list;
        FreeNodes(head, nodeSize, destroyValue);
        delete(head, nodeSize);
        *(int*)list = 0;
        *(int*)((byte*)list + 4) = 0;
    }

    private static unsafe void DestroyString(byte* value)
    {
        DestroyString((ATL.CStringW*)value);
    }

    /// <summary>
    /// Destroys a vector's elements of elementSize bytes from first to last and gives its buffer
    /// back.
    /// </summary>
    private static unsafe void DestroyVector(void* vector, uint elementSize, delegate*<byte*, void> destroyElement)
    {
        byte* first = (byte*)*(int*)vector;
        for (byte* element = first; destroyElement != null && element != (byte*)*(int*)((byte*)vector + 4); element += elementSize)
        {
            destroyElement(element);
        }
        if (first != null)
        {
            Deallocate(first, (uint)(*(int*)((byte*)vector + 8) - (int)first));
        }
        *(int*)vector = 0;
        *(int*)((byte*)vector + 4) = 0;
        *(int*)((byte*)vector + 8) = 0;
    }

    /// <summary>
    /// Builds the vector as a copy of count elements from *first up to *last.
    /// </summary>
    internal static unsafe void ConstructFromRange(std.vector_SmjCaptureDestinationInfo* self, uint count, SmjCaptureDestinationInfo** first, SmjCaptureDestinationInfo** last)
    {
        if (count == 0u)
        {
            return;
        }
        if (count > GetMaxSize(self))
        {
            ThrowBadArrayNewLength();
        }
        ReserveCapacity(self, count);
        std.uninitialized_backout_SmjCaptureDestinationInfo range;
        *(int*)&range = *(int*)self;
        *((int*)&range + 1) = *(int*)self;
        for (int element = *(int*)first; element != *(int*)last; element += 16)
        {
            EmplaceBack(&range, (SmjCaptureDestinationInfo*)element);
        }
        *(int*)((byte*)self + 4) = *((int*)&range + 1);
    }

    internal static unsafe void Tidy(std.vector_SmjCaptureDestinationInfo* self)
    {
        DestroyVector(self, 16u, &DestroyCaptureDestinationInfo);
    }

    private static unsafe void DestroyCaptureDestinationInfo(byte* info)
    {
        DestroyString((ATL.CStringW*)(info + 4));
        DestroyString((ATL.CStringW*)(info + 8));
    }

    internal static unsafe void Tidy(uint vector)
    {
        Tidy((std.vector_SmjCaptureDestinationInfo*)vector);
    }

    /// <summary>
    /// Frees the nodes of a list of 16-byte nodes, all but the head.
    /// </summary>
    internal static unsafe void FreeNodes(std.el* allocator, std.ek* head)
    {
        FreeNodes(head, 16u, null);
    }

    internal static unsafe void Tidy(std.dk* self)
    {
        Tidy((std.dm*)((byte*)self + 4));
        DestroyVector((byte*)self + 12, 4u, null);
    }

    internal static unsafe void Tidy(std.dm* self)
    {
        void* head = (void*)*(int*)self;
        int node = *(int*)head;
        while (node != (int)head)
        {
            int next = *(int*)node;
            DeallocateNode((std.em*)self, (std.ei*)node);
            node = next;
        }
        delete(head, 48u);
        *(int*)self = 0;
        *(int*)((byte*)self + 4) = 0;
    }

    internal static unsafe void Tidy(std.dp* self)
    {
        DestroyList((byte*)self + 4, 28u, null);
        DestroyVector((byte*)self + 12, 4u, null);
    }

    internal static unsafe void Tidy(std.dq* self)
    {
        DestroyList(self, 20u, &DestroyProductValue);
    }

    private static unsafe void DestroyProductValue(byte* value)
    {
        DestroyString((ATL.CStringW*)value);
        DestroyProduct((SmjLicenseInfo.SmjProduct*)(value + 4));
    }

    internal static unsafe void DestroyCclItemInfo(std.eb* self)
    {
        DestroyCclItemInfo((SmjCCLItemInfo*)self);
    }

    internal static unsafe void Tidy(std.vector_SmjCCLItemInfo* c)
    {
        DestroyVector(c, 40u, &DestroyCclItemInfo);
    }

    private static unsafe void DestroyCclItemInfo(byte* item)
    {
        DestroyCclItemInfo((SmjCCLItemInfo*)item);
    }

    /// <summary>
    /// Inserts a copy of e at where into a full vector: a buffer of the grown capacity takes the
    /// new element and the old ones, moved, and the old buffer is given back.
    /// </summary>
    internal static unsafe SmjCCLItemInfo* EmplaceReallocate(std.vector_SmjCCLItemInfo* c, uint where, SmjCCLItemInfo* e)
    {
        int first = *(int*)c;
        int last = *(int*)((byte*)c + 4);
        uint size = (uint)(last - first) / 40u;
        if (size == GetMaxSize(c))
        {
            ThrowBadArrayNewLength();
        }
        uint capacity = CalculateGrowth(c, size + 1u);
        SmjCCLItemInfo* buffer = Allocate((std.allocator_SmjCCLItemInfo*)c, capacity);
        SmjCCLItemInfo* inserted = (SmjCCLItemInfo*)((byte*)buffer + (where - (uint)first));
        ConstructCclItemInfo(inserted, e);
        std.uninitialized_backout_SmjCCLItemInfo range;
        *(int*)&range = (int)buffer;
        *((int*)&range + 1) = (int)buffer;
        for (int item = first; item != last; item += 40)
        {
            if (item == (int)where)
            {
                *((int*)&range + 1) += 40;
            }
            EmplaceBackMove(&range, (SmjCCLItemInfo*)item);
        }
        Tidy(c);
        *(int*)c = (int)buffer;
        *(int*)((byte*)c + 4) = (int)buffer + (int)(size + 1u) * 40;
        *(int*)((byte*)c + 8) = (int)buffer + (int)capacity * 40;
        return inserted;
    }

    internal static unsafe ATL.CStringW* EmplaceBack(std.vector_CStringW* c, ATL.CStringW* e)
    {
        ATL.CStringW* element = (ATL.CStringW*)*(int*)((byte*)c + 4);
        ConstructString(element, e);
        *(int*)((byte*)c + 4) += 4;
        return element;
    }

    /// <summary>
    /// Inserts a copy of e at where into a full vector of strings, growing it by half.
    /// </summary>
    internal static unsafe ATL.CStringW* EmplaceReallocate(std.vector_CStringW* c, uint where, ATL.CStringW* e)
    {
        int* first = (int*)*(int*)c;
        uint size = (uint)(*(int*)((byte*)c + 4) - (int)first) / 4u;
        uint capacity = (uint)(*(int*)((byte*)c + 8) - (int)first) / 4u;
        capacity = Math.Max(size + 1u, capacity + capacity / 2u);
        int* buffer = (int*)Allocate((std.es*)c, capacity);
        uint offset = (where - (uint)first) / 4u;
        ConstructString((ATL.CStringW*)(buffer + offset), e);
        for (uint index = 0u; index < size; index++)
        {
            buffer[index < offset ? index : index + 1u] = first[index];
        }
        if (first != null)
        {
            Deallocate(first, (uint)(*(int*)((byte*)c + 8) - (int)first));
        }
        *(int*)c = (int)buffer;
        *(int*)((byte*)c + 4) = (int)(buffer + size + 1u);
        *(int*)((byte*)c + 8) = (int)(buffer + capacity);
        return (ATL.CStringW*)(buffer + offset);
    }

    internal static unsafe void Tidy(std.xl* c)
    {
        Tidy((std.xm*)((byte*)c + 4));
        Tidy((std.xo*)((byte*)c + 12));
    }

    internal static unsafe void Tidy(std.xm* c)
    {
        DestroyList(c, 16u, &DestroyString);
    }

    internal static unsafe void Tidy(std.xo* c)
    {
        DestroyVector(c, 4u, null);
    }

    internal static unsafe void Tidy(std.vector_unique_ptr_CmjSheet* c)
    {
        DestroyVector(c, 4u, &DestroySheetPointer);
    }

    private static unsafe void DestroySheetPointer(byte* sheet)
    {
        DestroyPointer((std.unique_ptr_CmjSheet*)sheet);
    }

    internal static unsafe void Tidy(std.xr* c)
    {
        DestroyVector(c, 4u, &DestroyString);
    }

    /// <summary>
    /// Empties the map: every node but the list head is freed, and every bucket points at the head.
    /// </summary>
    internal static unsafe void Clear(std.wb* c)
    {
        if (*(int*)((byte*)c + 8) == 0)
        {
            return;
        }
        int head = *(int*)((byte*)c + 4);
        FreeNodes((void*)head, 20u, &DestroySocketValue);
        *(int*)((byte*)c + 8) = 0;
        for (int* bucket = (int*)*(int*)((byte*)c + 12); bucket != (int*)*(int*)((byte*)c + 16); bucket++)
        {
            *bucket = head;
        }
    }

    private static unsafe void DestroySocketValue(byte* value)
    {
        DestroyValue((std.wt*)(value + 4));
    }

    /// <summary>
    /// FNV-1a over the four bytes of the key.
    /// </summary>
    internal static unsafe uint HashKey(int* key)
    {
        uint hash = 2166136261u;
        for (int index = 0; index < 4; index++)
        {
            hash = (((byte*)key)[index] ^ hash) * 16777619u;
        }
        return hash;
    }

    /// <summary>
    /// Takes the node out of its bucket's first and last entries.
    /// </summary>
    internal static unsafe void RemoveFromBucket(std.wb* c, std.wo* _Plist, uint _Bucket)
    {
        int* bucket = (int*)*(int*)((byte*)c + 12) + _Bucket * 2u;
        if (bucket[1] == (int)_Plist)
        {
            if (bucket[0] == (int)_Plist)
            {
                bucket[0] = *(int*)((byte*)c + 4);
                bucket[1] = bucket[0];
            }
            else
            {
                bucket[1] = *(int*)((byte*)_Plist + 4);
            }
        }
        else if (bucket[0] == (int)_Plist)
        {
            bucket[0] = *(int*)_Plist;
        }
    }

    /// <summary>
    /// Unlinks the node from the list, frees it and gives the node after it.
    /// </summary>
    internal static unsafe std.wo* EraseNode(std.wj* c, std.wo* _Pnode)
    {
        int next = *(int*)_Pnode;
        int prev = *(int*)((byte*)_Pnode + 4);
        *(int*)prev = next;
        *(int*)(next + 4) = prev;
        DeallocateNode((std.wn*)c, _Pnode);
        *(int*)((byte*)c + 4) -= 1;
        return (std.wo*)next;
    }

    internal static unsafe void DestroyValue(std.wt* c)
    {
        ResetPointer((std.unique_ptr_CmjCliObjectHolder*)c, 0);
    }

    internal static unsafe void Tidy(std.wh* c)
    {
        DestroyVector(c, 4u, null);
    }

    internal static unsafe void Tidy(std.wj* c)
    {
        DestroyList(c, 20u, &DestroySocketValue);
    }
}
