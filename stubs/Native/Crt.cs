// Stand-in for the C runtime that the native module links: the heap behind operator new and delete
// (an arena mapped below 2 GiB, so that addresses fit the 4-byte slots of the 32-bit layouts),
// free, Sleep, _atexit_m, _invoke_watson and the atomic loads.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace std
{
    internal enum memory_order
    {
        memory_order_seq_cst = 5
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct atomic_base_bool
    {
        internal byte m_value;
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct atomic_bool
    {
        internal atomic_base_bool m_base;
    }

    /// <summary>
    /// Thrown where an allocation size would not fit in 32 bits.
    /// </summary>
    internal class bad_array_new_length : Exception
    {
        public bad_array_new_length() : base("bad array new length")
        {
        }
    }
}

internal partial class Module1
{
    private const long ArenaBase = 0x20000000L;
    private const long ArenaSize = 0x10000000L;
    private static readonly List<IntPtr> s_exitRoutines = new List<IntPtr>();

    /// <summary>
    /// Kept in a class of its own so that it is ready before any static initializer of Module1
    /// allocates.
    /// </summary>
    private static class Arena
    {
        internal static readonly object Lock = new object();
        internal static readonly Dictionary<uint, Stack<IntPtr>> FreeBlocks = new Dictionary<uint, Stack<IntPtr>>();
        internal static long Next;
        internal static long End;
    }

    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

    /// <summary>
    /// Zeroed memory from the low arena. Each block keeps its rounded size in the 8 bytes before it,
    /// and a freed block is reused for the next request of the same rounded size.
    /// </summary>
    internal static unsafe void* @new(uint byteCount)
    {
        uint size = (byteCount + 7u) & ~7u;
        lock (Arena.Lock)
        {
            byte* block;
            if (Arena.FreeBlocks.TryGetValue(size, out Stack<IntPtr> blocks) && blocks.Count > 0)
            {
                block = (byte*)blocks.Pop();
                for (uint offset = 0u; offset < size; offset += 8u)
                {
                    *(long*)(block + offset) = 0L;
                }
            }
            else
            {
                if (Arena.End == 0)
                {
                    // PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE
                    long mapped = (long)mmap(new IntPtr(ArenaBase), new UIntPtr((ulong)ArenaSize), 3, 0x4022, -1, IntPtr.Zero);
                    if (mapped <= 0 || mapped + ArenaSize > int.MaxValue)
                    {
                        throw new OutOfMemoryException("no arena below 2 GiB");
                    }
                    Arena.Next = mapped;
                    Arena.End = mapped + ArenaSize;
                }
                if (Arena.Next + 8 + size > Arena.End)
                {
                    return null;
                }
                block = (byte*)(Arena.Next + 8);
                Arena.Next += 8 + size;
            }
            *(uint*)(block - 8) = size;
            return block;
        }
    }

    internal static unsafe void delete(void* block)
    {
        if (block == null)
        {
            return;
        }
        lock (Arena.Lock)
        {
            uint size = *(uint*)((byte*)block - 8);
            if (!Arena.FreeBlocks.TryGetValue(size, out Stack<IntPtr> blocks))
            {
                Arena.FreeBlocks[size] = blocks = new Stack<IntPtr>();
            }
            blocks.Push((IntPtr)block);
        }
    }

    internal static unsafe void delete(void* block, ulong byteCount)
    {
        delete(block);
    }

    internal static unsafe void free(void* block)
    {
        delete(block);
    }

    /// <summary>
    /// Gives back a block of an Allocate overload: blocks of 4096 bytes or more came from
    /// AllocateAligned and keep their raw pointer in the 4 bytes below the returned address.
    /// </summary>
    internal static unsafe void Deallocate(void* block, uint byteCount)
    {
        if (byteCount >= 4096u)
        {
            block = (void*)*(int*)((byte*)block - 4);
        }
        delete(block, byteCount);
    }

    /// <summary>
    /// The routine runs once, when the program unloads.
    /// </summary>
    internal static unsafe void _atexit_m(delegate*<void> routine)
    {
        lock (s_exitRoutines)
        {
            if (s_exitRoutines.Count == 0)
            {
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => RunExitRoutines();
                AppDomain.CurrentDomain.DomainUnload += (sender, e) => RunExitRoutines();
            }
            s_exitRoutines.Add((IntPtr)routine);
        }
    }

    private static unsafe void RunExitRoutines()
    {
        IntPtr[] routines;
        lock (s_exitRoutines)
        {
            routines = s_exitRoutines.ToArray();
            s_exitRoutines.Clear();
        }
        for (int index = routines.Length - 1; index >= 0; index--)
        {
            ((delegate*<void>)routines[index])();
        }
    }

    internal static unsafe void _invoke_watson(char* expression, char* function, char* file, uint line, UIntPtr reserved)
    {
        Environment.FailFast("invalid parameter");
    }

    internal static void Sleep(uint milliseconds)
    {
        Thread.Sleep((int)milliseconds);
    }

    internal static unsafe bool LoadAtomic(std.atomic_base_bool* atomic, std.memory_order order)
    {
        return Volatile.Read(ref atomic->m_value) != 0;
    }

    internal static void ThrowBadArrayNewLength()
    {
        throw new std.bad_array_new_length();
    }
}
