/*
 * Wraps a DShowCapture object as a capture source element. Most device, format and recording calls
 * go straight to it, and its four events reach override methods that raise them again through the
 * base raise_ methods. The capture object exists only between SetUpInterfaceToDevices and
 * ShutDownInterfaceToDevices. The device-list getters and HasInterfaceToDevices create it on
 * demand, while the controller, file and color-format calls only assert that it exists. The draw
 * hooks do nothing and both readiness checks return true. Disposing, on either path, shuts the
 * device interface down before the base is disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace melvimex
{

    public sealed class SourceCaptor : CaptureSourceElement
    {
        /// <summary>
        /// Null until SetUpInterfaceToDevices runs, and null again after
        /// ShutDownInterfaceToDevices. Methods that may run before setup copy it into a local and
        /// test that local for null.
        /// </summary>
        private DShowCapture captor;
        /// <summary>
        /// Set by SetPluginResource; the cast throws InvalidCastException for any other resource
        /// type. Only the shader and mask getters read it, and they return null while it is unset.
        /// </summary>
        private SourceCaptorResource res;

        /// <summary>
        /// If filling Info throws, succeeded stays false and the base is disposed before the
        /// exception leaves the constructor.
        /// </summary>
        public SourceCaptor()
        {
            bool succeeded = false;
            try
            {
                Info.Name = "SourceCaptor";
                Info.Auth = "DravoNia inc.";
                Info.DetailInfo = "source captor";
                Info.CharCode = "DravoNia.SourceCaptor";
                Info.MajorVersion = 1;
                Info.MinorVersion = 0;
                Info.BuildVersion = 0;
                succeeded = true;
            }
            finally
            {
                if (!succeeded) {
                    base.Dispose(true);
                }
            }
        }

        private void _Dispose()
        {
            ShutDownInterfaceToDevices();
        }

        private void _Finalize()
        {
            _Dispose();
        }
        

        public override PluginResource CreatePluginResource() {
            return (new SourceCaptorResource());
        }

        public override void SetPluginResource(PluginResource res) {
            this.res = (SourceCaptorResource)res;
        }

        public override void OnDraw(TargetTexture output, DrawSchedule info) {
        }

        public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) {
        }


        public override void OnClearInstanceResource() {
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isReadyToDraw(DrawSchedule schd) {
            // Always ready, without looking at the capture object or the schedule.
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isResourceReady(DrawSchedule schd) {
            return true;
        }


        public override AudioPacket onRenderAudio(DrawSchedule info) {
            return null;
        }

        public override System.ValueType getMediaInfo() {
            // Read once into a local so the null test and the call use the same reference.
            DShowCapture captor = this.captor;
            if (captor != null) {
                // Stored in the base field, so once the capture object is gone the last value read
                // from it is still returned.
                this.mediaInfo = (System.ValueType)captor.GetGrabInfo();
            }
            return this.mediaInfo;
        }


        public override void SetUpInterfaceToDevices() {
            this.captor = new DShowCapture();
            // Each handler raises the event again through the base, so listeners of this element
            // receive the capture object's analysis, sample and resolution notifications.
            this.captor.OnAnalyzed += new CaptureSourceOnAnalyzed(this.OnAnalyzedGrabInfo);
            this.captor.OnRenderedVideoData += new CaptureSourceOnRenderedVideoData(this.OnRenderedSampleVideoData);
            this.captor.OnRenderedAudioData += new CaptureSourceOnRenderedAudioData(this.OnRenderedSampleAudioData);
            this.captor.OnResolutionChangedEvt += new CaptureSourceOnResolutionChanged(this.OnResolutionChanged); 
            // The instance resource counts as Created as soon as the object exists, before any
            // device has been chosen.
            this.InstanceResourceState = ResourceState.Created;
        }


        public override void ShutDownInterfaceToDevices() {
            if (captor != null) {
                // A new delegate with the same target and method compares equal, so each line
                // removes the handler that SetUpInterfaceToDevices added.
                captor.OnAnalyzed -= new CaptureSourceOnAnalyzed(this.OnAnalyzedGrabInfo);
                captor.OnRenderedVideoData -= new CaptureSourceOnRenderedVideoData(this.OnRenderedSampleVideoData);
                captor.OnRenderedAudioData -= new CaptureSourceOnRenderedAudioData(this.OnRenderedSampleAudioData);
                captor.OnResolutionChangedEvt -= new CaptureSourceOnResolutionChanged(this.OnResolutionChanged);
                captor.Dispose();
            }
            // Cleared on every call, even when it was already null, so the lazy getters build a
            // new capture object next time and the state returns to None.
            captor = null;
            this.InstanceResourceState = ResourceState.None;
        }

        public override System.Collections.Generic.SortedList<string, string> GetConnectedVideoDevicesNameList() {
            // Creates the capture object on first use, so the device list can be asked for before
            // any explicit setup.
            if (captor == null) {
                SetUpInterfaceToDevices();
            }
            return captor.ConnectedVideoDevicesNameList;
        }

        public override System.Collections.Generic.SortedList<string, string> GetConnectedAudioDevicesNameList() {
            if (captor == null) {
                SetUpInterfaceToDevices();
            }
            return captor.ConnectedAudioDevicesNameList;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool ChooseDevice(string video_device, string audio_device) {
            DShowCapture captor = this.captor;
            if (captor != null) {
                // With no capture object this returns false, instead of creating one as the list
                // getters do.
                return captor.ChooseDevice(video_device, audio_device);
            }
            return false;
        }

        public override void TransferDeviceCommand(CaptureDeviceMode cmd) {
            // Only an assert guards this and the forwarders below it. SetUpInterfaceToDevices must
            // already have run, directly or through a list getter or HasInterfaceToDevices, or the
            // call dereferences null.
            Debug.DebugAssert(captor != null);
            captor.TransferDeviceCommand(cmd);
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public override bool HasInterfaceToDevices() {
            // Same lazy setup as the list getters, so asking whether the interface exists also
            // creates it.
            if (captor == null) {
                SetUpInterfaceToDevices();
            }
            return captor.HasInterfaceToDevices();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool HasDeviceController() {
            Debug.DebugAssert(captor != null);
            return captor.HasDeviceController();
        }

        public override void WriteDeviceToFile(string file_path) {
            Debug.DebugAssert(captor != null);
            captor.WriteDeviceToFile(file_path);
        }

        public override void WriteFileToDevice(string file_path) {
            Debug.DebugAssert(captor != null);
            captor.WriteFileToDevice(file_path);
        }

        public override void CancelWriting() {
            Debug.DebugAssert(captor != null);
            captor.CancelWriting();
        }

        public override CaptureDeviceMode GetCaptureDeviceMode() {
            Debug.DebugAssert(captor != null);
            return captor.GetCaptureDeviceMode();
        }

        public override void OnAnalyzedGrabInfo([MarshalAs(UnmanagedType.U1)] bool isVideo, [MarshalAs(UnmanagedType.U1)] bool isAudio) {
            this.raise_OnAnalyzed(isVideo, isAudio);
        }

        public override ColorFmt GetColorFmt() {
            Debug.DebugAssert(captor != null);
            return captor.GetColorFmt();
        }

        public override void SetOutputTexture(Texture texture) {
            // This and the audio forwarders below have no check on captor at all, so they also
            // need the interface set up first.
            captor.SetOutputTexture(texture);
        }

        public override void OnRenderedSampleVideoData() {
            this.raise_OnRenderedVideoData();
        }

        public unsafe override void GetAudioSetting(AudioSetting* setting) {
            captor.GetAudioSetting(setting);
        }

        public override void SetOutputAudioPacket(AudioPacket packet) {
            captor.SetOutputAudioPacket(packet);
        }

        public override void OnRenderedSampleAudioData() {
            this.raise_OnRenderedAudioData();
        }


        public override PixelShader GetYUY2ToRGBPixelShader() {
            // Null until a plugin resource has been set.
            SourceCaptorResource res = this.res;
            PixelShader result;
            if (res != null) {
                result = res.YUY2ToRGBPixelShader;
            }
            else {
                result = null;
            }
            return result;
        }

        public override StaticTexture GetMaskTexture() {
            SourceCaptorResource res = this.res;
            StaticTexture result;
            if (res != null) {
                result = res.MaskTexture;
            }
            else {
                result = null;
            }
            return result;
        }

        public override CaptureOutputFormat GetOutputFormat() {
            DShowCapture captor = this.captor;
            if (captor != null) {
                return captor.GetOutputFormat();
            }
            // With no capture object the struct's default value is returned.
            return default(CaptureOutputFormat);
        }

        public override CapturePreviewVideoRenderFormat GetPreviewVideoRenderFormat() {
            DShowCapture captor = this.captor;
            if (captor != null) {
                return captor.GetPreviewVideoRenderFormat();
            }
            return default(CapturePreviewVideoRenderFormat);
        }

        public override void OnResolutionChanged(int width, int height) {
            this.raise_OnResolutionChangedEvt(width, height);
        }

        /// <summary>
        /// Both branches run ShutDownInterfaceToDevices, through _Finalize or _Dispose. The finally
        /// blocks dispose the base even if shutdown throws.
        /// </summary>
        protected sealed override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try {
                    _Finalize();
                }
                finally {
                    base.Dispose(true);
                }
            }
            else
            {
                try {
                    _Dispose();
                }
                finally {
                    base.Dispose(false);
                }
            }
        }

    }
}
