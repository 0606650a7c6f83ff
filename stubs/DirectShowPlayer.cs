// Stand-in for the DirectShow playback of the C++/CLI DShowCLR wrapper that DirectShowDecoder
// uses: a filter graph over a media file, whose sample grabbers fill the decoder's textures and
// audio packets, and whose DXVA renderer blits into a target. It keeps what it is handed (the
// file path, the media information of an earlier open, the start time, the audio output format,
// the textures to fill, the schedule, the DXVA target and time) and answers from that. It decodes
// and plays nothing: a file opened without earlier media information has no streams, and no frame
// or packet is ever delivered.
using System;
using melvimex;

namespace DShowCLR
{
	/// <summary>
	/// What an open learnt about the file; handed to the next open of the same file.
	/// </summary>
	public struct DShowMediaInfo
	{
		public int width;
		public int height;
		public ColorFmt format;
		public bool isInterlaced;
		public long oneFrameTime;
		public long duration;
		public bool hasVideo;
		public bool hasAudio;
	}

	/// <summary>
	/// DirectShow の再生グラフ
	/// </summary>
	public class DShowPlayer : IDisposable
	{
		readonly DShowMediaInfo info;
		public readonly string filePath;
		public readonly AudioSetting audioSetting;

		public int Width;
		public int Height;
		public ColorFmt mediaFormat;
		public bool isInterlaced;
		public long OneFrameTime;
		public long Duration;

		// No DXVA decoder is connected here, and nothing is ever being decoded.
		public bool isDXVAMode;
		public bool isVideoBusy;
		public bool isAudioBusy;

		// the textures the video grabber fills
		public DynamicTexture outputTexture;
		public PlanerYUVTextureSetYV outputYV;
		public PlanerYUVTextureSetNV outputNV;

		// the last schedule
		public bool isSeeked;
		public bool isPlaying;
		public long scheduledTime;

		// the last DXVA blit
		public object dxvaTarget;
		public long dxvaTime;

		public bool isDisposed;

		public DShowPlayer(string file_path, ValueType media_info, long start_time, AudioSetting audio_setting)
		{
			filePath = file_path;
			if (media_info is DShowMediaInfo)
			{
				info = (DShowMediaInfo)media_info;
			}
			Width = info.width;
			Height = info.height;
			mediaFormat = info.format;
			isInterlaced = info.isInterlaced;
			OneFrameTime = info.oneFrameTime;
			Duration = info.duration;
			scheduledTime = start_time;
			audioSetting = audio_setting;
		}

		public ValueType mediaInfo
		{
			get { return info; }
		}

		public bool hasVideo()
		{
			return info.hasVideo;
		}

		public bool hasAudio()
		{
			return info.hasAudio;
		}

		// The planar sets are used for NV12 and YV12/I420, the single texture for other formats.
		public void setOutputTextures(DynamicTexture texture, PlanerYUVTextureSetYV yv, PlanerYUVTextureSetNV nv)
		{
			outputTexture = texture;
			outputYV = yv;
			outputNV = nv;
		}

		public void schedule(bool is_seeked, bool is_play, long render_time)
		{
			isSeeked = is_seeked;
			isPlaying = is_play;
			scheduledTime = render_time;
		}

		// reference_time is in 100 ns units. Only a player in DXVA mode can blit.
		public bool bltDXVAOutput(object target, long reference_time)
		{
			dxvaTarget = target;
			dxvaTime = reference_time;
			return isDXVAMode && target != null;
		}

		// The audio grabber has delivered no packet.
		public AudioPacket getAudioPacket()
		{
			return null;
		}

		public void Dispose()
		{
			outputTexture = null;
			outputYV = null;
			outputNV = null;
			dxvaTarget = null;
			isDisposed = true;
		}
	}

	/// <summary>
	/// DXVA の出力時刻の補助 (only named as a field type by DirectShowDecoder; nothing calls it)
	/// </summary>
	public class DXVAScheduleHelper
	{
	}
}
