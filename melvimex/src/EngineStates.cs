/*
 * Holds the engine's shared state enums and small interfaces, and a wrapper around the Win32
 * SetThreadExecutionState call that keeps the system and the display awake while a graph plays.
 */
using System.Runtime.InteropServices;

namespace melvimex
{
	//! 再生状態
	public enum PlayState
	{
		PLAY_FORWARD,
		PAUSE,
		STOP,
		USER_PENDING,
	}

	//! シーク方法
	public enum SeekMode
	{
		FLUSH,
		Accurate,
	}

	//! 深いコピーができるオブジェクト
	public interface IDeepCopyable
	{
		object deepCopy();
	}

	//! グラフ設定のコンボボックス項目
	public interface I_GraphSettingItem
	{
		string dispName { get; set; }
		string charCode { get; set; }
	}

	/// <summary>
	/// Keeps the system and the display awake while a graph plays (Win32 SetThreadExecutionState).
	/// </summary>
	public static class EngineThreadState
	{
		/// <summary>
		/// ES_CONTINUOUS makes the requested flags stay in force until the next call, instead of
		/// resetting the idle timers only once.
		/// </summary>
		const uint ES_CONTINUOUS = 0x80000000;
		const uint ES_SYSTEM_REQUIRED = 0x00000001;
		const uint ES_DISPLAY_REQUIRED = 0x00000002;

		[DllImport("kernel32.dll")]
		static extern uint SetThreadExecutionState(uint esFlags);

		//! 再生中はスリープさせない
		public static void setState()
		{
			SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
		}

		//! 通常に戻す
		public static void clearAll()
		{
			// Passing ES_CONTINUOUS alone clears the earlier system and display requirements, so
			// idle sleep and screen blanking work again.
			SetThreadExecutionState(ES_CONTINUOUS);
		}
	}

	//! キャプチャデバイスへのコマンド
	public enum CaptureDeviceMode
	{
		Stop,
		Play,
		Pause,
		FastForward,
		FastRewind,
		PlayFastestForward,
		PlaySlowestForward,
		PlayFastestReverse,
		PlaySlowestReverse,
	}

	public enum CaptureOutputFormat
	{
		unknown,
	}

	public enum CapturePreviewVideoRenderFormat
	{
		unknown,
	}

	//! QuickTimeファイル出力のデバイスタイプ
	public enum QTFILEOUT_DEVICETYPE
	{
	}

	//! QuickTimeファイル出力のフォーマット
	public enum QTFILEOUT_FORMAT
	{
	}
}
