namespace melvimex
{
	/// <summary>
	/// QuickTimeInfo：QuickTimeファイル情報クラス
	/// </summary>
	public class QuickTimeInfo
	{
	}
}
