// Stand-in for COM start-up (ole32 CoInitialize / CoUninitialize), which the capture graph calls
// through Module1. It keeps how many starts are open on the calling thread; it starts nothing.
using System;

public static partial class Module1
{
	[ThreadStatic]
	private static int openCount;

	public static void CoInitialize()
	{
		openCount++;
	}

	public static void CoUninitialize()
	{
		openCount--;
	}
}
