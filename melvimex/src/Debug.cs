namespace melvimex
{
	/// <summary>
	/// The engine's debug output. Inside namespace melvimex it is found before
	/// System.Diagnostics.Debug.
	/// </summary>
	public static class Debug
	{
		public static void Assert(bool condition)
		{
			System.Diagnostics.Debug.Assert(condition);
		}

		public static void DebugAssert(bool condition)
		{
			System.Diagnostics.Debug.Assert(condition);
		}

		//! デバッグビルドのみの出力
		public static void Print(string message)
		{
			System.Diagnostics.Debug.WriteLine(message);
		}

		//! リリースビルドでも残るログ
		public static void Log(string message)
		{
			System.Diagnostics.Trace.WriteLine(message);
		}
	}
}
