/*
 * Converts between a DigitalInkProperty and the list of IParam controls that edits it, and
 * forwards stroke recording, seeking and shaking to the list's stroke collection parameter.
 * createParamList fills a list from a property. getSetting reads the list's values at a given time
 * into a fresh property, and setSetting writes a property back as non-animated values. Every
 * lookup matches parameters by Name against the MessageTable texts declared at the bottom, or the
 * literal "ViewStrokes", so both directions and all stroke helpers depend on those names matching.
 * The editing mode, shape and shake presets are rebuilt as new lists on every call and translated
 * between preset names, enum values and the integer strings stored in combo boxes.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace melvimex
{
    /// <summary>
    /// Only a holder for static helpers: the constructor does nothing and every method and field
    /// below is static, so no instance state exists.
    /// </summary>
    public class DigitalInkPropertySetting
    {
        //--------------------------------
        // デジタルインクプロパティの設定
        //--------------------------------
        public DigitalInkPropertySetting()
        {
        }

        //-------------------
        // パラメータの作成
        //-------------------
        public static double minSize = DigitalInkProperty.MinSize;
        /// <summary>
        /// minSize and maxSize bound the unitless size multiplier in both getSetting and
        /// setSetting; values outside them are clamped to the nearer bound, not rejected.
        /// </summary>
        public static double maxSize = DigitalInkProperty.MaxSize;

        /// <summary>
        /// Static initializers run in textual order, so these take the bounds already assigned
        /// above; they are copies, so a later change to minSize or maxSize does not reach them.
        /// </summary>
        public static double minWidth = minSize;
        public static double maxWidth = maxSize;
        public static double minHeight = minSize;
        public static double maxHeight = maxSize;

        /// <summary>
        /// Appends one parameter per setting in a fixed order: editing mode, preview, size, shapes,
        /// color, the four shake combos, pressure and the ViewStrokes collection. It appends
        /// without clearing, so calling it twice on one list duplicates every entry, and the
        /// by-name loops below then act on all duplicates while
        /// getParamStrokeCollectionFromParamList finds only the first.
        /// </summary>
        public static void createParamList(List<IParam> param_list, DigitalInkProperty digitalInk_property)
        {
            // モード編集(InkCanvasのEditingModeに相当する機能)のパラメータ作成
            {
                ParamTemplateListElement item = null;
                ParamCheckBox item_checkBox = null;
                ParamComboBox item_comboBox;

                // 現在の手書きの編集モードを取得する
                DigitalInkEditingMode digitalInkEditingMode = digitalInk_property.digitalInkEditingMode;
                // This lookup returns null for modes that have no preset (None, GestureOnly,
                // EraseByPoint) and its itemName is read unguarded below, so the property's mode
                // is expected to be one of the five preset modes.
                DigitalInkEditingModeListParam digitalInkEditingMode_listParam =
                    getInkCanvasEditingModePresetParamFromEditingMode(digitalInkEditingMode, false);
                List<ParamTemplateListElement> digitalInkEditingMode_list =
                    getInkCanvasEditingModePresetXamlNameList(false);
                // 編集モード変更
                param_list.Add(new ParamTemplate(TextEditMode, "EditMode"
                    , digitalInkEditingMode_list, digitalInkEditingMode_listParam.itemName, false, false, false, TextTool));

                // 表示(プレビュー)
                {
                    // The preview template gets a one-element list whose name and group are both
                    // TextInkPreview, so it offers a single fixed choice that is also its initial
                    // value.
                    item = new ParamTemplateListElement();
                    item.itemName = TextInkPreview;
                    item.itemGroup = TextInkPreview;

                    List<ParamTemplateListElement> list = new List<ParamTemplateListElement>();
                    list.Add(item);

                    param_list.Add(new ParamTemplate(TextInkPreview, "Preview"
                        , list, TextInkPreview, TextInkSize, false, false));
                }

                // サイズ設定
                param_list.Add(new ParamDouble(TextInkSize, "Size"
                    , maxSize, minSize, digitalInk_property.size, TextInkSize, false));

                // The shape preset is found by style mode alone, so for StrokeStyleMode.Normal
                // this returns the first, Ellipse, entry even when the current StylusTip is
                // Rectangle.
                InkCanvasShapePresetListParam shapeMode_listParam = getInkCanvasShapePresetParamFromStrokeStyle(digitalInk_property.styleMode);
                List<ParamTemplateListElement> shape_mode_list = getInkCanvasShapePresetXamlNameList();
                // 手書き書字形状
                string initialValue;
                // Unlike the editing mode above, a style mode with no preset is handled: it falls
                // back to the first preset in list order, the Ellipse/Normal entry.
                if (shapeMode_listParam != null)
                    initialValue = shapeMode_listParam.itemName;
                else
                    initialValue = shape_mode_list[0].itemName;

                // 手書き書字形状
                param_list.Add(new ParamTemplate(TextInkShapes, "Shapes"
                    , shape_mode_list, initialValue, false, false, false, TextInkShapes));

                // 書き色
                {
                    // The picker starts from the current stroke color; getSetting later copies the
                    // picker's value at the read time back into drawingAttributes.Color.
                    Color colorPickerValue = digitalInk_property.drawingAttributes.Color;
                    param_list.Add(new ParamColorPicker(TextInkColorPicker, "Color", colorPickerValue, false, TextInkColorPicker));
                }

                // デジタルインクのシェイキング設定
                // 全体シェイキング設定
                {
                    // The combo value is the enum's integer as a string, the same key form
                    // makeListFromMotionShakeMode builds, so it selects an existing entry only
                    // when the enum value appears in getStrokeMotionShakeModeList.
                    string value = ((int) digitalInk_property.motionShakeMode).ToString();
                    item_comboBox = new ParamComboBox(TextMotionShake, "Motion", value, makeListFromMotionShakeMode(), TextShake);
                    // These four shake combos are marked animatable, and getSetting reads each of
                    // them with GetValue at the requested time, so the shake mode can change along
                    // the timeline.
                    item_comboBox.AnimationIsEnable = true;

                    param_list.Add(item_comboBox);
                }
                // 移動シェイキング設定
                {
                    // Same integer-string key form as the motion combo, built from the movement
                    // shake enum and its list.
                    string value = ((int) digitalInk_property.movementShakeMode).ToString();
                    item_comboBox = new ParamComboBox(TextMovementShake, "Movement", value, makeListFromMovementShakeMode(), TextShake);
                    item_comboBox.AnimationIsEnable = true;

                    param_list.Add(item_comboBox);
                }
                // 色シェイキング設定
                {
                    // This combo and the color picker are separate parameters; getSetting and
                    // setSetting check the exact runtime type in both the TextInkColorPicker and
                    // TextColorShake branches, so each is cast only to its own type.
                    string value = ((int) digitalInk_property.colorShakeMode).ToString();
                    item_comboBox = new ParamComboBox(TextColorShake, "Color", value, makeListFromColorShakeMode(), TextShake);
                    item_comboBox.AnimationIsEnable = true;

                    param_list.Add(item_comboBox);
                }
                // 点滅シェイキング設定
                {
                    // Same integer-string key form, built from the blink shake enum and its list.
                    string value = ((int) digitalInk_property.blinkShakeMode).ToString();
                    item_comboBox = new ParamComboBox(TextBlinkShake, "Blink", value, makeListFromBlinkShakeMode(), TextShake);
                    item_comboBox.AnimationIsEnable = true;

                    param_list.Add(item_comboBox);
                }

                // 筆圧設定
                {
                    // The checkbox is the inverse of IgnorePressure: checked means pen pressure is
                    // used. getSetting and setSetting apply the same inversion in the other
                    // directions.
                    bool checkBoxValue = digitalInk_property.drawingAttributes.IgnorePressure ? false : true;
                    item_checkBox = new ParamCheckBox(TextInkPressure, "Pressure", checkBoxValue, TextTool);

                    // 筆圧が無効化されている場合は表示しない
                    item_checkBox.Visible = !Engine.deauthorizePenPressure;

                    // A hidden checkbox is still added to the list, so getSetting still reads it
                    // and sets IgnorePressure from its stored value.
                    param_list.Add(item_checkBox);
                }

                // ストロークパラメータ
                {
                    string itemName;

                    // ParamStrokeCollection(表示用のストロークコレクションを保持する)
                    itemName = "ViewStrokes";
                    // "ViewStrokes" is a fixed literal rather than a MessageTable text, and
                    // getSetting, setSetting and getParamStrokeCollectionFromParamList all find
                    // the stroke parameter by this exact name; the property's current
                    // viewStrokeCollection is handed to it.
                    param_list.Add(new ParamStrokeCollection(itemName, itemName, digitalInk_property.viewStrokeCollection));
                }
            }
        }

        //---------------------------------------
        // InkCanvasのEditingModeと同等のリスト作成
        //---------------------------------------
        // InkCanvasは以下のEditingModeを保持している
        //  None
        //  GestureOnly
        //  Ink
        //  InkAndGesture
        //  Select
        //  EraseByPoint
        //  EraseByStroke

        // InkCanvasのEditingModeと同等のプリセットリスト
        public static List<DigitalInkEditingModeListParam> getInkCanvasEditingModePresetList(bool use_particleInkIcon)
        {
            DigitalInkEditingModeListParam data = null;
            // List order is the display order of the editing mode template and decides which
            // preset a first-match lookup returns; the particle flag changes only the icon file of
            // the Ink entry.
            List<DigitalInkEditingModeListParam> list = new List<DigitalInkEditingModeListParam>();
            // The relative icon folder is joined with the platform's directory separator, giving
            // ParamController, Icons and InkCanvas segments followed by the icon file name.
            string pathName = "ParamController" + System.IO.Path.DirectorySeparatorChar 
                            + "Icons" + System.IO.Path.DirectorySeparatorChar
                            + "InkCanvas" + System.IO.Path.DirectorySeparatorChar;

            // ink
            if (!use_particleInkIcon)
                list.Add(new DigitalInkEditingModeListParam(pathName + "ink.xaml", TextEditMode, DigitalInkEditingMode.Ink, TipsInkRecInk));
            else
                list.Add(new DigitalInkEditingModeListParam(pathName + "particleInk.xaml", TextEditMode, DigitalInkEditingMode.Ink, TipsInkRecInk));

            // 手書きストロークを消去して、筆記アニメーションを反転方向に実行します
            data = new DigitalInkEditingModeListParam(pathName + "erasebystroke.xaml", TextEditMode, DigitalInkEditingMode.EraseByStroke, TipsInkRecEraseByStroke);
            // EraseByStroke and EraseByStrokeAndAnime each get their own entry and tip, and
            // convertDigitalInkEditingModeToInkCanvasEditingMode maps both to
            // InkCanvasEditingMode.EraseByStroke.
            list.Add(data);
            // 手書きストロークを消去します
            data = new DigitalInkEditingModeListParam(pathName + "erasebystrokeandanime.xaml", TextEditMode, DigitalInkEditingMode.EraseByStrokeAndAnime, TipsInkRecEraseByStrokeAndAnime);
            list.Add(data);
            // 手書きストロークの筆記アニメーションを消去します
            list.Add(new DigitalInkEditingModeListParam(pathName + "allErase.xaml", TextEditMode, DigitalInkEditingMode.AllErase, TipsInkAllErase));
            
            // Select is the fifth and last entry; None, GestureOnly and EraseByPoint have no
            // entry, so lookups by those modes return null.
            list.Add(new DigitalInkEditingModeListParam(pathName + "select.xaml", TextEditMode, DigitalInkEditingMode.Select, TipsInkSelect));

            return list;
        }

        public static List<DigitalInkEditingModeListParam> getInkCanvasEditingModePresetList()
        {
            // Overloads without the flag always use the standard ink icon, so their results match
            // lists built with use_particleInkIcon false.
            return getInkCanvasEditingModePresetList(false); // ParticleInkは採用しない
        }

        // プリセットリストから取得するXAML名とパラメータ名を関連付けるリスト取得
        public static List<ParamTemplateListElement> getInkCanvasEditingModePresetXamlNameList(bool use_particleInkIcon) {
            List<ParamTemplateListElement> list = new List<ParamTemplateListElement>();
            ParamTemplateListElement item = null;

            // Each call rebuilds the preset list and copies only name, group and tip into fresh
            // template elements, so changing an element here does not affect any preset object.
            foreach (DigitalInkEditingModeListParam param in getInkCanvasEditingModePresetList(use_particleInkIcon)) {
                item = new ParamTemplateListElement();
                item.itemName = param.itemName;
                item.itemGroup = param.itemGroup;
                item.itemTips = param.itemTips;
                list.Add(item);
            }

            return list;
        }

        public static List<ParamTemplateListElement> getInkCanvasEditingModePresetXamlNameList() {
            return getInkCanvasEditingModePresetXamlNameList(false); // ParticleInkは採用しない
        }

        // プリセット名から対応するプリセット情報取得
        public static DigitalInkEditingModeListParam getInkCanvasEditingModePresetParamFromName(string item_name, bool use_particleInkIcon)
        {
            // Linear scan over a newly built list; the first preset whose itemName equals
            // item_name wins, and a null or unknown name yields null. Pass the same flag used to
            // build the template, since it selects which Ink entry is searched.
            foreach (DigitalInkEditingModeListParam param in getInkCanvasEditingModePresetList(use_particleInkIcon))
            {
                if (param.itemName.Equals(item_name))
                    return param;
            }

            return null;
        }

        public static DigitalInkEditingModeListParam getInkCanvasEditingModePresetParamFromName(string item_name) {
            return getInkCanvasEditingModePresetParamFromName(item_name, false);
        }

        // 編集モードから対応するプリセット情報取得
        public static DigitalInkEditingModeListParam getInkCanvasEditingModePresetParamFromEditingMode(DigitalInkEditingMode item_mode, bool use_particleInkIcon)
        {
            foreach (DigitalInkEditingModeListParam param in getInkCanvasEditingModePresetList(use_particleInkIcon))
            {
                // Compares the boxed enum values; the first preset carrying that mode wins, and a
                // mode without a preset yields null.
                if (param.itemMode.Equals(item_mode))
                    return param;
            }

            return null;
        }

        public static DigitalInkEditingModeListParam getInkCanvasEditingModePresetParamFromEditingMode(DigitalInkEditingMode item_mode) {
            return getInkCanvasEditingModePresetParamFromEditingMode(item_mode, false);
        }

        /// <summary>
        /// Translates the app's editing mode to the WPF InkCanvas mode; the two app-only modes are
        /// mapped to the nearest InkCanvas behaviour as noted in the cases below.
        /// </summary>
        public static InkCanvasEditingMode convertDigitalInkEditingModeToInkCanvasEditingMode(
            DigitalInkEditingMode mode)
        {
            // Starting from Ink makes Ink the result for any enum value that no case handles.
            var inkCanvasEditingMode = InkCanvasEditingMode.Ink;
            switch (mode)
            {
                case DigitalInkEditingMode.None:
                    inkCanvasEditingMode = InkCanvasEditingMode.None;
                    break;

                case DigitalInkEditingMode.Ink:
                    inkCanvasEditingMode = InkCanvasEditingMode.Ink;
                    break;

                case DigitalInkEditingMode.GestureOnly:
                    inkCanvasEditingMode = InkCanvasEditingMode.GestureOnly;
                    break;

                case DigitalInkEditingMode.InkAndGesture:
                    inkCanvasEditingMode = InkCanvasEditingMode.InkAndGesture;
                    break;

                case DigitalInkEditingMode.Select:
                    inkCanvasEditingMode = InkCanvasEditingMode.Select;
                    break;

                case DigitalInkEditingMode.EraseByPoint:
                    inkCanvasEditingMode = InkCanvasEditingMode.EraseByPoint;
                    break;

                case DigitalInkEditingMode.EraseByStroke:
                    inkCanvasEditingMode = InkCanvasEditingMode.EraseByStroke;
                    break;

                case DigitalInkEditingMode.EraseByStrokeAndAnime:
                    // EraseByStrokeAndAnimeはinkCanvasには存在しないので
                    // 消しゴムで削除の場合はEraseByStrokeにしておく
                    inkCanvasEditingMode = InkCanvasEditingMode.EraseByStroke;
                    break;

                case DigitalInkEditingMode.AllErase:
                    // AllEraseはinkCanvasには存在しないので,とりあえずNoneにしておく
                    inkCanvasEditingMode = InkCanvasEditingMode.None;
                    break;
            }

            return inkCanvasEditingMode;
        }

        // InkCanvasの形状や書字モード(太さ)、書字モード(多重筆記)を選ぶためのプリセット群
        public static List<InkCanvasShapePresetListParam> getInkCanvasShapePresetList()
        {
            // Entry order (icon files 1, 4, 2, 3, 5) sets the display order of the shapes template
            // and makes the Ellipse/Normal entry the fallback used by createParamList.
            var list = new List<InkCanvasShapePresetListParam>();
            list.Add(new InkCanvasShapePresetListParam(
                "ParamController\\Icons\\InkCanvas\\ShapePreset1.xaml", TextInkShapes
                , StylusTip.Ellipse, StrokeStyleMode.Normal));

            // Normal appears twice, with Ellipse and with Rectangle; since
            // getInkCanvasShapePresetParamFromStrokeStyle compares style mode only, a lookup by
            // style never returns this Rectangle entry.
            list.Add(new InkCanvasShapePresetListParam(
                "ParamController\\Icons\\InkCanvas\\ShapePreset4.xaml", TextInkShapes
                , StylusTip.Rectangle, StrokeStyleMode.Normal));

            list.Add(new InkCanvasShapePresetListParam(
                "ParamController\\Icons\\InkCanvas\\ShapePreset2.xaml", TextInkShapes
                , StylusTip.Ellipse, StrokeStyleMode.TwoStrokes));

            // Each multi-stroke style mode appears once, so a style lookup for TwoStrokes,
            // ThreeStrokes1stBackIsMono or ThreeStrokes2ndBackIsMono returns exactly this preset
            // with its fixed tip.
            list.Add(new InkCanvasShapePresetListParam(
                "ParamController\\Icons\\InkCanvas\\ShapePreset3.xaml", TextInkShapes
                , StylusTip.Ellipse, StrokeStyleMode.ThreeStrokes1stBackIsMono));

            list.Add(new InkCanvasShapePresetListParam(
                "ParamController\\Icons\\InkCanvas\\ShapePreset5.xaml", TextInkShapes
                , StylusTip.Rectangle, StrokeStyleMode.ThreeStrokes2ndBackIsMono));

            return list;
        }

        // プリセットリストから取得するXAML名とパラメータ名を関連付けるリスト取得
        public static List<ParamTemplateListElement> getInkCanvasShapePresetXamlNameList()
        {
            var list = new List<ParamTemplateListElement>();
            ParamTemplateListElement item = null;

            foreach (var param in getInkCanvasShapePresetList()) {
                item = new ParamTemplateListElement();
                item.itemName = param.itemName;
                item.itemGroup = param.itemGroup;
                // Shape presets carry no tip text, unlike the editing mode presets.
                item.itemTips = null;
                list.Add(item);
            }

            return list;
        }

        // プリセット名から対応するプリセット情報取得
        public static InkCanvasShapePresetListParam getInkCanvasShapePresetParamFromName(
            string item_name)
        {
            // First preset whose itemName equals item_name, else null; getSetting uses it to turn
            // the template's selected name back into tip shape and style mode.
            foreach (var param in getInkCanvasShapePresetList())
            {
                if (param.itemName.Equals(item_name))
                    return param;
            }

            return null;
        }

        public static InkCanvasShapePresetListParam getInkCanvasShapePresetParamFromStrokeStyle(
            StrokeStyleMode item_mode)
        {
            // Only itemStyleMode is compared; for Normal the first entry in list order, Ellipse,
            // is returned.
            foreach (var param in getInkCanvasShapePresetList())
            {
                if (param.itemStyleMode.Equals(item_mode))
                    return param;
            }

            return null;
        }
        
        // デジタルインクパラメータの取得
        public static object getSetting(List<IParam> param_list, SourceElement source, long get_time) {
            // Overload for callers that do not use the particle ink icon.
            return getSetting(param_list, source, get_time, false);
        }
        public static object getSetting(List<IParam> param_list, SourceElement source, long get_time, bool use_particleInkIcon) {
            double width, height;
            // Starts from a new default property, so any setting whose parameter is absent keeps
            // the constructor's default, and parameters with unrecognised names are ignored.
            var digitalInk_property = new DigitalInkProperty();

            // The source size is needed only by the size branch, where it scales the stroke
            // thickness.
            width = (double)source.Width; height = (double)source.Height;
            for (int i = 0; i < param_list.Count; i++)
            {
                // Each branch matches on Name with string.CompareTo, a culture-sensitive
                // comparison where zero means equal text; the first matching branch in order
                // handles the parameter.
                if (param_list[i].Name.CompareTo(TextEditMode) == 0)
                {
                    // モード編集
                    // ・DigitalInkEditingModeに型変換
                    DigitalInkEditingModeListParam digitalInkEditingMode_param = getInkCanvasEditingModePresetParamFromName(((ParamTemplate)param_list[i]).GetValue(get_time), use_particleInkIcon);
                    // A template value that names no preset leaves the default editing mode in
                    // place.
                    if (digitalInkEditingMode_param != null) {
                        digitalInk_property.digitalInkEditingMode = digitalInkEditingMode_param.itemMode;
                    }
                }
                else if (param_list[i].Name.CompareTo(TextInkSize) == 0)
                {
                    // サイズ設定
                    // ・double型からdouble型に変換

                    // 範囲外の値を最小と最大の値に設定する
                    double _size = ((ParamDouble)param_list[i]).GetValue(get_time);
                    // Out-of-range sizes are clamped before use: a value above maxSize becomes
                    // maxSize and one below minSize becomes minSize, so the stored size always
                    // lies in [minSize, maxSize].
                    if (_size > maxSize)
                    {
                        _size = maxSize;
                    }
                    else if (_size<minSize)
                    {
                        _size = minSize;
                    }

                    digitalInk_property.size = _size;

                    // ソースの大きさに応じた基準サイズを求める
                    double min_diff = Math.Min(width / DigitalInkProperty.DefaultSourceWidth, height / DigitalInkProperty.DefaultSourceHeight);
                    // The smaller of the two ratios to the default source size scales
                    // STANDARD_SIZE, keeping strokes in proportion on the tighter axis: a source
                    // at half the default width and the full default height gives min_diff 0.5, so
                    // the standard size is halved.
                    double standardSize = DigitalInkProperty.STANDARD_SIZE * min_diff;

                    // 太さを取得する
                    double width_ = digitalInk_property.size * standardSize;
                    // Width is size times standardSize, clamped into WPF's DrawingAttributes
                    // MinWidth..MaxWidth range before it is assigned.
                    if (width_ > DrawingAttributes.MaxWidth)
                    {
                        // 太さが最大値より大きい場合は、最大値にする
                        width_ = DrawingAttributes.MaxWidth;
                    }
                    else if (width_ < DrawingAttributes.MinWidth)
                    {
                        // 太さが最小値より小さい場合は、最小値にする
                        width_ = DrawingAttributes.MinWidth;
                    }

                    // 太さを変更する
                    digitalInk_property.drawingAttributes.Width = width_;

                    // 高さを取得する
                    double height_ = digitalInk_property.size * standardSize;
                    // Height uses the same product as width, so the tip is square or round before
                    // clamping; it is clamped separately against DrawingAttributes MinHeight and
                    // MaxHeight.
                    if (height_ > DrawingAttributes.MaxHeight)
                    {
                        // 高さが最大値より大きい場合は、最大値にする
                        height_ = DrawingAttributes.MaxHeight;
                    }
                    else if (height_ < DrawingAttributes.MinHeight)
                    {
                        // 高さが最小値より小さい場合は、最小値にする
                        height_ = DrawingAttributes.MinHeight;
                    }

                    // 高さを変更する
                    digitalInk_property.drawingAttributes.Height = height_;
                }
                else if (param_list[i].Name.CompareTo(TextInkShapes) == 0)
                {
                    // 書字形状とその状態の設定
                    // 指定したプリセットの書字形状をdrawingAttributes.StylusTip(Ellipse/Rectangle)に設定
                    // 指定したプリセットの書字の状態(Normal/TwoStrokes/ThreeStrokes1stBackIsMono/ThreeStrokes2ndBackIsMono)をstyleModeに設定
                    InkCanvasShapePresetListParam shapeMode_param = getInkCanvasShapePresetParamFromName(((ParamTemplate)param_list[i]).GetValue(get_time));
                    // A name with no matching preset leaves both the default stylus tip and the
                    // default style mode unchanged.
                    if (shapeMode_param != null) {
                        digitalInk_property.drawingAttributes.StylusTip = shapeMode_param.itemShape;
                        digitalInk_property.styleMode = shapeMode_param.itemStyleMode;
                    }
                }
                else if ((param_list[i].Name.CompareTo(TextInkColorPicker) == 0) && (param_list[i].GetType().Equals(Type.GetType("melvimex.ParamColorPicker"))))
                {
                    // 書字色の設定
                    Color color_ = ((ParamColorPicker)param_list[i]).GetValue(get_time);
                    // Name alone is not enough in this branch: the runtime type must be exactly
                    // ParamColorPicker, resolved by name through Type.GetType, so a parameter of
                    // another type with this Name falls through to later branches.
                    digitalInk_property.drawingAttributes.Color = color_;
                }
                else if (param_list[i].Name.CompareTo(TextInkPressure) == 0)
                {
                    // 入力筆圧無効の設定：true(1/筆圧オフ)
                    // ・bool型からbool型に変換
                    digitalInk_property.drawingAttributes.IgnorePressure = ((ParamCheckBox)param_list[i]).GetValue(get_time) ? false : true;
                }
                else if (param_list[i].Name.CompareTo("ViewStrokes") == 0) {
                    // ストロークの描画制限設定
                    ParamStrokeCollection param;

                    param = ((ParamStrokeCollection)param_list[i]);
                    // restrictRendering is read directly from the stroke parameter, not through
                    // GetValue, so it does not depend on get_time.
                    digitalInk_property.restrictRendering = param.restrictRendering;
                }
                else if (param_list[i].Name.CompareTo(TextMotionShake) == 0)
                {
                    // 全体シェイキング
                    ParamComboBox param;

                    param = ((ParamComboBox)param_list[i]);
                    // The combo's key string at get_time is turned back into an enum; an unknown
                    // key gives None.
                    digitalInk_property.motionShakeMode = convListKeyToMotionShakeMode(param.GetValue(get_time));
                }
                else if (param_list[i].Name.CompareTo(TextMovementShake) == 0)
                {
                    // 移動シェイキング
                    ParamComboBox param;

                    param = ((ParamComboBox)param_list[i]);
                    // Same conversion for movement shake; an unknown key gives None.
                    digitalInk_property.movementShakeMode = convListKeyToMovementShakeMode(param.GetValue(get_time));
                }
                else if (param_list[i].Name.CompareTo(TextColorShake) == 0 && param_list[i].GetType().Equals(Type.GetType("melvimex.ParamComboBox")))
                {
                    // 色シェイキング
                    ParamComboBox param;

                    param = ((ParamComboBox)param_list[i]);
                    // As with the color picker, the exact runtime type must be ParamComboBox here,
                    // so only the combo created for color shaking is cast in this branch.
                    digitalInk_property.colorShakeMode = convListKeyToColorShakeMode(param.GetValue(get_time));
                }
                else if (param_list[i].Name.CompareTo(TextBlinkShake) == 0)
                {
                    // 点滅シェイキング
                    ParamComboBox param;

                    param = ((ParamComboBox)param_list[i]);
                    // Same conversion for blink shake; an unknown key gives None.
                    digitalInk_property.blinkShakeMode = convListKeyToBlinkShakeMode(param.GetValue(get_time));
                }
            }

            // Returned as object; callers cast it back to DigitalInkProperty.
            return digitalInk_property;
        }
                
        // パラメータリストからストロークコレクションを保持しているパラメータを取得する
        public static ParamStrokeCollection getParamStrokeCollectionFromParamList(List<IParam> param_list) {
            // Returns the first parameter named "ViewStrokes", or null when none exists; the cast
            // throws InvalidCastException if that parameter is not a ParamStrokeCollection.
            for (int i = 0; i < param_list.Count; i++) {
                if (param_list[i].Name.CompareTo("ViewStrokes") == 0) {
                    return (ParamStrokeCollection)param_list[i];
                }
            }
            return null;
        }

        // ストロークコレクションを取得する
        public static void getStrokeCollection(List<IParam> param_list, DigitalInkProperty output_property)
        {
            // A null output property or a list without a stroke parameter makes this a no-op.
            if(output_property != null) {
                ParamStrokeCollection param = getParamStrokeCollectionFromParamList(param_list);
                if (param != null) {
                    try
                    {
                        // startReference and endReference bracket the reads of isUpdated and
                        // readTime, with endReference in finally so an exception during the reads
                        // still ends the reference.
                        param.startReference(); // 参照開始
                        // The OR only ever raises the flag: an earlier true stays true, so the
                        // caller is responsible for clearing obtainedStrokeCollectionIsUpdated.
                        output_property.obtainedStrokeCollectionIsUpdated = param.isUpdated || output_property.obtainedStrokeCollectionIsUpdated;
                        output_property.readTimeOfViewStrokeCollection = param.readTime;
                    }
                    finally {
                        param.endReference(); // 参照終了
                    }
                    // The collection is fetched after endReference, outside the bracket that
                    // guards the other two reads.
                    output_property.viewStrokeCollection = param.getStrokeCollection();
                }
            }
        }

        // ストロークコレクションを読み込む
        public static void readStrokeCollection(List<IParam> param_list, DigitalInkProperty output_property, bool refresh, long read_time, SourceElement source)
        {
            if(output_property != null) {
                ParamStrokeCollection param = getParamStrokeCollectionFromParamList(param_list);
                if (param != null) {
                    double readTimePp;

                    // The elapsed time since the source start is folded into a 5,000,000,000-unit
                    // cycle and scaled to a fraction: an elapsed time of 7,500,000,000 leaves
                    // 2,500,000,000 and gives 0.5. C# remainder keeps the dividend's sign, so a
                    // read_time before StartTime gives a value in (-1, 0].
                    readTimePp = (double)((read_time - source.StartTime) % 5000000000L) / 5000000000L;

                    // ストローク記録情報を読み込む
                    output_property.obtainedStrokeCollectionIsUpdated = param.readRecordInfo(refresh, read_time, output_property.viewStrokeCollection) || output_property.obtainedStrokeCollectionIsUpdated;
                    // readTime is copied from the parameter after readRecordInfo has run, so it
                    // reflects this read.
                    output_property.readTimeOfViewStrokeCollection = param.readTime;

                    // シェイキング適用
                    bool isUpdated = param.shakeProc(refresh, read_time, 
                                output_property.viewStrokeCollection, readTimePp, 
                                output_property.motionShakeMode, output_property.movementShakeMode, output_property.colorShakeMode, output_property.blinkShakeMode, 
                                source.Width, source.Height);

                    // isUpdated was computed before this OR, so shakeProc has already run whatever
                    // the flag's earlier value; its change is merged into the same sticky flag.
                    output_property.obtainedStrokeCollectionIsUpdated = output_property.obtainedStrokeCollectionIsUpdated || isUpdated;
                }
            }
        }

        // 指定した時間のビュー用ストロークコレクションに再生状態を更新する
        public static void seekStrokeCollection(List<IParam> param_list, long seek_time) {
            // Without a ViewStrokes parameter the seek does nothing.
            ParamStrokeCollection param = getParamStrokeCollectionFromParamList(param_list);
            if (param != null) {
                // Moves the parameter's playback state to seek_time with refresh on; results go
                // into a throwaway collection and the return value is dropped, so only the
                // parameter's own state changes.
                param.readRecordInfo(true, seek_time, new GUIDStrokeCollection());
            }
        }

        // デジタルインクパラメータの設定
        public static void setSetting(DigitalInkProperty set_setting, List<IParam> param_list, long set_time) {
            // Overload for callers that do not use the particle ink icon.
            setSetting(set_setting, param_list, set_time, false);
        }
        public static void setSetting(DigitalInkProperty set_setting, List<IParam> param_list, long set_time, bool use_particleInkIcon)
        {
            // Writes values into matching parameters in place through ValueNotAnimated; a
            // parameter whose Name matches no branch keeps its current value.
            for (int i = 0; i < param_list.Count; i++)
            {
                if (param_list[i].Name.CompareTo(TextEditMode) == 0)
                {
                    // モード編集
                    // ・DigitalInkEditingModeに型変換
                    ParamTemplate param = ((ParamTemplate)param_list[i]);
                    // Use the same flag as when the template was built, so the preset name written
                    // here is one the template's list contains.
                    DigitalInkEditingModeListParam digitalInkEditingMode_param = getInkCanvasEditingModePresetParamFromEditingMode(set_setting.digitalInkEditingMode, use_particleInkIcon);
                    // Only the modes listed in getInkCanvasEditingModePresetList have a preset; the
                    // others leave the mode unchanged.
                    if (digitalInkEditingMode_param != null)
                        param.ValueNotAnimated = digitalInkEditingMode_param.itemName;
                }
                else if (param_list[i].Name.CompareTo(TextInkSize) == 0)
                {
                    // サイズ設定
                    // ・double型からdouble型に変換
                    ParamDouble param = ((ParamDouble)param_list[i]);
                    double _size = set_setting.size;
                    // Clamped to the same [minSize, maxSize] range as getSetting, so a write
                    // followed by a read returns the same size for any in-range value.
                    if (_size > maxSize)
                    {
                        _size = maxSize;
                    }
                    else if (_size < minSize)
                    {
                        _size = minSize;
                    }
                    param.ValueNotAnimated = _size;
                }
                else if ((param_list[i].Name.CompareTo(TextInkColorPicker) == 0) && (param_list[i].GetType().Equals(Type.GetType("melvimex.ParamColorPicker"))))
                {
                    // 書字色の設定
                    ParamColorPicker param = ((ParamColorPicker)param_list[i]);
                    // The stroke color is written to the picker as its non-animated value.
                    Color color_ = set_setting.drawingAttributes.Color;
                    param.ValueNotAnimated = color_;
                }
                else if (param_list[i].Name.CompareTo(TextInkPressure) == 0)
                {
                    // 入力筆圧無効の設定：true(0/筆圧オン)
                    // ・bool型からbool型に変換
                    ParamCheckBox param = ((ParamCheckBox)param_list[i]);
                    // Inverts IgnorePressure into the checkbox: IgnorePressure false stores
                    // checked, matching the inversion in createParamList and getSetting.
                    bool isChecked = set_setting.drawingAttributes.IgnorePressure ? false : true;
                    param.ValueNotAnimated = isChecked;
                }
                else if (param_list[i].Name.CompareTo("ViewStrokes") == 0) {
                    ParamStrokeCollection param;

                    param = ((ParamStrokeCollection)param_list[i]);
                    try
                    {
                        // Both writes below happen inside the reference bracket, and endReference
                        // runs in finally even if a write throws.
                        param.startReference(); // 参照開始

                        // 描画制限と全消去の設定
                        param.restrictRendering = set_setting.restrictRendering;
                        // AllErase has no InkCanvas equivalent, so it is signalled to the stroke
                        // parameter as isAllClearMode; every other mode resets that flag to false.
                        if(set_setting.digitalInkEditingMode == DigitalInkEditingMode.AllErase) {
                            param.isAllClearMode = true;
                        }
                        else {
                            param.isAllClearMode = false;
                        }
                    }
                    finally {
                        param.endReference(); // 参照終了
                    }
                }
                else if (param_list[i].Name.CompareTo(TextMotionShake) == 0)
                {
                    // 全体シェイキング
                    ParamComboBox param = ((ParamComboBox)param_list[i]);
                    // Stored as the enum's integer string, the key form
                    // convListKeyToMotionShakeMode reads back.
                    string value = ((int) set_setting.motionShakeMode).ToString();

                    param.ValueNotAnimated = value;
                }
                else if (param_list[i].Name.CompareTo(TextMovementShake) == 0)
                {
                    // 移動シェイキング
                    ParamComboBox param = ((ParamComboBox)param_list[i]);
                    // Same integer-string key for movement shake.
                    string value = ((int) set_setting.movementShakeMode).ToString();

                    param.ValueNotAnimated = value;
                }
                else if (param_list[i].Name.CompareTo(TextColorShake) == 0 && param_list[i].GetType().Equals(Type.GetType("melvimex.ParamComboBox")))
                {
                    // 色シェイキング
                    ParamComboBox param = ((ParamComboBox)param_list[i]);
                    // Same exact ParamComboBox type check as in getSetting, so only the color
                    // shake combo is cast here.
                    string value = ((int) set_setting.colorShakeMode).ToString();

                    param.ValueNotAnimated = value;
                }
                else if (param_list[i].Name.CompareTo(TextBlinkShake) == 0)
                {
                    // 点滅シェイキング
                    ParamComboBox param = ((ParamComboBox)param_list[i]);
                    // Same integer-string key for blink shake.
                    string value = ((int) set_setting.blinkShakeMode).ToString();

                    param.ValueNotAnimated = value;
                }
            }
        }
        
        // ストロークコレクションを記録する
        //  start_time:記録開始時間
        //  end_time:記録終了時間
        //  add:追加ストロークコレクション
        //  remove:削除ストロークコレクション
        //  style_mode:書字の状態
        public static void recordStrokeCollection(List<IParam> param_list, long start_time, long end_time, CustomStrokeCollection add, GUIDStrokeCollection remove, StrokeStyleMode style_mode) {
            // Forwards the recorded additions, removals and style mode to the stroke parameter;
            // without a ViewStrokes parameter nothing is recorded.
            ParamStrokeCollection param = getParamStrokeCollectionFromParamList(param_list);
            if (param != null) {
                param.writeRecordInfo(start_time, end_time, add, remove, true, style_mode, null);
            }
        }

        // ストロークコレクションを削除する
        public static void removeStrokeCollection(List<IParam> param_list, GUIDStrokeCollection remove)
        {
            // Forwards the removal to the stroke parameter; a list without one makes this a no-op.
            ParamStrokeCollection param = getParamStrokeCollectionFromParamList(param_list);
            if (param != null) {
                param.removeRecordInfo(remove, true);
            }
        }

        // 置換ストロークコレクションを記録する
        public static void replaceStrokeCollection(List<IParam> param_list, GUIDStrokeCollection old_collection, GUIDStrokeCollection new_collection)
        {
            // Forwards old and new collections to the stroke parameter's replace; no-op without a
            // ViewStrokes parameter.
            ParamStrokeCollection param = getParamStrokeCollectionFromParamList(param_list);
            if (param != null) {
                param.replaceRecordInfo(old_collection, new_collection, true);
            }
        }

        // 記録したストローク座標を再計算する
        public static void remakeStrokeCollection(List<IParam> param_list, double x_rate, double y_rate)
        {
            // Passes the x and y rates unchanged to the stroke parameter for recalculating
            // recorded coordinates; no-op without a ViewStrokes parameter.
            ParamStrokeCollection param = getParamStrokeCollectionFromParamList(param_list);
            if (param != null) {
                param.remakeRecordInfo(x_rate, y_rate, true);
            }
        }

        // 記録ストロークコレクションをクリアする
        public static void clearStrokeCollection(List<IParam> param_list)
        {
            // Clears the stroke parameter's recorded information; no-op without a ViewStrokes
            // parameter.
            ParamStrokeCollection param = getParamStrokeCollectionFromParamList(param_list);
            if (param != null) {
                param.clearRecordInfo();
            }
        }

        // 全体シェイキングモードリスト取得
        public static SortedList getStrokeMotionShakeModeList()
        {
            // The non-generic SortedList orders its keys by the enum's comparison, so enumeration
            // runs in ascending enum value order; Add throws ArgumentException on a duplicate key.
            var list = new SortedList();

            list.Add(StrokeMotionShakeMode.None, TextShakeModeNone);
            list.Add(StrokeMotionShakeMode.Wriggle, TextMotionShakeModeWriggle);
            list.Add(StrokeMotionShakeMode.Elastic, TextMotionShakeModeElastic);
            list.Add(StrokeMotionShakeMode.HeartBeat, TextMotionShakeModeHeartBeat);
            list.Add(StrokeMotionShakeMode.ElasticEach, TextMotionShakeModeElasticEach);
            list.Add(StrokeMotionShakeMode.HeartBeatEach, TextMotionShakeModeHeartBeatEach);

            return list;
        }

        // リストで扱えるように変換(configファイルで記述できる形式)
        public static SortedList<string, string> makeListFromMotionShakeMode()
        {
            SortedList<string, string> list = new SortedList<string, string>();

            // Each enum key becomes its integer as a string; the generic SortedList orders these
            // strings ordinally, so a value of 10 or more would sort before 2.
            foreach (DictionaryEntry entry in getStrokeMotionShakeModeList())
            {
                StrokeMotionShakeMode mode = (StrokeMotionShakeMode)entry.Key;
                list.Add(((int)mode).ToString(), ((string)entry.Value));
            }

            return list;
        }

        // リストのキーからモードへ変換
        public static StrokeMotionShakeMode convListKeyToMotionShakeMode(string key)
        {
            SortedList<string, string> keyList;
            StrokeMotionShakeMode mode = StrokeMotionShakeMode.None;
            
            // Worked path: the key for Elastic is looked up to get its display text, and the enum
            // list is then scanned for that text, giving Elastic back.
            keyList = makeListFromMotionShakeMode();
            // A key missing from the list gives None; a null key makes ContainsKey throw
            // ArgumentNullException.
            if (!keyList.ContainsKey(key)) {
                return StrokeMotionShakeMode.None;
            }
            string value = keyList[key];

            // Maps back by display text, not by key: the first entry in ascending enum order whose
            // text equals the looked-up text wins, so two modes with identical text resolve to the
            // lower value.
            foreach(DictionaryEntry entry in getStrokeMotionShakeModeList()) {
                if(value.CompareTo((string)entry.Value) == 0) {
                    mode = (StrokeMotionShakeMode)entry.Key;
                    break;
                }
            }

            return mode;
        }

        // モードからリストのキーへ変換
        public static string convMotionShakeModeToListKey(StrokeMotionShakeMode mode) {
            // Inverse of the key form above: for a listed mode with a unique text, converting to
            // the key and back yields the same mode.
            int key = (int)mode;
            return key.ToString();
        }

        // 移動シェイキングモードリスト取得
        public static SortedList getStrokeMovementShakeModeList()
        {
            // Same sorted enum-keyed layout as the motion list, holding six movement modes.
            var list = new SortedList();

            list.Add(StrokeMovementShakeMode.None, TextShakeModeNone);
            list.Add(StrokeMovementShakeMode.Quake, TextMovementShakeModeQuake);
            list.Add(StrokeMovementShakeMode.SlideRtoL, TextMovementShakeModeSlideRtoL);
            list.Add(StrokeMovementShakeMode.SlideLtoR, TextMovementShakeModeSlideLtoR);
            list.Add(StrokeMovementShakeMode.SlideBtoT, TextMovementShakeModeSlideBtoT);
            list.Add(StrokeMovementShakeMode.SlideTtoB, TextMovementShakeModeSlideTtoB);

            return list;
        }

        // リストで扱えるように変換(configファイルで記述できる形式)
        public static SortedList<string, string> makeListFromMovementShakeMode()
        {
            SortedList<string, string> list = new SortedList<string, string>();

            foreach (DictionaryEntry entry in getStrokeMovementShakeModeList())
            {
                StrokeMovementShakeMode mode = (StrokeMovementShakeMode)entry.Key;
                // Same integer-string keys, so the same ordinal sort of the key strings applies.
                list.Add(((int)mode).ToString(), ((string)entry.Value));
            }

            return list;
        }

        // リストのキーからモードへ変換
        public static StrokeMovementShakeMode convListKeyToMovementShakeMode(string key)
        {
            SortedList<string, string> keyList;
            StrokeMovementShakeMode mode = StrokeMovementShakeMode.None;

            keyList = makeListFromMovementShakeMode();
            // Unknown key gives None; a null key throws from ContainsKey.
            if (!keyList.ContainsKey(key)) {
                return StrokeMovementShakeMode.None;
            }
            string value = keyList[key];

            // First entry in enum order with equal text wins, as for the motion shake.
            foreach(DictionaryEntry entry in getStrokeMovementShakeModeList()) {
                if(value.CompareTo((string)entry.Value) == 0) {
                    mode = (StrokeMovementShakeMode)entry.Key;
                    break;
                }
            }

            return mode;
        }

        // モードからリストのキーへ変換
        public static string convMovementShakeModeToListKey(StrokeMovementShakeMode mode) {
            // Integer string of the enum value, the key form used by the movement combo.
            int key = (int)mode;
            return key.ToString();
        }

        // 色シェイキングモードリスト取得
        public static SortedList getStrokeColorShakeModeList() {
            // Seven color modes in one sorted enum-keyed list; Add throws on a duplicate key.
            var list = new SortedList();

            list.Add(StrokeColorShakeMode.None, TextShakeModeNone);
            list.Add(StrokeColorShakeMode.RandomRGB, TextColorShakeModeRandomRGB);
            list.Add(StrokeColorShakeMode.LinearSpectrum, TextColorShakeModeLinearSpectrum);
            list.Add(StrokeColorShakeMode.LinearHighSpeedSpectrum, TextColorShakeModeLinearHighSpeedSpectrum);
            list.Add(StrokeColorShakeMode.RandomRGBEach, TextColorShakeModeRandomRGBEach);
            list.Add(StrokeColorShakeMode.LinearSpectrumEach, TextColorShakeModeLinearSpectrumEach);
            list.Add(StrokeColorShakeMode.LinearHighSpeedSpectrumEach, TextColorShakeModeLinearHighSpeedSpectrumEach);
                
            return list;
        }

        // リストで扱えるように変換(configファイルで記述できる形式)
        public static SortedList<string, string> makeListFromColorShakeMode() {
            SortedList<string, string> list = new SortedList<string, string>();

            foreach (DictionaryEntry entry in getStrokeColorShakeModeList())
            {
                StrokeColorShakeMode mode = (StrokeColorShakeMode)entry.Key;
                list.Add(((int)mode).ToString(), ((string)entry.Value));
            }

            return list;
        }

        // リストのキーからモードへ変換
        public static StrokeColorShakeMode convListKeyToColorShakeMode(string key) {
            SortedList<string, string> keyList;
            StrokeColorShakeMode mode = StrokeColorShakeMode.None;
            
            keyList = makeListFromColorShakeMode();
            // Unknown key gives None; a null key throws from ContainsKey.
            if (!keyList.ContainsKey(key)) {
                return StrokeColorShakeMode.None;
            }
            string value = keyList[key];

            // First entry in enum order with equal text wins.
            foreach(DictionaryEntry entry in getStrokeColorShakeModeList()) {
                if(value.CompareTo((string)entry.Value) == 0) {
                    mode = (StrokeColorShakeMode)entry.Key;
                    break;
                }
            }

            return mode;
        }

        // モードからリストのキーへ変換
        public static string convColorShakeModeToListKey(StrokeColorShakeMode mode) {
            // Integer string of the enum value, the key form used by the color combo.
            int key = (int)mode;
            return key.ToString();
        }

        // 点滅シェイキングモードリスト取得
        public static SortedList getStrokeBlinkShakeModeList() {
            // Five blink modes in one sorted enum-keyed list; Add throws on a duplicate key.
            var list = new SortedList();

            list.Add(StrokeBlinkShakeMode.None, TextShakeModeNone);
            list.Add(StrokeBlinkShakeMode.Linear, TextBlinkShakeModeLinear);
            list.Add(StrokeBlinkShakeMode.LinearHighSpeed, TextBlinkShakeModeLinearHighSpeed);
            list.Add(StrokeBlinkShakeMode.LinearEach, TextBlinkShakeModeLinearEach);
            list.Add(StrokeBlinkShakeMode.LinearHighSpeedEach, TextBlinkShakeModeLinearHighSpeedEach);
                
            return list;
        }

        // リストで扱えるように変換(configファイルで記述できる形式)
        public static SortedList<string, string> makeListFromBlinkShakeMode() {
            SortedList<string, string> list = new SortedList<string, string>();

            foreach (DictionaryEntry entry in getStrokeBlinkShakeModeList())
            {
                StrokeBlinkShakeMode mode = (StrokeBlinkShakeMode)entry.Key;
                list.Add(((int)mode).ToString(), ((string)entry.Value));
            }

            return list;
        }

        // リストのキーからモードへ変換
        public static StrokeBlinkShakeMode convListKeyToBlinkShakeMode(string key)
        {
            SortedList<string, string> keyList;
            StrokeBlinkShakeMode mode = StrokeBlinkShakeMode.None;
            
            keyList = makeListFromBlinkShakeMode();
            // Unknown key gives None; a null key throws from ContainsKey.
            if (!keyList.ContainsKey(key)) {
                return StrokeBlinkShakeMode.None;
            }
            string value = keyList[key];

            // First entry in enum order with equal text wins.
            foreach(DictionaryEntry entry in getStrokeBlinkShakeModeList()) {
                if(value.CompareTo((string)entry.Value) == 0) {
                    mode = (StrokeBlinkShakeMode)entry.Key;
                    break;
                }
            }

            return mode;
        }

        // モードからリストのキーへ変換
        public static string convBlinkShakeModeToListKey(StrokeBlinkShakeMode mode) {
            // Integer string of the enum value, the key form used by the blink combo.
            int key = (int)mode;
            return key.ToString();
        }

        // テキスト
        public static string TextTitle = MessageTable.get("textDigitalInkTitle");
        /// <summary>
        /// These texts serve both as labels and as the Names that getSetting and setSetting match
        /// on; they are read from MessageTable when the type is initialized, and changing one
        /// changes which parameter each branch finds.
        /// </summary>
        public static string TextEditMode = MessageTable.get("textDigitalInkEditMode");
        public static string TextInkSize = MessageTable.get("textDigitalInkSize");
        public static string TextInkShapes = MessageTable.get("textDigitalInkShapes");
        public static string TextInkColorPicker = MessageTable.get("textColorPicker");
        public static string TextInkPressure = MessageTable.get("textDigitalInkPressure");
        public static string TextShake = MessageTable.get("textDigitalInkShake");
        public static string TextMotionShake = MessageTable.get("textDigitalInkMotionShake");
        public static string TextMovementShake = MessageTable.get("textDigitalInkMovementShake");
        public static string TextColorShake = MessageTable.get("textDigitalInkColorShake");
        public static string TextBlinkShake = MessageTable.get("textDigitalInkBlinkShake");
        /// <summary>
        /// Unlike the other texts, the preview name is a fixed literal, not looked up.
        /// </summary>
        public static string TextInkPreview = "Preview";
        /// <summary>
        /// TextTool is passed as the group of the editing mode template and the pressure checkbox.
        /// </summary>
        public static string TextTool = MessageTable.get("textDecoPenToolGroup");


        // Tips
        public static string TipsInkInk = MessageTable.get("tipsDigitalInkInk");
        public static string TipsInkEraseByPoint = MessageTable.get("tipsDigitalInkEraseByPoint");
        public static string TipsInkEraseByStroke = MessageTable.get("tipsDigitalInkEraseByStroke");
        /// <summary>
        /// The Rec tips are attached to editing mode presets in getInkCanvasEditingModePresetList
        /// and reach the template through getInkCanvasEditingModePresetXamlNameList.
        /// </summary>
        public static string TipsInkRecInk = MessageTable.get("tipsDigitalInkRecInk");
        public static string TipsInkRecEraseByPoint = MessageTable.get("tipsDigitalInkRecEraseByPoint");
        public static string TipsInkRecEraseByStroke = MessageTable.get("tipsDigitalInkRecEraseByStroke");
        public static string TipsInkRecEraseByStrokeAndAnime = MessageTable.get("tipsDigitalInkRecEraseByStrokeAndAnime");
        public static string TipsInkAllErase = MessageTable.get("tipsDigitalInkAllErase");
        public static string TipsInkSelect = MessageTable.get("tipsDigitalInkSelect");

        /// <summary>
        /// One None text is shared by all four shake lists, where it labels each enum's None entry.
        /// </summary>
        public static string TextShakeModeNone = MessageTable.get("textDigitalInkCommonShakeListNone");

        public static string TextMotionShakeModeWriggle = MessageTable.get("textDigitalInkMotionShakeListWriggle");
        public static string TextMotionShakeModeElastic = MessageTable.get("textDigitalInkMotionShakeListElastic");
        public static string TextMotionShakeModeHeartBeat = MessageTable.get("textDigitalInkMotionShakeListHeartBeat");
        public static string TextMotionShakeModeElasticEach = MessageTable.get("textDigitalInkMotionShakeListElasticEach");
        public static string TextMotionShakeModeHeartBeatEach = MessageTable.get("textDigitalInkMotionShakeListHeartBeatEach");

        public static string TextMovementShakeModeQuake = MessageTable.get("textDigitalInkMovementShakeListQuake");
        public static string TextMovementShakeModeSlideRtoL = MessageTable.get("textDigitalInkMovementShakeListSlideRtoL");
        public static string TextMovementShakeModeSlideLtoR = MessageTable.get("textDigitalInkMovementShakeListSlideLtoR");
        public static string TextMovementShakeModeSlideBtoT = MessageTable.get("textDigitalInkMovementShakeListSlideBtoT");
        public static string TextMovementShakeModeSlideTtoB = MessageTable.get("textDigitalInkMovementShakeListSlideTtoB");

        /// <summary>
        /// Declaration order here does not matter to the color list, which is ordered by enum key.
        /// </summary>
        public static string TextColorShakeModeLinearSpectrum = MessageTable.get("textDigitalInkColorShakeListLinearSpectrum");
        public static string TextColorShakeModeLinearHighSpeedSpectrum = MessageTable.get("textDigitalInkColorShakeListLinearHighSpeedSpectrum");
        public static string TextColorShakeModeRandomRGB = MessageTable.get("textDigitalInkColorShakeListRandomRGB");
        public static string TextColorShakeModeLinearSpectrumEach = MessageTable.get("textDigitalInkColorShakeListLinearSpectrumEach");
        public static string TextColorShakeModeLinearHighSpeedSpectrumEach = MessageTable.get("textDigitalInkColorShakeListLinearHighSpeedSpectrumEach");
        public static string TextColorShakeModeRandomRGBEach = MessageTable.get("textDigitalInkColorShakeListRandomRGBEach");

        public static string TextBlinkShakeModeLinear = MessageTable.get("textDigitalInkBlinkShakeListLinear");
        public static string TextBlinkShakeModeLinearHighSpeed = MessageTable.get("textDigitalInkBlinkShakeListLinearHighSpeed");
        public static string TextBlinkShakeModeLinearEach = MessageTable.get("textDigitalInkBlinkShakeListLinearEach");
        public static string TextBlinkShakeModeLinearHighSpeedEach = MessageTable.get("textDigitalInkBlinkShakeListLinearHighSpeedEach");
        
    }
}
