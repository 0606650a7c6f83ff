// Stand-in for the sound output device, the concrete SoundOutModule behind
// Engine.soundStart/soundOut/soundStop. It keeps its window handle, its AudioSetting, the
// graph it was started for and the packets handed to it; it plays nothing.
using System.Collections.Generic;

namespace melvimex
{
	public unsafe class SoundOutDevice : SoundOutModule
	{
		public readonly HWND* hwnd;
		public AudioSetting audioSetting;
		public object playingGraph;
		public readonly List<AudioPacket> packets = new List<AudioPacket>();

		public SoundOutDevice(HWND* hwnd)
			: base(hwnd)
		{
			this.hwnd = hwnd;
		}

		public override void setAudioSetting(AudioSetting setting)
		{
			audioSetting = setting;
		}

		public override AudioSetting getAudioSetting()
		{
			return audioSetting;
		}

		public override void soundOut(object source_graph, AudioPacket packet)
		{
			lock (packets)
			{
				packets.Add(packet);
			}
		}

		public override void start(object source_graph)
		{
			playingGraph = source_graph;
		}

		public override void stop(object source_graph)
		{
			if (playingGraph == source_graph)
				playingGraph = null;
		}
	}
}
