using System;
using System.Runtime.InteropServices;

/// <summary>
/// ネイティブメモリの確保と解放 (malloc/free)
/// Engine uses rh/rb, the font setting uses el/eg; both pairs take and give back the same
/// native memory.
/// </summary>
public static unsafe partial class Module1
{
	public static void* rh(int size)
	{
		return (void*)Marshal.AllocHGlobal(size);
	}

	public static void rb(void* p)
	{
		Marshal.FreeHGlobal((IntPtr)p);
	}

	public static void* el(uint size)
	{
		return (void*)Marshal.AllocHGlobal(new IntPtr((long)size));
	}

	public static void eg(void* p)
	{
		Marshal.FreeHGlobal((IntPtr)p);
	}
}
