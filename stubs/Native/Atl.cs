// Stand-in for the ATL parts that the native module links: CStringW (a 4-byte slot holding the
// address of a NUL-terminated UTF-16 buffer whose length is kept just before it; a zero slot is
// the empty string) with its functions, and the CAtlMap helpers.
using System;
using System.Runtime.InteropServices;

namespace ATL
{
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct CSimpleStringW
    {
        internal int m_pszData;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct CStringW
    {
        internal int m_pszData;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct CAtlPlex
    {
        internal int pNext;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct dd
    {
        private long m_nativeData;
    }

    /// <summary>
    /// CAtlMap of CStringW keys: bins +0, count +4, bin count +8, load factors +12..+20, high and
    /// low rehash thresholds +24 and +28, lock count +32, block size +36, blocks +40, free list +44.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 48)]
    internal struct CAtlMap
    {
        private long m_nativeData;

        /// <summary>
        /// Key +0, value +4, next node +8, hash +12.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        internal struct CNode
        {
            private long m_nativeData;
        }

        [StructLayout(LayoutKind.Sequential, Size = 8)]
        internal struct CPair
        {
            private long m_nativeData;
        }
    }
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct __POSITION
{
    private int m_nativeData;
}

internal partial class Module1
{
    private static IntPtr s_emptyString;

    internal static unsafe ATL.CStringW* ConstructString(ATL.CStringW* self)
    {
        *(int*)self = 0;
        return self;
    }

    internal static unsafe ATL.CStringW* ConstructString(ATL.CStringW* self, ATL.CStringW* source)
    {
        *(int*)self = 0;
        return SetString(self, GetStringBuffer((ATL.CSimpleStringW*)source), GetStringLength((ATL.CSimpleStringW*)source));
    }

    internal static unsafe void DestroyString(ATL.CStringW* self)
    {
        int buffer = *(int*)self;
        *(int*)self = 0;
        if (buffer != 0)
        {
            delete((void*)(buffer - 4));
        }
    }

    internal static unsafe ATL.CStringW* AssignString(ATL.CStringW* self, ATL.CStringW* source)
    {
        if (self != source)
        {
            SetString(self, GetStringBuffer((ATL.CSimpleStringW*)source), GetStringLength((ATL.CSimpleStringW*)source));
        }
        return self;
    }

    /// <summary>
    /// Replaces the string with a copy of length characters from text.
    /// </summary>
    internal static unsafe ATL.CStringW* SetString(ATL.CStringW* self, char* text, int length)
    {
        int buffer = 0;
        if (length > 0)
        {
            buffer = (int)@new((uint)(4 + 2 * (length + 1))) + 4;
            *(int*)(buffer - 4) = length;
            Buffer.MemoryCopy(text, (void*)buffer, 2L * length, 2L * length);
        }
        DestroyString(self);
        *(int*)self = buffer;
        return self;
    }

    internal static unsafe ATL.CStringW* SetString(ATL.CStringW* self, string text)
    {
        fixed (char* chars = text)
        {
            return SetString(self, chars, text.Length);
        }
    }

    internal static unsafe bool IsEmptyString(ATL.CSimpleStringW* self)
    {
        return GetStringLength(self) == 0;
    }

    internal static unsafe int GetStringLength(ATL.CSimpleStringW* self)
    {
        int buffer = *(int*)self;
        return buffer == 0 ? 0 : *(int*)(buffer - 4);
    }

    internal static unsafe char* GetStringBuffer(ATL.CSimpleStringW* self)
    {
        int buffer = *(int*)self;
        if (buffer != 0)
        {
            return (char*)buffer;
        }
        if (s_emptyString == IntPtr.Zero)
        {
            s_emptyString = (IntPtr)@new(2u);
        }
        return (char*)s_emptyString;
    }

    /// <summary>
    /// Ordinal comparison with a NUL-terminated string: negative, zero or positive.
    /// </summary>
    internal static unsafe int CompareString(ATL.CStringW* self, char* other)
    {
        char* text = GetStringBuffer((ATL.CSimpleStringW*)self);
        while (*text != 0 && *text == *other)
        {
            text++;
            other++;
        }
        return *text - *other;
    }

    /// <summary>
    /// The node after pNode: the next one in its bin, else the first one of a later bin.
    /// </summary>
    internal static unsafe ATL.CAtlMap.CNode* FindNextNode(ATL.CAtlMap* c, ATL.CAtlMap.CNode* pNode)
    {
        int next = *(int*)((byte*)pNode + 8);
        uint bins = (uint)*(int*)((byte*)c + 8);
        int* ppBins = (int*)*(int*)c;
        for (uint bin = (uint)*(int*)((byte*)pNode + 12) % bins + 1u; next == 0 && bin < bins; bin++)
        {
            next = ppBins[bin];
        }
        return (ATL.CAtlMap.CNode*)next;
    }

    /// <summary>
    /// Moves every node into a new array of nBins bins and recomputes the thresholds; a table with
    /// no bins yet only takes the new count.
    /// </summary>
    internal static unsafe void Rehash(ATL.CAtlMap* c, uint nBins)
    {
        if (nBins == 0u)
        {
            nBins = PickSize(c, (uint)*(int*)((byte*)c + 4));
        }
        uint oldBins = (uint)*(int*)((byte*)c + 8);
        if (nBins == oldBins)
        {
            return;
        }
        int* ppOld = (int*)*(int*)c;
        if (ppOld != null)
        {
            int* ppNew = (int*)@new(nBins * 4u);
            for (uint bin = 0u; bin < oldBins; bin++)
            {
                for (int node = ppOld[bin]; node != 0;)
                {
                    int next = *(int*)(node + 8);
                    uint newBin = (uint)*(int*)(node + 12) % nBins;
                    *(int*)(node + 8) = ppNew[newBin];
                    ppNew[newBin] = node;
                    node = next;
                }
            }
            delete(ppOld);
            *(int*)c = (int)ppNew;
        }
        *(int*)((byte*)c + 8) = (int)nBins;
        UpdateRehashThresholds(c);
    }

    /// <summary>
    /// The smallest prime of at least 17 that keeps count elements at the optimal load.
    /// </summary>
    internal static unsafe uint PickSize(ATL.CAtlMap* c, uint count)
    {
        uint wanted = (uint)(count / *(float*)((byte*)c + 12));
        for (uint bins = Math.Max(17u, wanted); ; bins++)
        {
            uint divisor = 2u;
            while (divisor * divisor <= bins && bins % divisor != 0u)
            {
                divisor++;
            }
            if (divisor * divisor > bins)
            {
                return bins;
            }
        }
    }
}
