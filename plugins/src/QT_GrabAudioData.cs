using QuickTime;

namespace melvimex
{
    // 取り出す音声のフォーマット
    public struct GrabAudioStatus
    {
        public int SampleRate;
        public int NumOfChannels;
        public ushort BitsPerSample;
    }

    /// <summary>
    /// The audio renderer's native block (NewPtrClear/DisposePtr): the format the samples are
    /// extracted in and the extraction session.
    /// </summary>
    public unsafe struct DrawTexGrabAudioData
    {
        public GrabAudioStatus kStatus;
        public MovieAudioExtractionRefRecord* session;
    }

    /// <summary>
    /// Progress of the audio render thread. Duration counts the frames extracted so far,
    /// TimeBuffer is the seconds of audio there are from the start time, and bwaitflag stays 1
    /// until the extraction is complete.
    /// </summary>
    public struct DrawingTextureExtFunctionInfo
    {
        public uint Duration;
        public double TimeBuffer;
        public int bwaitflag;
    }
}
