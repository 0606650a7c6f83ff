using System;
using System.Windows.Ink;

namespace melvimex
{
    // 手書きの編集モード
    // The first seven share InkCanvasEditingMode's numbering; the last two have no InkCanvas
    // counterpart.
    public enum DigitalInkEditingMode
    {
        None = 0,
        Ink = 1,
        GestureOnly = 2,
        InkAndGesture = 3,
        Select = 4,
        EraseByPoint = 5,
        EraseByStroke = 6,
        EraseByStrokeAndAnime = 7,
        AllErase = 8,
    }

    // 書字の状態(多重筆記)
    // Each drawn stroke becomes this many layers: the drawn stroke in front and wider copies
    // behind it. Layers alternate between the pen colour and mono (white).
    public enum StrokeStyleMode
    {
        Normal = 0,
        TwoStrokes = 1,
        ThreeStrokes1stBackIsMono = 2,
        ThreeStrokes2ndBackIsMono = 3,
    }

    // The shake modes' integers are the combo box keys saved in projects (see
    // DigitalInkPropertySetting.makeListFrom*), so the values must not change.

    // 全体シェイキング
    public enum StrokeMotionShakeMode
    {
        None = 0,
        Wriggle = 1,
        Elastic = 2,
        HeartBeat = 3,
        ElasticEach = 4,
        HeartBeatEach = 5,
    }

    // 移動シェイキング
    public enum StrokeMovementShakeMode
    {
        None = 0,
        Quake = 1,
        SlideRtoL = 2,
        SlideLtoR = 3,
        SlideBtoT = 4,
        SlideTtoB = 5,
    }

    // 色シェイキング
    public enum StrokeColorShakeMode
    {
        None = 0,
        RandomRGB = 1,
        LinearSpectrum = 2,
        LinearHighSpeedSpectrum = 3,
        RandomRGBEach = 4,
        LinearSpectrumEach = 5,
        LinearHighSpeedSpectrumEach = 6,
    }

    // 点滅シェイキング
    public enum StrokeBlinkShakeMode
    {
        None = 0,
        Linear = 1,
        LinearHighSpeed = 2,
        LinearEach = 3,
        LinearHighSpeedEach = 4,
    }

    // 編集モードのプリセット(アイコンのXAML名、グループ、モード、ツールチップ)
    public class DigitalInkEditingModeListParam
    {
        public string itemName;
        public string itemGroup;
        public DigitalInkEditingMode itemMode;
        public string itemTips;

        public DigitalInkEditingModeListParam(string item_name, string item_group, DigitalInkEditingMode item_mode, string item_tips)
        {
            itemName = item_name;
            itemGroup = item_group;
            itemMode = item_mode;
            itemTips = item_tips;
        }
    }

    // 書字形状のプリセット(アイコンのXAML名、グループ、ペン先形状、書字の状態)
    public class InkCanvasShapePresetListParam
    {
        public string itemName;
        public string itemGroup;
        public StylusTip itemShape;
        public StrokeStyleMode itemStyleMode;

        public InkCanvasShapePresetListParam(string item_name, string item_group, StylusTip item_shape, StrokeStyleMode item_styleMode)
        {
            itemName = item_name;
            itemGroup = item_group;
            itemShape = item_shape;
            itemStyleMode = item_styleMode;
        }
    }

    /// <summary>
    /// Pen settings of the digital ink, and the strokes last read for display.
    /// </summary>
    public class DigitalInkProperty
    {
        // Size is a pen width in pixels on a DefaultSourceWidth x DefaultSourceHeight source,
        // scaled by STANDARD_SIZE and by the real source size (see
        // DigitalInkPropertySetting.getSetting).
        public const double MinSize = 1.0;
        public const double MaxSize = 100.0;
        public const double STANDARD_SIZE = 1.0;
        public const double DefaultSourceWidth = 640.0;
        public const double DefaultSourceHeight = 480.0;

        public DigitalInkEditingMode digitalInkEditingMode;
        public double size;
        public DrawingAttributes drawingAttributes;
        public StrokeStyleMode styleMode;

        public StrokeMotionShakeMode motionShakeMode;
        public StrokeMovementShakeMode movementShakeMode;
        public StrokeColorShakeMode colorShakeMode;
        public StrokeBlinkShakeMode blinkShakeMode;

        public bool restrictRendering;

        // 表示用ストロークコレクションとその読み込み時間
        public GUIDStrokeCollection viewStrokeCollection;
        public long readTimeOfViewStrokeCollection;
        public bool obtainedStrokeCollectionIsUpdated;

        public DigitalInkProperty()
        {
            digitalInkEditingMode = DigitalInkEditingMode.Ink;
            size = 4.0;
            drawingAttributes = new DrawingAttributes();
            drawingAttributes.Width = size * STANDARD_SIZE;
            drawingAttributes.Height = size * STANDARD_SIZE;
            styleMode = StrokeStyleMode.Normal;

            motionShakeMode = StrokeMotionShakeMode.None;
            movementShakeMode = StrokeMovementShakeMode.None;
            colorShakeMode = StrokeColorShakeMode.None;
            blinkShakeMode = StrokeBlinkShakeMode.None;

            restrictRendering = false;

            viewStrokeCollection = new GUIDStrokeCollection();
            readTimeOfViewStrokeCollection = 0;
            obtainedStrokeCollectionIsUpdated = false;
        }
    }
}
