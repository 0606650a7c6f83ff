// Stand-in for the C++ standard library's std::string and std::wstring, which
// Engine.String2string/String2wstring and QTUtility fill through Module1.InitString and
// AssignString. It really holds a native, NUL-terminated copy of the chars it is given.
using System;
using System.Runtime.InteropServices;

// std::string
public unsafe struct NativeString
{
	public sbyte* ptr;
	public int size;
}

// std::wstring
public unsafe struct NativeWideString
{
	public char* ptr;
	public int size;
}

public static unsafe partial class Module1
{
	// std::string(): empty
	public static void InitString(NativeString* s)
	{
		s->ptr = null;
		s->size = 0;
	}

	// std::string::assign(const char*)
	public static void AssignString(NativeString* s, sbyte* text)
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
	public static void InitString(NativeWideString* s)
	{
		s->ptr = null;
		s->size = 0;
	}

	// std::wstring::assign(const wchar_t*)
	public static void AssignString(NativeWideString* s, char* text)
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
