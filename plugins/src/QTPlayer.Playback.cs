using System;

namespace melvimex
{
    public unsafe partial class QTPlayer
    {
        /// <summary>
        /// Opens the file. The video renderer holds the movie; an audio renderer is added when the
        /// movie has sound and extracts it in the output format. The first frame is drawn at
        /// start_time, so it is ready when the clip starts.
        /// </summary>
        public void open(string path, long start_time, AudioSetting setting)
        {
            QTGrabVideoRenderer renderer = new QTGrabVideoRenderer();
            grabVideoRenderer = renderer;
            renderer.openMovie(path);
            if (QTUtility.MovieHasSoundTrack(renderer.pQTMovie))
            {
                QTGrabAudioRenderer audio = new QTGrabAudioRenderer();
                audio.outputSetting = setting;
                renderer.pQTGrabAudioRenderer = audio;
            }
            Width = renderer.getWidth();
            Height = renderer.getHeight();

            scheduled_time_Graph = start_time;
            renderer.framePlay(start_time);
            grabVisualSetupDone = true;
        }

        /// <summary>
        /// The movie's frame rate (see QTGrabVideoRenderer.openMovie).
        /// </summary>
        public double FrameRate
        {
            get { return grabVideoRenderer.getStaticFrameRate(); }
        }

        /// <summary>
        /// The movie's length in nanoseconds; 0 while the movie has no time scale.
        /// </summary>
        public long Duration
        {
            get
            {
                QTGrabVideoRenderer renderer = grabVideoRenderer;
                return (renderer.timeScale != 0) ? (long)(renderer.Duration * 1000000000.0 / renderer.timeScale) : 0;
            }
        }

        /// <summary>
        /// Follows the schedule. Playing starts a stream on the first play and again after a
        /// seek; the stream then follows the scheduled time, at full speed in strict mode. Not
        /// playing stops the stream, and a seek draws the one frame of the new time. While the
        /// user pauses, only the time is kept; Pause(false) restarts from it.
        /// </summary>
        public void fetch(bool is_seeked, bool is_play, bool is_strict_mode, long render_time)
        {
            QTGrabVideoRenderer renderer = grabVideoRenderer;
            scheduled_time_Graph = render_time;
            renderer.setScheduledTime(render_time);

            if (player_state == PlayState.USER_PENDING)
            { return; }

            if (is_play)
            {
                if (is_seeked || !renderer.bStreamPlay)
                {
                    renderer.streamPlay(render_time, is_strict_mode ? QT_AVRENDERMODE.FULLSPEED : QT_AVRENDERMODE.NORMAL);
                    VideoRenderedTime = 0;
                    AudioRenderedTime = 0;
                }
            }
            else
            {
                if (renderer.bStreamPlay)
                {
                    renderer.playStop();
                    renderer.bStreamPlay = false;
                }
                if (is_seeked)
                { renderer.framePlay(render_time); }
            }
        }

        /// <summary>
        /// Copies the newest frame into the texture under the renderer's lock. Without a new frame
        /// the texture keeps the last one.
        /// </summary>
        public void getImage(Texture texture)
        {
            QTGrabVideoRenderer renderer = grabVideoRenderer;
            if (!renderer.hasVideo())
            { return; }

            renderer.@lock();
            try
            {
                if (renderer.isUpdate())
                {
                    sbyte* pixels = renderer.getSampleBuffer();
                    ((DynamicTexture)texture).update(pixels, renderer.getPitch());
                    VideoRenderedTime = (long)(renderer.getCurrentTime() * 1000000000.0) - renderer.streamStartTime;
                }
            }
            finally
            {
                renderer.unlock();
            }
        }

        /// <summary>
        /// Takes every whole frame buffered as one packet in the output format, and adds its length
        /// to AudioRenderedTime. Null when there is no audio or nothing is buffered.
        /// </summary>
        public AudioPacket getAudioPacket()
        {
            QTGrabAudioRenderer audio = grabAudioRenderer;
            if (audio == null)
            { return null; }

            int freq, channels, bits;
            audio.getAudioSetting(&freq, &channels, &bits);
            int frames = (channels > 0) ? audio.getBufferedCount() / channels : 0;
            if (frames == 0)
            { return null; }

            AudioPacket packet = new AudioPacket(frames, channels, freq);
            fixed (int* samples = packet.samples)
            {
                if (!audio.getAudioSample(samples, frames * channels * 4))
                { return null; }
            }
            AudioRenderedTime += (long)(frames * 1000000000.0 / freq);
            return packet;
        }
    }
}
