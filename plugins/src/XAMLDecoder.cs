/*
 * Loads a .xaml text template as a visual-only source and draws its texture onto the output.
 * Creation is split across threads: OnCreateInstanceResource snapshots the text and drop shadow
 * settings into a CreateResourceInfoTag and queues createResource on the thread pool, which builds
 * the texture and vertex into that tag. isResourceReady polls the tag and, once the worker is
 * done, moves the results into the instance and marks it Created. OnDraw then takes the current
 * settings from drawInfo and draws. OnClearInstanceResource either frees created resources or
 * raises isDestroyWorking so the worker frees its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace melvimex
{
    public sealed partial class XAMLDecoder : FileSourceElement
    {
        /* Create Instance Thread 用 */
        class CreateResourceInfoTag
        {
            /// <summary>
            /// Filled in by the pool thread and read by isResourceReady on the caller's side; the
            /// fields are plain, with no volatile. The end of creation and a clear meet under the
            /// tag's lock.
            /// </summary>
            public Vertex vertex;
            public Texture texture;
            /// <summary>
            /// Set when creation aborts or fails; isResourceReady wraps a non-null value in
            /// NormalError and throws it.
            /// </summary>
            public Exception createException;
            /// <summary>
            /// Set true by the worker after publishing texture and vertex, and back to false by
            /// either catch; isResourceReady sets it again when it takes the results over.
            /// </summary>
            public bool isCreateFinished;
            public bool isFullResolution;
            public string viewName;
            /// <summary>
            /// When true, the worker replaces property.color with the default color of the template
            /// named by viewName before storing the property.
            /// </summary>
            public bool isUsedTextEffectTemplatesDefaultColor;
            /// <summary>
            /// Snapshot taken at the schedule's render time; propSetting and dsSetting are the
            /// setting objects the snapshots are written back into.
            /// </summary>
            public TextProperty property;
            public TextPropertySetting propSetting;
            public TextDropShadow dropShadow;
            public TextDropShadowSetting dsSetting;
            /// <summary>
            /// True from before queueing until the worker's final lock block; isResourceReady
            /// treats false as finished, whatever the outcome.
            /// </summary>
            public bool isCreateWorking;
            /// <summary>
            /// Raised by OnClearInstanceResource under the tag's lock; the worker checks it before
            /// allocating, after the texture, after publishing and once more at the end.
            /// </summary>
            public bool isDestroyWorking;
        }

        /// <summary>
        /// Carries the texture and settings that OnDraw adopts; the three change flags say which
        /// part differs, and isReady starts out true.
        /// </summary>
        class DrawInfoTag : IDisposable
        {
            private int width;
            private int height;
            public Texture texture;
            public FrameworkElement element;
            public TextTemplate tmplSetting;
            public TextProperty propSetting;
            public TextDropShadow dsSetting;
            public bool isViewChaned;
            public bool isTextChanged;
            public bool isDropShadowChanged;
            public bool isReady;
            public bool isRequested;
            public bool hasParentBackground;
            public Exception rendererThreadException;

            public DrawInfoTag(Texture texture, TextTemplate tmplSetting, TextProperty propSetting, TextDropShadow dsSetting, int width, int height)
            {
                this.texture = texture;
                this.tmplSetting = tmplSetting;
                this.propSetting = propSetting;
                this.dsSetting = dsSetting;
                isViewChaned = false;
                isTextChanged = false;
                isDropShadowChanged = false;
                isReady = true;
                this.width = width;
                this.height = height;
                isRequested = false;
                hasParentBackground = false;
            }

            /// <summary>
            /// Uses the non-short-circuit OR, so all three flags are read; true if any one is set,
            /// false after OnDraw clears them.
            /// </summary>
            public bool isChanged
            {
                get { return isDropShadowChanged | isTextChanged | isViewChaned; }
            }

            public int Width
            {
                get { return width; }
                set { width = value; }
            }

            protected virtual void Dispose(bool disposing)
            {
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Non-null only while creation is pending; cleared when isResourceReady takes the results
        /// over and by OnClearInstanceResource.
        /// </summary>
        CreateResourceInfoTag createResourceInfo;
        Vertex vertex;
        Texture texture;
        FrameworkElement viewElement;
        TextTemplate info;
        TextTemplateSetting textTemplateSetting;
        TextProperty textProperty;
        TextPropertySetting textPropertySetting;
        TextDropShadow textDropShadow;
        TextDropShadowSetting textDropShadowSetting;
        bool isUsedTextEffectTemplatesDefaultColor;
        long lastRenderTime;
        bool hasParentBackground;
        /// <summary>
        /// Read by isReadyToDraw and OnDraw; while it is null, isReadyToDraw returns false.
        /// </summary>
        DrawInfoTag drawInfo;

        /// <summary>
        /// Runs on a pool thread with its own tag. Each cancel becomes a
        /// CreateResourceAbortException so one catch frees the partial results, and every outcome
        /// ends in the lock block below.
        /// </summary>
        static void createResource(object boxedObj)
        {
            CreateResourceAbortException abortException = null;
            Exception createException = null;
            CreateResourceInfoTag info = (CreateResourceInfoTag)boxedObj;
            Texture texture = null;
            Vertex vertex = null;

            try
            {
                // Checked before allocating, so a clear that arrives before the thread starts
                // leaves nothing to free.
                if (info.isDestroyWorking)
                {
                    throw new CreateResourceAbortException("canceled createResource");
                }

                // Same size that initMediaInfo reports as Width and Height.
                texture = new DynamicTexture(TextTemplate.DefaultWidth, TextTemplate.DefaultHeight);

                if (info.isDestroyWorking)
                {
                    throw new CreateResourceAbortException("canceled createResource");
                }

                if (texture != null)
                {
                    vertex = Drawing.CreateRectVertex(1, texture.Width, texture.Height, info.isFullResolution);

                    if (info.isUsedTextEffectTemplatesDefaultColor)
                    {
                        // Changes only the snapshot in this tag; isResourceReady then clears the
                        // flag on the instance, so the default color is applied on the first
                        // creation only.
                        info.property.color = TextTemplateSetting.getTextEffectTemplatesDefaultColor(info.viewName);
                    }
                    // Writes the snapshots back into the setting objects, so a replaced default
                    // color is kept there as well.
                    info.propSetting.setSetting(info.property);
                    info.dsSetting.setSetting(info.dropShadow);

                    /* 作成したリソースを アウトプット情報に詰める */
                    info.texture = texture;
                    info.vertex = vertex;
                    // Published before the last cancel check; if that check throws, the catch
                    // frees these same objects and nulls the tag's fields.
                    info.isCreateFinished = true;

                    if (info.isDestroyWorking)
                    {
                        throw new CreateResourceAbortException("canceled createResource");
                    }
                }
            }
            catch (CreateResourceAbortException cra)
            {
                abortException = cra;
                Debug.Print("(dispose)create resource thread exception : " + abortException.Message);
                // Frees the local objects, which may be the published ones, and nulls the fields
                // so the lock block below does not free them a second time.
                if (texture != null)
                {
                    texture.Dispose();
                }
                if (vertex != null)
                {
                    vertex.Dispose();
                }
                info.texture = null;
                info.vertex = null;
                info.createException = abortException;
                info.isCreateFinished = false;
            }
            catch (ThreadAbortException)
            {
                Debug.Print("create resource thread abort!");
                Debug.Assert(false);
            }
            catch (Exception e)
            {
                createException = e;
                Debug.Print("create resource thread exception : " + createException.Message);
                // Like the abort, frees what this call made.
                if (texture != null)
                {
                    texture.Dispose();
                }
                if (vertex != null)
                {
                    vertex.Dispose();
                }
                info.createException = createException;
                info.isCreateFinished = false;
            }

            // Always reached, whether creation succeeded, was aborted or failed; this is the
            // signal isResourceReady polls. A clear that came after the last cancel check is seen
            // here, and the results are freed.
            lock (info)
            {
                // texture is non-null here once the worker published it and no abort catch nulled
                // it, so this covers a clear that came after the last check; texture and vertex
                // are set together.
                if (info.isDestroyWorking && info.texture != null)
                {
                    info.texture.Dispose();
                    info.vertex.Dispose();
                }
                // Clearing this under the same lock that OnClearInstanceResource takes means only
                // one of the two sides disposes the published objects.
                info.isCreateWorking = false;
            }
        }

        /// <summary>
        /// Posts DelegateFunc with arg to the application's dispatcher and returns without waiting
        /// for it to run. Failures to post, such as a null Application.Current, are only logged.
        /// </summary>
        static void renderingThreadFunc(object arg)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(DelegateFunc), arg);
            }
            catch (Exception e)
            {
                Debug.Print("renderingThreadFunc Error\n" + e.Message);
                Debug.Assert(false);
            }
        }

        /// <summary>
        /// Attaches child by the parent's kind: a Panel appends it, a Decorator or ContentControl
        /// replaces its single child or content. A child already under this parent is skipped, so
        /// repeat calls don't add it twice; any other parent type is left unchanged.
        /// </summary>
        static void addChild(FrameworkElement parent, FrameworkElement child)
        {
            if (parent != null && child != null && !parent.Equals(child.Parent))
            {
                Panel panel = parent as Panel;
                if (panel != null)
                {
                    panel.Children.Add(child);
                }
                else
                {
                    Decorator decorator = parent as Decorator;
                    if (decorator != null)
                    {
                        decorator.Child = child;
                    }
                    ContentControl content = parent as ContentControl;
                    if (content != null)
                    {
                        content.Content = child;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches element by the same kinds addChild handles; for a Decorator or ContentControl
        /// the whole slot is cleared. An element with no parent, or another parent type, is left as
        /// is.
        /// </summary>
        static void removeFromParent(FrameworkElement element)
        {
            if (element != null)
            {
                Panel panel = element.Parent as Panel;
                if (panel != null)
                {
                    panel.Children.Remove(element);
                }
                else
                {
                    Decorator decorator = element.Parent as Decorator;
                    if (decorator != null)
                    {
                        decorator.Child = null;
                    }
                    ContentControl content = element.Parent as ContentControl;
                    if (content != null)
                    {
                        content.Content = null;
                    }
                }
            }
        }

        /* レンダリングスレッド用 */
        private void destroyResourceMain()
        {
            // Both Dispose paths end here, so disposing always clears the instance resources.
            OnClearInstanceResource();
        }

        private void destroyResource()
        {
            this.destroyResourceMain();
        }



        /// <summary>
        /// Copies the media fields, in and out points and deep copies of each settings parameter
        /// list; vertex, texture, drawInfo and the pending tag are not copied, so the copy creates
        /// its own.
        /// </summary>
        public sealed override object deepCopy()
        {
            XAMLDecoder ins = new XAMLDecoder();
            ins.fileUri = fileUri;
            ins.movieWidth = Width;
            ins.movieHeight = Height;
            ins.ParamList = this.paramDeepCopy();
            ins.Duration = this.Duration;
            ins.setInOutPoint(this.InPoint, this.OutPoint);
            ins.hasVisual_ = hasVisual_;
            ins.isUsedTextEffectTemplatesDefaultColor = isUsedTextEffectTemplatesDefaultColor;


            ins.textTemplateSetting.ParamList = textTemplateSetting.paramDeepCopy();
            ins.textPropertySetting.ParamList = textPropertySetting.paramDeepCopy();
            ins.textDropShadowSetting.ParamList = textDropShadowSetting.paramDeepCopy();

            /* ビューファイルが"none"であった場合は、テンプレート設定を削除する。 */
            if (fileUri.CompareTo(TextTemplateSetting.noBackgroundTemplateName) == 0)
            {
                // Same rule as initMediaInfo, so the copy's sub-elements match an initialized
                // original. fileUri must be non-null here, as CompareTo is called on it.
                ins.SubElementList.Remove(ins.textTemplateSetting);
            }

            return ins;
        }

        public sealed override List<string> CreateExtList()
        {
            List<string> list = new List<string>();
            list.Add("xaml");

            return list;
        }

        /// <summary>
        /// Size is fixed to the template default rather than read from the file. A zero Duration
        /// becomes 30000000000 with in point 0 and out point at the end; with a OneFrameTime of
        /// 66666666 that is about 450 frames.
        /// </summary>
        public sealed override void initMediaInfo(bool force_init)
        {
            movieWidth = TextTemplate.DefaultWidth;
            movieHeight = TextTemplate.DefaultHeight;
            if (this.Duration == 0)
            {
                this.Duration = 30000000000;
                this.setOutPoint(this.Duration);
                this.setInPoint(0);
            }
            hasVisual_ = true;

            // The template's view name follows fileUri, and the setting is refreshed from it on
            // every call.
            info.viewName = fileUri;
            textTemplateSetting.setSetting(info);

            /* ビューファイルが"none"であった場合は、テンプレート設定を削除する。 */
            if (fileUri.CompareTo(TextTemplateSetting.noBackgroundTemplateName) == 0)
            {
                SubElementList.Remove(textTemplateSetting);
            }
        }

        public sealed override PluginResource CreatePluginResource()
        {
            return null;
        }

        public sealed override void SetPluginResource(PluginResource res)
        {
        }

        /// <summary>
        /// Adopts the tag's template, text and drop shadow as current, clears the change flags and
        /// takes the tag's texture, then draws it with the vertex built during creation.
        /// </summary>
        public sealed override void OnDraw(TargetTexture output, DrawSchedule info)
        {
            Debug.Assert(this.InstanceResourceState == ResourceState.Created);
            Debug.Assert(drawInfo.isReady);

            TextTemplate tmpl = this.drawInfo.tmplSetting;
            this.info = tmpl;
            this.fileUri = tmpl.viewName;
            this.drawInfo.isViewChaned = false;

            TextProperty prop = this.drawInfo.propSetting;
            this.textProperty = prop;
            this.drawInfo.isTextChanged = false;

            TextDropShadow ds = this.drawInfo.dsSetting;
            this.textDropShadow = ds;
            this.drawInfo.isDropShadowChanged = false;

            this.texture = this.drawInfo.texture;
            hasParentBackground = this.drawInfo.hasParentBackground;

            /* draw */
            DrawArg arg = new DrawArg();
            arg.Vertex = vertex;
            arg.RenderingTarget = output;
            arg.Texture0 = texture;
            // A texture matching the output in both width and height keeps DrawArg's default
            // filter; a difference in either dimension switches to Linear.
            if (arg.Texture0.Width != output.Width || arg.Texture0.Height != output.Height)
            {
                arg.TextureFilter = TextureFiltering.Linear;
            }
            Drawing.Draw(arg);
        }

        public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {

            // Each call makes a new tag, so a worker from an earlier creation only ever writes to
            // its own tag. Settings are sampled at schd.renderTime and the call returns at once;
            // isResourceReady finishes the job.
            WaitCallback wcb = new WaitCallback(createResource);

            /* 作成に必要な情報を挿す */
            createResourceInfo = new CreateResourceInfoTag();
            createResourceInfo.viewName = fileUri;

            
            if (this.isFullResolution)
                createResourceInfo.isFullResolution = true;
            else
                createResourceInfo.isFullResolution = false;

            createResourceInfo.isUsedTextEffectTemplatesDefaultColor = isUsedTextEffectTemplatesDefaultColor;
            createResourceInfo.property = textPropertySetting.getSetting(schd.renderTime);
            createResourceInfo.propSetting = textPropertySetting;
            createResourceInfo.dropShadow = textDropShadowSetting.getSetting(schd.renderTime);
            createResourceInfo.dsSetting = textDropShadowSetting;
            // Set before queueing, so a poll right after this call sees the creation as running
            // and not as finished.
            createResourceInfo.isCreateWorking = true;

            ThreadPool.QueueUserWorkItem(wcb, createResourceInfo);

            this.InstanceResourceState = ResourceState.Creating;
        }

        public sealed override void OnClearInstanceResource()
        {
            if (drawInfo != null)
            {
                drawInfo.Dispose();
                drawInfo = null;
            }

            // Frees resources directly only once creation has finished. Otherwise it tells the
            // running thread to abort, and the thread frees its own partial results; the results
            // of a thread already done are freed here.
            if (this.InstanceResourceState == ResourceState.Created)
            {
                /* リソースの破棄 */
                if (vertex != null)
                {
                    vertex.Dispose();
                    vertex = null;
                }
                if (texture != null)
                {
                    texture.Dispose();
                    texture = null;
                }
            }
            else
            {
                if (createResourceInfo != null)
                {
                    // The flag is raised and isCreateWorking read inside the lock the worker
                    // finishes in; a worker already done has left its results for this side to
                    // free, while a running one will see the flag.
                    lock (createResourceInfo)
                    {
                        createResourceInfo.isDestroyWorking = true;
                        if (!createResourceInfo.isCreateWorking && createResourceInfo.texture != null)
                        {
                            createResourceInfo.texture.Dispose();
                            createResourceInfo.vertex.Dispose();
                        }
                    }
                }
            }
            // State and tag are dropped even while the worker runs; the worker keeps its own
            // reference to the tag.
            this.InstanceResourceState = ResourceState.None;

            /* 作成の情報もリリース */
            createResourceInfo = null;
        }

        /* レンダリングスレッド */
        public sealed override bool isReadyToDraw(DrawSchedule schd)
        {
            if (drawInfo == null)
            {
                return false;
            }
            if (drawInfo.rendererThreadException != null)
            {
                throw new NormalError("DelegateFunc Error", drawInfo.rendererThreadException);
            }
            return drawInfo.isReady;
        }

        /// <summary>
        /// While Creating, returns false only when the worker is still running and the element is
        /// in play time or at its start trigger; otherwise it falls through to the base check. Once
        /// the worker is done, the results move into the instance and the state becomes Created.
        /// </summary>
        public sealed override bool isResourceReady(DrawSchedule schd)
        {
            if (this.InstanceResourceState == ResourceState.Creating)
            {
                Debug.Assert(createResourceInfo != null);

                if (createResourceInfo.isCreateWorking)
                {
                    /* 作成が終了していないので、リソースが出来ていない。つまり、準備できていない。 */
                    if (isPlayTime(schd) || schd.isStartTrigger)
                    {
                        return false;
                    }
                }
                else
                {
                    // A failed creation is reported here instead of drawing a missing texture.
                    if (createResourceInfo.createException != null)
                    {
                        // The tag is kept and the state stays Creating, so each later poll throws
                        // again until the resource is cleared.
                        throw new NormalError("createResource Error", createResourceInfo.createException);
                    }
                    /* 作成終了していたら、ここでリソースを挿す */
                    createResourceInfo.isCreateFinished = true;
                    // Cleared so later creations keep the color the first creation wrote into
                    // textPropertySetting.
                    isUsedTextEffectTemplatesDefaultColor = false;
                    this.vertex = createResourceInfo.vertex;
                    this.texture = createResourceInfo.texture;
                    textProperty = createResourceInfo.property;
                    textPropertySetting = createResourceInfo.propSetting;
                    textDropShadow = createResourceInfo.dropShadow;
                    textDropShadowSetting = createResourceInfo.dsSetting;

                    this.InstanceResourceState = ResourceState.Created;

                    // With the tag gone, a later OnClearInstanceResource takes the Created branch
                    // and disposes vertex and texture itself.
                    this.createResourceInfo = null;
                }
            }

            return base.isResourceReady(schd);
        }


        public sealed override AudioPacket onRenderAudio(DrawSchedule info)
        {
            return null;
        }

        public sealed override AudioPacket renderAudio(DrawSchedule info)
        {
            return null;
        }



        public override int Width
        {
            get { return movieWidth; }
        }

        public override int Height
        {
            get { return movieHeight; }
        }

        /// <summary>
        /// With the fixed 15 fps: 1e9 / 15 = 66666666.67, truncated to 66666666.
        /// </summary>
        public override long OneFrameTime
        {
            get { return (long)(1.0e9 / FrameRate); }
        }

        public override double FrameRate
        {
            get
            {
                return 15.0;
            }
        }
        
        int movieWidth;
        int movieHeight;

        public override bool hasVisual
        {
            get { return this.hasVisual_; }
        }

        public override bool hasAudio
        {
            get { return false; }
        }

        public override bool isMovieSource
        {
            get { return false; }
        }

        public override bool isTextSource
        {
            get { return true; }
        }

        public override bool hasAnotherViewMode
        {
            get { return true; }
        }

        bool hasVisual_;

        /// <summary>
        /// Play time follows the parent's, not this element's in and out points.
        /// </summary>
        public sealed override bool isPlayTime(DrawSchedule schd)
        {
            return schd.isParentPlayTime;
        }

        /// <summary>
        /// Samples each setting at time 0 and writes it as a string under a fixed key; as a side
        /// effect, info, textProperty and textDropShadow are replaced by these time-0 values.
        /// Dictionary.Add throws if a key is already present, so the table must not hold these keys
        /// yet.
        /// </summary>
        protected sealed override void saveOptionalData(Dictionary<string, string> table)
        {
            info = textTemplateSetting.getSetting(0);
            textProperty = textPropertySetting.getSetting(0);
            textDropShadow = textDropShadowSetting.getSetting(0);

            table.Add("TOpacity", info.opacity.ToString());
            table.Add("TViewMode", info.viewMode.mode.ToString());

            table.Add("PText", textProperty.textData);
            table.Add("PAlign", textProperty.alignment.ToString());
            table.Add("PColor", textProperty.color.ToString());
            table.Add("PWeight", textProperty.weight.ToString());
            table.Add("PSize", textProperty.size.ToString());
            table.Add("PFont", textProperty.family.ToString());
            table.Add("PStyle", textProperty.style.ToString());

            table.Add("DSActivate", textDropShadow.isActivated.ToString());
            table.Add("DSColor", textDropShadow.color.ToString());
            table.Add("DSDirection", textDropShadow.direction.ToString());
            table.Add("DSOpacity", textDropShadow.opacity.ToString());
            table.Add("DSDepth", textDropShadow.shadowDepth.ToString());
            table.Add("DSBlur", textDropShadow.blurRadius.ToString());
        }

        public sealed override System.ValueType getMediaInfo()
        {
            return null;
        }

        public sealed override void setMediaInfo(System.ValueType info)
        {
        }

        public sealed override void resetMediaInfo()
        {
        }

        /// <summary>
        /// Both branches end in OnClearInstanceResource, so the disposing flag changes nothing here
        /// before the base Dispose.
        /// </summary>
        protected sealed override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.destroyResource();
            }
            else
            {
                this.destroyResourceMain();
            }

            base.Dispose(disposing);

        }
    }
}
