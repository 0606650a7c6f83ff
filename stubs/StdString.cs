// Stand-in for the C++ standard library's std::string and std::wstring, which
// Engine.String2string/String2wstring fill through Module1.rg/ri and api/aph. It really holds
// a native, NUL-terminated copy of the chars it is given.
using System;
using System.Runtime.InteropServices;

// std::string
public unsafe struct ae
{
	public sbyte* ptr;
	public int size;
}

// std::wstring
public unsafe struct cn
{
	public char* ptr;
	public int size;
}

public static unsafe partial class Module1
{
	// std::string(): empty
	public static void rg(ae* s)
	{
		s->ptr = null;
		s->size = 0;
	}

	// std::string::assign(const char*)
	public static void ri(ae* s, sbyte* text)
	{
		int n = 0;
		while (text[n] != 0)
			n++;
		sbyte* copy = (sbyte*)Marshal.AllocHGlobal(n + 1);
		Buffer.MemoryCopy(text, copy, n + 1, n + 1);
		if (s->ptr != null)
			Marshal.FreeHGlobal((IntPtr)s->ptr);
		s->ptr = copy;
		s->size = n;
	}

	// std::wstring(): empty
	public static void api(cn* s)
	{
		s->ptr = null;
		s->size = 0;
	}

	// std::wstring::assign(const wchar_t*)
	public static void aph(cn* s, char* text)
	{
		int n = 0;
		while (text[n] != 0)
			n++;
		char* copy = (char*)Marshal.AllocHGlobal((n + 1) * sizeof(char));
		Buffer.MemoryCopy(text, copy, (n + 1) * sizeof(char), (n + 1) * sizeof(char));
		if (s->ptr != null)
			Marshal.FreeHGlobal((IntPtr)s->ptr);
		s->ptr = copy;
		s->size = n;
	}
}
