using System;

namespace melvimex
{
	//! 音声フォーマット
	public struct AudioSetting
	{
		public int samplesPerSec;
		public int numChannels;
		public int bitPerSample;
	}

	/// <summary>
	/// A block of audio: sampleCount frames of numChannels interleaved 32-bit samples.
	/// A packet with needReset asks the sound output to drop what it has queued.
	/// </summary>
	public class AudioPacket : IDisposable
	{
		public int[] samples;
		public int sampleCount;
		public int numChannels;
		public int samplesPerSec;
		public bool needReset;

		public AudioPacket()
		{
		}

		public AudioPacket(int sample_count, int num_channels, int samples_per_sec)
		{
			sampleCount = sample_count;
			numChannels = num_channels;
			samplesPerSec = samples_per_sec;
			samples = new int[sample_count * num_channels];
		}

		/// <summary>
		/// Frames before normal_last_pos ramp from fadein_from to fadein_to, frames from
		/// fadeout_start_pos ramp from fadeout_from to fadeout_to, the frames between keep the
		/// fadein_to volume.
		/// </summary>
		public void fadeInOut(double fadein_from, double fadein_to, double fadeout_from, double fadeout_to, int normal_last_pos, int fadeout_start_pos)
		{
			if (samples == null)
			{
				return;
			}
			int count = Math.Min(sampleCount, samples.Length / Math.Max(numChannels, 1));
			for (int i = 0; i < count; i++)
			{
				double volume;
				if (i >= fadeout_start_pos)
				{
					volume = fadeout_from + (fadeout_to - fadeout_from) * (i - fadeout_start_pos) / (sampleCount - fadeout_start_pos);
				}
				else if (i < normal_last_pos)
				{
					volume = fadein_from + (fadein_to - fadein_from) * i / normal_last_pos;
				}
				else
				{
					volume = fadein_to;
				}
				for (int ch = 0; ch < numChannels; ch++)
				{
					int pos = i * numChannels + ch;
					double v = samples[pos] * volume;
					samples[pos] = v > int.MaxValue ? int.MaxValue : (v < int.MinValue ? int.MinValue : (int)v);
				}
			}
		}

		public void Dispose()
		{
			samples = null;
			sampleCount = 0;
		}
	}

	//! ナノ秒の時計
	public static class NanoClock
	{
		//! 現在時刻（ナノ秒）
		public static long Now
		{
			get
			{
				long ticks = System.Diagnostics.Stopwatch.GetTimestamp();
				long freq = System.Diagnostics.Stopwatch.Frequency;
				return (ticks / freq) * 1000000000L + (ticks % freq) * 1000000000L / freq;
			}
		}

		//! ナノ秒をREFERENCE_TIME（100ナノ秒単位）にする
		public static long toREFERENCE_TIME(long nano_time)
		{
			return nano_time / 100;
		}
	}
}
