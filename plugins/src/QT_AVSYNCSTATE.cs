/*
 * Enumerates the sync states: no problem, or which stream ended first.
 */
namespace melvimex
{
    // 映像と音声の同期状態を示す
    public enum QT_AVSYNCSTATE
    {
        NO_PROBLEM              = 0, // 特に問題無し
        VIDEO_IS_TOO_ADVANCED   = 1, // 映像が早く終わってしまった(映像再生終了)
        AUDIO_IS_TOO_ADVANCED   = 2, // 音声が早く終わってしまった(音声再生終了)
    }

}
