using System;

namespace melvimex
{
    public sealed partial class QTDecoder
    {
        /// <summary>
        /// Runs on the thread pool. Opens the movie in a new player with its first frame at the
        /// play start time, and builds the texture and vertex of the movie's size. Unless the load
        /// was canceled meanwhile, they become this decoder's, with the movie's size, streams,
        /// frame rate and length, and the state goes to Created. A canceled or failed load frees
        /// what it built; the error stays in the context and the state is left as it is.
        /// </summary>
        private void loadResourceThreadFunc(object state)
        {
            ResourceLoadContext context = (ResourceLoadContext)state;
            try
            {
                QTPlayer player = new QTPlayer();
                context.player = player;
                player.setSource(context.mediaInfo);
                player.open(this.fileUri, context.playStartTime, context.audioSetting);

                context.texture = new DynamicTexture(player.Width, player.Height);
                context.vertex = Drawing.CreateRectVertex(1, player.Width, player.Height, context.isFullResolution);
            }
            catch (Exception e)
            {
                context.error = e;
                Debug.Print("QTDecoder load error! " + this.fileUri + "\n" + e.ToString());
            }
            context.isCompleted = true;
            context.isActive = false;

            if (context.isCanceled || context.error != null || loadContext != context)
            {
                if (context.player != null) { context.player.Dispose(); context.player = null; }
                if (context.vertex != null) { context.vertex.Dispose(); context.vertex = null; }
                if (context.texture != null) { context.texture.Dispose(); context.texture = null; }
                return;
            }

            QTPlayer loaded = context.player;
            mPlayer = loaded;
            mVertex = context.vertex;
            mTexture = context.texture;
            Width = loaded.Width;
            Height = loaded.Height;
            hasVisual = loaded.hasVideo();
            hasAudio = loaded.hasAudio();
            FrameRate = loaded.FrameRate;
            Duration = loaded.Duration;
            // The first load gives the in and out points the whole movie; set ones are kept.
            if (0 == OutPoint)
            { setInOutPoint(StartTime, EndTime); }
            InstanceResourceState = ResourceState.Created;
        }
    }
}
