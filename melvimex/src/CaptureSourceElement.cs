using System;
using System.Collections.Generic;

namespace melvimex {
    /// <summary>
    /// A source fed by a capture device (camera, IEEE1394 deck). Besides the device control it
    /// reports, through its events, when the device has been analysed, when a video frame or an
    /// audio packet has been written to the outputs it was given, and when the resolution changes.
    /// </summary>
    public abstract unsafe class CaptureSourceElement : SourceElement {
        public event CaptureSourceOnAnalyzed OnAnalyzed;
        public event CaptureSourceOnRenderedVideoData OnRenderedVideoData;
        public event CaptureSourceOnRenderedAudioData OnRenderedAudioData;
        public event CaptureSourceOnResolutionChanged OnResolutionChangedEvt;

        /// <summary>
        /// The device's media information as getMediaInfo last read it.
        /// </summary>
        protected ValueType mediaInfo;

        public CaptureSourceElement()
            : base() {
        }

        // device interface
        public virtual void SetUpInterfaceToDevices() { }
        public abstract void ShutDownInterfaceToDevices();
        public abstract bool HasInterfaceToDevices();
        public abstract bool HasDeviceController();
        public abstract SortedList<string, string> GetConnectedVideoDevicesNameList();
        public abstract SortedList<string, string> GetConnectedAudioDevicesNameList();
        public abstract bool ChooseDevice(string video_device, string audio_device);

        // transport and tape
        public abstract void TransferDeviceCommand(CaptureDeviceMode cmd);
        public abstract CaptureDeviceMode GetCaptureDeviceMode();
        public abstract void WriteDeviceToFile(string file_path);
        public abstract void WriteFileToDevice(string file_path);
        public abstract void CancelWriting();

        // media
        public abstract ValueType getMediaInfo();
        public abstract ColorFmt GetColorFmt();
        public abstract CaptureOutputFormat GetOutputFormat();
        public abstract CapturePreviewVideoRenderFormat GetPreviewVideoRenderFormat();
        public abstract PixelShader GetYUY2ToRGBPixelShader();
        public abstract StaticTexture GetMaskTexture();
        public abstract void GetAudioSetting(AudioSetting* setting);

        // outputs the device writes to
        public abstract void SetOutputTexture(Texture texture);
        public abstract void SetOutputAudioPacket(AudioPacket packet);

        /// <summary>
        /// What the last analysis found (raise_OnAnalyzed), unless a subclass knows better.
        /// </summary>
        public virtual bool HasVideo { get { return hasVisual; } }
        public virtual bool HasAudio { get { return hasAudio; } }
        public virtual bool IsInterlaced { get { return false; } }
        /// <summary>
        /// Square pixels unless a subclass knows better.
        /// </summary>
        public virtual int AspectRatioX { get { return Width; } }
        public virtual int AspectRatioY { get { return Height; } }

        // device callbacks
        public abstract void OnAnalyzedGrabInfo(bool isVideo, bool isAudio);
        public abstract void OnResolutionChanged(int width, int height);
        public virtual void OnRenderedSampleVideoData() { raise_OnRenderedVideoData(); }
        public virtual void OnRenderedSampleAudioData() { raise_OnRenderedAudioData(); }

        /// <summary>
        /// Records what the device carries, then tells the listeners.
        /// </summary>
        protected void raise_OnAnalyzed(bool is_video, bool is_audio) {
            hasVisual = is_video;
            hasAudio = is_audio;
            CaptureSourceOnAnalyzed handler = OnAnalyzed;
            if (handler != null) {
                handler(is_video, is_audio);
            }
        }
        protected void raise_OnRenderedVideoData() {
            CaptureSourceOnRenderedVideoData handler = OnRenderedVideoData;
            if (handler != null) {
                handler();
            }
        }
        protected void raise_OnRenderedAudioData() {
            CaptureSourceOnRenderedAudioData handler = OnRenderedAudioData;
            if (handler != null) {
                handler();
            }
        }
        /// <summary>
        /// Takes the new size before the listeners read it.
        /// </summary>
        protected void raise_OnResolutionChangedEvt(int width, int height) {
            Width = width;
            Height = height;
            CaptureSourceOnResolutionChanged handler = OnResolutionChangedEvt;
            if (handler != null) {
                handler(width, height);
            }
        }

        /// <summary>
        /// The copy is built by the factory that built this source, so it shares the plugin
        /// resource, and gets copies of the parameters. The device is not opened for it.
        /// </summary>
        public override object deepCopy() {
            CaptureSourceElement copy = (CaptureSourceElement)this.Factory.CreateInstance();
            copy.ParamList = this.paramDeepCopy();
            return copy;
        }

        public override void save(ProjectWriter writer) {
            writer.beginNode("CaptureSource");
            writer.writeAttribute("CharCode", this.Info.CharCode);
            this.writeParamList(writer);
            this.writeOptionalData(writer);
            writer.endNode();
        }
    }
}
