/*
 * Drives the movie grab renderers and the player on an empty temporary file. It checks sample
 * conversion and capacity in the audio renderer's buffer, silent packets, stopping the video
 * render thread before its first frame, and the player's audio-video drift check. Private members
 * are reached by reflection: AppendSamples is bound as a delegate on a given renderer, and fields
 * such as has_video_flag are set directly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using QuickTime;
using Xunit;

namespace melvimex.Tests
{
	public unsafe class QuickTimeTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		// An audio renderer started by a frame play on a movie opened through the video renderer.
		static QTGrabAudioRenderer startAudio(QTGrabVideoRenderer video, int rate, int channels, int bits)
		{
			// The output setting fixes the sample format and buffer size; the renderer is attached
			// to the video renderer and started by a frame play at time 0.
			QTGrabAudioRenderer audio = new QTGrabAudioRenderer();
			audio.outputSetting = new AudioSetting { samplesPerSec = rate, numChannels = channels, bitPerSample = bits };
			video.pQTGrabAudioRenderer = audio;
			video.framePlay(0);
			return audio;
		}

		delegate void AppendSamples(byte* h, int s);

		static void append(QTGrabAudioRenderer audio, byte[] pcm)
		{
			// CreateDelegate binds the private instance method to this renderer, so it can be
			// called with a pointer into the pinned array and its byte length.
			AppendSamples appendSamples = (AppendSamples)Delegate.CreateDelegate(typeof(AppendSamples), audio,
				typeof(QTGrabAudioRenderer).GetMethod("AppendSamples", Private));
			fixed (byte* p = pcm)
			{
				appendSamples(p, pcm.Length);
			}
		}

		static int[] read(QTGrabAudioRenderer audio, int count)
		{
			int[] samples = new int[count];
			fixed (int* p = samples)
			{
				// The byte count is count times 4 because every output sample is a 32-bit int.
				Assert.True(audio.getAudioSample(p, count * 4));
			}
			return samples;
		}

		[Fact]
		public void AudioBufferConvertsSixteenBitAndReadsInOrderThenGivesSilence()
		{
			string path = Path.GetTempFileName();
			using (QTGrabVideoRenderer video = new QTGrabVideoRenderer())
			{
				video.openMovie(path);
				QTGrabAudioRenderer audio = startAudio(video, 48000, 2, 16);
				Assert.True(audio.isFirstSampleReceived());

				short[] pcm = { 1000, -2000, 32767, -32768 };
				byte[] bytes = new byte[8];
				Buffer.BlockCopy(pcm, 0, bytes, 0, 8);
				append(audio, bytes);
				Assert.Equal(4, audio.getBufferedCount());

				// Each 16-bit sample is shifted left by 16 into the 32-bit range, and reads take
				// samples from the front of the buffer in arrival order.
				Assert.Equal(new[] { 1000 << 16, -2000 << 16 }, read(audio, 2));
				Assert.Equal(new[] { 32767 << 16, -32768 << 16 }, read(audio, 2));
				Assert.Equal(0, audio.getBufferedCount());

				AudioPacket silence = audio.outputSilentPacket(0.25);
				// 0.25 s at 48000 Hz is 12000 sample frames.
				Assert.Equal(12000, silence.sampleCount);
				Assert.Equal(2, silence.numChannels);
				Assert.Equal(48000, silence.samplesPerSec);
				Assert.All(silence.samples, s => Assert.Equal(0, s));
			}
			File.Delete(path);
		}

		[Fact]
		public void AudioBufferTakesEightBitAsUnsignedAndDropsWhatDoesNotFit()
		{
			string path = Path.GetTempFileName();
			using (QTGrabVideoRenderer video = new QTGrabVideoRenderer())
			{
				video.openMovie(path);
				// one second of 4 Hz mono: room for 4 samples
				QTGrabAudioRenderer audio = startAudio(video, 4, 1, 8);

				// One second at 4 Hz mono holds 4 samples, so the two trailing 7s are dropped. The
				// bytes are unsigned with 128 as zero: 0 becomes -128 << 24 (int.MinValue) and 255
				// becomes 127 << 24.
				append(audio, new byte[] { 0, 128, 255, 128, 7, 7 });
				Assert.Equal(4, audio.getBufferedCount());
				Assert.Equal(new[] { int.MinValue, 0, 127 << 24, 0 }, read(audio, 4));
			}
			File.Delete(path);
		}

		[Fact]
		public void VideoStopBeforeTheFirstFrameEndsTheThreadAndCloseDropsThePixels()
		{
			string path = Path.GetTempFileName();
			using (QTGrabVideoRenderer video = new QTGrabVideoRenderer())
			{
				video.openMovie(path);
				typeof(QTGrabVideoRenderer).GetField("has_video_flag", Private).SetValue(video, true);

				// The render thread waits for the lock held here, so it has drawn nothing when the stop comes.
				video.@lock();
				video.streamPlay(0, QT_AVRENDERMODE.NORMAL);
				Thread stopper = new Thread(() => video.playStop());
				stopper.Start();
				// The loop waits until the stopping thread blocks or ends, so the stop is already
				// under way while this thread still holds the lock.
				while (stopper.IsAlive && (stopper.ThreadState & ThreadState.WaitSleepJoin) == 0)
					Thread.Sleep(1);
				Assert.False(video.isFirstFrameRendered());
				video.unlock();
				stopper.Join();
				// getStatusOfRenderring reports 1 after the stop and 0 once play starts again;
				// Dispose then leaves no sample buffer.
				Assert.Equal(1, video.getStatusOfRenderring());

				video.streamPlay(0, QT_AVRENDERMODE.NORMAL);
				Assert.Equal(0, video.getStatusOfRenderring());
				video.Dispose();
				Assert.True(video.getSampleBuffer() == null);
			}
			File.Delete(path);
		}

		[Fact]
		public void PlayerWithoutARendererHasNoVideoNorAudio()
		{
			QTPlayer player = new QTPlayer();
			Assert.False(player.hasVideo());
			Assert.False(player.hasAudio());
		}

		[Fact]
		public void AVSyncStateFlagsOneSecondOfDrift()
		{
			string path = Path.GetTempFileName();
			QTPlayer player = new QTPlayer();
			player.open(path, 0, new AudioSetting { samplesPerSec = 48000, numChannels = 2, bitPerSample = 16 });
			QTGrabVideoRenderer video = (QTGrabVideoRenderer)typeof(QTPlayer).GetField("grabVideoRenderer", Private).GetValue(player);
			typeof(QTGrabVideoRenderer).GetField("has_video_flag", Private).SetValue(video, true);

			QTGrabAudioRenderer audio = new QTGrabAudioRenderer();
			audio.outputSetting = new AudioSetting { samplesPerSec = 48000, numChannels = 2, bitPerSample = 16 };
			video.pQTGrabAudioRenderer = audio;
			TimeRecord start = new TimeRecord { value = 0, scale = 600 };
			audio.framePlay(video.pQTMovie, &start);
			// 72000 samples at 48000 Hz is 1.5 s of audio. Video at 2.0 s (1200 / 600) drifts 0.5
			// s and passes; at 2.5 s the video leads by 1.0 s, and at 0.5 s the audio leads by 1.0
			// s.
			audio.pExtInfo->Duration = 72000; // audio at 1.5 s
			video.timeScale = 600;

			video.CurrentTime = 1200; // video at 2.0 s
			Assert.Equal(QT_AVSYNCSTATE.NO_PROBLEM, player.getAVSyncState());
			video.CurrentTime = 1500; // 2.5 s
			Assert.Equal(QT_AVSYNCSTATE.VIDEO_IS_TOO_ADVANCED, player.getAVSyncState());
			video.CurrentTime = 300; // 0.5 s
			Assert.Equal(QT_AVSYNCSTATE.AUDIO_IS_TOO_ADVANCED, player.getAVSyncState());

			player.Dispose();
			File.Delete(path);
		}
	}
}
