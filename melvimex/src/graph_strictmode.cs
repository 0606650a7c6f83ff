/*
 * Holds strict-mode output state: the target size, the aspect choice, the frame counter, the time
 * per output frame, and the start and end times that StartStrictMode sets and prepareNextFrame
 * steps Time through.
 */
namespace melvimex
{
	public sealed partial class Graph
	{
		int strictMode_ResultWidth;
		int strictMode_ResultHeight;
		bool ignoreAspectRatio;
		long strictModeFrameIndex;				// 厳密モードで出力したフレーム数

		long _StrictMode_OneFrameTime = 0;

		/// <summary>
		/// 払い出す 1フレームの時間
		/// </summary>
		public long strictModeOneFrameTime
		{
			get
			{
				return _StrictMode_OneFrameTime;
			}
			set
			{
				_StrictMode_OneFrameTime = value;
			}
		}

		long _StrictMode_StartTime = 0;					// 払い出す 開始時間
		long _StrictMode_EndTime = 0;					// 払い出す 終了時間
	}
}
