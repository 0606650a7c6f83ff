/*
 * Gives C-style malloc and free names to Marshal.AllocHGlobal and FreeHGlobal, so a block from
 * malloc must be released with free.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// ネイティブメモリの確保と解放 (malloc/free)
/// </summary>
public static unsafe partial class Module1
{
	public static void* malloc(uint size)
	{
		return (void*)Marshal.AllocHGlobal(new IntPtr((long)size));
	}

	public static void free(void* p)
	{
		Marshal.FreeHGlobal((IntPtr)p);
	}
}
