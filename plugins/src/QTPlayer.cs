/*
 * A facade over one QTGrabVideoRenderer, which also holds the optional audio renderer. It answers
 * stream, readiness and sync queries, pauses and resumes playback, and keeps counters of rendered
 * video and audio time that are used to pad audio with silence. Pause tracks player_state, so
 * repeated requests do not stop or restart playback again. canGetGrabData, isUpdate,
 * getAVSyncState, Pause and AudioDuration need a renderer to be present.
 */
using System;

namespace melvimex
{
    public unsafe partial class QTPlayer : IDisposable
    {
        #region Interior members field

        
        #region video rendering
        private QTGrabVideoRenderer grabVideoRenderer = null;
        private bool sourceOpened = false;
        private long scheduled_time_Graph = 0;
        private bool grabVisualSetupDone = false;
        #endregion
        #region audio rendering
        /// <summary>
        /// It is null when either the video renderer or its audio renderer is missing.
        /// </summary>
        private QTGrabAudioRenderer grabAudioRenderer
        {
            get
            {
                return (grabVideoRenderer != null) ? grabVideoRenderer.pQTGrabAudioRenderer : null;
            }
        }
        #endregion

        private PlayState player_state;
        private ValueType pMediaInfoQT;
        #endregion

        #region Property
        private long scheduledFrame { get; }
        #endregion

        #region SDL Method
        /// <summary>
        /// This method and AddSilent only reset both rendered-time counters to zero.
        /// </summary>
        private void TraceThread()
        {
            VideoRenderedTime = 0;
            AudioRenderedTime = 0;
        }
        private void AddSilent()
        {
            VideoRenderedTime = 0;
            AudioRenderedTime = 0;
        }
        private void _deleteResource()
        {           

            if (grabVideoRenderer != null)
            { grabVideoRenderer.Dispose(); grabVideoRenderer = null; }
            grabVisualSetupDone = false;

         }
        #endregion


        #region Constractor, Destractor
        public QTPlayer()
        {
            VideoRenderedTime = 0;
            AudioRenderedTime = 0;

        }

        /// <summary>
        /// Each branch disposes the renderer and clears grabVisualSetupDone, so explicit and
        /// implicit disposal end in the same state.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            { _deleteResource(); }
            else
            { _clearInstanceResource(); }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private method
        private void _clearInstanceResource()
        {
            if (grabVideoRenderer != null)
            { grabVideoRenderer.Dispose(); grabVideoRenderer = null; }

            grabVisualSetupDone = false;
        }

        private void _releaseRenderer()
        {
            if (grabVideoRenderer != null)
            { grabVideoRenderer.Dispose(); grabVideoRenderer = null; }

            grabVisualSetupDone = false;
        }
        #endregion

        #region public methods

        public void clearInstanceResource()
        {
            if (grabVideoRenderer != null)
            { grabVideoRenderer.Dispose(); grabVideoRenderer = null; }

            grabVisualSetupDone = false;
        }

        /// <summary>
        /// The renderer is stopped only on entering USER_PENDING. It is restarted in NORMAL mode at
        /// scheduled_time_Graph, with both counters reset, only on leaving USER_PENDING, and after
        /// that the state is PLAY_FORWARD.
        /// </summary>
        public void Pause(bool sw)
        {
            if (sw == true)
            {
                if (player_state != PlayState.USER_PENDING)
                {
                    player_state = PlayState.USER_PENDING;
                    grabVideoRenderer.playStop();
                }

            }
            else
            {
                if (player_state == PlayState.USER_PENDING)
                {
                    grabVideoRenderer.streamPlay(scheduled_time_Graph, QT_AVRENDERMODE.NORMAL);

                    VideoRenderedTime = 0;
                    AudioRenderedTime = 0;
                }
                player_state = PlayState.PLAY_FORWARD;
            }            
        }

        public bool hasVideo()
        {
           
            return (grabVideoRenderer != null) ? grabVideoRenderer.hasVideo() : false;
        }

        public bool hasAudio()
        {
            return (grabVideoRenderer != null) ? grabVideoRenderer.pQTGrabAudioRenderer != null : false;
        }

        public int getAudioBufferedCount()
        {
            return (grabAudioRenderer != null) ? grabAudioRenderer.getBufferedCount() : 0;
        }
        public QT_AVSYNCSTATE getAVSyncState()
        {
            QT_AVSYNCSTATE avSyncState = QT_AVSYNCSTATE.NO_PROBLEM;
            // Sync is judged only when there are both video and audio. Video at 12.0 s against
            // audio at 10.8 s differ by at least 1, which gives VIDEO_IS_TOO_ADVANCED, while any
            // gap under one second counts as NO_PROBLEM.
            if (grabVideoRenderer.hasVideo() && (grabVideoRenderer.pQTGrabAudioRenderer != null))
            {
                double vTime = (double)grabVideoRenderer.CurrentTime / grabVideoRenderer.timeScale;
                double aTime = grabVideoRenderer.pQTGrabAudioRenderer.getCurrentTime();
                if (vTime >= aTime + 1)
                { avSyncState = QT_AVSYNCSTATE.VIDEO_IS_TOO_ADVANCED; }
                else if(aTime>=vTime+1)
                { avSyncState = QT_AVSYNCSTATE.AUDIO_IS_TOO_ADVANCED; }
            }

            return avSyncState;
            
        }
        public AudioPacket outputSilentPacket(long silent_time)
        {
            if (grabVideoRenderer == null) { return null; }
            else if (grabVideoRenderer.pQTGrabAudioRenderer == null) { return null; }

            // The counter grows by the padded time before the packet is built, and the time is
            // passed on divided by 1e9, so 400,000,000 becomes 0.4.
            AudioRenderedTime += silent_time;            
            
            return grabVideoRenderer.pQTGrabAudioRenderer.outputSilentPacket(silent_time / 1000000000.0);
        }
        #endregion
        public bool canGetGrabData
        {
            get
            {
                QTGrabVideoRenderer renderer = grabVideoRenderer;
                // With video and audio, both the first frame and the first sample are needed. With
                // video only, the first frame is enough, and with audio only, the first sample.
                // With neither, the result is false.
                return (renderer.hasVideo() && (renderer.pQTGrabAudioRenderer != null)) ?( (renderer.isFirstFrameRendered() == true) && (renderer.pQTGrabAudioRenderer.isFirstSampleReceived()==true)) :
                    (renderer.hasVideo() == true) ? renderer.isFirstFrameRendered() : 
                    (renderer.pQTGrabAudioRenderer!=null) ? renderer.pQTGrabAudioRenderer.isFirstSampleReceived() :  
                    false;
            }
        }
        public bool isUpdate
        {
            get
            { return grabVideoRenderer.isUpdate(); }
        }


        public long VideoRenderedTime { get; private set; }
        public long AudioRenderedTime { get; private set; }

        public int Width { get; set;}
        public int Height { get; set; }
        public long AudioDuration
        {
            get
            {
                // TimeBuffer is scaled by 1e9 and truncated, so 4.6 gives 4,600,000,000, which
                // matches the units of AudioRenderedTime.
                return (long)(grabVideoRenderer.pQTGrabAudioRenderer.pExtInfo->TimeBuffer * 1000000000.0);
            }
        }
        public void setSource(ValueType src_info)
        {
            pMediaInfoQT = src_info;
        }

        #region for GrabNode

        #endregion
    }


}
