// Stand-in for the native CRT heap (operator new, the large-block allocator, operator delete).
// Every block comes from one region mapped below 2 GB, so that native pointers fit the 4-byte
// fields of the 32-bit layout the module reads. Blocks are zeroed; freed blocks are reused by size.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	private const long HeapBase = 0x10000000, HeapSize = 64 << 20;

	private static readonly object s_heapLock = new object();

	private static readonly Dictionary<long, uint> s_liveBlocks = new Dictionary<long, uint>();

	private static readonly Dictionary<uint, Stack<long>> s_freeBlocks = new Dictionary<uint, Stack<long>>();

	private static long s_heapNext, s_heapEnd;

	[DllImport("libc", SetLastError = true)]
	private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

	/// <summary>True while the block at p is allocated and not yet deleted.</summary>
	internal static bool IsLiveBlock(void* p)
	{
		lock (s_heapLock)
		{
			return s_liveBlocks.ContainsKey((long)p);
		}
	}

	internal static void* @new(uint size)
	{
		uint rounded = (Math.Max(size, 1u) + 7u) & ~7u;
		lock (s_heapLock)
		{
			if (s_heapNext == 0)
			{
				// PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS; the address is a hint.
				long region = (long)mmap(new IntPtr(HeapBase), new UIntPtr((ulong)HeapSize), 3, 0x22, -1, IntPtr.Zero);
				if (region <= 0 || region + HeapSize > int.MaxValue)
				{
					throw new OutOfMemoryException("no native heap region below 2 GB");
				}
				s_heapNext = region;
				s_heapEnd = region + HeapSize;
			}
			long block;
			if (s_freeBlocks.TryGetValue(rounded, out Stack<long> free) && free.Count > 0)
			{
				block = free.Pop();
			}
			else
			{
				if (s_heapNext + rounded > s_heapEnd)
				{
					throw new OutOfMemoryException();
				}
				block = s_heapNext;
				s_heapNext += rounded;
			}
			s_liveBlocks[block] = rounded;
			for (uint i = 0; i < rounded; i++)
			{
				((byte*)block)[i] = 0;
			}
			return (void*)block;
		}
	}

	internal static void* AllocateLargeBlock(uint size)
	{
		return @new(size);
	}

	internal static void delete(void* p)
	{
		if (p == null)
		{
			return;
		}
		lock (s_heapLock)
		{
			if (!s_liveBlocks.TryGetValue((long)p, out uint size))
			{
				throw new InvalidOperationException("delete of a block that is not allocated");
			}
			s_liveBlocks.Remove((long)p);
			if (!s_freeBlocks.TryGetValue(size, out Stack<long> free))
			{
				s_freeBlocks[size] = free = new Stack<long>();
			}
			free.Push((long)p);
		}
	}

	internal static void delete(void* p, uint size)
	{
		delete(p);
	}

	/// <summary>std::_Xlength_error: the requested element count is too large.</summary>
	internal static void _Xlength_error()
	{
		throw new ArgumentOutOfRangeException("_Count", "vector<T> too long");
	}
}
