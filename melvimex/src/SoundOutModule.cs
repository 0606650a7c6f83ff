/*
 * Abstract base for audio output back ends, which take settings, start and stop per source graph,
 * and receive packets through soundOut.
 */
using System;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Threading;

namespace melvimex
{
    public abstract class SoundOutModule
    {
        public abstract void setAudioSetting(AudioSetting setting);
        public abstract AudioSetting getAudioSetting();
        public abstract void soundOut(Object source_graph, AudioPacket packet);

        public abstract void start(Object source_graph);
        public abstract void stop(Object source_graph);

        /// <summary>
        /// The base constructor ignores the window handle.
        /// </summary>
        public unsafe SoundOutModule(HWND* hwnd)
        {
        }
    }
}
