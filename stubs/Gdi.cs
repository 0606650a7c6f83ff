// Stand-in for Win32 GDI (user32 GetDC/ReleaseDC and gdi32 SelectObject/DeleteObject), which
// the font setting of the plugins calls through Module1. It keeps the object selected into each
// device context and hands back the previous one, as SelectObject does. It draws nothing.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// HDC__
public struct HDC
{
}

// HFONT__
public struct HFONT
{
}

public static unsafe partial class Module1
{
	private static IntPtr screenDC;
	private static readonly Dictionary<IntPtr, IntPtr> selectedObjects = new Dictionary<IntPtr, IntPtr>();

	// The window handle 0 is the screen, which is the only context here.
	public static HDC* GetDC(int hwnd)
	{
		lock (selectedObjects)
		{
			if (screenDC == IntPtr.Zero)
				screenDC = Marshal.AllocHGlobal(1);
			return (HDC*)screenDC;
		}
	}

	// Returns the object that was selected before.
	public static void* SelectObject(HDC* hdc, void* obj)
	{
		lock (selectedObjects)
		{
			IntPtr old;
			selectedObjects.TryGetValue((IntPtr)hdc, out old);
			selectedObjects[(IntPtr)hdc] = (IntPtr)obj;
			return (void*)old;
		}
	}

	// The screen context is kept for the next GetDC.
	public static int ReleaseDC(int hwnd, HDC* hdc)
	{
		return 1;
	}

	// There are no native objects here to free.
	public static int DeleteObject(void* obj)
	{
		return 1;
	}
}
