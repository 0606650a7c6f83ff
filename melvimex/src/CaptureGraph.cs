/*
 * Wraps a capture source so that device capture can run as an element: the source's analysis,
 * resolution, frame and audio events drive the building, use and freeing of the video and audio
 * outputs. CaptureGraph forwards device control and format queries to its source. It builds a
 * texture, vertex, RGB target and audio packet under one lock object, draws each captured frame
 * into the RGB target and hands audio packets to the sound engine. SetUpInterfaceToDevices must
 * run before device use and ShutDownInterfaceToDevices after it, because they bracket COM
 * initialization. CutList keeps in/out times in one flat list, and TransformParam groups four
 * animated transform parameters.
 */
using System;
using System.Collections.Generic;
  
namespace melvimex {
    public sealed unsafe class CaptureGraph : CaptureSourceElement {
        /// <summary>
        /// onStartRendering is raised after outputs are built successfully, onStopRendering when
        /// outputs are freed from the Created state, onRendered after each frame is drawn, and
        /// onRenderingError when building throws.
        /// </summary>
        public event CaptureGraphStartRenderingHandler onStartRendering;
        public event CaptureGraphStopRenderingHandler onStopRendering;
        public event CaptureGraphRenderedHandler onRendered;
        public event CaptureGraphErrorHandler onRenderingError;

        /// <summary>
        /// Both titles are read from the message table once, when the type is initialized; the
        /// first becomes Info.Name and the second labels the device parameter.
        /// </summary>
        public static string CaptureGraphTextTitle = MessageTable.get(@"textSourceTitle");
        public static string DeviceSelectTextTitle = MessageTable.get(@"textSoundRecording");
        
        public static CaptureGraph createCaptureGraph() { return Engine.CreateCaptureGraph(); }
        
        public CaptureSourceElement Source { get { return source; } }
        /// <summary>
        /// Create CaptureGraph and initialize variables 
        /// </summary>
        /// <param name="source"></param>
        public CaptureGraph(CaptureSourceElement source) {
            // COM
            isCoInitializeing = false;
            // BaseElement
            Info.Name = CaptureGraphTextTitle;
            Info.Auth = @"DravoNia";
            Info.DetailInfo = @"capture graph";
            Info.CharCode = @"DravoNia.CaptureGraph";
            Info.MajorVersion = 1;
            Info.MinorVersion = 0;
            Info.BuildVersion = 0;
            // child
            this.source = source;
            // The source must be non-null here because its events are subscribed at once; Dispose
            // removes these same four handlers.
            this.source.OnAnalyzed += new CaptureSourceOnAnalyzed(OnAnalyzedGrabInfo);
            this.source.OnRenderedVideoData += new CaptureSourceOnRenderedVideoData(OnRenderedSampleVideoData);
            this.source.OnRenderedAudioData += new CaptureSourceOnRenderedAudioData(OnRenderedSampleAudioData);
            this.source.OnResolutionChangedEvt += new CaptureSourceOnResolutionChanged(OnResolutionChanged);
            // parameter
            devicelist = new SortedList<string, string>();
            // The combo box is given the devicelist instance itself, so SetUpInterfaceToDevices
            // refills that list in place instead of assigning a new one.
            ParamList.Add(deviceparam = new ParamComboBox(DeviceSelectTextTitle, @"DEVICES", @"", devicelist));
            // state
            isconnected = false;
            trackStatus = false;
            // One lock object guards the four output fields, so building, clearing, drawing and
            // audio output never overlap; Monitor locks are reentrant, which lets locked callers
            // call into other locked methods.
            AllocateComObjectSyncronize = new object();
        }

        /// <summary>
        /// The flag makes these calls idempotent, so each Module1.CoInitialize is paired with at
        /// most one Module1.CoUninitialize.
        /// </summary>
        private void CoInitialize() {
            if (isCoInitializeing == false) {
                // COMの初期化
                Module1.CoInitialize();
                isCoInitializeing = true;
            }
        }
        private void CoUninitialize() {
            if (isCoInitializeing == true) {
                // COMの終了
                Module1.CoUninitialize();
                isCoInitializeing = false;
            }
        }

        public sealed override void ClearInstanceResource() {
            // The state is captured before it is reset, so onStopRendering fires only on a
            // Created-to-None transition; the cleanup inside the catch of OnCreateInstanceResource
            // finds the state at Creating and raises nothing.
            bool wasRendering = InstanceResourceState == ResourceState.Created;
            lock (AllocateComObjectSyncronize) {
                if (OutputTexture != null) {
                    OutputTexture.Dispose();
                    OutputTexture = null;
                }
                if (OutputVertex != null) {
                    OutputVertex.Dispose();
                    OutputVertex = null;
                }
                if (OutputVideo != null) {
                    // OutputVideo is typed as IRenderTarget, so it is disposed only when the
                    // object also implements IDisposable.
                    IDisposable video = OutputVideo as IDisposable;
                    if (video != null) {
                        video.Dispose();
                    }
                    OutputVideo = null;
                }
                if (OutputAudioPacket != null) {
                    OutputAudioPacket.Dispose();
                    OutputAudioPacket = null;
                }
            }
            // The sound engine is told to stop even when no audio output was started.
            Engine.soundStop(this);
            InstanceResourceState = ResourceState.None;
            if (wasRendering) {
                CaptureGraphStopRenderingHandler handler = onStopRendering;
                if (handler != null) {
                    handler(this);
                }
            }
        }

        /// <summary>
        /// Builds the outputs for the format the source reports: the texture the device writes
        /// frames into, the RGB frame they are converted to, and the audio packet; then starts the
        /// sound output. Called (under the lock) when the source has been analysed or its
        /// resolution changed, so outputs already built are freed first. A failure frees them again
        /// and raises onRenderingError.
        /// </summary>
        public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) {
            lock (AllocateComObjectSyncronize) {
                // Freeing first makes rebuilding on a resolution change possible; if the previous
                // outputs were Created, onStopRendering fires here before the new
                // onStartRendering.
                ClearInstanceResource();
                InstanceResourceState = ResourceState.Creating;
                try {
                    // With no video or a zero dimension no video outputs exist, and
                    // OnRenderedSampleVideoData then returns early because OutputTexture stays
                    // null.
                    if (HasVideo && Width > 0 && Height > 0) {
                        // YUY2 without YUY2 textures arrives packed, two pixels to one ARGB texel,
                        // and is converted by the source's shader and mask.
                        bool dropYUY2 = (GetColorFmt() == ColorFmt.YUY2 && DrawingCaps.canUseYUY2Texture() == false);
                        // Example: a 720x480 YUY2 source without YUY2 texture support gets a
                        // 360x480 input texture, while OutputVideo below stays 720x480.
                        int textureWidth = dropYUY2 ? Width / 2 : Width;
                        OutputTexture = new DynamicTexture(textureWidth, Height);
                        OutputVertex = Drawing.CreateRectVertex(dropYUY2 ? 2 : 1, Width, Height, true);
                        // The RGB target always has the full source size in A8R8G8B8, whatever the
                        // input texture layout.
                        OutputVideo = new TargetTexture(Width, Height, Width, Height, ColorFmt.A8R8G8B8);
                        source.SetOutputTexture(OutputTexture);
                    }
                    if (HasAudio) {
                        AudioSetting format;
                        // The format is read from the source through a pointer to this local; it
                        // is kept in outputAudioSetting, which the two callers in this class pass
                        // back in.
                        GetAudioSetting(&format);
                        outputAudioSetting = format;
                        OutputAudioPacket = new AudioPacket();
                        OutputAudioPacket.numChannels = format.numChannels;
                        OutputAudioPacket.samplesPerSec = format.samplesPerSec;
                        source.SetOutputAudioPacket(OutputAudioPacket);
                        Engine.soundStart(this);
                    }
                    // Created is set only after both the video and the audio branch have
                    // succeeded.
                    InstanceResourceState = ResourceState.Created;
                } catch (Exception e) {
                    Debug.Print(@"CaptureGraph::OnCreateInstanceResource " + e.ToString());
                    ClearInstanceResource();
                    CaptureGraphErrorHandler handler = onRenderingError;
                    if (handler != null) {
                        handler(this);
                    }
                    // Returning here skips onStartRendering, so a failed build raises only
                    // onRenderingError.
                    return;
                }
            }
            // The start event is raised after this method's own lock is released, but
            // OnAnalyzedGrabInfo and OnResolutionChanged still hold the lock while it runs.
            CaptureGraphStartRenderingHandler start = onStartRendering;
            if (start != null) {
                start(this);
            }
        }

        public sealed override void OnClearInstanceResource() {
            ClearInstanceResource();
        }

        /// <summary>
        /// The source has written a frame into OutputTexture: it is converted into the RGB frame,
        /// then onRendered is raised.
        /// </summary>
        public sealed override void OnRenderedSampleVideoData() {
            lock (AllocateComObjectSyncronize) {
                // OutputTexture is null before the first analysis, after clearing, or when the
                // source has no video, so frames arriving then are dropped and onRendered is not
                // raised.
                if (OutputTexture == null) {
                    return;
                }
                DrawArg arg = new DrawArg();
                arg.RenderingTarget = OutputVideo;
                arg.Vertex = OutputVertex;
                arg.Texture0 = OutputTexture;
                // This flag is set in OnAnalyzedGrabInfo from the same YUY2 test used to size the
                // texture.
                if (isUseDropYUY2AtARGB) {
                    // SD takes BT.601 and HD BT.709, as the file decoders do.
                    arg.PixelShaderConstant = (Height < 720) ? Engine.psYUY2toRGBConstantsBT601 : Engine.psYUY2toRGBConstantsBT709;
                    arg.Texture1 = GetMaskTexture();
                    arg.PixelShader = GetYUY2ToRGBPixelShader();
                }
                Drawing.Draw(arg);
            }
            // onRendered is raised outside the lock, after the frame has been drawn into
            // OutputVideo.
            CaptureGraphRenderedHandler handler = onRendered;
            if (handler != null) {
                handler(this);
            }
        }

        /// <summary>
        /// The source has filled OutputAudioPacket: it goes to the sound output.
        /// </summary>
        public sealed override void OnRenderedSampleAudioData() {
            lock (AllocateComObjectSyncronize) {
                if (OutputAudioPacket != null) {
                    // Audio is sent only while the packet exists, that is, between a successful
                    // build and the next clear.
                    Engine.soundOut(this, OutputAudioPacket);
                }
            }
        }

        /// <summary>
        /// A new graph on a copy of the source, with this graph's parameter values.
        /// </summary>
        public sealed override object deepCopy() {
            // The new graph's constructor subscribes to the copied source's events, so the copy is
            // independent; it starts unconnected, with no outputs built.
            CaptureGraph copy = new CaptureGraph((CaptureSourceElement)source.deepCopy());
            copy.setParameter(this.paramDeepCopy());
            return copy;
        }

        public sealed override void save(ProjectWriter writer) {
            // The source writes its own node inside the CaptureGraph node, after the parameter
            // list.
            writer.beginNode(@"CaptureGraph");
            writer.writeAttribute(@"CharCode", Info.CharCode);
            writeParamList(writer);
            source.save(writer);
            writer.endNode();
        }
        
        /// <summary>
        /// Nothing is drawn here: frames reach OutputVideo through OnRenderedSampleVideoData when
        /// the source raises its event.
        /// </summary>
        public sealed override void OnDraw(TargetTexture output, DrawSchedule info) { /* すでにタイムテーブル内のキャプチャは */ /* 出力されている */ }
        public sealed override void Draw(CycleTarget output, DrawSchedule info) { /* すでにタイムテーブル内のキャプチャは */ /* 出力されている */ }
        /// <summary>
        /// Captured audio goes to Engine.soundOut as it arrives, so the render calls return no
        /// packet.
        /// </summary>
        public sealed override AudioPacket onRenderAudio(DrawSchedule info) {
            return null;
        }
        public sealed override AudioPacket renderAudio(DrawSchedule info) {
            return null;
        }

        /// <summary>
        /// Every format property reads the source's current values, so OnCreateInstanceResource
        /// sizes the outputs from the latest analysis.
        /// </summary>
        public override int Width { get { return source.Width; } }
        public override int Height { get { return source.Height; } }
        public override long OneFrameTime { get { return source.OneFrameTime; } }
        public override double FrameRate { get { return source.FrameRate; } }
        public override bool HasVideo { get { return source.HasVideo; } }
        public override bool HasAudio { get { return source.HasAudio; } }
        public override bool IsInterlaced { get { return source.IsInterlaced; } }
        public override int AspectRatioX { get { return source.AspectRatioX; } }
        public override int AspectRatioY { get { return source.AspectRatioY; } }
        public sealed override ValueType getMediaInfo() { return source.getMediaInfo(); }

        /// <summary>
        /// COM is initialized before the source opens its interface; the audio devices become the
        /// choices of the device parameter.
        /// </summary>
        public sealed override void SetUpInterfaceToDevices() {
            // COM is initialized before the source opens its device interface, and the flag keeps
            // repeated set-up from initializing it twice.
            CoInitialize();
            source.SetUpInterfaceToDevices();
            devicelist.Clear();
            // A null list from the source leaves the device choices empty.
            SortedList<string, string> audio_devices = source.GetConnectedAudioDevicesNameList();
            if (audio_devices != null) {
                foreach (KeyValuePair<string, string> device in audio_devices) {
                    devicelist.Add(device.Key, device.Value);
                }
            }
            // From here on, HasDeviceController asks the source instead of answering false.
            isconnected = true;
        }
        public sealed override void ShutDownInterfaceToDevices() {
            // The source is shut down, the outputs are freed and only then is COM uninitialized,
            // so no COM object is released after CoUninitialize.
            source.ShutDownInterfaceToDevices();
            devicelist.Clear();
            isconnected = false;
            trackStatus = false;
            ClearInstanceResource();
            CoUninitialize();
        }
        /// <summary>
        /// デバイスと接続試行中かどうか
        /// </summary>
        public bool InterfaceToDevicesIsConnecting{ get { return isconnected; } }
        /// <summary>
        /// 利用可能なビデオデバイス一覧を取得する
        /// </summary>
        /// <returns></returns>
        public sealed override SortedList<string, string> GetConnectedVideoDevicesNameList() { if (source != null) { return source.GetConnectedVideoDevicesNameList(); } return null; }
        /// <summary>
        /// 利用可能なオーディオデバイス一覧を取得する
        /// </summary>
        /// <returns></returns>
        public sealed override SortedList<string, string> GetConnectedAudioDevicesNameList() { if (source != null) { return source.GetConnectedAudioDevicesNameList(); } return null; }
        /// <summary>
        /// 利用されるデバイスを設定する
        /// </summary>
        /// <param name="video_device"></param>
        /// <param name="audio_device"></param>
        /// <returns></returns>
        public sealed override bool ChooseDevice(string video_device, string audio_device) {
            // Each device choice resets trackStatus; with no source the choice fails and returns
            // false.
            trackStatus = false;
            if (source != null) { return source.ChooseDevice(video_device, audio_device); }
            return false;
        }
        /// <summary>
        /// デバイスへ操作を送る
        /// </summary>
        /// <param name="cmd"></param>
        public sealed override void TransferDeviceCommand(CaptureDeviceMode cmd) {
            // Any device command clears the flag that WriteDeviceToFile sets.
            isExecuteFileLoading = false;
            source.TransferDeviceCommand(cmd);
        }
        /// <summary>
        /// デバイス（IEEE1394）とパソコン間のインターフェースを取得できるかどうか
        /// </summary>
        /// <returns></returns>
        public sealed override bool HasInterfaceToDevices() { return source.HasInterfaceToDevices(); }

        /// <summary>
        /// Before SetUpInterfaceToDevices, or after shutdown, this returns false without asking the
        /// source.
        /// </summary>
        public sealed override bool HasDeviceController() { return isconnected ? source.HasDeviceController() : false; }

        /// <summary>
        /// デバイスを指定する
        /// </summary>
        /// <param name="video_device"></param>
        /// <returns></returns>
        public bool OnChooseDevice(string video_device) { return ChooseDevice(video_device, deviceparam.ValueNotAnimated); }
        
        // [ PUBLIC ] : NOT ANIMATED FUNCTIONS
        public sealed override void WriteDeviceToFile(string file_path) {
            // trackStatus is reset and the file-loading flag set before the source starts writing.
            trackStatus = false;
            isExecuteFileLoading = true;
            source.WriteDeviceToFile(file_path);
        }
        public sealed override void WriteFileToDevice(string file_path) { source.WriteFileToDevice(file_path); }
        public sealed override void CancelWriting() {
            trackStatus = false;
            source.CancelWriting();
        }
        public sealed override CaptureDeviceMode GetCaptureDeviceMode() { return source.GetCaptureDeviceMode(); }

        /// <summary>
        /// デバイスの解析情報を取得しきった
        /// </summary>
        /// <param name="isVideo"></param>
        /// <param name="isAudio"></param>
        public sealed override void OnAnalyzedGrabInfo(bool isVideo, bool isAudio) {
            // The media info is refreshed before the outputs are rebuilt, and listeners hear of
            // the analysis only after the outputs and the YUY2 flag are ready.
            lock (AllocateComObjectSyncronize) {
                mediaInfo = source.getMediaInfo();
                Debug.DebugAssert(mediaInfo != null);
                // The call re-enters the same lock, which Monitor allows for the owning thread.
                OnCreateInstanceResource(null, outputAudioSetting);
                isUseDropYUY2AtARGB = (GetColorFmt() == ColorFmt.YUY2 && DrawingCaps.canUseYUY2Texture() == false);
                raise_OnAnalyzed(isVideo, isAudio);
            }
        }
        /// <summary>
        /// デバイス解析のピクセルフォーマットを取得
        /// </summary>
        /// <returns></returns>
        public sealed override ColorFmt GetColorFmt() { return source.GetColorFmt(); }
        /// <summary>
        /// 映像データの取得先
        /// </summary>
        /// <param name="texture"></param>
        public sealed override void SetOutputTexture(Texture texture) { source.SetOutputTexture(texture); }
        /// <summary>
        /// 音声データの取得時の設定を取得
        /// </summary>
        /// <param name="setting"></param>
        public sealed override void GetAudioSetting(AudioSetting *setting) { source.GetAudioSetting(setting); }
        /// <summary>
        /// 音声データの取得先
        /// </summary>
        /// <param name="packet"></param>
        public sealed override void SetOutputAudioPacket(AudioPacket packet) { source.SetOutputAudioPacket(packet); }
        /// <summary>
        /// YUY2→ARGBシェーダ
        /// </summary>
        /// <returns></returns>
        public sealed override PixelShader GetYUY2ToRGBPixelShader() { if (source != null) { return source.GetYUY2ToRGBPixelShader(); } return null; }
        /// <summary>
        /// マスクのテクスチャー
        /// </summary>
        /// <returns></returns>
        public sealed override StaticTexture GetMaskTexture() { if (source != null) { return source.GetMaskTexture(); } return null; }
        /// <summary>
        /// 出力ピクセルフォーマットを取得
        /// </summary>
        /// <returns></returns>
        public sealed override CaptureOutputFormat GetOutputFormat() { if (source != null) { return source.GetOutputFormat(); } return CaptureOutputFormat.unknown; }
        public sealed override CapturePreviewVideoRenderFormat GetPreviewVideoRenderFormat() { if (source != null) { return source.GetPreviewVideoRenderFormat(); } return CapturePreviewVideoRenderFormat.unknown; }

        /// <summary>
        /// 解像度が変わったイベント
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public sealed override void OnResolutionChanged(int width, int height) {
            lock (AllocateComObjectSyncronize) {
                // The outputs are rebuilt at the new size under the lock, so no frame is drawn
                // while the old and new outputs are swapped.
                mediaInfo = source.getMediaInfo();
                Debug.Print(@"CaptureGraph::OnResolutionChanged = " + Width.ToString() + @", " + Height.ToString());
                OnCreateInstanceResource(null, outputAudioSetting);
            }
        }
        /// <summary>
        /// 再生をスタートさせる
        /// </summary>
        public void Play() { TransferDeviceCommand(CaptureDeviceMode.Play); }
        /// <summary>
        /// 停止させて巻き戻す
        /// </summary>
        public void Stop() { TransferDeviceCommand(CaptureDeviceMode.Stop); }
        public void Pause() { TransferDeviceCommand(CaptureDeviceMode.Pause); }
        public void FastForward() { TransferDeviceCommand(CaptureDeviceMode.FastForward); }
        public void FastRewind() { TransferDeviceCommand(CaptureDeviceMode.FastRewind); }
        public void PlayFastestForward() { TransferDeviceCommand(CaptureDeviceMode.PlayFastestForward); }
        public void PlaySlowestForward() { TransferDeviceCommand(CaptureDeviceMode.PlaySlowestForward); }
        /// <summary>
        /// The rewind helpers send the PlayFastestReverse and PlaySlowestReverse modes.
        /// </summary>
        public void PlayFastestRewind() { TransferDeviceCommand(CaptureDeviceMode.PlayFastestReverse); }
        public void PlaySlowestRewind() { TransferDeviceCommand(CaptureDeviceMode.PlaySlowestReverse); }

        /// <summary>
        /// True only between SetUpInterfaceToDevices and ShutDownInterfaceToDevices.
        /// </summary>
        private bool isconnected;
        private bool trackStatus;
        private CaptureSourceElement source;
        /// <summary>
        /// The same instance that backs deviceparam; it holds the audio device names from the last
        /// set-up.
        /// </summary>
        private SortedList<string, string>  devicelist;
        private ParamComboBox deviceparam;
        /// <summary>
        /// The audio format found at the last build; the analysis and resolution handlers pass it
        /// back to OnCreateInstanceResource.
        /// </summary>
        private AudioSetting outputAudioSetting;
        private double oldscheduletime;
        private double olditemtime; // 切り替わり検出用
        /// <summary>
        /// The four output fields are created, used and nulled only under
        /// AllocateComObjectSyncronize.
        /// </summary>
        private Vertex OutputVertex;
        private Texture OutputTexture;
        private IRenderTarget OutputVideo;
        private AudioPacket OutputAudioPacket;
        private bool isExecuteFileLoading;
        /// <summary>
        /// True when YUY2 input is packed into an ARGB texture and must be converted by the
        /// source's shader and mask.
        /// </summary>
        private bool isUseDropYUY2AtARGB;
        /// <summary>
        /// Tracks whether Module1.CoInitialize has run without a matching CoUninitialize.
        /// </summary>
        private bool isCoInitializeing;

        private object AllocateComObjectSyncronize;

        protected sealed override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    if (AllocateComObjectSyncronize != null) {
                        // Handlers are removed under the lock, so no frame or audio callback can
                        // run between unsubscribing and freeing the outputs.
                        lock (AllocateComObjectSyncronize) {
                            if (source != null) {
                                // A newly made delegate removes the earlier one because delegates
                                // compare equal by target and method.
                                source.OnAnalyzed -= new CaptureSourceOnAnalyzed(OnAnalyzedGrabInfo);
                                source.OnRenderedVideoData -= new CaptureSourceOnRenderedVideoData(OnRenderedSampleVideoData);
                                source.OnRenderedAudioData -= new CaptureSourceOnRenderedAudioData(OnRenderedSampleAudioData);
                                source.OnResolutionChangedEvt -= new CaptureSourceOnResolutionChanged(OnResolutionChanged);
                                source = null;
                            }
                            ClearInstanceResource();
                        }
                    }
                } else {
                    // On the finalizer path only the lock reference is dropped; no managed object
                    // is touched.
                    AllocateComObjectSyncronize = null;
                }
            } finally {
                // The base class is disposed even if the cleanup above throws.
                base.Dispose(disposing);
            }
        }
    }
    
    /// <summary>
    /// Holds sorted times where even indexes start a played span and odd indexes end it; for
    /// example, [10, 20, 30, 40] plays 10 to 20 and 30 to 40.
    /// </summary>
    public class CutList : IDeepCopyable {
        public CutList() {
            privateCutList.Clear();
        }
        public virtual object deepCopy() {
            CutList list = new CutList();
            foreach (long t in privateCutList) {
                // The times are copied one by one, so the copy does not share the list.
                list.privateCutList.Add(t);
            }
            return list;
        }

        public void clear() {
            privateCutList.Clear();
        }
        /// <summary>
        /// Counts single times, not pairs: [10, 20, 30, 40] gives 4.
        /// </summary>
        public int countPoint { get { return privateCutList.Count; } }
        public void moveInPoint(int index, long time) {
        }
        public void moveOutPoint(int index, long time) {
        }

        /// <summary>
        /// Pair index to time: with [10, 20, 30, 40], pair 1 has in point 30 (index 2), and the
        /// outPoint indexer gives 40 (index 3).
        /// </summary>
        public long get_inPoint(int ind) { return privateCutList[ind << 1]; }
        [System.Runtime.CompilerServices.IndexerName("outPoint")]
        public long this[int ind] { get { return privateCutList[(ind << 1) + 1]; } }
        
        public bool isPlayPoint(int index) { return ((index % 2 == 0) ? true : false); }
        /// <summary>
        /// Example with [10, 20]: time 15 searches to 0 and is played, 20 searches to 1 and is not,
        /// and 5 searches to -1, which C# leaves as -1 mod 2, so it is not played.
        /// </summary>
        public bool isPlayTime(long time) { return ((searchCutPoint(time) % 2 == 0) ? true : false); }
        /// <summary>
        /// Both ends return 0 for an empty list.
        /// </summary>
        public long firstIn { get { return (privateCutList.Count > 0) ? privateCutList[0] : 0; } }
        public long LastOut { get { return (privateCutList.Count > 0) ? privateCutList[privateCutList.Count - 1] : 0; } }

        /// <summary>
        /// Returns the index of the last time not greater than time, or -1 when the list is empty
        /// or time is before the first point. With [10, 20, 30, 40], time 10 gives 0, 25 gives 1
        /// and 45 gives 3 after the loop breaks at the end.
        /// </summary>
        public int searchCutPoint(long time) {
            int i = 0;
            if (0 < privateCutList.Count) {
                while (time >= privateCutList[i]) {
                    ++i;
                    if (i >= privateCutList.Count) {
                        break;
                    }
                }
            }
            return (i - 1);
        }
        public void insertCut(long inTime, long outTime, bool isPlay) {
            // Empty or reversed ranges leave the list unchanged.
            if (inTime < outTime) {
                int ip = searchCutPoint(inTime);
                // If the span state at inTime differs from isPlay, inTime is inserted twice so
                // that a boundary opens there. For example, inserting a played 30 to 40 into [10,
                // 20] searches 30 to 1 (odd), so ip becomes 2 and gives [10, 20, 30, 30].
                if ((ip % 2 == 0 ? true : false) != isPlay) {
                    ++ip;
                    privateCutList.Insert(ip, inTime);
                    privateCutList.Insert(ip, inTime);
                }
                // The search runs after the insertion above, so it sees the new points: 40
                // searches to 3 (odd), 40 is placed at 4, and RemoveRange(3, 1) leaves [10, 20,
                // 30, 40].
                int ot = searchCutPoint(outTime);
                if ((ot % 2 == 0 ? true : false) != isPlay) {
                    privateCutList.Insert(ot + 1, outTime);
                }
                // Removes every point between the new boundaries. Merging 15 to 30 into [10, 20]
                // gives ip 0 and ot 1, inserts 30 to give [10, 20, 30], and removing one point at
                // index 1 leaves [10, 30].
                privateCutList.RemoveRange(ip + 1, ot - ip);
            }
        }
        /// <summary>
        /// Removes two adjacent times starting at index; pass an even index to remove one in/out
        /// pair. List.RemoveRange throws when fewer than two times remain from there.
        /// </summary>
        public void removeCut(int index) { privateCutList.RemoveRange(index, 2); }

        /// <summary>
        /// Kept in ascending order, because insertCut places each time after the last point not
        /// greater than it.
        /// </summary>
        protected readonly List<long> privateCutList = new List<long>();
    }
    
    /// <summary>
    /// Groups the anchor, scale, translation and rotation parameters with a 640x480 baseline frame
    /// size.
    /// </summary>
    public class TransformParam : IDeepCopyable {
        public ParamVector2 anchorPoint;
        public ParamDouble scale;
        public ParamVector2 translate;
        public ParamDouble rotate;
        public double baselineWidth;
        public double baselineHeight;

        public TransformParam() {
            string anchorPointName = @"AnchorPoint";
            // The anchor uses one literal as both display name and char code, while the other
            // three take display names from the message table.
            anchorPoint = new ParamVector2(anchorPointName, anchorPointName, 320, 240);
            scale = new ParamDouble(TextScale, CharCodeScale, double.MaxValue, 0, 1);
            // 320 and 240 are half of the 640x480 baseline set below.
            translate = new ParamVector2(TextTranslate, CharCodeTranslate, 320, 240);
            rotate = new ParamDouble(TextRotate, CharCodeRotate, double.MaxValue, double.MinValue, 0);
            baselineWidth = 640;
            baselineHeight = 480;
        }
        public virtual object deepCopy() {
            // The constructor's fresh parameters are replaced by deep copies of this instance's
            // parameters, and the baselines are copied by value.
            TransformParam val = new TransformParam();
            val.anchorPoint = (ParamVector2)anchorPoint.deepCopy();
            val.scale = (ParamDouble)scale.deepCopy();
            val.translate = (ParamVector2)translate.deepCopy();
            val.rotate = (ParamDouble)rotate.deepCopy();
            val.baselineHeight = baselineHeight;
            val.baselineWidth = baselineWidth;
            return val;
        }
        /// <summary>
        /// Only the four parameters are copied; baselineWidth and baselineHeight keep their current
        /// values.
        /// </summary>
        public virtual void setValue(TransformParam val) {
            anchorPoint.setValue(val.anchorPoint);
            scale.setValue(val.scale);
            translate.setValue(val.translate);
            rotate.setValue(val.rotate);
        }
        /// <summary>
        /// Stops at the first differing parameter, and the baseline sizes are not compared.
        /// </summary>
        public bool HasSameValue(TransformParam target) {
            if (anchorPoint.HasSameValue(target.anchorPoint) == false) { return false; }
            if (scale.HasSameValue(target.scale) == false) { return false; }
            if (translate.HasSameValue(target.translate) == false) { return false; }
            if (rotate.HasSameValue(target.rotate) == false) { return false; }
            return true;
        }

        /// <summary>
        /// Display names come from the message table when the type is initialized; the CharCode
        /// strings are fixed identifiers passed to the parameters.
        /// </summary>
        public static string TextScale = MessageTable.get(@"textParamTransformScale");
        public static string TextTranslate = MessageTable.get(@"textParamTransformTranslate");
        public static string TextRotate = MessageTable.get(@"textParamTransformRotate");
        public static string CharCodeScale = @"Scale";
        public static string CharCodeTranslate = @"Translate";
        public static string CharCodeRotate = @"Rotate";
    }
}
