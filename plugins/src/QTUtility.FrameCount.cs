using System;
using QuickTime;

namespace melvimex
{
    public partial class QTUtility
    {
        /// <summary>
        /// MPEG media is one sample, so its frames are counted by stepping from one visual sample
        /// time to the next until there is none (-1). The first step also takes a sample that
        /// starts at time 0.
        /// </summary>
        public static unsafe double GetMPEGFrameCount(MovieType** theMovie)
        {
            const short nextTimeMediaSample = 1 << 0;
            const short nextTimeEdgeOK = 1 << 14;
            uint mediaType = 1702454643u; // 'eyes'
            short flags = nextTimeMediaSample | nextTimeEdgeOK;
            int time = 0;
            long frameCount = 0;

            for (;;)
            {
                Module1.GetMovieNextInterestingTime(theMovie, flags, 1, &mediaType, time, 0x10000, &time, null);
                if (time < 0)
                    break;
                frameCount++;
                flags = nextTimeMediaSample;
            }
            return frameCount;
        }
    }
}
