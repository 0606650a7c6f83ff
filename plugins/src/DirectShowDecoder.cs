using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Linq;
using System.Threading;

using DShowCLR;

namespace melvimex {
    //-------------------------------------------------------------------------

    public sealed class DirectShowDecoder : LocalFileSourceElement {
        //---------------------------------------------------------------------
        //  variables
        //---------------------------------------------------------------------
        private Vertex vertex;
        /// <summary>
        /// Drawn as the single source texture on the path for formats that are neither NV12, YV12
        /// nor I420.
        /// </summary>
        private DynamicTexture dynamicTexture;
        private DShowPlayer player;

        private PlanerYUVTextureSetYV yvTextureSet;
        private PlanerYUVTextureSetNV nvTextureSet;
        private StaticTexture interlaceTexture0;
        private StaticTexture interlaceTexture1;
        private TargetTexture dxvaTarget;

        /// <summary>
        /// Set only through SetPluginResource; the cast there throws if a different resource type
        /// is passed in.
        /// </summary>
        private DirectShowDecoderResource resource = null;
        private bool isPrepared;
        /// <summary>
        /// Returned as-is by getMediaInfo; null after resetMediaInfo.
        /// </summary>
        private ValueType mediaInfo;
        /// <summary>
        /// ReleaseResources only flags this object for disposal. The reference is dropped
        /// afterwards in OnClearInstanceResource.
        /// </summary>
        private AsyncDrawing asyncDrawing = null;
        /// <summary>
        /// Holds a seek across onRenderAudio calls that return no packet, so the reset is applied
        /// to the first packet actually returned.
        /// </summary>
        private bool needAudioReset;

        /// <summary>
        /// Set only when the DXVA blit fails in OnDraw; cleared again by ReleaseResources.
        /// </summary>
        private bool hasDrawError;

        /// <summary>
        /// Taken by OnClearInstanceResource and by the hand-over at the end of a background load, so
        /// a load never completes in the middle of a release.
        /// </summary>
        private readonly object resourceLock = new object();

        /// <summary>
        /// When Created, the GPU and player objects go to a pool thread for disposal. Otherwise only
        /// a pending async drawing is asked to dispose. Either way the flags are cleared and the
        /// state ends as None.
        /// </summary>
        private void ReleaseResources()
        {
            if( InstanceResourceState == ResourceState.Created )
            {
                DisposabledObjects dispobjs = new DisposabledObjects();
                dispobjs.player = player;
                dispobjs.vertex = vertex;
                dispobjs.dynamicTexture = dynamicTexture;
                dispobjs.dxvaTarget = dxvaTarget;
                dispobjs.yvTextureSet = yvTextureSet;
                dispobjs.nvTextureSet = nvTextureSet;
                dispobjs.interlaceTexture0 = interlaceTexture0;
                dispobjs.interlaceTexture1 = interlaceTexture1;

                // The fields are cleared before queuing, so this instance holds no reference to
                // objects the pool thread is disposing.
                player = null;
                vertex = null;
                dynamicTexture = null;
                dxvaTarget = null;
                nvTextureSet = null;
                yvTextureSet = null;
                interlaceTexture0 = null;
                interlaceTexture1 = null;

                ThreadPool.QueueUserWorkItem( DirectShowDecoder.DisposeObjectsInBackground, dispobjs ); // バックグラウンドで、Disposeを行う
            }
            else
            {
                // AsyncDrawingの場合
                {
                    AsyncDrawing params_ = asyncDrawing;
                    if( params_ != null )
                    {
                        // Nothing is disposed here; the flag on the pending object is the only
                        // change.
                        params_.disposeRequested = true;
                    }
                }
            }
            needAudioReset = false;
            hasDrawError = false;

            InstanceResourceState = ResourceState.None;
        }


        /// <summary>
        /// A second set of the same resources, with completion and error state: the load that
        /// OnCreateInstanceResource hands to a pool thread, with what it opens. isVideoPending,
        /// isAudioPending and scheduleHelper are not used in this file.
        /// </summary>
        private class AsyncDrawing
        {
            public string filePath;
            public AudioSetting audioSetting;
            public bool isFullResolution;

            public DShowPlayer player;
            public Vertex vertex;
            public DynamicTexture dynamicTexture;
            public PlanerYUVTextureSetYV yvTextureSet;
            public PlanerYUVTextureSetNV nvTextureSet;
            public StaticTexture interlaceTexture0;
            public StaticTexture interlaceTexture1;

            public Exception error = null;
            public bool completed = false;
            public ValueType mediaInfo;
            public long renderTime;
            public TargetTexture dxvaTarget;
            public bool isDXVAMode;

            public bool isVideoPending, isAudioPending;
            public DXVAScheduleHelper scheduleHelper;

            public bool disposeRequested = false;
        }


        /// <summary>
        /// Carries references from ReleaseResources to the pool thread, so the instance fields can
        /// be cleared at once.
        /// </summary>
        private class DisposabledObjects
        {
            public DShowPlayer player;
            public Vertex vertex;
            public DynamicTexture dynamicTexture;
            public PlanerYUVTextureSetYV yvTextureSet;
            public PlanerYUVTextureSetNV nvTextureSet;
            public StaticTexture interlaceTexture0;
            public StaticTexture interlaceTexture1;
            public TargetTexture dxvaTarget;
        }


        /// <summary>
        /// Runs on a thread-pool thread. Each member is checked because any may be null. The player
        /// is disposed before the vertex and textures.
        /// </summary>
        private static void DisposeObjectsInBackground( Object state )
        {
            DisposabledObjects dispobjs = (DisposabledObjects)state;
            if( dispobjs.player != null ) { dispobjs.player.Dispose(); dispobjs.player = null; }
            if( dispobjs.vertex != null ) { dispobjs.vertex.Dispose(); dispobjs.vertex = null; }
            if( dispobjs.dynamicTexture != null ) { dispobjs.dynamicTexture.Dispose(); dispobjs.dynamicTexture = null; }
            if( dispobjs.dxvaTarget != null ) { dispobjs.dxvaTarget.Dispose(); dispobjs.dxvaTarget = null; }

            if( dispobjs.yvTextureSet != null ) { dispobjs.yvTextureSet.Dispose(); dispobjs.yvTextureSet = null; }
            if( dispobjs.nvTextureSet != null ) { dispobjs.nvTextureSet.Dispose(); dispobjs.nvTextureSet = null; }
            if( dispobjs.interlaceTexture0 != null ) { dispobjs.interlaceTexture0.Dispose(); dispobjs.interlaceTexture0 = null; }
            if( dispobjs.interlaceTexture1 != null ) { dispobjs.interlaceTexture1.Dispose(); dispobjs.interlaceTexture1 = null; }
        }

        //---------------------------------------------------------------------
        //  Life cycle
        //---------------------------------------------------------------------
        public DirectShowDecoder()
        {
            hasDrawError = false;

            // If filling Info throws, the finally block runs base disposal before the exception
            // leaves the constructor.
            bool resourceOK = false;
            try
            {
                Info.Name = "DirectShowDecoder";
                Info.Auth = "DravoNia inc.";
                Info.DetailInfo = "decode video by DirectShow";
                Info.CharCode = "DravoNia.DirectShowDecoder";
                Info.MajorVersion = 1;
                Info.MinorVersion = 0;
                Info.BuildVersion = 0;
                resourceOK = true;
            }
            finally
            {
                if( !resourceOK )
                    base.Dispose( true );
            }
        }


        /// <summary>
        /// Shared by the disposing and finalizing paths. All real cleanup goes through
        /// OnClearInstanceResource.
        /// </summary>
        private void CleanupInstance()
        {
            Debug.Print( "Finalize : DShow Decoder " + DateTime.Now.ToString() );

            OnClearInstanceResource();
        }

        private void DisposeInstance()
        {
            this.CleanupInstance();
        }


        public override int integratedCodecPriority
        {
            get { return 1000; }
        }
        public override int defaultPriority
        {
            get { return 10; }
        }


        //-------------------------------------------------------------------------
        public sealed override List<String> CreateExtList()
        {
            // Extensions are lowercase and without a dot. A new list is built on each call, so a
            // caller may modify it.
            List<String> lst = new List<String>();

            lst.Add( "avi" );
            lst.Add( "mpg" );
            lst.Add( "mpeg" );
            lst.Add( "divx" );
            lst.Add( "wmv" );
            lst.Add( "mxf" );
            lst.Add( "flv" );
            lst.Add( "wma" );
            lst.Add( "m2ts" );
            lst.Add( "mts" );
            lst.Add( "m2t" );
            lst.Add( "ts" );
            lst.Add( "mp3" );
            lst.Add( "wav" );
            lst.Add( "mov" );
            lst.Add( "mp4" );
            lst.Add( "m4v" );
            lst.Add( "m4a" );
            lst.Add( "f4v" );
            lst.Add( "mkv" );
            lst.Add( "vob" );
            lst.Add( "ifo" );
            lst.Add( "mod" );
            lst.Add( "tod" );
            lst.Add( "flac" );
            lst.Add( "ogm" );
            lst.Add( "ogv" );
            lst.Add( "ogg" );
            lst.Add( "oga" );
            lst.Add( "vp6" );
            lst.Add( "rmvb" );
            lst.Add( "amv" );
            lst.Add( "ra" );
            lst.Add( "rm" );
            lst.Add( "ram" );
            lst.Add( "swf" );
            lst.Add( "smk" );
            lst.Add( "bik" );
            lst.Add( "asf" );
            lst.Add( "mka" );

            return lst;
        }



        //-------------------------------------------------------------------------
        public sealed override PluginResource CreatePluginResource()
        {
            return new DirectShowDecoderResource();
        }


        public sealed override void SetPluginResource( PluginResource res )
        {
            resource = (DirectShowDecoderResource)res;
        }

        /// <summary>
        /// Requires Created. Passes the seek flag, play state and render time to the player ahead of
        /// OnDraw.
        /// </summary>
        public sealed override void onPreDraw( DrawSchedule next_schedule )
        {
            Debug.Assert( InstanceResourceState == ResourceState.Created );

            bool isPlay = (next_schedule.state == PlayState.PLAY_FORWARD);

            player.schedule( next_schedule.isSeeked, isPlay, next_schedule.renderTime );
        }


        /// <summary>
        /// The path is chosen in this order: DXVA output, NV12, any format that is neither YV12 nor
        /// I420, and then planar YV12 or I420.
        /// </summary>
        public sealed override void OnDraw( TargetTexture output, DrawSchedule info )
        {
            Debug.Assert( InstanceResourceState == ResourceState.Created );

            DrawArg param = new DrawArg();

            if( player.isDXVAMode )
            {
                // On a failed blit, instance resources are released and hasDrawError is set.
                // Nothing is drawn for this frame.
                if( !player.bltDXVAOutput( dxvaTarget, NanoClock.toREFERENCE_TIME( info.renderTime ) ) )
                {
                    Debug.Print( "DXVA Error @ DirectShowDecoder::OnDraw" );
                    OnClearInstanceResource();

                    hasDrawError = true;
                    return;
                }

                {
                    param.Vertex = vertex;
                    param.RenderingTarget = output;
                    param.Texture0 = dxvaTarget;
                    Drawing.Draw( param );
                }
            }
            else if( player.mediaFormat == ColorFmt.FORMAT_NV12 )
            {
                // The split uses the element's Height. For example, 480 or 576 lines use BT.601
                // and 720 or 1080 lines use BT.709.
                if( Height < 720 )
                    param.PixelShaderConstant = Engine.psYV12toRGBConstantsBT601;
                else
                    param.PixelShaderConstant = Engine.psYV12toRGBConstantsBT709;

                param.Vertex = vertex;
                param.RenderingTarget = output;

                // Point is used only when the decoded size equals the output exactly, e.g.
                // 1920x1080 into 1920x1080. Any scaling, e.g. 1440x1080 into 1920x1080, uses
                // Linear.
                if( player.Width == output.Width && player.Height == output.Height )
                    param.TextureFilter = TextureFiltering.Point;
                else
                    param.TextureFilter = TextureFiltering.Linear;

                PlanerYUVTextureSetNV textureSet = nvTextureSet;
                param.Texture0 = textureSet.texY;
                // NV12 keeps U and V interleaved in one plane, so only two textures are bound and
                // the NV12 shader reads both from the second.
                param.Texture1 = textureSet.texUV;
                param.PixelShader = Engine.psNV12toRGB;

                Drawing.Draw( param );
            }
            else if( player.mediaFormat != ColorFmt.FORMAT_YV12 && player.mediaFormat != ColorFmt.FORMAT_I420 )
            {
                // The shader conversion runs only when the device cannot use YUY2 textures.
                // Otherwise YUY2 takes the plain draw below.
                if( player.mediaFormat == ColorFmt.YUY2 && !DrawingCaps.canUseYUY2Texture() )
                {
                    // YUY2で定義されているRGBへの変換式は、画像全面が白、黒で構成される場合は、表現できない。例えば、(1, 235)とか。
                    // MPEG2画質劣化によって、(0, 255)付近が観測されるから。

                    // YUY2で定義されているRGBへの変換式は、不完全と判断し、SD = bt.601, HD = bt.709の式を使って変換する。

                    if( Height < 720 )
                        param.PixelShaderConstant = Engine.psYUY2toRGBConstantsBT601;
                    else
                        param.PixelShaderConstant = Engine.psYUY2toRGBConstantsBT709;

                    param.Vertex = vertex;
                    param.RenderingTarget = output;

                    if( player.Width == output.Width && player.Height == output.Height )
                        param.TextureFilter = TextureFiltering.Point;
                    else
                        param.TextureFilter = TextureFiltering.Linear;

                    param.Texture0 = dynamicTexture;
                    // The mask texture goes in slot 1 next to the packed YUY2 data in slot 0.
                    param.Texture1 = Engine.psYUY2toRGBMask;
                    param.PixelShader = Engine.psYUY2toRGB;

                    Drawing.Draw( param );
                }
                else
                {
                    // Also the path for non-YUV formats: dynamicTexture is drawn with no pixel
                    // shader.
                    param.Vertex = vertex;
                    param.RenderingTarget = output;
                    param.Texture0 = dynamicTexture;

                    if( player.Width == output.Width && player.Height == output.Height )
                        param.TextureFilter = TextureFiltering.Point;
                    else
                        param.TextureFilter = TextureFiltering.Linear;

                    Drawing.Draw( param );
                }
            }
            else
            {
                // ToList makes a new list because the interlaced branch appends a constant to it.
                // The shared Engine constants stay unchanged.
                if( Height < 720 )
                    param.PixelShaderConstant = Engine.psYV12toRGBConstantsBT601.ToList();
                else
                    param.PixelShaderConstant = Engine.psYV12toRGBConstantsBT709.ToList();

                param.Vertex = vertex;
                param.RenderingTarget = output;

                if( player.Width == output.Width && player.Height == output.Height )
                    param.TextureFilter = TextureFiltering.Point;
                else
                    param.TextureFilter = TextureFiltering.Linear;

                // The two interlace textures take slots 0 and 1, so the Y, U and V planes move to
                // slots 2 to 4.
                if( isInterlacedOutput )
                {
                    param.Texture0 = interlaceTexture0;
                    param.Texture1 = interlaceTexture1;

                    PlanerYUVTextureSetYV textureSet = yvTextureSet;

                    param.Texture2 = textureSet.texY;
                    param.Texture3 = textureSet.texU;
                    param.Texture4 = textureSet.texV;
                    param.PixelShader = Engine.psYV12toRGBInterlace;

                    // sizeY is one source line in texture coordinates, e.g. 1080 lines gives about
                    // 0.000926. A zero height leaves 0 instead of dividing by zero.
                    float sizeY = 0;
                    if( player.Height != 0 )
                        sizeY = 1 / (float)player.Height;

                    param.PixelShaderConstant.Add( new Vector4( 0, sizeY, 0, 0 ) );
                }
                else
                {
                    PlanerYUVTextureSetYV textureSet = yvTextureSet;
                    param.Texture0 = textureSet.texY;
                    param.Texture1 = textureSet.texU;
                    param.Texture2 = textureSet.texV;
                    param.PixelShader = Engine.psYV12toRGB;
                }
                Drawing.Draw( param );
            }

        }


        //-------------------------------------------------------------------------
        /// <summary>
        /// The player and the textures for its format are built on a pool thread, from the file (the
        /// proxy file when one is set) at the play start time. The state stays Creating until
        /// CreateObjectsInBackground hands them over and sets Created.
        /// </summary>
        public sealed override void OnCreateInstanceResource( DrawSchedule schd, AudioSetting setting )
        {
            AsyncDrawing params_ = new AsyncDrawing();
            params_.filePath = string.IsNullOrEmpty( proxyFileUri ) ? fileUri : proxyFileUri;
            params_.mediaInfo = mediaInfo;
            params_.renderTime = getPlayStartTime( schd );
            params_.audioSetting = setting;
            params_.isFullResolution = isFullResolution;
            asyncDrawing = params_;

            // Creating is set before queuing, since the pool thread sets Created.
            InstanceResourceState = ResourceState.Creating;
            ThreadPool.QueueUserWorkItem( CreateObjectsInBackground, params_ );
        }


        /// <summary>
        /// A failed background load is reported here, on the render thread, so the graph stops and
        /// raises onNotSupportedFile instead of waiting for Created.
        /// </summary>
        public sealed override void ControlInstanceResource( DrawSchedule schd, AudioSetting setting )
        {
            AsyncDrawing params_ = asyncDrawing;
            if( params_ != null && params_.error != null )
                throw new NotSupportedFileException( params_.error.Message );
            base.ControlInstanceResource( schd, setting );
        }


        /// <summary>
        /// Runs on a thread-pool thread. The textures follow OnDraw's paths: a DXVA target, the NV12
        /// or YV12/I420 planes (with the interlace textures for interlaced YV12/I420), YUY2 packed
        /// two pixels to an ARGB texel when the device has no YUY2 textures, or one texture of the
        /// decoded size. A failed load keeps its error in the AsyncDrawing and leaves the state
        /// Creating. A load that ReleaseResources asked to dispose meanwhile disposes what it built;
        /// otherwise it becomes this decoder's, with the player's size, streams and timing.
        /// </summary>
        private void CreateObjectsInBackground( Object state )
        {
            AsyncDrawing params_ = (AsyncDrawing)state;
            try
            {
                DShowPlayer player_ = new DShowPlayer( params_.filePath, params_.mediaInfo, params_.renderTime, params_.audioSetting );
                params_.player = player_;
                params_.mediaInfo = player_.mediaInfo;
                params_.isDXVAMode = player_.isDXVAMode;

                int width = player_.Width;
                int height = player_.Height;
                // One set of texture coordinates per texture that the pixel shader reads by its own
                // coordinates.
                int texCoordCount = 1;

                // The textures are made on the device the render thread draws with.
                Engine.Lock();
                try
                {
                    if( player_.isDXVAMode )
                    {
                        params_.dxvaTarget = new TargetTexture( width, height, width, height, ColorFmt.A8R8G8B8 );
                    }
                    else if( player_.mediaFormat == ColorFmt.FORMAT_NV12 )
                    {
                        params_.nvTextureSet = new PlanerYUVTextureSetNV( width, height );
                        texCoordCount = 3;
                    }
                    else if( player_.mediaFormat == ColorFmt.FORMAT_YV12 || player_.mediaFormat == ColorFmt.FORMAT_I420 )
                    {
                        params_.yvTextureSet = new PlanerYUVTextureSetYV( width, height );
                        if( player_.isInterlaced )
                        {
                            params_.interlaceTexture0 = CreateInterlaceTexture( height, false );
                            params_.interlaceTexture1 = CreateInterlaceTexture( height, true );
                        }
                        texCoordCount = 3;
                    }
                    else if( player_.mediaFormat == ColorFmt.YUY2 && !DrawingCaps.canUseYUY2Texture() )
                    {
                        params_.dynamicTexture = new DynamicTexture( width / 2, height );
                        texCoordCount = 2;
                    }
                    else
                    {
                        params_.dynamicTexture = new DynamicTexture( width, height );
                    }
                    params_.vertex = Drawing.CreateRectVertex( texCoordCount, width, height, params_.isFullResolution );
                }
                finally
                {
                    Engine.Unlock();
                }

                player_.setOutputTextures( params_.dynamicTexture, params_.yvTextureSet, params_.nvTextureSet );
            }
            catch( Exception e )
            {
                params_.error = e;
                Debug.Print( "DirectShowDecoder load error : " + params_.filePath + "\n" + e.ToString() );
            }
            params_.completed = true;

            lock( resourceLock )
            {
                if( params_.disposeRequested || params_.error != null )
                {
                    DisposabledObjects dispobjs = new DisposabledObjects();
                    dispobjs.player = params_.player;
                    dispobjs.vertex = params_.vertex;
                    dispobjs.dynamicTexture = params_.dynamicTexture;
                    dispobjs.dxvaTarget = params_.dxvaTarget;
                    dispobjs.yvTextureSet = params_.yvTextureSet;
                    dispobjs.nvTextureSet = params_.nvTextureSet;
                    dispobjs.interlaceTexture0 = params_.interlaceTexture0;
                    dispobjs.interlaceTexture1 = params_.interlaceTexture1;
                    DirectShowDecoder.DisposeObjectsInBackground( dispobjs );
                    return;
                }

                player = params_.player;
                vertex = params_.vertex;
                dynamicTexture = params_.dynamicTexture;
                dxvaTarget = params_.dxvaTarget;
                yvTextureSet = params_.yvTextureSet;
                nvTextureSet = params_.nvTextureSet;
                interlaceTexture0 = params_.interlaceTexture0;
                interlaceTexture1 = params_.interlaceTexture1;
                mediaInfo = params_.mediaInfo;

                Width = player.Width;
                Height = player.Height;
                hasVisual = player.hasVideo();
                hasAudio = player.hasAudio();
                OneFrameTime = player.OneFrameTime;
                Duration = player.Duration;
                // The first load gives the in and out points the whole file; set ones are kept.
                if( 0 == OutPoint )
                    setInOutPoint( StartTime, EndTime );

                InstanceResourceState = ResourceState.Created;
            }
        }


        /// <summary>
        /// One texel per line, read by Engine.psYV12toRGBInterlace at the luma coordinates. Read as
        /// progressive 4:2:0, lines 4n+1 and 4n+2 would take the chroma line of the other field: the
        /// switcher (sign false) turns the one-line offset on for them, and the sign texture points
        /// it down for 4n+1 and up for 4n+2.
        /// </summary>
        private static unsafe StaticTexture CreateInterlaceTexture( int height, bool sign )
        {
            uint[] lines = new uint[height];
            for( int y = 0; y < height; y++ )
            {
                bool on = sign ? ( y % 4 == 1 ) : ( y % 4 == 1 || y % 4 == 2 );
                lines[y] = on ? 0xFFFFFFFF : 0xFF000000;
            }
            fixed( uint* bits = lines )
            {
                return new StaticTexture( 1, height, ColorFmt.A8R8G8B8, bits, height * 4 );
            }
        }


        /// <summary>
        /// The player gives interlaced YV12 or I420 frames, so OnDraw reads each line's chroma from
        /// its own field through the two interlace textures.
        /// </summary>
        private bool isInterlacedOutput
        {
            get { return player.isInterlaced; }
        }


        //-------------------------------------------------------------------------
        public sealed override void OnClearInstanceResource()
        {
            // ReleaseResources runs first, so a pending async drawing gets its dispose flag before
            // the reference is dropped.
            lock( resourceLock )
            {
                ReleaseResources();
                asyncDrawing = null;
            }
        }


        //-------------------------------------------------------------------------

        [return: MarshalAs(UnmanagedType.U1)]
        public sealed override bool isReadyToDraw( DrawSchedule schd )
        {
            if( !base.isReadyToDraw( schd ) )
                return false;
            // Not ready while the player is busy with either the video or the audio stream.
            return !player.isVideoBusy && !player.isAudioBusy;
        }


        /// <summary>
        /// Returns null when not Created, when there is no audio, or when no packet is available.
        /// Example: a seek, then a call with no packet keeps the flag; the next packet then carries
        /// needReset.
        /// </summary>
        public sealed override AudioPacket onRenderAudio( DrawSchedule info )
        {
            if( InstanceResourceState != ResourceState.Created )
                Debug.Print( "### ERROR ! in RenderAudio" );
            else if( player.hasAudio() )
            {
                AudioPacket resultAudio = player.getAudioPacket();
                bool resetFlag = info.isSeeked || needAudioReset;
                needAudioReset = resetFlag;

                if( resultAudio != null )
                {
                    if( resetFlag )
                    {
                        resultAudio.needReset = true;
                        needAudioReset = false;
                    }
                    return resultAudio;
                }
            }
            return null;
        }

        //-------------------------------------------------------------------------

        public override bool isMovieSource
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return true; }
        }


        public override bool hasAnotherViewMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return false; }
        }


        public sealed override ValueType getMediaInfo()
        {
            return mediaInfo;
        }


        /// <summary>
        /// FileSourceElement.deepCopy hands the copy the media information read here, so its player
        /// opens without reading the file again.
        /// </summary>
        public sealed override void setMediaInfo( ValueType info )
        {
            mediaInfo = info;
        }


        /// <summary>
        /// After this, getMediaInfo returns null.
        /// </summary>
        public sealed override void resetMediaInfo()
        {
            mediaInfo = null;
        }


        //-------------------------------------------------------------------------
        //  PluginObject class
        //-------------------------------------------------------------------------
        protected sealed override void Dispose( [MarshalAs(UnmanagedType.U1)] bool isDisposing )
        {
            // Both paths run CleanupInstance. The base class is disposed in finally even if
            // cleanup throws.
            if( isDisposing )
            {
                try
                {
                    DisposeInstance();
                }
                finally
                {
                    base.Dispose( true );
                }
            }
            else
            {
                try
                {
                    this.CleanupInstance();
                }
                finally
                {
                    base.Dispose( false );
                }
            }
        }
    }
}
