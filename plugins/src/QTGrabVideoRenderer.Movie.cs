using System;
using System.Threading;
using QuickTime;

namespace melvimex
{
    public unsafe partial class QTGrabVideoRenderer
    {
        /// <summary>
        /// Graph time (nanoseconds) at which the last stream started.
        /// </summary>
        public long streamStartTime;

        /// <summary>
        /// Opens the movie file and draws it into an offscreen GWorld over a 16-byte aligned pixel
        /// buffer of 32-bit BGRA rows. The frame rate comes from the video media (MPEG media
        /// counts its frames); a rate outside FPSLower..FPSUpper is not trusted and FPSRreference
        /// is used instead.
        /// </summary>
        public void openMovie(string path)
        {
            short refNum;
            short err = Module1.OpenMovieFile(path, &refNum);
            if (err != 0)
            { throw new NotSupportedFileException("QuickTime could not open the file. (" + err + ")\n" + path); }
            RefNum = refNum;

            MovieType** movie;
            short resId = 0;
            err = Module1.NewMovieFromFile(&movie, refNum, &resId);
            if (err != 0)
            { throw new NotSupportedFileException("QuickTime could not read the movie. (" + err + ")\n" + path); }
            pQTMovie = movie;
            ResourceId = resId;

            timeScale = Module1.GetMovieTimeScale(movie);
            Duration = Module1.GetMovieDuration(movie);
            has_video_flag = QTUtility.MovieHasVisualTrack(movie);

            Rect box;
            Module1.GetMovieBox(movie, &box);
            mPxMapWidth = box.right - box.left;
            mPxMapHeight = box.bottom - box.top;
            mPxMapDepth = 32;
            mRowBytes = mPxMapWidth * 4;

            pPixelBuffer = (sbyte*)Module1.malloc((uint)(mRowBytes * mPxMapHeight + 16));
            pPixelBufferAligned = (sbyte*)(((long)pPixelBuffer + 15) & ~15L);

            CGrafPort* gworld;
            Module1.NewGWorldFromPtr(&gworld, 0x42475241 /* k32BGRAPixelFormat */, &box, pPixelBufferAligned, mRowBytes);
            pOffscreenGWorld = gworld;
            Module1.SetMovieGWorld(movie, gworld);

            ClipRegion = Module1.NewRgn();
            Module1.RectRgn(ClipRegion, &box);

            StaticFrameRate = FPSRreference;
            if (has_video_flag)
            {
                MediaRecord** media;
                ComponentInstanceRecord* handler;
                QTUtility.MovieGetVideoMediaAndMediaHandler(movie, &media, &handler);

                double fps = 0;
                byte isMPEG = 0;
                if (handler != null)
                { QTUtility.IsMPEGMediaHandler(handler, &isMPEG); }
                if (isMPEG != 0)
                { QTUtility.MPEGMovieGetFrameRate(movie, &fps); }
                else if (media != null)
                { QTUtility.MediaGetStaticFrameRate(media, &fps); }

                if (fps >= FPSLower && fps <= FPSUpper)
                { StaticFrameRate = fps; }
            }
            FrameDurationOnSec = (long)(1000000000.0 / StaticFrameRate);
        }

        /// <summary>
        /// Restarts rendering at scheduledTime_Graph (nanoseconds). A stream draws the frame of
        /// each new scheduled time until stopped; a frame play draws that one frame. The audio
        /// starts at the same movie time. Returns 0.
        /// </summary>
        public int openAsyncNow(long scheduledTime_Graph, bool is_stream)
        {
            _stopThread();

            bStreamPlay = is_stream;
            if (is_stream)
            { streamStartTime = scheduledTime_Graph; }
            setScheduledTime(scheduledTime_Graph);

            TimeRecord start;
            start.value = (int)(timeScale * (scheduledTime_Graph / 1000000000.0));
            start.scale = timeScale;
            start.@base = null;

            if (is_stream)
            { _audioStreamPlay(pQTMovie, &start, renderMode); }
            else
            { _audioFramePlay(pQTMovie, &start); }

            if (has_video_flag)
            { _startThread(); }

            return 0;
        }

        /// <summary>
        /// The render thread. It holds the lock while drawing and lets go of it for each 1 ms
        /// sleep. A stream draws again whenever the scheduled time has moved; a frame play draws
        /// once and ends.
        /// </summary>
        private void videoRenderingThreadFunc(object state)
        {
            QTGrabVideoRenderer renderer = (QTGrabVideoRenderer)state;
            Rect rect = new Rect();
            rect.right = (short)renderer.mPxMapWidth;
            rect.bottom = (short)renderer.mPxMapHeight;

            bool rendered = false;
            long renderedTime = 0;

            renderer.@lock();
            try
            {
                Module1.SetGWorld(renderer.pOffscreenGWorld);
                while (!renderer.isTimeToDie)
                {
                    long time = renderer.scheduled_time_Graph;
                    if (!rendered || time != renderedTime)
                    {
                        renderer.videoRenderingThreadFuncCore(&rect, time);
                        rendered = true;
                        renderedTime = time;
                        if (!renderer.bStreamPlay)
                        { break; }
                    }
                    renderer.unlock();
                    Thread.Sleep(1);
                    renderer.@lock();
                }
            }
            finally
            {
                renderer.unlock();
            }
        }
    }
}
