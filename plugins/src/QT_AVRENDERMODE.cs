namespace melvimex
{
    // レンダリングする映像と音声の同期方法のモード指定
    public enum QT_AVRENDERMODE
    {
        /// <summary>
        /// Values are fixed numbers; keep them when adding modes.
        /// </summary>
        NORMAL          = 0, // 通常再生モード
        FULLSPEED       = 1, //高速再生モード
        VIDEOSYNC       = 2, //映像同期モード
        AUDIOSYNC       = 3, //音声同期モード
    }
}
