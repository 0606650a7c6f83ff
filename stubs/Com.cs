// Stand-in for COM start-up (CoInitialize / CoUninitialize), which the capture graph calls
// through bq. It keeps how many starts are open on the calling thread; it starts nothing.
using System;

public static class bq
{
	[ThreadStatic]
	private static int openCount;

	// CoInitialize
	public static void akr()
	{
		openCount++;
	}

	// CoUninitialize
	public static void aks()
	{
		openCount--;
	}
}
