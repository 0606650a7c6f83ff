// Stand-in for the sound output device, the concrete SoundOutModule behind
// Engine.soundStart/soundOut/soundStop. It keeps its AudioSetting, the graph it was started
// for and the last packet handed to it until a reset drops it; it plays nothing.
namespace melvimex
{
	public unsafe class SoundOutDevice : SoundOutModule
	{
		public AudioSetting audioSetting;
		public object playingGraph;
		public AudioPacket lastPacket;

		public SoundOutDevice(HWND* hwnd)
			: base(hwnd)
		{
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
			// A needReset packet drops what is queued, as a reset does on the real device.
			lastPacket = packet.needReset ? null : packet;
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
