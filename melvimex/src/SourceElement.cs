/*
 * Abstract base for a timeline clip that owns an ordered chain of effects, a 2D layer transform,
 * sub-element settings and an in/out range, with all times in nanoseconds. A render loop calls
 * ControlInstanceResource to create or clear per-instance resources around the play range,
 * isResourceReady to decide whether drawing may proceed, then Draw, which runs the subclass's
 * OnDraw and then each effect in list order over a cycling target. The timing properties keep
 * Duration, FrameCount, FrameRate and OneFrameTime in step, and in/out points are stored in source
 * time, scaled by srcSpeed. Effect list edits lock the monitor of the topmost parent, so a whole
 * tree of elements shares one lock. Static loaders read the project XML, and protected writers
 * produce the matching nodes.
 */
using System;
using System.Xml;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace melvimex
{
    public abstract class SourceElement : Element
    {
        /// <summary>
        /// Monitor target for enter/exit. Only the instance at the top of the Parent chain has its
        /// lockObject locked, so an element with a parent never locks its own.
        /// </summary>
        protected object lockObject;
        /// <summary>
        /// Timeline start of the clip in nanoseconds; EndTime and the in/out clamps are measured
        /// from it.
        /// </summary>
        protected long privateStartTime;
        //この素材のIN点
        protected long privateInPoint;
        /// <summary>
        /// Out point held in source time, i.e. timeline time multiplied by srcSpeed; OutPoint
        /// divides it back.
        /// </summary>
        protected long privateOutPoint;
        protected double privateFrameRate;
        /// <summary>
        /// Nanoseconds per frame, kept as the inverse of privateFrameRate by the FrameRate and
        /// OneFrameTime setters.
        /// </summary>
        protected long privateOneFrameTime;
        protected long privateFrameCount;
        protected long privateDuration;
        /// <summary>
        /// Effects applied in list order by Draw. After Dispose this field is null.
        /// </summary>
        protected List<EffectElement> PrivateEffectList;
        protected long nextTimeSaved;
        /// <summary>
        /// Set once a transform has been fitted or assigned. It decides whether writeTransformParam
        /// saves anything and whether updateLayerTransform rescales or re-initialises.
        /// </summary>
        protected bool isInitLayerTransform;
        private MixElement parentElement;
        /// <summary>
        /// Settings objects saved under the SubElementList node. setSubElement replaces entries in
        /// place but never adds to the list.
        /// </summary>
        public List<SubElement> SubElementList;
        private bool hasAudioFlag;
        private bool hasVisualFlag;
        private bool isMovieSourceFlag;
        private bool isTextSourceFlag;
        private bool hasAnotherViewModeFlag;
        private int widthValue;
        private int heightValue;
        private double srcSpeedValue;
        public TransformParam transform;
        public readonly CutList cutList = new CutList();
        /// <summary>
        /// Display label for the "Transform" checkbox parameter added by the constructor.
        /// </summary>
        public static string TextTransform = MessageTable.get("textParamTransformTitle");
        public static string SubElementListName = "SubElementList";

        /// <summary>
        /// Builds the empty lists, the lock object and a default transform, and adds an animatable
        /// "Transform" checkbox with the char code "Transform". findParam looks for that code
        /// later. Speed starts at 1, so in/out points are not scaled.
        /// </summary>
        public SourceElement()
            : base()
        {
            // If any step throws, constructed stays false and the finally block disposes the base
            // part before the exception leaves the constructor.
            bool constructed = false;
            try
            {
                this.PrivateEffectList = new List<EffectElement>();
                this.SubElementList = new List<SubElement>();
                this.lockObject = new object();
                this.transform = new TransformParam();
                ParamCheckBox transformSwitch = new ParamCheckBox(SourceElement.TextTransform, "Transform", false, "");
                transformSwitch.AnimationIsEnable = true;
                this.ParamList.Add(transformSwitch);
                this.srcSpeed = 1;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// Walks the Parent links upward and returns the last non-null element. With no parent it
        /// returns this element.
        /// </summary>
        private SourceElement LockElement
        {
            get
            {
                SourceElement root = this;
                MixElement next;
                MixElement parent = this.parentElement;
                if (parent != null)
                {

                    MixElement element = parent;
                    do
                    {
                        root = element;
                        next = root.parentElement;
                        element = next;
                    }
                    while (next != null);

                }
                return root;
            }
        }

        /// <summary>
        /// Drops both lists by setting the fields to null. Any member that enumerates
        /// PrivateEffectList or SubElementList expects them to be non-null, so the element must not
        /// be used after this runs.
        /// </summary>
        private void releaseLists()
        {
            List<EffectElement> effectList = this.PrivateEffectList;
            if (effectList != null)
            {
                IDisposable disposableEffects = effectList as IDisposable;
                if (disposableEffects != null)
                    disposableEffects.Dispose();
                this.PrivateEffectList = null;
            }
            List<SubElement> subElements = this.SubElementList;
            if (subElements != null)
            {
                IDisposable disposableSubElements = subElements as IDisposable;
                if (disposableSubElements != null)
                    disposableSubElements.Dispose();
                this.SubElementList = null;
            }
        }

        private void release()
        {
            this.releaseLists();
        }

        /// <summary>
        /// Locks the monitor of the topmost ancestor, found by the same upward walk as LockElement.
        /// Monitor is re-entrant, so the same thread can nest calls. The matching exit must run on
        /// the same thread while the Parent chain is unchanged. Otherwise it targets a different
        /// object and Monitor.Exit throws.
        /// </summary>
        public void enter()
        {
            SourceElement root = this;
            MixElement next;
            MixElement parent = this.parentElement;
            if (parent != null)
            {

                MixElement element = parent;
                do
                {
                    root = element;
                    next = root.parentElement;
                    element = next;
                }
                while (next != null);

            }
            Monitor.Enter(root.lockObject);
        }

        /// <summary>
        /// Releases the monitor taken by enter. It repeats the upward walk, so the root it finds
        /// must be the one enter locked.
        /// </summary>
        public void exit()
        {
            SourceElement root = this;
            MixElement next;
            MixElement parent = this.parentElement;
            if (parent != null)
            {

                MixElement element = parent;
                do
                {
                    root = element;
                    next = root.parentElement;
                    element = next;
                }
                while (next != null);

            }
            Monitor.Exit(root.lockObject);
        }

        /// <summary>
        /// Appends an effect under the tree lock and points the effect's SourceElement back at this
        /// clip. The assert expects the effect not to be in the list yet. Adding it twice would
        /// make Draw apply it twice.
        /// </summary>
        public void AddEffect(EffectElement peffect)
        {
            sbyte isNew = !this.PrivateEffectList.Contains(peffect) ? (sbyte)1 : (sbyte)0;
            Debug.Assert(isNew != 0);
            try
            {
                this.enter();
                this.PrivateEffectList.Add(peffect);
                Debug.Assert(this.PrivateEffectList.Contains(peffect));
                peffect.SourceElement = this;
            }
            finally
            {

                this.exit();
            }
        }

        /// <summary>
        /// Removes the effect under the tree lock and clears its back-reference. The assert expects
        /// it to be present; List.Remove on a missing item changes nothing.
        /// </summary>
        public void RemoveEffect(EffectElement peffect)
        {
            Debug.Assert(this.PrivateEffectList.Contains(peffect));
            try
            {
                this.enter();
                this.PrivateEffectList.Remove(peffect);
                peffect.SourceElement = null;
            }
            finally
            {

                this.exit();
            }
        }

        /// <summary>
        /// dst_index counts positions after the effect has been removed. For example, moving A to 2
        /// in [A,B,C] gives [B,C] and then [B,C,A]. An index past the shortened count makes
        /// List.Insert throw ArgumentOutOfRangeException.
        /// </summary>
        public void MoveEffect(int dst_index, EffectElement peffect)
        {
            Debug.Assert(this.PrivateEffectList.Contains(peffect));
            try
            {
                this.enter();
                this.PrivateEffectList.Remove(peffect);
                this.PrivateEffectList.Insert(dst_index, peffect);
            }
            finally
            {

                this.exit();
            }
        }

        /// <summary>
        /// Returns the live backing list, not a copy, so callers that change it bypass the lock. It
        /// returns null after Dispose.
        /// </summary>
        public IList<EffectElement> EffectList
        {
            get
            {
                List<EffectElement> effectList = this.PrivateEffectList;
                if (effectList != null)
                    return effectList;
                else
                    return null;
            }
        }

        /// <summary>
        /// This flag and the four that follow are plain stored values that subclasses may override.
        /// The U1 marshalling attributes pass them as one-byte booleans across interop.
        /// </summary>
        public virtual bool hasAudio
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.hasAudioFlag;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.hasAudioFlag = value;
            }
        }

        public virtual bool hasVisual
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.hasVisualFlag;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.hasVisualFlag = value;
            }
        }

        public virtual bool isMovieSource
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.isMovieSourceFlag;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.isMovieSourceFlag = value;
            }
        }

        public virtual bool isTextSource
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.isTextSourceFlag;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.isTextSourceFlag = value;
            }
        }

        public virtual bool hasAnotherViewMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.hasAnotherViewModeFlag;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.hasAnotherViewModeFlag = value;
            }
        }

        /// <summary>
        /// Does nothing while no instance resource exists. Otherwise OnDraw renders the clip into
        /// the target and Cycle is called. Each effect then receives the reference and target
        /// textures, and Cycle is called only when that effect returns true. An effect that reports
        /// no drawing leaves the buffers as they were for the next effect.
        /// </summary>
        public virtual void Draw(CycleTarget output, DrawSchedule info)
        {
            bool drawn = true;
            if (Element.ResourceState.None == this.InstanceResourceState)
                return;
            this.OnDraw(output.GetTargetTexture(), info);
            output.Cycle();
            EffectElement effect;
            List<EffectElement>.Enumerator enumerator = this.PrivateEffectList.GetEnumerator();
            if (!enumerator.MoveNext())
                return;

            do
            {
                effect = enumerator.Current;
                // drawn is always true here, so this tests whether the effect reported that it
                // drew.
                if (drawn == effect.Draw(output.GetRefTexture(), output.GetTargetTexture(), info))
                    output.Cycle();
            }
            while (enumerator.MoveNext());
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isReadyToDraw(DrawSchedule schd)
        {
            return this.isResourceReady(schd);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isResourceReady(DrawSchedule schd)
        {
            if (this.isPlayTime(schd))
            {
                if (Element.ResourceState.Created != this.InstanceResourceState)
                    return false;
                EffectElement effect;
                List<EffectElement>.Enumerator enumerator = this.PrivateEffectList.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    effect = enumerator.Current;
                    if (!effect.isResourceReady(schd))
                        return false;
                }
            }
            else
            {
                if (schd.isStartTrigger && this.InstanceResourceState == Element.ResourceState.Creating)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Audio goes straight to the subclass. Effects are not applied to audio here.
        /// </summary>
        public virtual AudioPacket renderAudio(DrawSchedule info)
        {
            return this.onRenderAudio(info);
        }

        /// <summary>
        /// Creates the instance resource while the clip is in play time, or shortly before it, and
        /// clears it otherwise, then passes the same schedule to every effect. Creation starts only
        /// from None and clearing only from Creating or Created, so repeated calls in the same
        /// state do nothing.
        /// </summary>
        public override void ControlInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            // Pre-load window in seconds: 5 in normal playback and 0 in strict mode.
            int lookAheadSeconds;
            if (!schd.isStrictMode)
                lookAheadSeconds = 5;
            else
                lookAheadSeconds = 0;
            long timeToInPoint;
            bool inPlayTime = this.isPlayTime(schd);
            if (!inPlayTime && !schd.isParentPlayTime)
            {
                timeToInPoint = schd.timeToInPoint;
                long lookAheadTime = (long)lookAheadSeconds * 1000000000;
                // Pre-loads when the in point is within the window ahead, the schedule is not
                // paused, and it has not just seeked in accurate mode. With 5 s, timeToInPoint =
                // -3e9 gives 2e9 >= 0, so it pre-loads, while -6e9 gives -1e9 and does not. With a
                // 0 s window the two range tests cannot both hold, so strict mode never pre-loads.
                if (0L <= lookAheadTime + timeToInPoint && (timeToInPoint < 0L && (!schd.isSeeked || schd.seekMode != SeekMode.Accurate) && schd.state != PlayState.PAUSE))
                    inPlayTime = true;
            }
            if (inPlayTime)
            {
                if (Element.ResourceState.None == this.InstanceResourceState)
                    this.OnCreateInstanceResource(schd, setting);
            }
            else
            {
                if (Element.ResourceState.Creating == this.InstanceResourceState || Element.ResourceState.Created == this.InstanceResourceState)
                    this.OnClearInstanceResource();
            }

            List<EffectElement>.Enumerator enumerator = this.PrivateEffectList.GetEnumerator();
            if (!enumerator.MoveNext())
                return;

            do
            {
                enumerator.Current.ControlInstanceResource(schd, setting);
            }
            while (enumerator.MoveNext());
        }

        /// <summary>
        /// Clears this clip's resource unconditionally, whatever its state, and then each effect's.
        /// </summary>
        public override void ClearInstanceResource()
        {
            this.OnClearInstanceResource();
            List<EffectElement>.Enumerator enumerator = this.PrivateEffectList.GetEnumerator();
            if (!enumerator.MoveNext())
                return;

            do
            {
                enumerator.Current.ClearInstanceResource();
            }
            while (enumerator.MoveNext());
        }

        public virtual int Width
        {
            get
            {
                return this.widthValue;
            }

            set
            {
                this.widthValue = value;
            }
        }

        public virtual int Height
        {
            get
            {
                return this.heightValue;
            }

            set
            {
                this.heightValue = value;
            }
        }

        /// <summary>
        /// The size the clip is rendered at: Width and Height fitted into the engine's maximum
        /// input resolution, keeping the aspect ratio.
        /// </summary>
        public virtual unsafe int resultWidth
        {
            get
            {
                int width, height;
                this.limitSize(Engine.ResolutionMaxWidth, Engine.ResolutionMaxHeight, this.Width, this.Height, &width, &height);
                return width;
            }
        }

        /// <summary>
        /// Same fit as resultWidth, keeping the height. For example, 2000x1500 against a 1920x1080
        /// limit gives 1440x1080.
        /// </summary>
        public virtual unsafe int resultHeight
        {
            get
            {
                int width, height;
                this.limitSize(Engine.ResolutionMaxWidth, Engine.ResolutionMaxHeight, this.Width, this.Height, &width, &height);
                return height;
            }
        }

        /// <summary>
        /// True when the fit leaves both dimensions unchanged, i.e. the clip fits within the engine
        /// limit.
        /// </summary>
        public virtual bool isFullResolution
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (this.resultWidth == this.Width && this.resultHeight == this.Height)
                    return true;
                else
                    return false;
            }
        }

        public virtual long StartTime
        {
            get
            {
                return this.privateStartTime;
            }

            set
            {
                this.privateStartTime = value;
            }
        }

        /// <summary>
        /// End is the start of the last frame: StartTime - OneFrameTime + Duration. At 30 fps
        /// (33,333,333 ns) with start 0 and duration 1e9, EndTime is 966,666,667.
        /// </summary>
        public virtual long EndTime
        {
            get
            {
                long startLessOneFrame = this.privateStartTime - this.OneFrameTime;
                return this.Duration + startLessOneFrame;
            }

            // Inverse of the getter: Duration becomes one frame plus the distance from StartTime.
            // The absolute value means an end before the start still gives a positive length.
            // Setting Duration also recomputes FrameCount.
            set
            {
                long start = this.privateStartTime;
                long difference = value - start;
                long distance;
                if (difference < 0L)
                    distance = start - value;
                else
                    distance = difference;
                this.Duration = this.OneFrameTime + distance;
            }
        }

        public virtual double srcSpeed
        {
            get
            {
                return this.srcSpeedValue;
            }

            set
            {
                this.srcSpeedValue = value;
            }
        }

        /// <summary>
        /// Divides the stored source-time value by srcSpeed to give timeline time. At speed 2, a
        /// stored 4e9 reads as 2e9. A speed of 1, zero or a negative speed returns the stored value
        /// unchanged.
        /// </summary>
        public virtual long InPoint
        {
            get
            {
                if (this.srcSpeed != 1.0 && this.srcSpeed > 0.0)
                {
                    return (long)(this.privateInPoint / this.srcSpeed);
                }
                else
                    return this.privateInPoint;
            }
        }

        public virtual long OutPoint
        {
            get
            {
                if (this.srcSpeed != 1.0 && this.srcSpeed > 0.0)
                {
                    return (long)(this.privateOutPoint / this.srcSpeed);
                }
                else
                    return this.privateOutPoint;
            }
        }

        /// <summary>
        /// Inclusive length in nanoseconds: OutPoint - InPoint + 1.
        /// </summary>
        public virtual long ActualDuration
        {
            get
            {
                long oneMinusInPoint = 1L - this.InPoint;
                return this.OutPoint + oneMinusInPoint;
            }
        }

        /// <summary>
        /// Values come in timeline time and are stored times srcSpeed. The out point is always at
        /// least half a frame past the in point. Movie sources clamp the out point to EndTime.
        /// Other sources also reset Start, End and Duration to match the new range.
        /// </summary>
        public virtual void setInOutPoint(long @in, long @out)
        {
            if (this.isMovieSource)
            {
                this.privateInPoint = (long)(this.srcSpeed * @in);
                if (@out > this.EndTime)
                    @out = this.EndTime;
                this.privateOutPoint = (long)(this.srcSpeed * @out);
                if (this.privateOutPoint < this.OneFrameTime / 2L + this.privateInPoint)
                    this.privateOutPoint = this.OneFrameTime / 2L + this.privateInPoint;
            }
            else
            {
                // The half-frame minimum is applied in stored source time, before any timeline
                // property is read back.
                this.privateInPoint = (long)(this.srcSpeed * @in);
                this.privateOutPoint = (long)(this.srcSpeed * @out);
                if (this.privateOutPoint < this.OneFrameTime / 2L + this.privateInPoint)
                    this.privateOutPoint = this.OneFrameTime / 2L + this.privateInPoint;
                // StartTime is set first because the EndTime setter measures from it. The explicit
                // Duration then matches what that setter produced, so EndTime reads back as
                // OutPoint.
                this.StartTime = this.InPoint;
                this.EndTime = this.OutPoint;
                long span = this.EndTime - this.StartTime;
                this.Duration = this.OneFrameTime + span;
            }
        }

        /// <summary>
        /// Clamps the requested in point to at least StartTime and at most half a frame before
        /// OutPoint, then stores it scaled by srcSpeed. When StartTime lies past OutPoint minus
        /// half a frame, the second clamp wins.
        /// </summary>
        public virtual void setInPoint(long @in)
        {
            if (@in < this.StartTime)
                @in = this.StartTime;
            long halfFrameTime = this.OneFrameTime / 2L;
            if (@in > this.OutPoint - halfFrameTime)
            {
                long halfFrame = this.OneFrameTime / 2L;
                @in = this.OutPoint - halfFrame;
            }
            this.privateInPoint = (long)(this.srcSpeed * @in);
        }

        /// <summary>
        /// Clamps the out point to at most EndTime and at least half a frame after InPoint, then
        /// stores it scaled by srcSpeed. When the two limits cross, the lower bound wins.
        /// </summary>
        public virtual void setOutPoint(long @out)
        {
            if (@out > this.EndTime)
                @out = this.EndTime;
            long halfFrameTime = this.OneFrameTime / 2L;
            if (this.InPoint + halfFrameTime > @out)
            {
                long halfFrame = this.OneFrameTime / 2L;
                @out = this.InPoint + halfFrame;
            }
            this.privateOutPoint = (long)(this.srcSpeed * @out);
        }

        /// <summary>
        /// Reports whether any current effect has the same Info.Name as the given one, using
        /// string.CompareTo, which is culture-sensitive. The finally block releases the tree lock
        /// by repeating the walk that exit performs.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool hasSameNameEffect(EffectElement effect)
        {
            SourceElement root;
            MixElement next;
            bool found = false;
            try
            {
                this.enter();
                IEnumerator<EffectElement> enumerator = this.EffectList.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                        if (enumerator.Current.Info.Name.CompareTo(effect.Info.Name) == 0)
                        {
                            found = true;
                            break;
                        }
                }
                finally
                {
                    if (null != enumerator)
                        enumerator.Dispose();
                }
            }
            finally
            {
                root = this;
                MixElement parent = this.parentElement;
                if (parent != null)
                {

                    MixElement element = parent;
                    do
                    {
                        root = element;
                        next = root.parentElement;
                        element = next;
                    }
                    while (null != next);

                }
                Monitor.Exit(root.lockObject);
            }
            return found;
        }

        /// <summary>
        /// Duration is stored as given, and FrameCount becomes the truncated frame count: 1e9 at
        /// 33,333,333 ns per frame gives 30. A zero frame time gives 0 frames. Because the count
        /// uses the current OneFrameTime, the frame rate should be set before the duration.
        /// </summary>
        public virtual long Duration
        {
            get
            {
                return this.privateDuration;
            }

            set
            {
                this.privateDuration = value;
                long frameCount;
                if (this.OneFrameTime != 0.0)
                    frameCount = value / this.OneFrameTime;
                else
                    frameCount = 0L;
                this.privateFrameCount = frameCount;
            }
        }

        /// <summary>
        /// Setting the count rewrites Duration as an exact multiple of OneFrameTime. 30 frames at
        /// 33,333,333 gives 999,999,990, slightly less than one second.
        /// </summary>
        public virtual long FrameCount
        {
            get
            {
                return this.privateFrameCount;
            }

            set
            {
                this.privateFrameCount = value;
                this.privateDuration = this.OneFrameTime * value;
            }
        }

        /// <summary>
        /// Also derives OneFrameTime by truncation: 30 fps gives 33,333,333 ns. A rate of 0 gives a
        /// frame time of 0. Duration and FrameCount are not recomputed.
        /// </summary>
        public virtual double FrameRate
        {
            get
            {
                return this.privateFrameRate;
            }

            set
            {
                this.privateFrameRate = value;
                if (value != 0.0)
                    this.privateOneFrameTime = (long)(1.0 / value * 1.0E+09);
                else
                    this.privateOneFrameTime = 0L;
            }
        }

        /// <summary>
        /// Also derives FrameRate as 1e9 divided by the frame time. A frame time of 0 gives a rate
        /// of 0.
        /// </summary>
        public virtual long OneFrameTime
        {
            get
            {
                return this.privateOneFrameTime;
            }

            set
            {
                this.privateOneFrameTime = value;
                if (value != 0.0)
                    this.privateFrameRate = 1.0E+09 / value;
                else
                    this.privateFrameRate = 0.0;
            }
        }

        /// <summary>
        /// The root element always counts as playing. Any other element plays only while InPoint
        /// &lt;= renderTime &lt;= OutPoint, both ends inclusive, and its parent is also in play
        /// time.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool isPlayTime(DrawSchedule schd)
        {
            if (!schd.isRootElement)
            {
                if (this.OutPoint < schd.renderTime || (schd.renderTime < this.InPoint || !schd.isParentPlayTime))
                    return false;
            }
            return true;
        }

        public long Frame2Time(long frame)
        {
            return this.OneFrameTime * frame;
        }

        /// <summary>
        /// Uses integer division, so it truncates toward zero, also for negative times. A zero
        /// frame time gives frame 0.
        /// </summary>
        public long Time2Frame(long time)
        {
            if (this.OneFrameTime != 0.0)
                return time / this.OneFrameTime;
            else
                return 0L;
        }

        /// <summary>
        /// Snaps a time down to the start of its frame: at 33,333,333 ns per frame, 50,000,000
        /// becomes 33,333,333. A zero frame time returns 0.
        /// </summary>
        public long fixTime(long time)
        {
            long frames;
            if (this.OneFrameTime != 0.0)
                frames = time / this.OneFrameTime;
            else
                frames = 0L;
            return this.OneFrameTime * frames;
        }

        /// <summary>
        /// Expects the reader on an EffectList start element. Each child element is read as one
        /// effect: its CharCode attribute chooses the type through Engine.CreateEffectElement, and
        /// nested ParamList and Optional elements fill it in. Children without a CharCode, or whose
        /// type cannot be created, are skipped. An empty EffectList gives an empty list without
        /// moving the reader.
        /// </summary>
        public static List<EffectElement> loadEffectList(XmlReader reader)
        {
            if (reader.Name != "EffectList" || reader.NodeType != XmlNodeType.Element)
                Debug.Assert(false);
            List<EffectElement> effects = new List<EffectElement>();
            if (!reader.IsEmptyElement)
            {
                int listDepth = reader.Depth;
                if (reader.Read())
                {
                    do
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            string charCode = reader.GetAttribute("CharCode");
                            List<IParam> paramList = null;
                            Dictionary<string, string> optionalData = null;
                            int effectDepth = reader.Depth;
                            string effectName = reader.Name;
                            // The inner loop stops on the effect's own end element at the same
                            // depth, so a nested element with the same name does not end it early.
                            // The outer loop then moves past that end element.
                            if (!reader.IsEmptyElement && reader.Read())
                            {
                                do
                                {
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        if (reader.Name == "ParamList")
                                            paramList = Element.loadParameterList(reader);
                                        else if (reader.Name == "Optional")
                                            optionalData = Element.loadOptionalData(reader);
                                    }
                                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == effectName && reader.Depth == effectDepth)
                                        break;
                                }
                                while (reader.Depth > effectDepth && reader.Read());
                            }
                            if (charCode != null)
                            {
                                EffectElement effect = Engine.CreateEffectElement(charCode);
                                if (effect != null)
                                {
                                    if (paramList != null)
                                        effect.setParameter(paramList);
                                    if (optionalData != null)
                                        effect.setOptionalData(optionalData);
                                    effects.Add(effect);
                                }
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "EffectList" && reader.Depth == listDepth)
                            break;
                    }
                    while (reader.Depth > listDepth && reader.Read());
                }
            }
            return effects;
        }

        /// <summary>
        /// Empties the current list first, so an empty input leaves the clip with no effects. Each
        /// input is then added through AddEffect, which takes the lock and sets the effect's
        /// back-reference.
        /// </summary>
        public virtual void setEffect(List<EffectElement> input_effects)
        {
            this.PrivateEffectList.Clear();
            EffectElement effect;
            List<EffectElement>.Enumerator enumerator = input_effects.GetEnumerator();
            if (!enumerator.MoveNext())
                return;

            do
            {
                effect = enumerator.Current;
                this.AddEffect(effect);
            }
            while (enumerator.MoveNext());
        }

        /// <summary>
        /// Expects the reader on a LayerTransform start element. Baseline attributes are parsed
        /// with the invariant culture, to match writeTransformParam, and only when the element is
        /// not empty. Children are matched by CharCode or Name: Rotate and Scale among the
        /// ParamDouble elements, Translate and AnchorPoint among the ParamVector2 elements.
        /// Anything else, and any part that is missing, keeps the default from a new
        /// TransformParam.
        /// </summary>
        public static TransformParam loadLayerTransform(XmlReader reader)
        {
            if (reader.Name != "LayerTransform" || reader.NodeType != XmlNodeType.Element)
                Debug.Assert(false);
            TransformParam transformParam = new TransformParam();
            if (!reader.IsEmptyElement)
            {
                string baselineWidth = reader.GetAttribute("BaselineWidth");
                if (null != baselineWidth)
                    transformParam.baselineWidth = double.Parse(baselineWidth, CultureInfo.InvariantCulture);
                string baselineHeight = reader.GetAttribute("BaselineHeight");
                if (null != baselineHeight)
                    transformParam.baselineHeight = double.Parse(baselineHeight, CultureInfo.InvariantCulture);
                int depth = reader.Depth;
                if (reader.Read())
                {
                    do
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "ParamDouble")
                            {
                                IParam doubleParam = ParameterListLoad.ParameterListLoad_Element(reader);
                                if (doubleParam != null)
                                {
                                    if (!(doubleParam.CharCode == "Rotate") && !(doubleParam.Name == "Rotate"))
                                    {
                                        if (doubleParam.CharCode == "Scale" || doubleParam.Name == "Scale")
                                            transformParam.scale = (ParamDouble)doubleParam;
                                    }
                                    else
                                        transformParam.rotate = (ParamDouble)doubleParam;
                                }
                            }
                            else if (reader.Name == "ParamVector2")
                            {
                                IParam vectorParam = ParameterListLoad.ParameterListLoad_Element(reader);
                                if (vectorParam != null)
                                {
                                    if (!(vectorParam.CharCode == "Translate") && !(vectorParam.Name == "Translate"))
                                    {
                                        if (vectorParam.CharCode == "AnchorPoint" || vectorParam.Name == "AnchorPoint")
                                            transformParam.anchorPoint = (ParamVector2)vectorParam;
                                    }
                                    else
                                        transformParam.translate = (ParamVector2)vectorParam;
                                }
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "LayerTransform" && reader.Depth == depth)
                            break;
                    }
                    while (reader.Depth > depth && reader.Read());
                }
            }
            return transformParam;
        }

        /// <summary>
        /// Marks the transform as initialised, so it is saved and is rescaled rather than re-fitted
        /// by updateLayerTransform.
        /// </summary>
        public virtual void setTransform(TransformParam transform)
        {
            this.isInitLayerTransform = true;
            this.transform = transform;
        }

        /// <summary>
        /// Always records the baseline. It then stops without marking the transform as initialised
        /// while Width or Height is 0, because the fit divides by them. designated_param limits the
        /// reset to scale, translate or rotate. A null or unmatched value resets all three. The
        /// anchor is reset to the clip centre in every case.
        /// </summary>
        public void initLayerTransform(double baseline_width, double baseline_height, string designated_param)
        {
            this.transform.baselineWidth = baseline_width;
            this.transform.baselineHeight = baseline_height;
            if (this.Width == 0 || this.Height == 0)
                return;
            this.isInitLayerTransform = true;
            // Contain-fit: try height first, and fall back to width if the clip would overflow.
            // For a 4000x2000 clip on a 1920x1080 baseline, 1080/2000 = 0.54 gives 2160 > 1920, so
            // the scale becomes 1920/4000 = 0.48.
            double fitScale = this.transform.baselineHeight / this.Height;
            if (this.Width * fitScale > this.transform.baselineWidth)
                fitScale = this.transform.baselineWidth / this.Width;
            bool resetScale = false;
            bool resetTranslate = false;
            bool resetRotate = false;
            if (designated_param != null)
            {
                if (designated_param.CompareTo(TransformParam.CharCodeScale) == 0)
                    resetScale = true;
                else if (designated_param.CompareTo(TransformParam.CharCodeTranslate) == 0)
                    resetTranslate = true;
                else if (designated_param.CompareTo(TransformParam.CharCodeRotate) == 0)
                    resetRotate = true;
            }
            if (false == resetScale && false == resetTranslate && false == resetRotate)
            {
                resetRotate = true;
                resetTranslate = true;
                resetScale = true;
            }
            this.transform.anchorPoint.ValueNotAnimated = new Vector2((float)(this.Width * 0.5), (float)(this.Height * 0.5));
            if (resetScale)
                this.transform.scale.ValueNotAnimated = fitScale;
            double anchorX = this.transform.anchorPoint.ValueNotAnimated.x;
            double halfBaselineWidth = this.transform.baselineWidth * 0.5;
            // With the anchor at the clip centre, the terms cancel and translate lands on the
            // baseline centre, e.g. (960, 540) for 1920x1080.
            double translateX = halfBaselineWidth - this.Width * 0.5 + anchorX;
            double anchorY = this.transform.anchorPoint.ValueNotAnimated.y;
            double halfBaselineHeight = this.transform.baselineHeight * 0.5;
            double translateY = halfBaselineHeight - this.Height * 0.5 + anchorY;
            if (resetTranslate)
                this.transform.translate.ValueNotAnimated = new Vector2((float)translateX, (float)translateY);
            if (!resetRotate)
                return;
            this.transform.rotate.ValueNotAnimated = 0.0;
        }

        /// <summary>
        /// Resets all three components by passing no designated parameter.
        /// </summary>
        public void initLayerTransform(double baseline_width, double baseline_height)
        {
            this.initLayerTransform(baseline_width, baseline_height, null);
        }

        /// <summary>
        /// Rescales an existing transform when the baseline size changes. Scale and translate are
        /// multiplied by the height ratio, and the value and keyframes are shifted so the content
        /// stays centred horizontally. The baseline must be updated last, because the ratio reads
        /// the old one.
        /// </summary>
        public void updateLayerTransform(double baseline_width, double baseline_height)
        {
            if (this.isInitLayerTransform)
            {
                TransformParam current = this.transform;
                // Example: moving from a 1920x1080 baseline to 1080x1080 gives ratio 1, and
                // keyframes shift by (1080 - 1920)/2 = -420 on x. Moving to 1280x720 gives ratio
                // 2/3, scale 0.48 becomes 0.32, and the shift is 0. A transform that was never
                // initialised is fitted fresh instead.
                double ratio = baseline_height / current.baselineHeight;
                this.transform.scale.ValueNotAnimated = current.scale.ValueNotAnimated * ratio;
                this.transform.translate.ValueNotAnimated.x = (float)(this.transform.translate.ValueNotAnimated.x * ratio);
                this.transform.translate.ValueNotAnimated.y = (float)(this.transform.translate.ValueNotAnimated.y * ratio);
                Vector2 translate = this.transform.translate.ValueNotAnimated;
                translate.x = (float)((double)(float)((baseline_width - this.transform.baselineWidth * ratio) * 0.5) + (double)translate.x);
                this.transform.scale.MultiplyKeyframeValue(ratio);
                float floatRatio = (float)ratio;
                this.transform.translate.MultiplyKeyframeValue(new Vector2(floatRatio, floatRatio));
                this.transform.translate.ShiftKeyframeValue(new Vector2((float)((baseline_width - this.transform.baselineWidth * ratio) * 0.5), 0.0f));
            }
            else
                this.initLayerTransform(baseline_width, baseline_height, null);
            this.transform.baselineWidth = baseline_width;
            this.transform.baselineHeight = baseline_height;
        }

        /// <summary>
        /// Samples anchor, uniform scale, translate and rotation at the given time. The offset
        /// passed on is translate minus anchor, which is (0,0) right after initLayerTransform has
        /// centred both.
        /// </summary>
        public Matrix44 getLayerTransform(long time)
        {
            Vector2 anchor = this.transform.anchorPoint.GetValue(time);
            float scale = (float)this.transform.scale.GetValue(time);
            Vector2 translate = this.transform.translate.GetValue(time);
            float angle = (float)this.transform.rotate.GetValue(time);
            Vector2 offset = new Vector2((float)((double)translate.x - (double)anchor.x), (float)((double)translate.y - (double)anchor.y));
            Matrix44 matrix = new Matrix44();
            matrix.SetTransform2D(anchor, new Vector2(scale, scale), angle, offset);
            return matrix;
        }

        /// <summary>
        /// Shows or hides the "Transform" checkbox added by the constructor. It does nothing if
        /// that parameter is not found.
        /// </summary>
        public void layerTransformAnimationCheckIsVisible([MarshalAs(UnmanagedType.U1)] bool is_visible)
        {
            IParam transformSwitch = this.findParam("Transform");
            if (transformSwitch == null)
                return;
            transformSwitch.Visible = is_visible;
        }

        /// <summary>
        /// Reads the Animated flag of the same "Transform" checkbox, and gives false when the
        /// parameter is missing.
        /// </summary>
        public bool layerTransformIsAnimated
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                IParam transformSwitch = this.findParam("Transform");
                if (transformSwitch != null)
                    return transformSwitch.Animated;
                else
                    return false;
            }
        }

        /// <summary>
        /// Writes nothing at all when the list is empty. loadSubElementList is only reached when
        /// the node exists.
        /// </summary>
        public void writeSubElementList(ProjectWriter writer)
        {
            if (this.SubElementList.Count <= 0)
                return;
            writer.beginNode(SourceElement.SubElementListName);
            SubElement subElement;
            List<SubElement>.Enumerator enumerator = this.SubElementList.GetEnumerator();
            while (enumerator.MoveNext())
            {
                subElement = enumerator.Current;
                subElement.save(writer);
            }
            writer.endNode();
        }

        /// <summary>
        /// Expects the reader on a SubElementList start element. Only the three text setting kinds
        /// are recognised, by element name. Any other child is skipped, as is one whose loader
        /// returns null.
        /// </summary>
        public static List<SubElement> loadSubElementList(XmlReader reader)
        {
            if (reader.Name != SourceElement.SubElementListName || reader.NodeType != XmlNodeType.Element)
                Debug.Assert(false);
            List<SubElement> subElements = new List<SubElement>();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                if (reader.Read())
                {
                    do
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            SubElement subElement = null;
                            if (reader.Name == TextTemplateSetting.MyName)
                                subElement = TextTemplateSetting.load(reader);
                            else if (reader.Name == TextPropertySetting.MyName)
                                subElement = TextPropertySetting.load(reader);
                            else if (reader.Name == TextDropShadowSetting.MyName)
                                subElement = TextDropShadowSetting.load(reader);
                            if (subElement != null)
                                subElements.Add(subElement);
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == SourceElement.SubElementListName && reader.Depth == depth)
                            break;
                    }
                    while (reader.Depth > depth && reader.Read());
                }
            }
            return subElements;
        }

        /// <summary>
        /// Replaces each existing entry with an input that has the same Info.Name and exactly the
        /// same runtime type. If several inputs match, the last one wins. Inputs that match nothing
        /// are ignored, so the list never grows. A null input or an empty existing list changes
        /// nothing.
        /// </summary>
        public virtual void setSubElement(List<SubElement> input_subElements)
        {
            if (input_subElements == null)
                return;
            int index = 0;
            if (0 >= this.SubElementList.Count)
                return;
            do
            {
                SubElement existing = this.SubElementList[index];
                SubElement input;
                List<SubElement>.Enumerator enumerator = input_subElements.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    do
                    {
                        input = enumerator.Current;
                        if (existing.Info.Name.CompareTo(input.Info.Name) == 0 && existing.GetType().Equals(input.GetType()))
                            this.SubElementList[index] = input;
                    }
                    while (enumerator.MoveNext());
                }
                index = index + 1;
            }
            while (index < this.SubElementList.Count);
        }

        /// <summary>
        /// Only assemblies that share this code can set the parent. The enter/exit lock walk
        /// follows this link, so it should not change while the lock is held.
        /// </summary>
        public MixElement Parent
        {
            get
            {
                return this.parentElement;
            }

            internal set
            {
                this.parentElement = value;
            }
        }

        /// <summary>
        /// Both paths release the lists and then pass the same flag to the base class. The finally
        /// blocks make sure the base cleanup still runs if releasing the lists throws.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.releaseLists();
                }
                finally
                {

                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    this.releaseLists();
                }
                finally
                {

                    base.Dispose(false);
                }
            }
        }

        public abstract void OnDraw(TargetTexture output, DrawSchedule info);

        public abstract AudioPacket onRenderAudio(DrawSchedule info);

        /// <summary>
        /// While the parent is not in play time, the start is taken back to the in point through
        /// timeToInPoint. Otherwise it is the render time. Either way it is clamped to
        /// StartTime..EndTime, so, for example, a render time before StartTime returns StartTime.
        /// </summary>
        protected long getPlayStartTime(DrawSchedule schd)
        {
            long playStart;
            if (!schd.isParentPlayTime)
                playStart = schd.renderTime - schd.timeToInPoint;
            else
                playStart = schd.renderTime;
            if (playStart < this.StartTime)
                playStart = this.StartTime;
            if (playStart > this.EndTime)
                playStart = this.EndTime;
            return playStart;
        }

        /// <summary>
        /// Writes nothing when there are no effects, so loadEffectList runs only if the node is
        /// present. Effects are saved in list order, which is the order Draw applies them.
        /// </summary>
        protected void writeEffectList(ProjectWriter writer)
        {
            if (this.PrivateEffectList.Count <= 0)
                return;
            writer.beginNode("EffectList");
            EffectElement effect;
            List<EffectElement>.Enumerator enumerator = this.PrivateEffectList.GetEnumerator();
            while (enumerator.MoveNext())
            {
                effect = enumerator.Current;
                effect.save(writer);
            }
            writer.endNode();
        }

        /// <summary>
        /// Skipped until the transform is initialised, so a clip whose size was zero at fit time
        /// saves no transform. The baselines are written with the invariant culture that
        /// loadLayerTransform parses.
        /// </summary>
        protected void writeTransformParam(ProjectWriter writer)
        {
            if (!this.isInitLayerTransform)
                return;
            writer.beginNode("LayerTransform");
            writer.writeAttribute("BaselineWidth", this.transform.baselineWidth.ToString(CultureInfo.InvariantCulture));
            writer.writeAttribute("BaselineHeight", this.transform.baselineHeight.ToString(CultureInfo.InvariantCulture));
            this.transform.anchorPoint.save(writer);
            this.transform.scale.save(writer);
            this.transform.translate.save(writer);
            this.transform.rotate.save(writer);
            writer.endNode();
        }

        /// <summary>
        /// Fits the input inside the maximum size while keeping the aspect ratio, using integer
        /// arithmetic. For example, 4000x2000 in 1920x1080 first limits the longer side to 1920 and
        /// gives 1920x960. 2000x1500 first gives 1920x1440, which is too tall, so the second pass
        /// limits the height and gives 1440x1080.
        /// </summary>
        protected unsafe void limitSize(int max_width, int max_height, int in_width, int in_height, int* out_width, int* out_height)
        {
            *out_width = in_width;
            *out_height = in_height;
            if (in_width >= in_height)
            {
                if (in_width > max_width)
                {
                    *out_width = max_width;
                    *out_height = max_width * in_height / in_width;
                }
            }
            else if (in_height > max_height)
            {
                *out_height = max_height;
                *out_width = max_height * in_width / in_height;
            }
            // Second pass: when limiting the longer side still leaves the other side too large,
            // that other side is limited instead.
            if (*out_width > max_width || *out_height > max_height)
            {
                if (in_width >= in_height)
                {
                    if (in_height > max_height)
                    {
                        *out_height = max_height;
                        *out_width = max_height * in_width / in_height;
                    }
                }
                else if (in_width > max_width)
                {
                    *out_width = max_width;
                    *out_height = max_width * in_height / in_width;
                }
            }
            // Last resort: if either side still exceeds the limit, both are set to the maximum,
            // and the aspect ratio is not kept.
            if (*out_width <= max_width && *out_height <= max_height)
                return;
            *out_width = max_width;
            *out_height = max_height;
        }
    }
}
