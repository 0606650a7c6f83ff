/*
 * Turns an image file, with one frame or several, into textures and a rectangle vertex, loading
 * them on a thread-pool thread and cycling through the frames over render time when drawing.
 * OnCreateInstanceResource fills a LoadContext and queues CreateResourceThread. isResourceReady
 * polls the context's isLoading flag and, once it drops, moves the vertex, textures and proxy path
 * onto the element, and OnDraw then picks one texture by render time. A side above 2048 pixels
 * raises TooBigSizeException, which leads to a downscaled proxy file made under a lock shared by
 * all instances. Clearing frees a collected load, or cancels a running one so that it frees its
 * own result.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading;

namespace melvimex
{
    public sealed partial class WICDecoder : LocalFileSourceElement
    {
        /// <summary>
        /// State shared between the pool thread and the render thread; the flags are read across
        /// threads with no volatile. The end of a load and a clear meet under its lock.
        /// </summary>
        private class LoadContext
        {
            public Vertex vertex;
            /// <summary>
            /// Filled by LoadTextures. It belongs to the load until isResourceReady copies the
            /// references out, or until DisposeLoaded frees them after a failure or cancel.
            /// </summary>
            public List<Texture> textures;
            public Exception error;
            public bool succeeded;
            public bool isFullResolution;
            public string loadFile;
            /// <summary>
            /// Null means no proxy is known yet, so the original file is tried first. When set, the
            /// proxy is loaded directly and rebuilt if that load fails.
            /// </summary>
            public string proxyFile;
            public bool useWicDecoder;
            /// <summary>
            /// Set true before the work item is queued, and cleared only at the end of
            /// CreateResourceThread, under the context lock.
            /// </summary>
            public bool isLoading;
            /// <summary>
            /// Set by ReleaseInstanceResource under the lock. The thread checks it before loading,
            /// after loading and again in its final locked block.
            /// </summary>
            public bool isCanceled;
        }
        
        /// <summary>
        /// Static, so proxy files are made one at a time across every WICDecoder instance.
        /// </summary>
        private static object loadLock = new object();
        /// <summary>
        /// Non-null from OnCreateInstanceResource until isResourceReady collects the load or
        /// OnClearInstanceResource drops it.
        /// </summary>
        private LoadContext loadContext;
        /// <summary>
        /// Vertex and frame textures of the collected load, used by OnDraw. They belong to this
        /// element and ReleaseInstanceResource frees them.
        /// </summary>
        private Vertex vertex;
        private List<Texture> textures;
        /// <summary>
        /// Set true by ProbeByWic and copied into each new load context, where it makes
        /// LoadTextures take the WIC path instead of TextureFromFile.
        /// </summary>
        private bool useWicDecoder;
        /// <summary>
        /// Returned by getMediaInfo and set back to null by resetMediaInfo.
        /// </summary>
        private System.ValueType imageMediaInfo;

        /// <summary>
        /// Frees the textures and vertex a load built, for a load that is never collected, and
        /// leaves the context empty, so a second call frees nothing.
        /// </summary>
        private static void DisposeLoaded(LoadContext context) {
            // Needs a non-null list, which OnCreateInstanceResource gives every context it
            // creates.
            foreach (Texture texture in context.textures) {
                texture.Dispose();
            }
            context.textures.Clear();
            if (context.vertex != null) {
                context.vertex.Dispose();
                context.vertex = null;
            }
        }
        
        /// <summary>
        /// Body of the pool work item. Without a proxy it loads the original, and on
        /// TooBigSizeException it loads a proxy, first reusing a cached one and then, if that
        /// fails, rebuilding it with as_creative set. When a proxy is already known, it loads the
        /// proxy and rebuilds it if that load fails. Any other exception from the first load of the
        /// original skips the retries and lands in the general handler.
        /// </summary>
        private static void CreateResourceThread(object state) {
            LoadContext context = (LoadContext)state;
            try
            {
                if (context.isCanceled)
                {
                    throw new CreateResourceAbortException("canceled createResource");
                }
                string sourceFile = context.loadFile;
                if (context.proxyFile == null)
                {
                    try {
                        LoadTextures(context);
                    }
                    catch (TooBigSizeException) {
                        // Both fields point at the proxy, so LoadTextures reads it and
                        // isResourceReady later stores it as proxyFileUri.
                        context.proxyFile = (context.loadFile = CreateProxyFile(sourceFile, false));
                        try {
                            LoadTextures(context);
                        }
                        catch (Exception) {
                            context.succeeded = false;
                        }
                        if (!context.succeeded)
                        {
                            // With as_creative true the proxy is rebuilt even when a cached file
                            // already exists.
                            context.proxyFile = (context.loadFile = CreateProxyFile(sourceFile, true));
                            try {
                                LoadTextures(context);
                            }
                            catch (Exception) {
                                context.succeeded = false;
                            }
                        }
                    }
                }
                else
                {
                    context.loadFile = context.proxyFile;
                    try {
                        LoadTextures(context);
                    }
                    catch (Exception) {
                        context.succeeded = false;
                    }
                    if (!context.succeeded)
                    {
                        context.loadFile = (context.proxyFile = CreateProxyFile(sourceFile, true));
                        try {
                            LoadTextures(context);
                        }
                        catch (Exception) {
                            context.succeeded = false;
                        }
                    }
                }
                // A cancel that arrives during loading is caught here, so the textures just built
                // go through DisposeLoaded in the abort handler.
                if (context.isCanceled)
                {
                    throw new CreateResourceAbortException("canceled createResource");
                }
            }
            catch (CreateResourceAbortException abortException) {
                Debug.Print("(dispose)create resource thread exception : " + abortException.Message);
                // The cancelled loads are freed and removed from the list.
                DisposeLoaded(context);
                context.error = abortException;
                context.succeeded = false;
            }
            catch (ThreadAbortException) {
                Debug.Print("create resource thread thread abort!");
                Debug.Assert(false);
            }
            catch (Exception exception) {
                Debug.Print("create resource thread exception : " + exception.Message);
                // A failed load frees the frames it built, so none is drawn without a vertex.
                DisposeLoaded(context);
                context.error = exception;
                context.succeeded = false;
            }
            // Reached on every path, so isResourceReady can never wait forever on a finished
            // thread. A clear that came after the last cancel check is seen here.
            lock (context) {
                if (context.isCanceled) {
                    DisposeLoaded(context);
                }
                context.isLoading = false;
            }
        }
        
        /// <summary>
        /// When loading is still under way, only a cancel flag is set; the pool thread keeps
        /// running and frees its result, which is never collected, because loadContext is set to
        /// null afterwards. A load already finished is freed here.
        /// </summary>
        private void ReleaseInstanceResource() {
            // Created means isResourceReady has already moved the load into vertex and textures,
            // so those fields are freed directly.
            if (this.InstanceResourceState == ResourceState.Created) {
                Vertex vertex = this.vertex;
                if (vertex != null) {
                    vertex.Dispose();
                    this.vertex = null;
                }
                List<Texture> list = this.textures;
                if (list != null) {
                    List<Texture>.Enumerator enumerator = list.GetEnumerator();
                    if (enumerator.MoveNext()) {
                        do {
                            Texture texture = enumerator.Current;
                            if (texture != null) {
                                texture.Dispose();
                            }
                        }
                        while (enumerator.MoveNext());
                    }
                    this.textures.Clear();
                }
            }
            else {
                LoadContext context = this.loadContext;
                if (context != null) {
                    // Pairs with the lock at the end of CreateResourceThread. If the thread has
                    // finished, isLoading is false and the result is freed here; otherwise the
                    // thread sees isCanceled in its final block and frees the result itself.
                    lock (context) {
                        context.isCanceled = true;
                        if (!context.isLoading) {
                            DisposeLoaded(context);
                        }
                    }
                }
            }
            // Set to None on both paths, even while a load is still running.
            this.InstanceResourceState = ResourceState.None;
        }
    
        /// <summary>
        /// Reads the whole file into memory and decodes it with the WPF BitmapDecoder to report the
        /// first frame's size. Any frame with a side above 2048 sends TooBigSizeException to the
        /// caller, while other decode errors set msg_of_animated to false and return false.
        /// msg_of_animated becomes true only when all frames together fit in 16777216 bytes at 4
        /// bytes per pixel: ten 640×480 frames take 12,288,000 bytes and pass, while twenty take
        /// 24,576,000 and leave it untouched.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool ProbeByWic(string loadFile, int* width, int* height, bool* msg_of_animated) {
            FileStream fileStream = null;
            bool succeeded = false;
            // Set before probing and left set whatever the outcome.
            this.useWicDecoder = true;
            try {
                try {
                    fileStream = new FileStream(loadFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    if (fileStream != null) {
                        int length = (int)fileStream.Length;
                        // An empty file returns true with width and height never written.
                        if (length != 0) {
                            byte[] data = new byte[length];
                            fileStream.Read(data, 0, length);
                            BitmapCreateOptions bitmapCreateOptions = BitmapCreateOptions.PreservePixelFormat;
                            BitmapCacheOption cacheOption = BitmapCacheOption.None;
                            BitmapDecoder bitmapDecoder = BitmapDecoder.Create(new MemoryStream(data), bitmapCreateOptions, cacheOption);
                            if (bitmapDecoder.Frames.Count > 0) {
                                *width = bitmapDecoder.Frames[0].PixelWidth;
                                *height = bitmapDecoder.Frames[0].PixelHeight;
                                long totalBytes = 0L;
                                for (int i = 0; i < bitmapDecoder.Frames.Count; i++) {
                                    int pixelWidth = bitmapDecoder.Frames[i].PixelWidth;
                                    int pixelHeight = bitmapDecoder.Frames[i].PixelHeight;
                                    if (pixelWidth > 2048 || pixelHeight > 2048) {
                                        throw new TooBigSizeException("above 2048 image");
                                    }
                                    totalBytes += (long)pixelHeight * pixelWidth * 4L;
                                }
                                if (totalBytes <= 16777216L) {
                                    *msg_of_animated = true;
                                }
                            }
                        }
                        
                    }
                    succeeded = true;
                }
                catch (TooBigSizeException) {
                    throw;
                }
                catch (Exception) {
                    *msg_of_animated = false;
                }
            }
            finally {
                if (fileStream != null) {
                    fileStream.Dispose();
                }
            }
            return succeeded;
        }

        /// <summary>
        /// Opens the file as a TextureFromFile only to read its size, disposes it, and sets
        /// msg_of_animated true. A side above 2048 throws TooBigSizeException, which the
        /// NotSupportedFileException handler does not catch. An unsupported file returns false with
        /// nothing written.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool ProbeByTexture(string loadFile, int* width, int* height, bool* msg_of_animated) {
            bool result = false;
            try {
                TextureFromFile textureFromFile = new TextureFromFile(loadFile, true);
                if (textureFromFile.Width <= 2048 && textureFromFile.Height <= 2048) {
                    *width = textureFromFile.Width;
                    *height = textureFromFile.Height;
                    if (textureFromFile != null) {
                        textureFromFile.Dispose();
                    }
                    *msg_of_animated = true;
                    result = true;
                }
                else {
                    textureFromFile.Dispose();
                    throw new TooBigSizeException("above 2048 image");
                }
            }
            catch (NotSupportedFileException) {
            }
            return result;
        }

        /// <summary>
        /// Gets the cache path for the file and returns it. A downscaled copy, bounded by
        /// Engine.ResolutionMaxWidth and Engine.ResolutionMaxHeight, is written there when no file
        /// exists yet or when as_creative is true. An existing cached file is returned without a
        /// check, and a failed downscale returns null. The static lock keeps two threads from
        /// writing a proxy at once.
        /// </summary>
        private static string CreateProxyFile(string loadFile, [MarshalAs(UnmanagedType.U1)] bool as_creative) {
            string proxyFile;
            Monitor.Enter(WICDecoder.loadLock);
            try {
                proxyFile = Engine.getCashFilePath(loadFile);
                if (!File.Exists(proxyFile) || as_creative) {
                    if (!WPFUtil.downScaleImage(loadFile, proxyFile, Engine.ResolutionMaxWidth, Engine.ResolutionMaxHeight)) {
                        proxyFile = null;
                    }
                }
            }
            finally{ 
                Monitor.Exit(WICDecoder.loadLock);
            }
            return proxyFile;
        }

        /// <summary>
        /// Fills context.textures and context.vertex and sets succeeded. It never sets succeeded to
        /// false, so callers reset it in their catch blocks. The WIC path turns every frame into a
        /// 32-bit BGRA StaticTexture, and the other path makes a single TextureFromFile. Both
        /// reject a side above 2048 with TooBigSizeException.
        /// </summary>
        private static unsafe void LoadTextures(WICDecoder.LoadContext context) {
            if (context.useWicDecoder) {
                FileStream fileStream = null;
                StaticTexture staticTexture = null;
                int i;
                try {
                    fileStream = new FileStream(context.loadFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    if (fileStream != null) {
                        int length = (int)fileStream.Length;
                        if (length != 0) {
                            byte[] data = new byte[length];
                            fileStream.Read(data, 0, length);
                            BitmapCreateOptions bitmapCreateOptions = BitmapCreateOptions.PreservePixelFormat;
                            BitmapCacheOption cacheOption = BitmapCacheOption.None;
                            BitmapDecoder bitmapDecoder = BitmapDecoder.Create(new MemoryStream(data), bitmapCreateOptions, cacheOption);
                            // A file that decodes but has no frames counts as an error, not as an
                            // empty result.
                            if (bitmapDecoder.Frames.Count == 0) {
                                throw new NormalError("wic decoder no frame");
                            }
                            for (i = 0; i < bitmapDecoder.Frames.Count; i++) {
                                PixelFormat format = PixelFormats.Bgra32;
                                FormatConvertedBitmap formatConvertedBitmap = new FormatConvertedBitmap(bitmapDecoder.Frames[i], format, null, 100.0);
                                if (formatConvertedBitmap != null) {
                                    int pixelWidth = formatConvertedBitmap.PixelWidth;
                                    int pixelHeight = formatConvertedBitmap.PixelHeight;
                                    if (pixelWidth > 2048 || pixelHeight > 2048) {
                                        throw new TooBigSizeException("above 2048 image");
                                    }
                                    // Four bytes per pixel. The cap at uint.MaxValue only keeps
                                    // the shift from overflowing: with both sides at most 2048,
                                    // pixelCount is at most 4,194,304 and the buffer at most
                                    // 16,777,216 bytes.
                                    uint pixelCount = (uint)(pixelHeight * pixelWidth);
                                    uint bufferSize;
                                    if (pixelCount <= 1073741823u) {
                                        bufferSize = pixelCount << 2;
                                    }
                                    else {
                                        bufferSize = uint.MaxValue;
                                    }
                                    IntPtr buffer = Marshal.AllocHGlobal(new IntPtr((long)bufferSize));
                                    try
                                    {
                                        // Int32Rect.Empty copies the whole bitmap. The stride is
                                        // four bytes times the width, so a 640-pixel row takes
                                        // 2560 bytes.
                                        formatConvertedBitmap.CopyPixels(Int32Rect.Empty, buffer, (int)pixelCount << 2, pixelWidth << 2);
                                        // The texture is created from the buffer before FreeHGlobal,
                                        // and only when CopyPixels filled it.
                                        staticTexture = new StaticTexture(pixelWidth, pixelHeight, ColorFmt.A8R8G8B8, (void*)buffer, pixelHeight * pixelWidth << 2);
                                        // Added as soon as it exists, so if a later frame throws,
                                        // the earlier textures are already in context.textures.
                                        context.textures.Add(staticTexture);
                                    }
                                    catch (FileFormatException) {
                                        Debug.Print("File Format Exception");
                                        throw;
                                    }
                                    finally {
                                        Marshal.FreeHGlobal(buffer);
                                    }
                                }
                            }
                        }
                    }
                }
                finally {
                    if (fileStream != null) {
                        fileStream.Dispose();
                    }
                }
                // The vertex is sized from staticTexture, which is the last frame made. An empty
                // file reaches this point with no textures and leaves succeeded unchanged.
                if (context.textures.Count > 0) {
                    context.vertex = Drawing.CreateRectVertex(1, staticTexture.Width, staticTexture.Height, context.isFullResolution);
                    context.succeeded = true;
                }
            }
            else {
                Vertex vertex = null;
                TextureFromFile textureFromFile = null;
                try {
                    // On any failure this texture and any vertex are disposed and the exception is
                    // rethrown, so this path adds nothing to the context when it throws.
                    textureFromFile = new TextureFromFile(context.loadFile);
                    if (textureFromFile.Width <= 2048 && textureFromFile.Height <= 2048) {
                        if (textureFromFile != null) {
                            vertex = Drawing.CreateRectVertex(1, textureFromFile.Width, textureFromFile.Height, context.isFullResolution);
                            context.textures.Add(textureFromFile);
                            context.vertex = vertex;
                            context.succeeded = true;
                        }
                    }
                    else {
                        throw new TooBigSizeException("above 2048 image");
                    }
                }
                catch (Exception) {
                    if (vertex != null) {
                        vertex.Dispose();
                    }
                    if (textureFromFile != null) {
                        textureFromFile.Dispose();
                    }
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Fills the plugin Info and creates the textures list, which OnDraw and isResourceReady
        /// use without null checks. If any step throws, the base is disposed before the exception
        /// leaves the constructor.
        /// </summary>
        public WICDecoder() {
            bool succeeded = false;
            try {
                Info.Name = "WICDecoder";
                Info.Auth = "DravoNia inc.";
                Info.DetailInfo = "picture source by WIC";
                Info.CharCode = "DravoNia.WICDecoder";
                Info.MajorVersion = 1;
                Info.MinorVersion = 0;
                Info.BuildVersion = 0;
                this.textures = new List<Texture>();
                succeeded = true;
            }
            finally {
                if (!succeeded) {
                    base.Dispose(true);
                }
            }
        }
        
        /// <summary>
        /// Clearing cancels a running load or frees a collected one.
        /// </summary>
        private void _Dispose() {
            this.OnClearInstanceResource();
        }

        private void _Finalize() {
            _Dispose();
        }
 
        /// <summary>
        /// Extensions are listed in lowercase and without a leading dot.
        /// </summary>
        public override List<string> CreateExtList() {
            List<string> extList = new List<string>();
            extList.Add("jpg");
            extList.Add("jpeg");
            extList.Add("gif");
            extList.Add("tiff");
            extList.Add("tif");
            extList.Add("bmp");
            extList.Add("png");
            extList.Add("tga");
            extList.Add("dib");
            extList.Add("dds");
            extList.Add("hdr");
            return extList;
        }

        /// <summary>
        /// When the image is too big, a proxy is made or reused and media info is loaded again with
        /// force_init true. A null proxy becomes NotSupportedFileException. A TooBigSizeException
        /// from the second load is not caught here.
        /// </summary>
        public override void initMediaInfo([MarshalAs(UnmanagedType.U1)] bool force_init) {
            try {
                loadImageMediaInfo(force_init);
            }
            catch (TooBigSizeException) {
                this.proxyFileUri = CreateProxyFile(this.fileUri, false);
                if (this.proxyFileUri != null) {
                    loadImageMediaInfo(true);
                    return;
                }
                throw new NotSupportedFileException("failed to resize image");
            }
        }
        
        /// <summary>
        /// No shared plugin resource is used, so SetPluginResource ignores whatever it is given.
        /// </summary>
        public override PluginResource CreatePluginResource() {
            return null;
        }

        public override void SetPluginResource(PluginResource res) {
        }
        
        public override void OnDraw(TargetTexture output, DrawSchedule info) {
            byte isCreated;
            if (this.InstanceResourceState == ResourceState.Created) {
                isCreated = 1;
            }
            else {
                isCreated = 0;
            }
            // Only an assert checks that the load was collected before drawing. With an empty list
            // nothing is drawn.
            Debug.Assert(isCreated == 1);
            if (this.textures.Count != 0) {
                DrawArg drawArg = default(DrawArg);
                drawArg.Vertex = this.vertex;
                drawArg.RenderingTarget = output;
                // One texture is shown per 67000000 units of render time, wrapping around the
                // frame list. With 3 textures, renderTime 134000000 gives 2 % 3 = 2. A negative
                // renderTime such as -67000000 gives -1, because C# keeps the remainder negative,
                // so adding the count turns it into 2.
                int index = (int)(info.renderTime / 67000000L % this.textures.Count);
                if (index < 0) {
                    index = this.textures.Count + index;
                }
                Texture texture = this.textures[index];
                drawArg.Texture0 = texture;
                // Linear filtering is used only when the texture has to be scaled to the output
                // size.
                if (texture.Width != output.Width || texture.Height != output.Height) {
                    drawArg.TextureFilter = TextureFiltering.Linear;
                }
                Drawing.Draw(drawArg);
            }
        }

        /// <summary>
        /// Each call builds a fresh context, so a cancelled earlier load keeps its own. isLoading
        /// is set before queueing, so isResourceReady cannot see it false before the thread has
        /// finished.
        /// </summary>
        public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) {
            WaitCallback waitCallback = CreateResourceThread;
            LoadContext context = new LoadContext();
            this.loadContext = context;
            context.loadFile = this.fileUri;
            // A proxy found by initMediaInfo or by an earlier load makes the thread start from the
            // proxy.
            if (!string.IsNullOrEmpty(this.proxyFileUri)) {
                this.loadContext.proxyFile = this.proxyFileUri;
            }
            this.loadContext.useWicDecoder = this.useWicDecoder;
            this.loadContext.textures = new List<Texture>();
            if (this.isFullResolution) {
                this.loadContext.isFullResolution = true;
            }
            else {
                this.loadContext.isFullResolution = false;
            }
            this.loadContext.isLoading = true;
            ThreadPool.QueueUserWorkItem(waitCallback, this.loadContext);
            this.InstanceResourceState = ResourceState.Creating;
        }
        
        public override void OnClearInstanceResource() {
            Debug.Print("wic decoder clear! " + this.fileUri);
            ReleaseInstanceResource();
            this.loadContext = null;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isReadyToDraw(DrawSchedule schd) {
            return base.isReadyToDraw(schd);
        }
        
        /// <summary>
        /// Polls without blocking. While loading, it returns false during play time or on a start
        /// trigger, and otherwise defers to the base. Once isLoading is false it moves the vertex,
        /// textures and proxy path onto the element, switches to Created and drops the context.
        /// Keeping the proxy path lets the next creation load the proxy directly.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isResourceReady(DrawSchedule schd) {
            if (this.InstanceResourceState == ResourceState.Creating) {
                byte hasContext;
                if (this.loadContext == null) {
                    hasContext = 0;
                }
                else {
                    hasContext = 1;
                }
                Debug.Assert(hasContext == 1);
                // Read without the lock; the thread clears it last, after the textures and vertex
                // are in place.
                if (this.loadContext.isLoading) {
                    if (!this.isPlayTime(schd) && !schd.isStartTrigger) {
                        return base.isResourceReady(schd);
                    }
                    return false;
                }
                else {
                    this.loadContext.succeeded = true;
                    LoadContext context = this.loadContext;
                    this.vertex = context.vertex;
                    this.proxyFileUri = context.proxyFile;
                    // The list object stays the same; only its contents are replaced by the loaded
                    // textures.
                    this.textures.Clear();
                    List<Texture>.Enumerator enumerator = this.loadContext.textures.GetEnumerator();
                    if (enumerator.MoveNext()) {
                        do {
                            this.textures.Add(enumerator.Current);
                        }
                        while (enumerator.MoveNext());
                    }
                    this.InstanceResourceState = ResourceState.Created;
                    this.loadContext = null;
                }
            }
            return base.isResourceReady(schd);
        }
        
        public override AudioPacket onRenderAudio(DrawSchedule info) {
            return null;
        }
        
        public override AudioPacket renderAudio(DrawSchedule info) {
            return null;
        }

        public override long OneFrameTime {
            get {
                // At 30 frames per second this is 1e9 / 30 = 33,333,333 after truncation.
                return (long)(1e+09 / this.FrameRate);
            }
        }

        public override double FrameRate {
            get {
                return 30.0;
            }
        }

        public override bool hasAudio {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return false;
            }
        }

        public override bool isMovieSource {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return false;
            }
        }

        public override bool hasAnotherViewMode {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return false;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isPlayTime(DrawSchedule schd) {
            // Play time follows the parent.
            return schd.isParentPlayTime;
        }

        public override System.ValueType getMediaInfo() {
            return this.imageMediaInfo;
        }

        public override void resetMediaInfo() {
            this.imageMediaInfo = null;
        }
        
        /// <summary>
        /// Both paths clear the instance resource, which cancels any running load. The finally
        /// blocks dispose the base even if clearing throws.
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
            else {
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
