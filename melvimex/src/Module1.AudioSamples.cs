using System;
using System.Runtime.InteropServices;

/// <summary>
/// 音声サンプルの変換とサンプルバッファ
/// The QuickTime audio renderer widens 8, 16 and 32 bit PCM to the 32-bit samples of
/// AudioPacket, full scale: 8-bit is unsigned, 16 and 32 bit are signed. bigEndian swaps the
/// byte order of 16 and 32 bit samples; single bytes have no order.
/// </summary>
public static unsafe partial class Module1
{
	public static void ConvertSamples8(int* dst, void* src, int count, bool bigEndian)
	{
		byte* s = (byte*)src;
		for (int i = 0; i < count; i++)
			dst[i] = (s[i] - 128) << 24;
	}

	public static void ConvertSamples16(int* dst, void* src, int count, bool bigEndian)
	{
		ushort* s = (ushort*)src;
		for (int i = 0; i < count; i++)
		{
			ushort v = s[i];
			if (bigEndian)
				v = (ushort)((v >> 8) | (v << 8));
			dst[i] = (short)v << 16;
		}
	}

	public static void CopySamples32(int* dst, void* src, int count, bool bigEndian)
	{
		uint* s = (uint*)src;
		for (int i = 0; i < count; i++)
		{
			uint v = s[i];
			if (bigEndian)
				v = (v >> 24) | ((v >> 8) & 0xFF00) | ((v << 8) & 0xFF0000) | (v << 24);
			dst[i] = (int)v;
		}
	}

	//! サンプルバッファの確保（bytes バイト、0 で埋める）
	public static int* AllocBuffer(int bytes)
	{
		int* p = (int*)Marshal.AllocHGlobal(bytes);
		for (int i = 0; i < bytes / 4; i++)
			p[i] = 0;
		return p;
	}

	//! AllocBuffer で確保したバッファの解放
	public static void FreeBuffer(int* p)
	{
		Marshal.FreeHGlobal((IntPtr)p);
	}

	/// <summary>
	/// Copies count bytes. As the C runtime's memcpy_s, a count larger than destSize copies
	/// nothing, clears the destination and returns ERANGE (34).
	/// </summary>
	public static int memcpy_s(void* dest, uint destSize, void* src, uint count)
	{
		if (count > destSize)
		{
			byte* d = (byte*)dest;
			for (uint i = 0; i < destSize; i++)
				d[i] = 0;
			return 34;
		}
		Buffer.MemoryCopy(src, dest, destSize, count);
		return 0;
	}
}
