using System;
using System.Runtime.InteropServices;

namespace melvimex
{
	/// <summary>
	/// エクスポートできるファイルの情報
	/// </summary>
	public class ExportableFileInfo
	{
		/// <summary>
		/// フィルタ文字列
		/// </summary>
		public String	filter;
		/// <summary>
		/// 拡張子
		/// </summary>
		public String	extention;
		/// <summary>
		/// ファイルタイプ
		/// </summary>
		public uint		fileType;			// ファイルタイプ
		/// <summary>
		/// デバイスのタイプ
		/// </summary>
		public QTFILEOUT_DEVICETYPE	deviceType;
		/// <summary>
		/// フォーマット
		/// </summary>
		public QTFILEOUT_FORMAT		format;
		/// <summary>
		/// プリセットのファイル名
		/// </summary>
		public String		presetFileName;
		/// <summary>
		/// ユーザーのダイアログを無視するフラグ
		/// </summary>
		public bool			ignoreUserDialog;

		/// <summary>
		/// Only stores the arguments; the bool is marshalled as a single byte for native callers.
		/// </summary>
		public ExportableFileInfo( String set_filter, String set_extention, uint set_fileType, QTFILEOUT_DEVICETYPE set_deviceType, QTFILEOUT_FORMAT set_format, String set_presetFileName, [MarshalAs(UnmanagedType.U1)] bool set_ignoreUserDialog)
		{
			filter = set_filter;
			extention = set_extention;
			fileType = set_fileType;
			deviceType = set_deviceType;
			format = set_format;
			presetFileName = set_presetFileName;
			ignoreUserDialog = set_ignoreUserDialog;
		}
	}
}
