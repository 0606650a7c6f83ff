/*
 * Enters the target's monitor on construction and exits it on Dispose, so a using block holds the
 * lock for its body; Dispose must run on the thread that entered.
 */
using System;
using System.Threading;

/// <summary>
/// 生成時にモニタロックを取得し、Disposeで解放する
/// </summary>
internal sealed class ScopedLock : IDisposable
{
	private readonly object lockTarget;

	public ScopedLock( object target)
	{
		lockTarget = target;
		Monitor.Enter( lockTarget);
	}

	private void Release()
	{
		Monitor.Exit( lockTarget);
	}

	private void Dispose( bool disposing)
	{
		if( disposing)
		{
			Release();
		}
	}

	public void Dispose()
	{
		Dispose( true);
		GC.SuppressFinalize( this);
	}
}
