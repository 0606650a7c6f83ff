/*
 * Draws QuickTime movie frames into an offscreen pixel buffer on a background thread and hands
 * that buffer to a grab node. The instance keeps raw pointers to the movie, offscreen GWorld,
 * pixel buffer and clip region, and _closeMovie releases them under the instance monitor once the
 * thread has stopped. Threads are stopped by setting isTimeToDie under the lock and then joining.
 * When a companion audio renderer is present, scheduled times and stop requests are forwarded to
 * it. videoRenderingThreadFuncCore moves the movie to a requested time and draws it, then raises
 * is_updatedFrame, which getSampleBuffer clears.
 */
using System;
using System.Diagnostics;
using System.Threading;
using QuickTime;

namespace melvimex
{
    public unsafe partial class QTGrabVideoRenderer : IDisposable
    {
        private int mPxMapWidth;
        private int mPxMapHeight;
        private int mRowBytes;
        private int mPxMapDepth;
        /// <summary>
        /// getOneFrameTime reads this and clamps non-positive values to 1.
        /// </summary>
        private long FrameDurationOnSec;
        private double StaticFrameRate;
        private bool has_video_flag;
        private void* pWorkBuffer;
        private bool isTimeToDie;
        private Thread mThread_;

        public MovieType** pQTMovie;
        public short RefNum;
        public short ResourceId;
        public int CurrentTime;
        public int timeScale;
        public long Duration;
        public CGrafPort* pOffscreenGWorld;
        public sbyte* pPixelBuffer;
        /// <summary>
        /// Only pPixelBuffer is passed to free, and this pointer is cleared at the same time.
        /// </summary>
        public sbyte* pPixelBufferAligned;
        public MacRegion** ClipRegion;
        public bool bStreamPlay;

        private long scheduled_time_Graph = 0;
        #region video rendering status.
        private bool flag_first_frame_rendering = false;
        /// <summary>
        /// The render core sets it after drawing a frame, and getSampleBuffer clears it when the
        /// buffer is taken.
        /// </summary>
        private bool is_updatedFrame = false;
        #endregion

        /// <summary>
        /// When this is null, every audio forwarding helper does nothing.
        /// </summary>
        public unsafe QTGrabAudioRenderer pQTGrabAudioRenderer = null;

        #region public members
        public QT_AVRENDERMODE renderMode = QT_AVRENDERMODE.NORMAL;

        /// <summary>
        /// These fields are static, so changing them affects every instance.
        /// </summary>
        public static double FPSRreference = 30.0;
        public static double FPSLower = 8.0;
        public static double FPSUpper = 60.0;
        #endregion

        #region Constractor, Destractor
        public QTGrabVideoRenderer()
        {
            _init();
        }

        /// <summary>
        /// The non-disposing path goes through _dispose, which calls Dispose(true), so both
        /// branches end in _deleteResource.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            { _deleteResource(); }
            else
            { _dispose(); }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private method
        /// <summary>
        /// Movie geometry and handle fields are reset here; the thread, the stop flag and the audio
        /// renderer are left untouched.
        /// </summary>
        private void _init()
        {
            mPxMapWidth = 0;
            mPxMapHeight = 0;
            mRowBytes = 0;
            pQTMovie = null;
            RefNum = 0;
            ResourceId = 0;
            CurrentTime = 0;
            timeScale = 0;
            Duration = 0;
            pOffscreenGWorld = null;
            pPixelBuffer = null;
            pPixelBufferAligned = null;
            ClipRegion = null;
        }

        /// <summary>
        /// It stops the thread first and then releases each handle only if it is set, so a second
        /// call finds everything null or zero and does nothing. It always returns 0.
        /// </summary>
        private int _closeMovie()
        {
            @lock();
            isTimeToDie = true;
            // The lock is released before Join, because a rendering thread that enters the same
            // monitor could never finish while the lock is held.
            unlock();

            Thread thread = mThread_;
            if (thread != null)
            { thread.Join(); mThread_ = null; }

            // The native handles are released under the lock, so a holder of @lock cannot see them
            // half torn down.
            @lock();
            short refNum = RefNum;
            if (refNum != 0)
            { Module1.CloseMovieFile(refNum); RefNum = 0; }
            MovieType** movie = pQTMovie;
            if (movie != null)
            { Module1.DisposeMovie(movie); pQTMovie = null; }
            CGrafPort* gworld = pOffscreenGWorld;
            if (gworld != null)
            { Module1.DisposeGWorld(gworld); pOffscreenGWorld = null; }
            sbyte* buffer = pPixelBuffer;
            if (buffer != null)
            { Module1.free(buffer); pPixelBuffer = null; pPixelBufferAligned = null; }
            MacRegion** region = ClipRegion;
            if (region != null)
            { Module1.DisposeRgn(region); ClipRegion = null; }
            pQTMovie = null;
            RefNum = 0;
            ResourceId = 0;
            unlock();
            return 0;
        }

        /// <summary>
        /// isTimeToDie is cleared before Start so that the new loop does not exit at once. The
        /// instance is passed as the thread parameter.
        /// </summary>
        private void _startThread()
        {
            isTimeToDie = false;
            Thread thread = new Thread(new ParameterizedThreadStart(videoRenderingThreadFunc));
            mThread_ = thread;
            thread.Priority = ThreadPriority.BelowNormal;
            mThread_.Start(this);
        }

        private void _stopThread()
        {
            @lock();
            isTimeToDie = true;
            unlock();

            Thread thread = mThread_;
            if (thread != null)
            { thread.Join(); mThread_ = null; }
        }

        /// <summary>
        /// This helper and the three after it read pQTGrabAudioRenderer into a local and do nothing
        /// when it is null.
        /// </summary>
        private bool _isAudioFirstSampleReceived()
        {
            QTGrabAudioRenderer audio = pQTGrabAudioRenderer;
            if (audio != null)
            { return audio.isFirstSampleReceived(); }
            return false;
        }

        private void _terminateAudioRenderThread()
        {
            QTGrabAudioRenderer audio = pQTGrabAudioRenderer;
            if (audio != null)
            { audio.terminateRenderThread(); }
        }

        private void _audioStreamPlay(MovieType** movie, TimeRecord* info, QT_AVRENDERMODE render_mode)
        {
            QTGrabAudioRenderer audio = pQTGrabAudioRenderer;
            if (audio != null)
            { audio.streamPlay(movie, info, render_mode); }
        }

        private void _audioFramePlay(MovieType** movie, TimeRecord* info)
        {
            QTGrabAudioRenderer audio = pQTGrabAudioRenderer;
            if (audio != null)
            { audio.framePlay(movie, info); }
        }
        #endregion

        #region Thread Synchronization
        /// <summary>
        /// The movie is closed, which also stops the video thread, before the audio renderer is
        /// disposed.
        /// </summary>
        private void _deleteResource()
        {
            _closeMovie();
            if (pQTGrabAudioRenderer != null)
            {
                pQTGrabAudioRenderer.Dispose();
                pQTGrabAudioRenderer = null;
            }
        }
        private void _dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The monitor is the instance itself, so any outside code that locks this object shares
        /// the same lock.
        /// </summary>
        public void @lock()
        { Monitor.Enter(this); }
        public void unlock()
        { Monitor.Exit(this); }
        #endregion

        #region for GrabNode

        public bool isUpdate()
        {
            return is_updatedFrame;
        }

        /// <summary>
        /// Taking the buffer clears the update flag, so isUpdate stays false until the render core
        /// draws another frame.
        /// </summary>
        public unsafe sbyte* getSampleBuffer()
        {
            is_updatedFrame = false;
            return pPixelBufferAligned;
        }

        #endregion

        #region public method
        public bool isFirstFrameRendered()
        {
            return flag_first_frame_rendering;
        }
        /// <summary>
        /// Debug builds assert on a non-positive duration, and release builds return 1 instead. For
        /// example, 0 becomes 1.
        /// </summary>
        public long getOneFrameTime()
        {            
            Debug.Assert(FrameDurationOnSec > 0);
            long dur = FrameDurationOnSec;
            dur = (dur <= 0) ? 1 : dur;
            return dur;
        }
        public double getStaticFrameRate()
        {
            Debug.Assert(StaticFrameRate > 0);
            // A frame rate of zero or less is reported as 1.0 instead of being passed through to
            // callers.
            return ((StaticFrameRate <= 0) ? 1 : StaticFrameRate);
        }
        public int getWidth()
        {
            return mPxMapWidth;
        }
        public int getHeight()
        {
            return mPxMapHeight;
        }
        public int getPitch()
        {
            return mRowBytes;
        }
        public bool hasVideo()
        {
            return has_video_flag;
        }
        public int streamPlay(long scheduledTime_Graph, QT_AVRENDERMODE render_mode)
        {
            // streamPlay records the render mode before opening, while framePlay keeps whatever
            // mode was last set.
            renderMode = render_mode;
            return openAsyncNow(scheduledTime_Graph, true);
        }
        public int framePlay(long scheduledTime_Graph)
        {
            return openAsyncNow(scheduledTime_Graph, false);
        }
        /// <summary>
        /// Returns 0 if anything was actually stopped, 1 if neither video nor audio had started.
        /// The video thread is stopped and joined even before its first frame.
        /// </summary>
        public int playStop()
        {
            int ret = 1;
            // The stop runs when a frame has been drawn or when a thread exists, so a thread that
            // has not yet drawn is still stopped.
            if (flag_first_frame_rendering == true || mThread_ != null)
            {
                @lock();
                isTimeToDie = true;
                unlock();

                if (mThread_ != null)
                { mThread_.Join(); mThread_ = null; } //一応スレッドの終了を保証する
                
                ret = 0;
            }

            if (pQTGrabAudioRenderer != null)
            {
                 // The audio thread is terminated only after it has received a sample.
                 if(pQTGrabAudioRenderer.isFirstSampleReceived() == true)
                 {
                     pQTGrabAudioRenderer.terminateRenderThread();
                     ret = 0;
                 }
            }

            return ret;
        }
        /// <summary>
        /// It returns 0 until a stop is requested and 1 afterwards. The flag starts false, so a new
        /// instance also reports 0.
        /// </summary>
        public int getStatusOfRenderring()
        {
            int ret = 1;
            if (isTimeToDie == false)
            { ret = 0; }
            
            return ret;
        }
        public double getCurrentTime()
        {
            // Ticks are divided by the time scale, so 1800 ticks at 600 give 3.0 s. A time scale
            // of 0 yields infinity or NaN rather than an exception.
            return (double)(CurrentTime) / timeScale;
        }
        #endregion

        #region NodeOrientedMethod
        public void setScheduledTime(long scheduledTime_Graph)
        {
            // The time is stored locally and also forwarded to the audio renderer, so both stay on
            // the same schedule.
            scheduled_time_Graph = scheduledTime_Graph;

            QTGrabAudioRenderer audio = pQTGrabAudioRenderer;
            if (audio != null)
            { audio.setScheduledTime(scheduledTime_Graph); }

        }
        public long getScheduledTime()
        {
            return scheduled_time_Graph;
        }
        #endregion

        #region Thread
        /// <summary>
        /// request_renderTime is divided by 1e9 and multiplied by timeScale, and the int cast
        /// truncates the result. For example, 2,500,000,000 at a time scale of 600 gives 1500
        /// ticks.
        /// </summary>
        public void videoRenderingThreadFuncCore(Rect * p_rect, long request_renderTime)
        {
// 指定された秒数からティック数を計算
            int requestTime = (int)(timeScale * (request_renderTime / 1000000000.0));
// クリックタイムを指定秒へ動かす

                  CurrentTime = requestTime; // 現時間（ティック数）の更新
                  Module1.SetMovieTimeValue(pQTMovie, requestTime); // 指定時間のフレームへ動かす

// レンダリングループ
// 次の３つを繰り返す
// １）背景を黒く描く     
// ２）クリップリージョンの設定
// ３）ムービーの描画

// １ ＞ PixelBuffer_をBlackで塗りつぶす
// ２ ＞ ClipRegionはムービ−をクリッピングする関数. 全画面なので全部Fillする。
                
                  Module1.SetClip(ClipRegion); // Clipping
// ３ ＞ ムービーを描く　
// これはムービーソースによって成果物が異なる。
// 入れ物が大きい場合はムービーサイズのregionを指定
// 入れ物が小さい場合は, 後は切り捨て。前者の場合は入れ物のサイズに満たない場合の端は黒くなる。
// とりあえず, MovieRect_をmovieの後にわたす
// 水平の位置が中央になっていない場合はちょっと変な事になる。

                  Module1.PaintRect(p_rect); // TimeTableへ描く  
                  Module1.UpdateMovie(pQTMovie); // Movieを追加していく
                  Module1.MoviesTask(pQTMovie, 0); // ムービーの描画開始 

// ４ ClipRegionを設定し直し
// ５　MovieというかOffScreenGWorldをインスタンスのピクセルバッファにコピー
                  Module1.GetClip(ClipRegion);
                
        
        // Both flags are set only after every drawing call has returned.
        is_updatedFrame = true;
        flag_first_frame_rendering = true;
        
        }
      
        #endregion
    }

}
