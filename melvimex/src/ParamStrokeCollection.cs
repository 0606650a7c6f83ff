/*
 * Keeps a timeline of ink edits and rebuilds from it the strokes visible at a given time, with
 * optional shaking applied afterwards. Each edit is a RecordInfo, kept sorted by start time.
 * buildVisible replays the records up to a time to get each stroke's written fraction, and
 * writeVisible clones and truncates those strokes into an output collection. A signature string
 * stored on each output lets a read skip rewriting a collection that already holds that state.
 * shakeProc then moves or recolours the output's strokes in place, after first restoring the
 * unshaken state. One lock guards the records and the view collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Xml;

namespace melvimex
{
    /// <summary>
    /// A stroke collection in which every stroke carries an id (a GUID string in the stroke's
    /// property data). A stroke added without one gets a new id; clones keep it, so records,
    /// views and edits name the same stroke. The layers of one drawn stroke share its id.
    /// </summary>
    public class GUIDStrokeCollection : StrokeCollection
    {
        /// <summary>
        /// The id is stored under this property key. Stroke.Clone copies property data, and ISF
        /// saving keeps it, so the id travels with clones and with saved projects.
        /// </summary>
        static readonly Guid StrokeIdProperty = new Guid("6f1c2a7e-3b84-4d5f-9e20-8a47c1d93b65");

        // Which record state and shake this collection holds (kept by ParamStrokeCollection).
        internal string recordSignature;
        /// <summary>
        /// isShaken is set once shakeProc has changed this collection's strokes; shakeTime and
        /// shakeKey name the frame and the arguments of that shake. writeVisible clears isShaken
        /// and shakeKey.
        /// </summary>
        internal bool isShaken;
        internal long shakeTime;
        internal string shakeKey;

        /// <summary>
        /// Returns null for a stroke that was never given an id.
        /// </summary>
        internal static string getStrokeId(Stroke stroke)
        {
            if (stroke.ContainsPropertyData(StrokeIdProperty))
                return (string)stroke.GetPropertyData(StrokeIdProperty);
            return null;
        }

        internal static void setStrokeId(Stroke stroke, string id)
        {
            // addStyledStrokes and replaceRecordInfo use this to put a chosen id on a clone, so
            // that every layer of a drawn stroke carries the same id.
            stroke.AddPropertyData(StrokeIdProperty, id);
        }

        protected override void OnStrokesChanged(StrokeCollectionChangedEventArgs e)
        {
            foreach (Stroke stroke in e.Added)
            {
                // Ids are assigned before base raises the change, so handlers already find one. A
                // stroke that arrives with an id, such as a clone from writeVisible, keeps it.
                if (getStrokeId(stroke) == null)
                    setStrokeId(stroke, Guid.NewGuid().ToString());
            }
            base.OnStrokesChanged(e);
        }
    }

    /// <summary>
    /// Strokes as collected on the canvas, handed over for recording. They get ids when they are
    /// recorded.
    /// </summary>
    public class CustomStrokeCollection : StrokeCollection
    {
    }

    /// <summary>
    /// Records strokes against time and rebuilds the strokes visible at a time. A record adds
    /// strokes, written point by point over its span, and removes strokes, unwritten backwards
    /// over the same span. The view collection (getStrokeCollection) holds the strokes at readTime.
    /// </summary>
    public class ParamStrokeCollection : IParam
    {
        // 記録情報
        class RecordInfo
        {
            public long startTime;
            public long endTime;
            // Layers of one drawn stroke are adjacent, back layer first.
            public List<Stroke> added = new List<Stroke>();
            public List<string> removed = new List<string>();

            /// <summary>
            /// Clones every stroke, so a copy can be transformed in place, as remakeRecordInfo
            /// does, without touching the original; the removed ids are strings and are simply
            /// copied over.
            /// </summary>
            public RecordInfo copy()
            {
                RecordInfo r = new RecordInfo();
                r.startTime = startTime;
                r.endTime = endTime;
                foreach (Stroke s in added)
                    r.added.Add(s.Clone());
                r.removed.AddRange(removed);
                return r;
            }

            // 0 before the span, 1 after it; a span without length is written at once.
            public double progress(long time)
            {
                // For example, a span from 100 to 200 read at time 150 gives 0.5.
                if (time < startTime)
                    return 0.0;
                if (endTime <= startTime || time >= endTime)
                    return 1.0;
                return (double)(time - startTime) / (endTime - startTime);
            }
        }

        // 表示中のストローク (shown: written part, 0..1)
        struct VisibleStroke
        {
            public Stroke stroke;
            public string id;
            public double shown;

            public int pointCount()
            {
                if (shown <= 0.0)
                    return 0;
                int n = stroke.StylusPoints.Count;
                // For example, shown 0.5 on a 7-point stroke gives ceil(3.5) = 4 points. Any
                // positive shown gives at least one point, and the count never exceeds the
                // stroke's own.
                return Math.Min(n, (int)Math.Ceiling(shown * n));
            }
        }

        // Colour tone of a style layer: 0 pen colour, 1 pen colour tinted to white, 2 mono (white).
        static readonly Guid LayerToneProperty = new Guid("c3e8d0b4-71a2-4f6e-b5d9-0e2f84a6c713");

        List<RecordInfo> records;          // sorted by startTime
        /// <summary>
        /// Bumped on every recording change and placed at the start of each signature. A collection
        /// written before the change then stops counting as current, even when it shows the same
        /// points.
        /// </summary>
        int recordVersion;
        GUIDStrokeCollection strokeCollection;
        object lockObject;

        public bool isUpdated;             // the view collection changed since getStrokeCollection
        public long readTime;              // time the view collection was read at
        public bool restrictRendering;
        public bool isAllClearMode;        // all erase mode: no recorded stroke is shown

        public string Name { get; set; }
        public string CharCode { get; set; }
        public bool Visible { get; set; }
        public bool Animated { get; set; }

        /// <summary>
        /// view_collection is kept as it is rather than copied; later recording changes and reads
        /// rewrite it in place.
        /// </summary>
        public ParamStrokeCollection(string name, string code, GUIDStrokeCollection view_collection)
        {
            Name = name;
            CharCode = code;
            Visible = true;
            Animated = false;
            records = new List<RecordInfo>();
            strokeCollection = view_collection;
            lockObject = new object();
        }

        public ParamStrokeCollection()
            : this("", "", new GUIDStrokeCollection())
        {
        }

        // 参照開始/終了 (brackets reads and writes of the public fields)
        public void startReference()
        {
            // Monitor locks are re-entrant, so the same thread can still call the locking methods
            // here between startReference and endReference. Each call to startReference needs a
            // matching endReference on the same thread.
            System.Threading.Monitor.Enter(lockObject);
        }

        public void endReference()
        {
            System.Threading.Monitor.Exit(lockObject);
        }

        public GUIDStrokeCollection getStrokeCollection()
        {
            lock (lockObject)
            {
                // Clearing isUpdated marks the change as seen. The live collection is returned,
                // and later changes rewrite it in place.
                isUpdated = false;
                return strokeCollection;
            }
        }

        //-------------------
        // 記録
        //-------------------

        // ストロークを記録する: add is written over start_time..end_time in the given style, and
        // the strokes named by remove are unwritten over the same span. optional_data is not used.
        public void writeRecordInfo(long start_time, long end_time, CustomStrokeCollection add, GUIDStrokeCollection remove, bool update_view, StrokeStyleMode style_mode, object optional_data)
        {
            lock (lockObject)
            {
                RecordInfo record = new RecordInfo();
                record.startTime = start_time;
                record.endTime = end_time;
                if (add != null)
                {
                    foreach (Stroke drawn in add)
                    {
                        // A drawn stroke that already has an id passes that id to all its layers,
                        // so later edits that name it find every layer.
                        string id = GUIDStrokeCollection.getStrokeId(drawn);
                        if (id == null)
                            id = Guid.NewGuid().ToString();
                        addStyledStrokes(record.added, drawn, id, style_mode);
                    }
                }
                if (remove != null)
                    record.removed.AddRange(idsOf(remove));

                // 開始時間順に挿入(同じ開始時間なら後ろに)
                int pos = records.Count;
                // Steps back only past records that start later, so a record with an equal start
                // goes after the existing ones. For example, starts [0,100,100,300] with a new
                // start of 100 give pos 3.
                while (pos > 0 && records[pos - 1].startTime > start_time)
                    pos--;
                records.Insert(pos, record);

                // recordChanged relies on the lock taken above.
                recordChanged(update_view);
            }
        }

        // 書字の状態に応じてストロークを重ねる
        static void addStyledStrokes(List<Stroke> to, Stroke drawn, string id, StrokeStyleMode style_mode)
        {
            // Tones from the front layer backwards; each back layer is one pen width wider.
            int[] tones;
            // Tone arrays list the layers from front to back. For example,
            // ThreeStrokes2ndBackIsMono gives a tinted front layer, a pen-coloured middle layer
            // and a white back layer.
            switch (style_mode)
            {
                case StrokeStyleMode.TwoStrokes:
                    tones = new int[] { 0, 2 };
                    break;
                case StrokeStyleMode.ThreeStrokes1stBackIsMono:
                    tones = new int[] { 0, 2, 0 };
                    break;
                case StrokeStyleMode.ThreeStrokes2ndBackIsMono:
                    tones = new int[] { 1, 0, 2 };
                    break;
                default:
                    tones = new int[] { 0 };
                    break;
            }

            Color pen = drawn.DrawingAttributes.Color;
            // Walks from the back layer to the front, so the widest layer enters the list first
            // and the front layer comes last. buildVisible and nextDrawn rely on this adjacency.
            for (int layer = tones.Length - 1; layer >= 0; layer--)
            {
                Stroke s = drawn.Clone();
                GUIDStrokeCollection.setStrokeId(s, id);
                s.AddPropertyData(LayerToneProperty, tones[layer]);
                // Layer n is (1 + n) times the pen size. With a pen width of 4, the layers are 4,
                // 8 and 12 wide.
                s.DrawingAttributes.Width = drawn.DrawingAttributes.Width * (1 + layer);
                s.DrawingAttributes.Height = drawn.DrawingAttributes.Height * (1 + layer);
                s.DrawingAttributes.Color = toneColor(pen, tones[layer]);
                to.Add(s);
            }
        }

        static Color toneColor(Color pen, int tone)
        {
            // Alpha is kept in every tone. Tone 1 moves each channel halfway to white, so R 0
            // becomes 127 and R 255 stays 255.
            if (tone == 2)
                return Color.FromArgb(pen.A, 255, 255, 255);
            if (tone == 1)
                return Color.FromArgb(pen.A, (byte)((pen.R + 255) / 2), (byte)((pen.G + 255) / 2), (byte)((pen.B + 255) / 2));
            return pen;
        }

        static int layerTone(Stroke s)
        {
            // A stroke without the property counts as tone 0, the plain pen colour.
            if (s.ContainsPropertyData(LayerToneProperty))
                return (int)s.GetPropertyData(LayerToneProperty);
            return 0;
        }

        static List<string> idsOf(StrokeCollection strokes)
        {
            List<string> ids = new List<string>();
            foreach (Stroke s in strokes)
            {
                string id = GUIDStrokeCollection.getStrokeId(s);
                // The layers of one drawn stroke share an id, so the id is listed once.
                if (id != null && !ids.Contains(id))
                    ids.Add(id);
            }
            return ids;
        }

        // ストロークを記録から削除する(筆記アニメーションごと)
        public void removeRecordInfo(GUIDStrokeCollection remove, bool update_view)
        {
            lock (lockObject)
            {
                // Any layer or clone of a drawn stroke yields its id, so the whole drawn stroke
                // goes from every record.
                List<string> ids = idsOf(remove);
                foreach (RecordInfo record in records)
                {
                    // Removes both the layers with these ids and any erasures naming them, so the
                    // strokes neither appear nor get erased.
                    record.added.RemoveAll(s => ids.Contains(GUIDStrokeCollection.getStrokeId(s)));
                    record.removed.RemoveAll(id => ids.Contains(id));
                }
                // Records left with nothing to add or erase are dropped.
                records.RemoveAll(r => r.added.Count == 0 && r.removed.Count == 0);

                recordChanged(update_view);
            }
        }

        // 記録中のストロークを置換する: the new strokes take the place and time of the first old
        // stroke found, and later erasures of the old strokes erase the new ones.
        public void replaceRecordInfo(GUIDStrokeCollection old_collection, GUIDStrokeCollection new_collection, bool update_view)
        {
            lock (lockObject)
            {
                List<string> old_ids = idsOf(old_collection);

                RecordInfo target = null;
                int index = -1;
                foreach (RecordInfo record in records)
                {
                    // Records are scanned in time order, so target is the earliest record that
                    // adds an old stroke, and index is that stroke's place in it.
                    index = record.added.FindIndex(s => old_ids.Contains(GUIDStrokeCollection.getStrokeId(s)));
                    if (index >= 0)
                    {
                        target = record;
                        break;
                    }
                }

                List<Stroke> replacement = new List<Stroke>();
                foreach (Stroke s in new_collection)
                {
                    // New strokes are cloned so the caller's collection stays separate. A stroke
                    // without an id gets a new one, while strokes with ids keep them.
                    Stroke copy = s.Clone();
                    if (GUIDStrokeCollection.getStrokeId(copy) == null)
                        GUIDStrokeCollection.setStrokeId(copy, Guid.NewGuid().ToString());
                    replacement.Add(copy);
                }
                List<string> new_ids = new List<string>();
                foreach (Stroke s in replacement)
                {
                    string id = GUIDStrokeCollection.getStrokeId(s);
                    if (!new_ids.Contains(id))
                        new_ids.Add(id);
                }

                foreach (RecordInfo record in records)
                {
                    record.added.RemoveAll(s => old_ids.Contains(GUIDStrokeCollection.getStrokeId(s)));
                    // An erasure that named any old id now names every new id, so erasing the old
                    // strokes erases their replacement at the same time.
                    if (record.removed.RemoveAll(id => old_ids.Contains(id)) > 0)
                    {
                        foreach (string id in new_ids)
                        {
                            if (!record.removed.Contains(id))
                                record.removed.Add(id);
                        }
                    }
                }
                if (target != null)
                    target.added.InsertRange(index, replacement);
                // Records emptied by the removals above are dropped.
                records.RemoveAll(r => r.added.Count == 0 && r.removed.Count == 0);

                recordChanged(update_view);
            }
        }

        // 記録したストローク座標を再計算する (scales every recorded point)
        public void remakeRecordInfo(double x_rate, double y_rate, bool update_view)
        {
            lock (lockObject)
            {
                // Scales each axis on its own about the origin. With x_rate 0.5, a point at (200,
                // 100) moves to (100, 100 * y_rate). The false argument leaves the stylus tip
                // shape unscaled.
                Matrix scale = new Matrix(x_rate, 0, 0, y_rate, 0, 0);
                foreach (RecordInfo record in records)
                {
                    foreach (Stroke s in record.added)
                        s.Transform(scale, false);
                }

                recordChanged(update_view);
            }
        }

        // 記録をクリアする
        public void clearRecordInfo()
        {
            lock (lockObject)
            {
                records.Clear();
                // A cleared record always rewrites the view, leaving it empty.
                recordChanged(true);
            }
        }

        void recordChanged(bool update_view)
        {
            // Callers hold lockObject. Without update_view the view collection is left as it is,
            // but the new version makes its signature stale, so the next readRecordInfo rewrites
            // it.
            recordVersion++;
            if (update_view)
            {
                List<VisibleStroke> visible = buildVisible(readTime);
                writeVisible(visible, signatureOf(visible), strokeCollection);
                isUpdated = true;
            }
        }

        //-------------------
        // 読み込み
        //-------------------

        // 指定時間に見えるストロークを出力に読み込む。Returns whether output changed; refresh
        // rewrites it anyway. The view collection follows to read_time too.
        public bool readRecordInfo(bool refresh, long read_time, GUIDStrokeCollection output)
        {
            lock (lockObject)
            {
                // The visible state and its signature are built once and serve both output and the
                // view collection.
                List<VisibleStroke> visible = buildVisible(read_time);
                string signature = signatureOf(visible);
                // readTime is updated even when nothing is rewritten, so later recording changes
                // rebuild the view at this time.
                readTime = read_time;

                // Output is rewritten when refresh is set, when its signature differs, or when it
                // holds a shake of another time. A shake of this same time over a matching
                // signature is kept.
                bool changed = refresh || !isCurrent(output, signature, read_time);
                if (changed)
                    writeVisible(visible, signature, output);

                // When output is the view collection itself, only the flag needs setting.
                // Otherwise the view collection is brought to the same state as well, if it lags
                // behind.
                if (output == strokeCollection)
                {
                    if (changed)
                        isUpdated = true;
                }
                else if (!isCurrent(strokeCollection, signature, read_time))
                {
                    writeVisible(visible, signature, strokeCollection);
                    isUpdated = true;
                }
                return changed;
            }
        }

        // Holds the given record state, unshaken or shaken at this time.
        static bool isCurrent(GUIDStrokeCollection c, string signature, long time)
        {
            // For example, a collection shaken at time 500 over a matching signature is current
            // when read at 500 but not at 600.
            return c.recordSignature == signature && (!c.isShaken || c.shakeTime == time);
        }

        List<VisibleStroke> buildVisible(long time)
        {
            List<VisibleStroke> visible = new List<VisibleStroke>();
            // All-clear mode shows nothing, whatever the records hold.
            if (isAllClearMode)
                return visible;

            foreach (RecordInfo record in records)
            {
                // Records are sorted by start time, so the first one not yet started ends the
                // replay.
                if (time < record.startTime)
                    break;
                double progress = record.progress(time);

                // 消去: unwritten backwards over the span
                if (record.removed.Count > 0)
                {
                    // An erasure reaches only strokes already in the list, and it runs before this
                    // record's additions, so a record never erases what it adds itself. Walking
                    // backwards keeps the indices valid across RemoveAt.
                    for (int i = visible.Count - 1; i >= 0; i--)
                    {
                        if (!record.removed.Contains(visible[i].id))
                            continue;
                        if (progress >= 1.0)
                        {
                            visible.RemoveAt(i);
                        }
                        else
                        {
                            VisibleStroke v = visible[i];
                            // At erase progress 0.25, a stroke shows at most 0.75 of its points.
                            // Min keeps a stroke that is only partly written from showing more
                            // than is written.
                            v.shown = Math.Min(v.shown, 1.0 - progress);
                            visible[i] = v;
                        }
                    }
                }

                // 追加: drawn strokes are written one after another; their layers share a share
                int total = 0;
                // Counts each drawn stroke once, using its first layer, since all its layers are
                // clones with the same points.
                for (int i = 0; i < record.added.Count; i = nextDrawn(record.added, i))
                    total += record.added[i].StylusPoints.Count;
                double written = progress * total;
                int offset = 0;
                for (int i = 0; i < record.added.Count; )
                {
                    int count = record.added[i].StylusPoints.Count;
                    // Strokes are written one after another. With drawn strokes of 10 and 30
                    // points at progress 0.5, written is 20: the first shows 1.0 and the second
                    // (20 - 10) / 30, which pointCount turns into 10 points.
                    double shown = Math.Max(0.0, Math.Min(1.0, (written - offset) / count));
                    int next = nextDrawn(record.added, i);
                    // All the layers of one drawn stroke get the same shown fraction, so they grow
                    // together.
                    for (int j = i; j < next; j++)
                    {
                        VisibleStroke v = new VisibleStroke();
                        v.stroke = record.added[j];
                        v.id = GUIDStrokeCollection.getStrokeId(record.added[j]);
                        v.shown = shown;
                        visible.Add(v);
                    }
                    offset += count;
                    i = next;
                }
            }
            return visible;
        }

        // Index after the run of layers sharing strokes[i]'s id.
        static int nextDrawn(List<Stroke> strokes, int i)
        {
            // Layers sharing an id sit next to each other, as addStyledStrokes adds them. For
            // example, ids a, a, a, b from i 0 give 3, so each drawn stroke is visited once.
            string id = GUIDStrokeCollection.getStrokeId(strokes[i]);
            int j = i + 1;
            while (j < strokes.Count && GUIDStrokeCollection.getStrokeId(strokes[j]) == id)
                j++;
            return j;
        }

        string signatureOf(List<VisibleStroke> visible)
        {
            // For example, version 5 with a two-layer stroke a at 4 points and a stroke b at 2
            // gives "5;a:4;a:4;b:2". Strokes at 0 points leave no entry.
            StringBuilder sb = new StringBuilder();
            sb.Append(recordVersion);
            foreach (VisibleStroke v in visible)
            {
                int k = v.pointCount();
                if (k > 0)
                    sb.Append(';').Append(v.id).Append(':').Append(k);
            }
            return sb.ToString();
        }

        static void writeVisible(List<VisibleStroke> visible, string signature, GUIDStrokeCollection output)
        {
            // Output is cleared, then filled with clones, so truncating and shaking never alter
            // the recorded strokes.
            output.Clear();
            foreach (VisibleStroke v in visible)
            {
                int k = v.pointCount();
                if (k <= 0)
                    continue;
                Stroke s = v.stroke.Clone();
                // Trailing points are dropped down to k. Since k is at least 1 here, every added
                // stroke keeps a point.
                for (int n = s.StylusPoints.Count; n > k; n--)
                    s.StylusPoints.RemoveAt(n - 1);
                output.Add(s);
            }
            // Records which state output now holds and marks it unshaken, so isCurrent and
            // shakeProc see a fresh write.
            output.recordSignature = signature;
            output.isShaken = false;
            output.shakeKey = null;
        }

        //-------------------
        // シェイキング
        //-------------------

        // シェイキングを適用する: read_time_pp is the phase (0..1) within the shake period. The
        // result depends only on the arguments, so the same call leaves output as it is.
        public bool shakeProc(bool refresh, long read_time, GUIDStrokeCollection output, double read_time_pp,
            StrokeMotionShakeMode motion_mode, StrokeMovementShakeMode movement_mode, StrokeColorShakeMode color_mode, StrokeBlinkShakeMode blink_mode,
            int width, int height)
        {
            lock (lockObject)
            {
                // "R" keeps the full phase in the key, so two different phases never share a key.
                string key = string.Format(CultureInfo.InvariantCulture, "{0}/{1:R}/{2}/{3}/{4}/{5}/{6}/{7}",
                    read_time, read_time_pp, (int)motion_mode, (int)movement_mode, (int)color_mode, (int)blink_mode, width, height);
                // The same arguments without refresh mean output already holds this exact shake,
                // so nothing is touched.
                if (!refresh && output.shakeKey == key)
                    return false;

                bool changed = false;
                // Shaking changed the strokes in place, so the unshaken strokes are rebuilt first;
                // otherwise each shake would pile onto the last one.
                if (output.isShaken)
                {
                    // 揺らす前の状態に戻す
                    List<VisibleStroke> visible = buildVisible(read_time);
                    writeVisible(visible, signatureOf(visible), output);
                    changed = true;
                }

                if (motion_mode != StrokeMotionShakeMode.None || movement_mode != StrokeMovementShakeMode.None
                    || color_mode != StrokeColorShakeMode.None || blink_mode != StrokeBlinkShakeMode.None)
                {
                    // The phase runs before the element's start too, so it is wrapped into 0..1.
                    double pp = read_time_pp - Math.Floor(read_time_pp);
                    // Groups come from output after the restore. Motion, movement, colour and
                    // blink then each change these same strokes in place, in that order.
                    List<List<Stroke>> groups = drawnGroups(output);
                    applyMotion(output, groups, pp, motion_mode);
                    applyMovement(groups, read_time, pp, movement_mode, width, height);
                    applyColor(groups, read_time, pp, color_mode);
                    applyBlink(groups, pp, blink_mode);
                    output.isShaken = true;
                    changed = true;
                }
                output.shakeKey = key;
                output.shakeTime = read_time;

                // Only a change to the view collection itself raises isUpdated.
                if (changed && output == strokeCollection)
                    isUpdated = true;
                return changed;
            }
        }

        // The layers of each drawn stroke, in order.
        static List<List<Stroke>> drawnGroups(StrokeCollection strokes)
        {
            List<List<Stroke>> groups = new List<List<Stroke>>();
            string last_id = null;
            foreach (Stroke s in strokes)
            {
                string id = GUIDStrokeCollection.getStrokeId(s);
                // A new group starts whenever the id changes, so the adjacent layers of one drawn
                // stroke land in one group. For example, ids a, a, b, a give three groups.
                if (groups.Count == 0 || id != last_id)
                    groups.Add(new List<Stroke>());
                groups[groups.Count - 1].Add(s);
                last_id = id;
            }
            return groups;
        }

        static Rect boundsOf(List<Stroke> group)
        {
            // Starts from Rect.Empty, so the first Union takes that stroke's bounds.
            Rect r = Rect.Empty;
            foreach (Stroke s in group)
                r.Union(s.GetBounds());
            return r;
        }

        static double frac(double v)
        {
            return v - Math.Floor(v);
        }

        // Each drawn stroke's phase is offset by this much in the Each modes.
        const double EachPhaseStep = 0.1;

        // 全体シェイキング: Wriggle rotates back and forth, Elastic squashes and stretches,
        // HeartBeat pulses; whole drawing about its centre, or Each stroke about its own.
        static void applyMotion(StrokeCollection all, List<List<Stroke>> groups, double pp, StrokeMotionShakeMode mode)
        {
            if (mode == StrokeMotionShakeMode.None || all.Count == 0)
                return;
            // Only ElasticEach and HeartBeatEach use each stroke's own bounds and phase. Every
            // other mode uses the whole drawing's bounds and pp.
            bool each = mode == StrokeMotionShakeMode.ElasticEach || mode == StrokeMotionShakeMode.HeartBeatEach;
            Rect whole = all.GetBounds();
            for (int g = 0; g < groups.Count; g++)
            {
                Rect r = each ? boundsOf(groups[g]) : whole;
                // In the Each modes the third group, g 2, runs at pp + 0.2.
                double phase = each ? pp + g * EachPhaseStep : pp;
                Point c = new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
                Matrix m = Matrix.Identity;
                switch (mode)
                {
                    case StrokeMotionShakeMode.Wriggle:
                        // The angle swings between -5 and 5 degrees, eight times per period. At pp
                        // 1/32 the sine reaches 1, giving 5 degrees.
                        m.RotateAt(5.0 * Math.Sin(2 * Math.PI * 8 * phase), c.X, c.Y);
                        break;
                    case StrokeMotionShakeMode.Elastic:
                    case StrokeMotionShakeMode.ElasticEach:
                        {
                            // Width grows by up to 10% while height shrinks by the same amount,
                            // four cycles per period.
                            double d = 0.1 * Math.Sin(2 * Math.PI * 4 * phase);
                            m.ScaleAt(1 + d, 1 - d, c.X, c.Y);
                        }
                        break;
                    case StrokeMotionShakeMode.HeartBeat:
                    case StrokeMotionShakeMode.HeartBeatEach:
                        {
                            // four beats a period, each a short swell
                            double f = frac(4 * phase);
                            // Each beat swells over the first 15% of its quarter period. At f
                            // 0.075 the sine peaks and the scale is 1.15; the rest of the quarter
                            // stays at 1.
                            double s = 1 + (f < 0.15 ? 0.15 * Math.Sin(Math.PI * f / 0.15) : 0.0);
                            m.ScaleAt(s, s, c.X, c.Y);
                        }
                        break;
                }
                foreach (Stroke s in groups[g])
                    s.Transform(m, false);
            }
        }

        // 移動シェイキング: Quake jolts the drawing by up to 1% of the source; the Slides move it
        // across the source once a period, each stroke wrapping round to the other side.
        static void applyMovement(List<List<Stroke>> groups, long read_time, double pp, StrokeMovementShakeMode mode, int width, int height)
        {
            if (mode == StrokeMovementShakeMode.None)
                return;
            // The 64-bit time is folded into a 32-bit seed, so the same frame gets the same jolt.
            Random random = new Random(unchecked((int)read_time ^ (int)(read_time >> 32)));
            // For a 1920x1080 source, amp is 10.8, so each offset lies within ±10.8.
            double amp = Math.Min(width, height) * 0.01;
            // One offset is drawn per frame and used for every group, so Quake moves the drawing
            // as a whole.
            double qx = (random.NextDouble() * 2 - 1) * amp;
            double qy = (random.NextDouble() * 2 - 1) * amp;
            foreach (List<Stroke> group in groups)
            {
                Rect r = boundsOf(group);
                double cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
                double dx = 0, dy = 0;
                switch (mode)
                {
                    case StrokeMovementShakeMode.Quake:
                        dx = qx;
                        dy = qy;
                        break;
                    case StrokeMovementShakeMode.SlideRtoL:
                        // Moves the group's centre by pp of the width, wrapped into the source
                        // width.
                        dx = wrapShift(cx, -pp * width, width);
                        break;
                    case StrokeMovementShakeMode.SlideLtoR:
                        dx = wrapShift(cx, pp * width, width);
                        break;
                    case StrokeMovementShakeMode.SlideBtoT:
                        dy = wrapShift(cy, -pp * height, height);
                        break;
                    case StrokeMovementShakeMode.SlideTtoB:
                        dy = wrapShift(cy, pp * height, height);
                        break;
                }
                Matrix m = Matrix.Identity;
                m.Translate(dx, dy);
                foreach (Stroke s in group)
                    s.Transform(m, false);
            }
        }

        // Shift that moves centre c by d and wraps it into 0..size.
        static double wrapShift(double c, double d, double size)
        {
            if (size <= 0)
                return d;
            // For example, c 100, d -300 and size 1920 give -200, which wraps to 1720, so the
            // shift is 1620. A size of 0 or less returns d unwrapped.
            double moved = (c + d) % size;
            if (moved < 0)
                moved += size;
            return moved - c;
        }

        // 色シェイキング: RandomRGB picks a colour per frame, the Spectrums run through the hues
        // (HighSpeed four times a period); Each gives every stroke its own. Mono layers stay.
        static void applyColor(List<List<Stroke>> groups, long read_time, double pp, StrokeColorShakeMode mode)
        {
            if (mode == StrokeColorShakeMode.None)
                return;
            Random random = new Random(unchecked((int)read_time ^ (int)(read_time >> 32)));
            // frame_random takes the first three draws. RandomRGBEach then takes three more per
            // group, so group colours also repeat for the same read_time.
            Color frame_random = Color.FromRgb((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
            for (int g = 0; g < groups.Count; g++)
            {
                Color c;
                switch (mode)
                {
                    case StrokeColorShakeMode.RandomRGB:
                        c = frame_random;
                        break;
                    case StrokeColorShakeMode.RandomRGBEach:
                        c = Color.FromRgb((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
                        break;
                    case StrokeColorShakeMode.LinearSpectrum:
                        c = hue(pp);
                        break;
                    case StrokeColorShakeMode.LinearHighSpeedSpectrum:
                        c = hue(4 * pp);
                        break;
                    case StrokeColorShakeMode.LinearSpectrumEach:
                        c = hue(pp + g * EachPhaseStep);
                        break;
                    default: // LinearHighSpeedSpectrumEach
                        c = hue(4 * pp + g * EachPhaseStep);
                        break;
                }
                foreach (Stroke s in groups[g])
                {
                    // Keeps each stroke's own alpha. toneColor then keeps mono layers white and
                    // tints tone-1 layers toward white, so the layers stay distinct.
                    c.A = s.DrawingAttributes.Color.A;
                    s.DrawingAttributes.Color = toneColor(c, layerTone(s));
                }
            }
        }

        // Fully saturated colour at hue position h (0..1 round the colour wheel).
        static Color hue(double h)
        {
            // For example, h 0.25 gives x 1.5, sector 1 and f 0.5, and the cast truncates down to
            // 127, so the colour is (127, 255, 0). h 1.0 wraps back to red.
            double x = frac(h) * 6;
            int sector = (int)x;
            double f = x - sector;
            byte up = (byte)(255 * f), down = (byte)(255 * (1 - f));
            switch (sector)
            {
                case 0: return Color.FromRgb(255, up, 0);
                case 1: return Color.FromRgb(down, 255, 0);
                case 2: return Color.FromRgb(0, 255, up);
                case 3: return Color.FromRgb(0, down, 255);
                case 4: return Color.FromRgb(up, 0, 255);
                default: return Color.FromRgb(255, 0, down);
            }
        }

        // 点滅シェイキング: opacity falls linearly to 0 mid-period and rises back (HighSpeed four
        // times a period); Each offsets every stroke's phase.
        static void applyBlink(List<List<Stroke>> groups, double pp, StrokeBlinkShakeMode mode)
        {
            if (mode == StrokeBlinkShakeMode.None)
                return;
            bool high_speed = mode == StrokeBlinkShakeMode.LinearHighSpeed || mode == StrokeBlinkShakeMode.LinearHighSpeedEach;
            bool each = mode == StrokeBlinkShakeMode.LinearEach || mode == StrokeBlinkShakeMode.LinearHighSpeedEach;
            for (int g = 0; g < groups.Count; g++)
            {
                double phase = (high_speed ? 4 * pp : pp) + (each ? g * EachPhaseStep : 0.0);
                // Phase 0 gives opacity 1, phase 0.25 gives 0.5, and phase 0.5 gives 0. HighSpeed
                // quadruples pp, so pp 0.125 already reaches 0.
                double opacity = Math.Abs(1 - 2 * frac(phase));
                foreach (Stroke s in groups[g])
                {
                    Color c = s.DrawingAttributes.Color;
                    // Scales whatever alpha the stroke has after applyColor; for example, 200 at
                    // opacity 0.5 becomes 100.
                    c.A = (byte)(c.A * opacity);
                    s.DrawingAttributes.Color = c;
                }
            }
        }

        //-------------------
        // IParam
        //-------------------

        public object deepCopy()
        {
            lock (lockObject)
            {
                // MemberwiseClone copies the names, flags, readTime and recordVersion. The lock,
                // the records and the view collection are then replaced, so the copy shares none
                // of them.
                ParamStrokeCollection copy = (ParamStrokeCollection)MemberwiseClone();
                copy.lockObject = new object();
                copy.records = records.ConvertAll(r => r.copy());
                copy.strokeCollection = new GUIDStrokeCollection();
                // The copy's view shows its strokes at the source's readTime, unshaken.
                List<VisibleStroke> visible = copy.buildVisible(readTime);
                writeVisible(visible, copy.signatureOf(visible), copy.strokeCollection);
                return copy;
            }
        }

        public void setValue(IParam a)
        {
            // Throws InvalidCastException when a is not a ParamStrokeCollection.
            ParamStrokeCollection src = (ParamStrokeCollection)a;
            List<RecordInfo> src_records;
            bool src_restrict;
            // The source is copied under its own lock, and that lock is released before this one
            // is taken, so the two locks are never held together.
            lock (src.lockObject)
            {
                src_records = src.records.ConvertAll(r => r.copy());
                src_restrict = src.restrictRendering;
            }
            lock (lockObject)
            {
                records = src_records;
                restrictRendering = src_restrict;
                // Name, CharCode and the view flags other than restrictRendering stay. The view is
                // rebuilt from the new records at this instance's readTime.
                recordChanged(true);
            }
        }

        // Each record is a StrokeRecord child; its strokes, if any, are Ink Serialized Format in
        // base64.
        public void save(ProjectWriter writer)
        {
            lock (lockObject)
            {
                writer.beginNode("ParamStrokeCollection");
                writer.writeAttribute("Name", Name);
                writer.writeAttribute("CharCode", CharCode);
                writer.writeAttribute("RestrictRendering", restrictRendering.ToString());
                foreach (RecordInfo record in records)
                {
                    writer.beginNode("StrokeRecord");
                    writer.writeAttribute("StartTime", record.startTime.ToString(CultureInfo.InvariantCulture));
                    writer.writeAttribute("EndTime", record.endTime.ToString(CultureInfo.InvariantCulture));
                    if (record.added.Count > 0)
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            // Each layer is saved as its own stroke, with its property data,
                            // including the id and layer tone, inside the ISF bytes.
                            new StrokeCollection(record.added).Save(stream);
                            writer.writeAttribute("Strokes", Convert.ToBase64String(stream.ToArray()));
                        }
                    }
                    // Removed is written even when empty. Ids made here are GUID strings, which
                    // hold no commas, so loadRecord can split on commas.
                    writer.writeAttribute("Removed", string.Join(",", record.removed));
                    writer.endNode();
                }
                writer.endNode();
            }
        }

        public void load(XmlReader reader)
        {
            if (reader.Name != "ParamStrokeCollection" || reader.NodeType != XmlNodeType.Element)
            {
                Debug.Assert(false);
            }
            lock (lockObject)
            {
                string attribute = reader.GetAttribute("Name");
                if (attribute != null)
                    Name = attribute;
                attribute = reader.GetAttribute("CharCode");
                if (attribute != null)
                    CharCode = attribute;
                attribute = reader.GetAttribute("RestrictRendering");
                if (attribute != null)
                    restrictRendering = bool.Parse(attribute);

                // Loading replaces the records rather than merging. They are appended in file
                // order, which save wrote from the sorted list, and are not sorted again.
                records.Clear();
                if (!reader.IsEmptyElement)
                {
                    // Reads child nodes until the matching end element at the starting depth or
                    // the end of input, skipping any element that is not a StrokeRecord.
                    int start_depth = reader.Depth;
                    if (reader.Read())
                    {
                        do
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "StrokeRecord")
                            {
                                records.Add(loadRecord(reader));
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ParamStrokeCollection" && reader.Depth == start_depth)
                            {
                                break;
                            }
                        }
                        while (reader.Depth > start_depth && reader.Read());
                    }
                }
                // Bumps recordVersion and rebuilds the view from the loaded records at the current
                // readTime.
                recordChanged(true);
            }
        }

        static RecordInfo loadRecord(XmlReader reader)
        {
            RecordInfo record = new RecordInfo();
            // A missing StartTime or EndTime makes long.Parse throw, while Strokes and Removed may
            // be absent.
            record.startTime = long.Parse(reader.GetAttribute("StartTime"), CultureInfo.InvariantCulture);
            record.endTime = long.Parse(reader.GetAttribute("EndTime"), CultureInfo.InvariantCulture);
            string strokes = reader.GetAttribute("Strokes");
            if (!string.IsNullOrEmpty(strokes))
            {
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(strokes)))
                {
                    // The strokes come back with their saved ids and layer tones, so nextDrawn and
                    // the erasures match them as before.
                    record.added.AddRange(new StrokeCollection(stream));
                }
            }
            string removed = reader.GetAttribute("Removed");
            if (!string.IsNullOrEmpty(removed))
                record.removed.AddRange(removed.Split(','));
            return record;
        }
    }
}
