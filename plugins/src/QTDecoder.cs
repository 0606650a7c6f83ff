/*
 * Exposes a QuickTime-backed player as a local-file source element of a drawing graph.
 * QTDecoderResource starts the QuickTime library when it is built and shuts it down when it is
 * disposed, and QTDecoder receives it through SetPluginResource. OnCreateInstanceResource captures
 * settings in a ResourceLoadContext and queues the load on the thread pool, and
 * InstanceResourceState moves from None to Creating to Created. onPreDraw and onRenderAudio check
 * for Created before touching the player. Clearing either disposes the player, vertex and texture
 * or flags the pending load as canceled, and then sets the state back to None.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace melvimex
{
    /// <summary>
    /// The constructor runs QTInitialize and then EnterMovies, and teardown runs ExitMovies and
    /// then QTTerminate, which is the reverse order.
    /// </summary>
    public sealed class QTDecoderResource : PluginResource, IDisposable
    {
        public QTDecoderResource()
        {
            Module1.QTInitialize(0); //import QuickTime Lib 
            Module1.EnterMovies();
        }
        private void _releaseQT()
        {
            Module1.ExitMovies();
            Module1.QTTerminate();
        }
        private void release()
        {
            _releaseQT();
        }
        /// <summary>
        /// Both branches reach _releaseQT, because release only forwards to it, so disposing and
        /// non-disposing calls do the same teardown.
        /// </summary>
        protected void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
           
            if (disposing)
            { release(); }
            else
            { _releaseQT(); }
        }

        /// <summary>
        /// Finalization is suppressed after the teardown, so the runtime does not finalize this
        /// object later.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);

            System.GC.SuppressFinalize(this);
        }
    }
    public sealed partial class QTDecoder : LocalFileSourceElement
    {
        private Vertex mVertex;
        private DynamicTexture mTexture;
        private QTPlayer mPlayer;
        /// <summary>
        /// This is the shared QuickTime resource from SetPluginResource; nothing in this class
        /// disposes it.
        /// </summary>
        private QTDecoderResource mResource;
        /// <summary>
        /// It is copied into each load context, returned by getMediaInfo and set to null by
        /// resetMediaInfo.
        /// </summary>
        private ValueType mMediaInfo;

        /// <summary>
        /// This is the context of the latest load. deleteAndResetResource uses it to cancel the
        /// load and ControlInstanceResource reads its error, and it is set to null only after a
        /// clear.
        /// </summary>
        private ResourceLoadContext loadContext;
        /// <summary>
        /// A seek in a schedule sets it, and it stays set until an audio packet is actually
        /// dequeued and marked needReset.
        /// </summary>
        private bool firstDequeAudio;

        /// <summary>
        /// When the state is Created, the player, vertex and texture are disposed in that order and
        /// each field is set to null. In any other state a load may still be in flight, so only its
        /// context is flagged canceled and the objects it holds are left alone.
        /// </summary>
        private void deleteAndResetResource()
        {
            if (InstanceResourceState == ResourceState.Created)
            {
                QTPlayer player = mPlayer;
                if (player != null) { player.Dispose(); mPlayer = null; }
                Vertex vertex = mVertex;
                if (vertex != null)
                { vertex.Dispose(); mVertex = null; }
                DynamicTexture texture = mTexture;
                if (texture != null)
                { texture.Dispose(); mTexture = null; }

            }
            else
            {
                ResourceLoadContext context = loadContext;
                if (context != null)
                { context.isCanceled = true; }
            }

            // Clearing the flag keeps a seek recorded before the clear from marking the first
            // packet of the next load.
            firstDequeAudio = false;
            // Setting None last makes the next create start a new load, whichever branch ran.
            InstanceResourceState = ResourceState.None;
        }

        /// <summary>
        /// The plugin metadata is filled in here. If any step throws, the finally block runs
        /// base.Dispose(true) before the exception propagates.
        /// </summary>
        public QTDecoder()
        {
            bool succeeded = false;
            try
            {
                Info.Name = "QTDecoder";
                Info.Auth = "DravoNia inc.";
                Info.DetailInfo = "decode video by QuickTime SDK";
                Info.CharCode = "DravoNia.QTDecoder";
                Info.MajorVersion = 1;
                Info.MinorVersion = 0;
                Info.BuildVersion = 0;
                succeeded = true;
            }
            finally { if (!succeeded) base.Dispose(true); }
        }

            /// <summary>
            /// Both Dispose branches reach this, so instance resources are cleared whether or not
            /// disposal was explicit.
            /// </summary>
            private void __finalize()
            {
                System.Console.WriteLine("Finalize : QuickTime Decoder " + System.DateTime.Now.ToString());
                OnClearInstanceResource();
            }

            private void _finalize() { __finalize();  }

            /// <summary>
            /// Each call returns a new list of eleven lowercase extensions without dots. Audio-only
            /// types are included, so the element must also work with no visual stream.
            /// </summary>
            public sealed override System.Collections.Generic.List<string> CreateExtList()
            {
                System.Collections.Generic.List<string> extList = new System.Collections.Generic.List<string>();
                extList.Add("mov");
                extList.Add("3g2");
                extList.Add("3gp");
                extList.Add("dv");
                extList.Add("flc");
                extList.Add("m4v");
                extList.Add("pct");
                extList.Add("m4a");
                extList.Add("aac");
                extList.Add("aif");
                extList.Add("aiff");
                return extList;
            }

        public sealed override PluginResource CreatePluginResource()
        {
            // Each call builds a new resource, and building one runs QTInitialize and EnterMovies
            // again.
            return new QTDecoderResource();
        }

        public sealed override void SetPluginResource(PluginResource res)
        {
            // The cast throws InvalidCastException for any other PluginResource type and lets null
            // through.
            mResource = (QTDecoderResource)res;
        }

        public sealed override void onPreDraw(DrawSchedule next_schedule)
        {
            if (InstanceResourceState == ResourceState.Created)
            {
                // Only PLAY_FORWARD counts as playing; every other state, USER_PENDING included,
                // passes false to fetch.
                bool play_state = next_schedule.state == PlayState.PLAY_FORWARD;
                mPlayer.fetch(next_schedule.isSeeked, play_state, next_schedule.isStrictMode, next_schedule.renderTime);
            }
        }

        public sealed override void OnDraw(TargetTexture output, DrawSchedule info)
        {
            byte isCreated = (byte)(InstanceResourceState == ResourceState.Created ? 1 : 0);
            // Drawing needs Created. In release builds, a call made earlier dereferences a null
            // player.
            Debug.Assert(isCreated != 0);

            // The player writes into mTexture before that texture is bound as Texture0.
            mPlayer.getImage(mTexture);

                DrawArg arg = new DrawArg();
                arg.Vertex = mVertex;
                arg.RenderingTarget = output;
                arg.Texture0 = mTexture;

                // Linear filtering is used only when the sizes differ. For example, a 1920x1080
                // texture drawn into a 1280x720 target is filtered, while a texture of the same
                // size keeps the default filter.
                if ((arg.Texture0.Width != output.Width) || (arg.Texture0.Height != output.Height))
                { arg.TextureFilter = TextureFiltering.Linear; }

            Drawing.Draw(arg);
        }
        public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            // The load runs on the thread pool, and the state goes to Creating at once so callers
            // wait for Created.
            WaitCallback action = new WaitCallback(loadResourceThreadFunc);
            var arg = new ResourceLoadContext();
            // The context is published before it is queued, so a clear can cancel it and
            // ControlInstanceResource can read its error while the load runs.
            loadContext = arg; 
            arg.mediaInfo = mMediaInfo;
            // Values are captured at queue time, so later changes to isFullResolution or the
            // schedule do not affect this load.
            loadContext.isFullResolution = this.isFullResolution;
            loadContext.playStartTime = getPlayStartTime(schd);
            loadContext.isActive = true;
            loadContext.audioSetting = setting;
            // Creating is set before queuing, since the load thread itself sets Created.
            this.InstanceResourceState = ResourceState.Creating;
            ThreadPool.QueueUserWorkItem(action, loadContext);
        }

        /// <summary>
        /// A failed background load is reported here, on the render thread, so the graph stops and
        /// raises onNotSupportedFile instead of waiting for Created.
        /// </summary>
        public sealed override void ControlInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            // The field is copied to a local so that a clear setting loadContext to null between
            // the check and the read cannot cause a null dereference.
            ResourceLoadContext context = loadContext;
            if (context != null && context.error != null)
            { throw new NotSupportedFileException(context.error.Message); }
            base.ControlInstanceResource(schd, setting);
        }

        public sealed override void OnClearInstanceResource()
        {
            Debug.Print("QTDecoder clear! " + this.fileUri);
            deleteAndResetResource();
            // loadContext is set to null only after deleteAndResetResource has used it to cancel a
            // pending load.
            loadContext = null;
        }

        public sealed override bool isReadyToDraw(DrawSchedule schd)
        {
            // Pause is called on every check, and QTPlayer.Pause acts only when the paused state
            // actually changes.
            if(InstanceResourceState == ResourceState.Created)
            {
                if (schd.state == PlayState.USER_PENDING)
                { mPlayer.Pause(true); }
                else
                { mPlayer.Pause(false); }
            }
            

            // The player's readiness is considered only when the base decision is true; a false
            // base result is returned unchanged.
            bool previousDecisonIsValid = base.isReadyToDraw(schd);
            if (previousDecisonIsValid)
            {
                if (schd.isStrictMode)
                {
                    // In strict mode a visual source also needs a frame rendered since the last
                    // getSampleBuffer, through isUpdate, and not just the first frame.
                    if (this.hasVisual)
                    {
                        QTPlayer player = mPlayer;
                        return player.canGetGrabData && player.isUpdate;
                    }
                    if (this.hasAudio)
                    { return mPlayer.canGetGrabData; }
                    // If there is neither a visual nor an audio stream, this asserts in debug
                    // builds, and release builds fall through to return the base result, which is
                    // true.
                    Debug.Assert(false);
                }
                else
                {
                    return mPlayer.canGetGrabData;
                }
            }
            return previousDecisonIsValid;
        }

        public sealed override AudioPacket onRenderAudio(DrawSchedule info)
        {
            if (this.InstanceResourceState != ResourceState.Created)
            {
                Debug.Print("### ERROR ! in RenderAudio");
                return null;
            }
            else
            {
                if (this.mPlayer.hasAudio() == false) { return null; }

                // A seek sets the flag and only a delivered packet clears it. After a seek with an
                // empty buffer, the next call that does get a packet marks it needReset.
                firstDequeAudio = info.isSeeked || firstDequeAudio;
                
                if (mPlayer.getAudioBufferedCount() > 0)
                {
                    var audio = mPlayer.getAudioPacket();
                    if (audio != null && firstDequeAudio == true)
                    {
                        audio.needReset = true;
                        firstDequeAudio = false;
                    }

                    return audio;
                }
                else
                {
                    // In strict mode, once audio has played through its duration and video is
                    // ahead, the gap is padded with silence. For example, video at 5,000,000,000,
                    // audio at 4,600,000,000 and a duration of 4,600,000,000 give a diff of
                    // 400,000,000, which is 0.4 s after the division by 1e9 in outputSilentPacket.
                    if (info.isStrictMode == true)
                    {
                        QTPlayer player = mPlayer;
                        long diff = (player.VideoRenderedTime - player.AudioRenderedTime);
                        if (player.AudioDuration <= player.AudioRenderedTime && diff > 0)
                        { return player.outputSilentPacket(diff); }
                    }
                }
            }

            return null;
        }
        public override bool isMovieSource { get { return true; } }
        public override bool hasAnotherViewMode { get { return false; } }

        public sealed override ValueType getMediaInfo()
        {
            return mMediaInfo;
        }

        public sealed override void resetMediaInfo()
        {
            mMediaInfo = null;
        }

        /// <summary>
        /// Instance resources are cleared first, and the base Dispose runs with the same flag in a
        /// finally block, so the base cleanup happens even if clearing throws.
        /// </summary>
        protected sealed override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            { try { _finalize(); } finally { base.Dispose(true); } }
            else
            { try { __finalize(); } finally { base.Dispose(false); } }
        }

        /// <summary>
        /// One context is made per load, and its fields are shared between the render thread and
        /// the pool thread. The render thread sets isCanceled, and ControlInstanceResource reads
        /// error.
        /// </summary>
        private class ResourceLoadContext
        {
            public QTPlayer player;
            public Vertex vertex;
            public DynamicTexture texture;
            public Exception error;
            public bool isCompleted;
            public ValueType mediaInfo;
            public long playStartTime;
            public bool isFullResolution;
            public bool isActive;
            public bool isCanceled;
            public AudioSetting audioSetting;

            public ResourceLoadContext()
            {
            }
        }
    }
}
