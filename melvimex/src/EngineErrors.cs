/*
 * Declares the engine's exception types as plain Exception subclasses that only pass a message,
 * and for CriticalError and NormalError an optional inner exception, to the base constructor, so
 * catch blocks tell the cases apart by type alone.
 */
using System;

namespace melvimex
{
	//! 続行できないエラー
	public class CriticalError : Exception
	{
		public CriticalError(string message) : base(message) { }
		/// <summary>
		/// Keeps the causing exception as InnerException, so its own message and stack trace stay
		/// reachable.
		/// </summary>
		public CriticalError(string message, Exception inner) : base(message, inner) { }
	}

	//! 通常のエラー
	public class NormalError : Exception
	{
		public NormalError(string message) : base(message) { }
		public NormalError(string message, Exception inner) : base(message, inner) { }
	}

	//! 対応していないファイル
	public class NotSupportedFileException : Exception
	{
		public NotSupportedFileException(string message) : base(message) { }
	}

	//! サイズが大きすぎる
	public class TooBigSizeException : Exception
	{
		public TooBigSizeException(string message) : base(message) { }
	}

	//! リソース作成の中断
	public class CreateResourceAbortException : Exception
	{
		public CreateResourceAbortException(string message) : base(message) { }
	}
}
