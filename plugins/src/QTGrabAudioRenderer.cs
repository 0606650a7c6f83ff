/*
 * Buffers audio grabbed from a QuickTime movie as 32-bit integer samples and runs a
 * below-normal-priority thread that calls PreviewOnMainThreadCallBack until termination is
 * requested or pExtInfo->bwaitflag is zero. AppendSamples widens 8-, 16- or 32-bit input into
 * sampleBuffer, and getAudioSample copies from the front and shifts the rest down; both hold this
 * object's monitor, as does the render thread for most of each pass. streamPlay and framePlay set
 * the mode and bStartUpThread before StartRender. Every time getter divides pExtInfo->Duration by
 * the sample rate in audioData, so both pointers must be set before any of them is called.
 */
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System;
using QuickTime;

namespace melvimex
{
    /// QuickTimeでAudioRenderを行うためのクラス
    public unsafe partial class QTGrabAudioRenderer : IDisposable
    {
        //-------------------------------------------------------------------------
        // member variables
        //-------------------------------------------------------------------------
        private DrawTexGrabAudioData* audioData = null;
        /// <summary>
        /// Byte size of sampleBuffer; the buffer holds bufferSize / 4 ints.
        /// </summary>
        private int bufferSize;
        private int sampleCount; // grab audio data size. maxsize = (bufferSize / 4) , numofsample
        private int* sampleBuffer = null;
        private bool firstSampleReceived = false;

        private long scheduledTime;
        private Thread renderThread;
        private MovieType** movie;
        /// <summary>
        /// Nonzero once StopRenderThread or terminateRenderThread runs; getStatusOfRenderring then
        /// returns 1 and the render loop ends.
        /// </summary>
        private byte terminateRequested;
        private TimeRecord* movieTime;
        private uint blockSize;

        /// <summary>
        /// Seconds; RenderThreadProc compares against startTime plus the rendered duration, and
        /// getCurrentTime adds it to that duration.
        /// </summary>
        private double startTime;
        public bool bStartUpThread;
        public DrawingTextureExtFunctionInfo* pExtInfo = null;

        public int timeScale; // movieTime（ムービー内のメディア時間）のTimeScaleが決まるまで0
        public QT_AVRENDERMODE renderMode;



        /// <summary>
        /// size is a byte count. Samples are widened to 32-bit ints, and the capacity is bufferSize /
        /// 4 ints. Example: with capacity 4096, 4000 already buffered and 200 incoming, only 96 are
        /// stored and the rest are dropped.
        /// </summary>
        private void AppendSamples( byte* data, int size )
        {
            if( data != null )
            {
                try
                {
                    // @lock enters this object's monitor and the finally exits it, so sampleCount
                    // and the buffer change only under the same lock that getAudioSample and
                    // getBufferedCount take.
                    @lock();

                    int count;
                    int offset;
                    int capacity;
                    ushort bitsPerSample = audioData->kStatus.BitsPerSample;
                    if( bitsPerSample == 8 )
                    {
                        // One byte per sample, so the sample count equals the byte count.
                        count = size;
                        offset = sampleCount;
                        capacity = bufferSize >> 2;
                        if( offset + size >= capacity )
                            count = capacity - offset;
                        Module1.ConvertSamples8( sampleBuffer + offset, data, count, false );
                        sampleCount += count;
                    }
                    else if( bitsPerSample == 16 )
                    {
                        // Example: 400 bytes of 16-bit input are 200 samples; with capacity 4096
                        // and 4000 buffered, 4200 >= 4096, so count becomes 96.
                        count = size / 2;
                        offset = sampleCount;
                        capacity = bufferSize >> 2;
                        if( offset + count >= capacity )
                            count = capacity - offset;
                        Module1.ConvertSamples16( sampleBuffer + offset, data, count, false );
                        sampleCount += count;
                    }
                    else if( bitsPerSample == 32 )
                    {
                        count = size / 4;
                        offset = sampleCount;
                        capacity = bufferSize >> 2;
                        if( offset + count >= capacity )
                            count = capacity - offset;
                        // 32-bit samples are already the buffer's width, so they are copied
                        // without widening.
                        Module1.CopySamples32( sampleBuffer + offset, data, count, false );
                        sampleCount += count;
                    }
                    else
                    {
                        // Any other bit depth stores nothing and leaves sampleCount unchanged.
                        Debug.Assert( false );
                    }
                }
                finally
                {
                    Monitor.Exit( this );
                }
            }
        }



        //-------
        // called from this thread
        //-------
        private static void RenderThreadProc( object state )
        {
            QTGrabAudioRenderer renderer = (QTGrabAudioRenderer)state;
            double duration;
			bool timedOut;

            long start = NanoClock.Now;

            // The thread holds the renderer's monitor for the whole pass, callback included;
            // AppendSamples and getAudioSample can get in during the one-millisecond sleep.
            Monitor.Enter( renderer );
            timedOut = false;
            if( renderer.getStatusOfRenderring() != 1 )
            {
                do
                {
                    long elapsed = NanoClock.Now - start;
                    // Seconds of audio rendered so far. Example: Duration 96000 at 48000 Hz gives
                    // 2.0, so timedOut is set once more than 2,000,000,000 ns have passed since
                    // the thread started.
                    duration = (double)renderer.pExtInfo->Duration / (uint)renderer.audioData->kStatus.SampleRate;

                    if( elapsed > (long)( duration * 1000000000.0 ) )
                        timedOut = true;

                    bool doPreview;
					QT_AVRENDERMODE mode = renderer.renderMode;

					// VIDEOSYNC fires when the video time plus one second reaches startTime +
					// duration; FULLSPEED when the nanosecond scheduledTime reaches that point in
					// nanoseconds; any other mode when the elapsed time passes the rendered
					// duration.
					if( mode == QT_AVRENDERMODE.VIDEOSYNC )
						doPreview = ( renderer.getVideoCurrentTime() + 1 ) >= renderer.startTime + duration;
					else if( mode == QT_AVRENDERMODE.FULLSPEED )
						doPreview = renderer.scheduledTime >= ( renderer.startTime + duration ) * 1000000000.0;
					else
						doPreview = timedOut;

                    if( doPreview )
                        renderer.PreviewOnMainThreadCallBack( renderer.pExtInfo );

                    // A zero wait flag ends the thread at once, without the final callback below.
                    if( renderer.pExtInfo->bwaitflag == 0 )
                    {
                        Monitor.Exit( renderer );
                        return;
                    }

                    Monitor.Exit( renderer );
                    Thread.Sleep( 1 );
                    Monitor.Enter( renderer );
                    timedOut = false;
                }
                while( renderer.getStatusOfRenderring() != 1 );
            }
            // Once termination is seen, one last callback is made before the thread exits.
            renderer.PreviewOnMainThreadCallBack( renderer.pExtInfo );
            Monitor.Exit( renderer );
        }
        private void StartRenderThread()
        {
            Thread thread;

            thread = new Thread( RenderThreadProc );
            this.renderThread = thread;
            thread.Priority = ThreadPriority.BelowNormal;
            renderThread.Start( this );
        }
        /// <summary>
        /// The flag is set under the monitor so the thread sees it at its loop check; the join
        /// comes before freeing pExtInfo and audioData, which the thread reads on every pass.
        /// </summary>
        private int StopRenderThread()
        {
            Monitor.Enter( this );
            this.terminateRequested = 1;
            Monitor.Exit( this );
            Thread thread = this.renderThread;

            if( thread != null )
            {
                thread.Join();
                this.renderThread = null;
            }

            DrawingTextureExtFunctionInfo* info = this.pExtInfo;

            if( info != null )
            {
                Module1.DisposePtr( info );
                this.pExtInfo = null;
            }

            DrawTexGrabAudioData* sound = this.audioData;

            if( sound != null )
            {
                // The extraction session is ended before the block that holds it is freed.
                if( sound->session != null )
                    Module1.MovieAudioExtractionEnd( sound->session );
                Module1.DisposePtr( sound );
                this.audioData = null;
            }

            TimeRecord* time = this.movieTime;

            if( time != null )
            {
                Module1.DisposePtr( time );
                this.movieTime = null;
            }

            return 0;
        }

        public QTGrabAudioRenderer()
        {
            sampleBuffer = null;
            this.firstSampleReceived = false;
            this.blockSize = 4096;
            this.pExtInfo = null;
            this.timeScale = 0;
            this.renderMode = QT_AVRENDERMODE.NORMAL;

        }

        private void ReleaseBuffers()
        {
            // Stops the thread and frees the native blocks before sampleBuffer is freed.
            this.StopRenderThread();
            int* buffer = this.sampleBuffer;

            if( buffer != null )
            {
                Module1.FreeBuffer( buffer );
                this.sampleBuffer = null;
            }
        }

        private void DisposeAndSuppress()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }



        /// <summary>
        /// Reads the format from audioData-&gt;kStatus, so audioData must be set.
        /// </summary>
        public void getAudioSetting ( int* freq, int* channels, int* bit )
		{
			*freq = audioData->kStatus.SampleRate;
			*channels = audioData->kStatus.NumOfChannels;
			*bit = audioData->kStatus.BitsPerSample;
		}

        public void @lock ()
        {
            Monitor.Enter( this );
        }
        //
        public void unlock ()
        {
            Monitor.Exit( this );
        }

        [return: MarshalAs( UnmanagedType.U1 )]
        public bool getAudioSample ( int* @out, int size )
		{
			// An empty buffer returns false with nothing copied.
			if ( sampleCount == 0 )
                return false;
			try
			{
				@lock();

				Module1.memcpy_s( @out, (uint)size, sampleBuffer, (uint)size );
				// size is in bytes, so size >> 2 ints are consumed. Example: reading 4096 bytes
				// with 1500 ints buffered consumes 1024 and moves the 476 left to index 0.
				int remaining = sampleCount - ( size >> 2 );
                sampleCount = remaining;
				// The samples left move to the front, so the next read goes on from them.
				if ( remaining > 0 )
					Buffer.MemoryCopy( sampleBuffer + ( size >> 2 ), sampleBuffer, (long)bufferSize, (long)remaining * 4 );

                byte enough = 0;


                enough = (byte)( 0 > remaining ? 0 : 1 );
				Debug.Assert( enough != 0 );

				// When size covers more ints than were buffered, remaining is negative and
				// sampleCount is set back to zero.
				if ( sampleCount < 0 )
					sampleCount = 0;
			}
			finally
			{
				unlock();
			}
			return true;
		}

        public int getBufferedCount ()
        {
            int ret = 0;
			try
			{
				@lock();

				ret = sampleCount;
			}
			finally
            {
                unlock();
            }
			return ret;
		}

        [return: MarshalAs(UnmanagedType.U1)]
        public bool isFirstSampleReceived()
        {
            return this.firstSampleReceived;
        }


        //ムービー再生時のAudioRenderを行うメソッド
        //全体演舞の場合
        public void streamPlay(MovieType** inMovie, TimeRecord* inMovieStartTime, QT_AVRENDERMODE render_mode)
        {

            this.renderMode = render_mode;

            bStartUpThread = true;

			this.StartRender( inMovie, inMovieStartTime ); 

		}

        //フレーム送りの場合
        public void framePlay(MovieType** inMovie, TimeRecord* inMovieStartTime)
        {

            bStartUpThread = false;

            this.StartRender( inMovie, inMovieStartTime );

        }
        //レンダリング状態を返す
        public int getStatusOfRenderring()
        {
            // 1 once termination is requested, 0 while the thread should keep running.
            int status = 1;
			if( this.terminateRequested == 0 )
				status = 0;
			return status;
		}


        //音声の現在時刻を返す
        public double getRenderedTime()
        {
            // Example: Duration 24000 at 48000 Hz returns 0.5 seconds.
            return (double)this.pExtInfo->Duration / (uint)( this.audioData->kStatus.SampleRate );
		}


        //スピーカー再生終了
        public void terminateRenderThread()
        {
				// Stops and joins the thread like StopRenderThread but leaves pExtInfo, audioData
				// and movieTime allocated.
				Monitor.Enter( this );
                terminateRequested = 1;
				Monitor.Exit( this );
				Thread thread_ = renderThread;
                if( thread_ != null )
				{
					thread_.Join();
					renderThread = null;
				}
		}

        public double getCurrentTime()
        {
            // Example: Duration 24000 at 48000 Hz with startTime 10.0 returns 10.5.
            return (double)pExtInfo->Duration / (uint)audioData->kStatus.SampleRate + startTime;
		}

        //実際に描画された映像の時間を返す関数
        public double getVideoCurrentTime()
        {
            // timeScale stays 0 until set, and this throws instead of dividing by it. Example:
            // movie time 1200 at timeScale 600 gives 2.0 seconds.
            if ( this.timeScale == 0 )
                throw new CriticalError("QuickTime Audio rendering error." + "\ntimeScale = " + 0);
            else
            {
                return (double)Module1.GetMovieTime ( this.movie, this.movieTime ) / timeScale;
            }
         }

        /// <summary>
        /// Graph time in nanoseconds, compared in FULLSPEED mode against startTime plus the
        /// rendered duration.
        /// </summary>
        public void setScheduledTime(long scheduledTime_Graph)
        {
            this.scheduledTime = scheduledTime_Graph;
        }

        public long getScheduledTime()
        {
            return this.scheduledTime;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                // Stops the thread and frees the native blocks before freeing sampleBuffer.
                StopRenderThread();
                int* buffer = sampleBuffer;
                if(buffer != null)
                {
                    Module1.FreeBuffer(buffer);
                    sampleBuffer = null;
                }
            }
            else
            {
                this.DisposeAndSuppress();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
