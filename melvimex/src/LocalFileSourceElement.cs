/*
 * Holds the referenced file open for reading with FileShare.Read, so other handles may read it but
 * cannot write or delete it while the element keeps it. Setting fileUri moves that hold to the new
 * path, and releaseFileLock or Dispose(true) drops it.
 */
using System;
using System.IO;

namespace melvimex
{
	/// <summary>
	/// ローカルファイル参照を行うエレメント
	/// ファイル参照の管理を行う
	/// </summary>
	public abstract class LocalFileSourceElement : FileSourceElement
	{
		/// <summary>
		/// ファイルストリーム
		/// </summary>
		protected FileStream file_lock;

		/// <summary>
		/// ファイルURI
		/// </summary>
		override public String fileUri
		{
			set
			{
				privateFileUri = value;

				// The previous path's stream is closed before the new one is opened. If opening
				// fails, the new URI is still stored, only a debug message is printed, and
				// file_lock stays null.
				FileStream tmp_file_lock = file_lock;
				if( tmp_file_lock != null)
				{
					tmp_file_lock.Dispose();
					file_lock = null;
				}

				try
				{
					file_lock = new FileStream( privateFileUri, FileMode.Open, FileAccess.Read, FileShare.Read);
				}
				catch( Exception e)
				{
					Debug.Print( "could not lock file\n" + e.ToString());
				}
			}
		}

		/// <summary>
		/// ファイルロックを解除する
		/// </summary>
		public void releaseFileLock()
		{
			FileStream tmp_file_lock = file_lock;
			if( tmp_file_lock != null)
			{
				tmp_file_lock.Dispose();	// ファイルロック解除
				file_lock = null;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public LocalFileSourceElement()
		{
		}

		#region function

		/// <summary>
		/// Disposeインターフェイス
		/// </summary>
		protected override void Dispose( bool bDisposing)
		{
			if( bDisposing)
			{
				// The finally block lets the base class dispose even if releasing the stream
				// throws.
				try
				{
					releaseFileLock();
				}
				finally
				{
					base.Dispose( true);
				}
			}
			else
			{
				base.Dispose( false);
			}
		}
		#endregion
	}
}
