using System;
using QuickTime;

namespace melvimex
{
    public unsafe partial class QTGrabAudioRenderer
    {
        /// <summary>
        /// The format the samples are extracted in: the engine's audio output.
        /// </summary>
        public AudioSetting outputSetting;

        /// <summary>
        /// Starts extracting the movie's sound at inMovieStartTime. A running extraction is stopped
        /// and its blocks freed first. The samples come as packed little-endian PCM in
        /// outputSetting, and the sample buffer holds one second of them. streamPlay starts the
        /// render thread; framePlay extracts one block at once.
        /// </summary>
        private void StartRender(MovieType** inMovie, TimeRecord* inMovieStartTime)
        {
            StopRenderThread();

            this.movie = inMovie;
            this.timeScale = inMovieStartTime->scale;
            this.startTime = ( timeScale != 0 ) ? (double)inMovieStartTime->value / timeScale : 0;

            this.movieTime = (TimeRecord*)Module1.NewPtrClear( sizeof( TimeRecord ) );
            *this.movieTime = *inMovieStartTime;

            this.audioData = (DrawTexGrabAudioData*)Module1.NewPtrClear( sizeof( DrawTexGrabAudioData ) );
            audioData->kStatus.SampleRate = outputSetting.samplesPerSec;
            audioData->kStatus.NumOfChannels = outputSetting.numChannels;
            audioData->kStatus.BitsPerSample = (ushort)outputSetting.bitPerSample;

            this.pExtInfo = (DrawingTextureExtFunctionInfo*)Module1.NewPtrClear( sizeof( DrawingTextureExtFunctionInfo ) );
            pExtInfo->bwaitflag = 1;
            pExtInfo->Duration = 0;
            pExtInfo->TimeBuffer = Math.Max( 0.0, QTUtility.GetMovieExtractionDuration( inMovie ) - startTime );

            AudioStreamBasicDescription asbd = new AudioStreamBasicDescription();
            uint bytesPerFrame = (uint)( outputSetting.numChannels * ( outputSetting.bitPerSample / 8 ) );
            asbd.mSampleRate = outputSetting.samplesPerSec;
            asbd.mFormatID = 0x6C70636D; // 'lpcm'
            // Packed; 16 and 32 bit are signed, 8-bit is unsigned.
            asbd.mFormatFlags = 8u | ( outputSetting.bitPerSample > 8 ? 4u : 0u );
            asbd.mBytesPerPacket = bytesPerFrame;
            asbd.mFramesPerPacket = 1;
            asbd.mBytesPerFrame = bytesPerFrame;
            asbd.mChannelsPerFrame = (uint)outputSetting.numChannels;
            asbd.mBitsPerChannel = (uint)outputSetting.bitPerSample;

            MovieAudioExtractionRefRecord* session;
            int err = Module1.MovieAudioExtractionBegin( inMovie, 0, &session );
            if( err != 0 )
                throw new CriticalError( "QuickTime Audio rendering error." + "\nMovieAudioExtractionBegin = " + err );
            audioData->session = session;
            Module1.MovieAudioExtractionSetProperty( session, Module1.kQTPropertyClass_MovieAudioExtraction_Audio, Module1.kQTMovieAudioExtractionAudioPropertyID_AudioStreamBasicDescription, (uint)sizeof( AudioStreamBasicDescription ), &asbd );
            Module1.MovieAudioExtractionSetProperty( session, Module1.kQTPropertyClass_MovieAudioExtraction_Movie, Module1.kQTMovieAudioExtractionMoviePropertyID_CurrentTime, (uint)sizeof( TimeRecord ), movieTime );

            try
            {
                @lock();
                if( sampleBuffer != null )
                {
                    Module1.FreeBuffer( sampleBuffer );
                    sampleBuffer = null;
                }
                bufferSize = outputSetting.samplesPerSec * outputSetting.numChannels * 4;
                sampleBuffer = Module1.AllocBuffer( bufferSize );
                sampleCount = 0;
                terminateRequested = 0;

                if( !bStartUpThread )
                    PreviewOnMainThreadCallBack( pExtInfo );
            }
            finally
            {
                unlock();
            }

            if( bStartUpThread )
                StartRenderThread();
        }

        /// <summary>
        /// Extracts the next block of up to blockSize frames and appends it to the sample buffer;
        /// info->Duration counts the frames. The first answer counts as the first sample even with
        /// no frames, so a movie whose sound has already ended is not waited for. Once the
        /// extraction is complete the wait flag drops to 0.
        /// </summary>
        private void PreviewOnMainThreadCallBack( DrawingTextureExtFunctionInfo* info )
        {
            if( info->bwaitflag == 0 )
                return;

            int bytesPerFrame = audioData->kStatus.NumOfChannels * ( audioData->kStatus.BitsPerSample / 8 );
            uint frames = blockSize;
            uint bytes = (uint)( frames * bytesPerFrame );
            byte* block = (byte*)Module1.NewPtrClear( (int)bytes );
            try
            {
                uint flags = 0;
                int err = Module1.MovieAudioExtractionFillBuffer( audioData->session, &frames, block, bytes, &flags );
                if( err != 0 )
                {
                    info->bwaitflag = 0;
                    return;
                }
                if( frames > 0 )
                {
                    AppendSamples( block, (int)( frames * bytesPerFrame ) );
                    info->Duration += frames;
                }
                firstSampleReceived = true;
                if( ( flags & Module1.kQTMovieAudioExtractionComplete ) != 0 )
                    info->bwaitflag = 0;
            }
            finally
            {
                Module1.DisposePtr( block );
            }
        }

        /// <summary>
        /// silent_time seconds of zero samples in the output format.
        /// </summary>
        public AudioPacket outputSilentPacket( double silent_time )
        {
            int rate = audioData->kStatus.SampleRate;
            return new AudioPacket( (int)( silent_time * rate ), audioData->kStatus.NumOfChannels, rate );
        }
    }
}
