/*
 * Stand-in for the C runtime that the native half called: operator new and delete, and strcpy_s.
 * Every native object must sit below 2 GB (Module1 keeps pointers in 4-byte fields), so
 * new hands out zeroed blocks from one arena that is reserved with libc mmap at a low address;
 * delete gives a block back for reuse by a later new of the same rounded size.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    const ulong ArenaSize = 0x40000000;
    static byte* s_ArenaBase, s_ArenaTop;
    static readonly Dictionary<uint, Stack<nint>> s_FreeBlocks = new();
    static readonly object s_ArenaLock = new();

    [DllImport("libc", SetLastError = true)]
    static extern nint mmap(nint addr, nuint length, int prot, int flags, int fd, nint offset);
    [DllImport("libc", SetLastError = true)]
    static extern int munmap(nint addr, nuint length);

    static void Arena_Reserve()
    {
        // PROT_READ | PROT_WRITE; MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE (the same on x86-64 and arm64).
        for (nint hint = 0x10000000; hint + (nint)ArenaSize <= 0x80000000; hint += 0x10000000)
        {
            nint p = mmap(hint, (nuint)ArenaSize, 3, 0x4022, -1, 0);
            if (p == hint)
            {
                s_ArenaBase = s_ArenaTop = (byte*)p;
                return;
            }
            if (p != -1)
            {
                munmap(p, (nuint)ArenaSize);
            }
        }
        throw new OutOfMemoryException("no address range below 2 GB could be reserved for native objects");
    }

    public static void* @new(uint Size)
    {
        if (Size == uint.MaxValue)
        {
            throw new OutOfMemoryException("bad_alloc");
        }
        uint size = (Size + 15u) & ~15u;
        lock (s_ArenaLock)
        {
            byte* block;
            if (s_FreeBlocks.TryGetValue(size, out var free) && free.Count > 0)
            {
                block = (byte*)free.Pop();
            }
            else
            {
                if (s_ArenaBase == null)
                {
                    Arena_Reserve();
                }
                if ((ulong)(s_ArenaTop - s_ArenaBase) + size + 16 > ArenaSize)
                {
                    throw new OutOfMemoryException("bad_alloc");
                }
                block = s_ArenaTop + 16;
                s_ArenaTop += size + 16;
                *(uint*)(block - 16) = size;
            }
            new Span<byte>(block, (int)size).Clear();
            return block;
        }
    }

    public static void delete(void* pBlock)
    {
        if (pBlock == null)
        {
            return;
        }
        lock (s_ArenaLock)
        {
            uint size = *(uint*)((byte*)pBlock - 16);
            if (!s_FreeBlocks.TryGetValue(size, out var free))
            {
                s_FreeBlocks[size] = free = new Stack<nint>();
            }
            free.Push((nint)pBlock);
        }
    }

    /// <summary>Returns 0, or 34 (ERANGE) with an empty destination when the text does not fit.</summary>
    public static int strcpy_s(sbyte* pDst, uint Size, sbyte* pSrc)
    {
        uint i = 0;
        for (; i < Size; i++)
        {
            pDst[i] = pSrc[i];
            if (pSrc[i] == 0)
            {
                return 0;
            }
        }
        if (Size != 0)
        {
            pDst[0] = 0;
        }
        return 34;
    }
}
