using System;
using System.Runtime.InteropServices;

namespace NScribe
{
	/// <summary>
	/// The C runtime's memory calls: calloc zero-fills, realloc to 0 bytes frees the block and
	/// returns null, free ignores null.
	/// </summary>
	internal static unsafe class Module1
	{
		internal static void* calloc(uint count, uint size)
		{
			uint bytes = count * size;
			byte* p = (byte*)Marshal.AllocHGlobal((int)Math.Max(bytes, 1u));
			for(uint i = 0; i < bytes; i++)
				p[i] = 0;
			return p;
		}

		internal static void* realloc(void* p, uint size)
		{
			if(size == 0)
			{
				free(p);
				return null;
			}
			if(p == null)
				return (void*)Marshal.AllocHGlobal((int)size);
			return (void*)Marshal.ReAllocHGlobal((IntPtr)p, (IntPtr)size);
		}

		internal static void free(void* p)
		{
			if(p != null)
				Marshal.FreeHGlobal((IntPtr)p);
		}
	}
}
