/*
 * Loads text-effect templates, which are XAML files under the executable's directory, and keeps
 * the list of template names offered for selection. TextTemplate is a single setting made of a
 * template name, a view mode and an opacity; its static loader parses and caches each template's
 * visual tree along with a matching PNG or JPEG preview. TextTemplateSetting presents that setting
 * as an opacity parameter and a template parameter. getSetting and setSetting convert between
 * those parameters and a TextTemplate, finding the parameters by name. LoadTextEffectTemplates
 * fills the static name list that the list-based methods read, so it has to run first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace melvimex
{
    public sealed class TextTemplate
    {
        /// <summary>
        /// An empty view name and full opacity are also what getSetting returns for any parameter
        /// it does not find.
        /// </summary>
        public TextTemplate()
        {
            viewName = "";
            opacity = 1.0;
        }

        /// <summary>
        /// A later call with the same name returns the cached element, so every caller gets the
        /// same FrameworkElement instance. A missing file returns null without caching, and any
        /// load error is logged and also returns null, so a failing name is tried again on each
        /// call.
        /// </summary>
        public static FrameworkElement loadTextTemplate(string xaml_name)
        {
            FrameworkElement template = null;
            try
            {
                if (cachedXaml.ContainsKey(xaml_name))
                {
                    template = cachedXaml[xaml_name];
                }
                else
                {
                    // xaml_name is relative to the executable directory, for example
                    // "TextEffectTemplates\message\message_00.xaml".
                    string file_path = Engine.getExeDirPath() + System.IO.Path.DirectorySeparatorChar + xaml_name;
                    if (System.IO.File.Exists(file_path))
                    {
                        // When Load throws, the stream is closed before the rethrow, and the outer
                        // catch turns the error into a null result.
                        System.IO.FileStream fs = new System.IO.FileStream(file_path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                        Exception ex = null;
                        try
                        {
                            template = System.Windows.Markup.XamlReader.Load(fs) as FrameworkElement;
                        }
                        catch (Exception e)
                        {
                            ex = e;
                            fs.Close();
                            throw new System.Windows.Markup.XamlParseException("", ex);
                        }
                        fs.Close();
                        fs = null;
                        // A file whose root is not a FrameworkElement gives null here and is not
                        // cached.
                        if (template != null)
                        {
                            {
                                // An optional TextBox named "templateTextBox" gets the
                                // application's "TextBoxNoScrollViewer" style when that resource
                                // can be found.
                                TextBox tb = template.FindName("templateTextBox") as TextBox;
                                if (tb != null)
                                {
                                    Style s = null;
                                    s = System.Windows.Application.Current.TryFindResource("TextBoxNoScrollViewer") as Style;
                                    if (s != null)
                                    {
                                        tb.Style = s;
                                    }
                                }
                            }
                            {
                                // An optional Image named "image" gets a preview from a file with
                                // the template's base name, trying .png before .jpg;
                                // message_00.xaml, for example, looks for message_00.png first.
                                Image img = template.FindName("image") as Image;
                                if (img != null)
                                {
                                    System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                                    string png_name = System.IO.Path.GetDirectoryName(file_path) + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(file_path) + ".png";
                                    if (System.IO.File.Exists(png_name))
                                    {
                                        System.IO.FileStream imageFile = new System.IO.FileStream(png_name, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                                        // OnLoad caching decodes the whole image at once, which is
                                        // what allows the stream to be closed right after the
                                        // first frame is taken.
                                        System.Windows.Media.Imaging.PngBitmapDecoder bmpFrame = new System.Windows.Media.Imaging.PngBitmapDecoder(
                                          imageFile, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                                        img.Source = bmpFrame.Frames[0];
                                        imageFile.Close();
                                    }
                                    else
                                    {
                                        string jpg_name = System.IO.Path.GetDirectoryName(file_path) + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(file_path) + ".jpg";
                                        if (System.IO.File.Exists(jpg_name))
                                        {
                                            System.IO.FileStream imageFile = new System.IO.FileStream(jpg_name, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                                            System.Windows.Media.Imaging.JpegBitmapDecoder bmpFrame = new System.Windows.Media.Imaging.JpegBitmapDecoder(
                                              imageFile, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                                            img.Source = bmpFrame.Frames[0];
                                            imageFile.Close();
                                        }
                                    }
                                }
                            }
                            // Add is reached only when the cache check above found no entry for
                            // this name.
                            cachedXaml.Add(xaml_name, template);
                        }
                    }
                }
            }
            catch (Exception load_error)
            {
                Debug.Log("Error cannot load textframe\n" + load_error.Message);
                return null;
            }
            return template;
        }

        #region Equielity
        /// <summary>
        /// Typed overload that compares the view name with CompareTo, the view mode's mode, and the
        /// opacity with exact double equality.
        /// </summary>
        public bool Equals(TextTemplate that)
        {
            if (that == null)
            {
                return false;
            }
            if (this.viewName.CompareTo(that.viewName) != 0)
            {
                return false;
            }
            if (!this.viewMode.mode.Equals(that.viewMode.mode))
            {
                return false;
            }
            if (this.opacity != that.opacity)
            {
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// MemberwiseClone copies field values, so viewName and viewMode refer to the same objects
        /// as in the source.
        /// </summary>
        public TextTemplate deepCopy()
        {
            return (TextTemplate)this.MemberwiseClone();
        }

        private static Dictionary<string, FrameworkElement> cachedXaml = new Dictionary<string, FrameworkElement>();
        private static Dictionary<string, Image> cachedImage = new Dictionary<string, Image>();

        public static int DefaultWidth = 640;
        public static int DefaultHeight = 480;

        public static int TEMPLATEIMAGEWIDTH = 54;
        public static int TEMPLATEIMAGEHEIGHT = 45;

        public string viewName;
        public TemplateViewMode viewMode;
        public double opacity;
    }

    /// <summary>
    /// A sub-element whose parameter list holds an opacity and a template choice. Its static
    /// members also own the list of available template names, which every instance shares.
    /// </summary>
    public sealed class TextTemplateSetting : SubElement
    {
        /// <summary>
        /// Filled by LoadTextEffectTemplates and changed by EditTextEffectTemplates; the order is
        /// the order in which names were read or scanned.
        /// </summary>
        private static List<string> list = new List<string>();
        /// <summary>
        /// Name of the XML list file kept under the templates directory.
        /// </summary>
        private static string vision_file_name = "ls.tfinf";

        private void setInfo()
        {
            this.Info.Name = TextName;
            this.Info.Auth = "DravoNia inc.";
            this.Info.DetailInfo = "Setter of Text Template";
            this.Info.CharCode = "DravoNia.TextTemplate";
            this.Info.MajorVersion = 1;
            this.Info.MinorVersion = 0;
            this.Info.BuildVersion = 0;
        }

        public override sealed string GetMyName()
        {
            return MyName;
        }

        #region Constructor

        /// <summary>
        /// The opacity parameter is named by the localized TextOpacity string, runs from 0.0 to 1.0
        /// with a default of 1.0, and can be animated. A separator line comes next, then the
        /// template parameter set to text_template.viewName. If any step throws, the finally block
        /// disposes the base and the exception still propagates.
        /// </summary>
        public TextTemplateSetting(TextTemplate text_template)
        {
            bool conscructed_correctly = false;
            try
            {
                setInfo();
                {
                    ParamDouble param = new ParamDouble(TextOpacity, "Opacity", 1.0, 0.0, 1.0);
                    param.AnimationIsEnable = true;
                    ParamList.Add(param);
                }
                ParamList.Add(new ParamLine());
                {
                    // Built from the static name list, so names loaded by LoadTextEffectTemplates
                    // appear here; a null list is passed on as null.
                    List<ParamTemplateListElement> t_list = getParamTemplateList();
                    string group = "Template";
                    ParamList.Add(new ParamTemplate(group, group, t_list, text_template.viewName, true, true, false, ""));
                }
                conscructed_correctly = true;
            }
            finally
            {
                if (!conscructed_correctly)
                {
                    base.Dispose(true);
                }
            }
        }

        #endregion

        #region Loader

        /// <summary>
        /// Starts from a setting built on a default TextTemplate and passes it to
        /// loadParamListAndSet along with this class's name.
        /// </summary>
        public static SubElement load(System.Xml.XmlReader reader)
        {
            return loadParamListAndSet(reader, new TextTemplateSetting(new TextTemplate()), MyName);
        }
        #endregion

        #region Xaml

        public static string noBackgroundTemplateName
        {
            get { return "TextEffectTemplates\\message\\message_00.xaml"; }
        }
        public static string noBackgroundTemplateText
        {
            get { return MessageTable.get("TextEffectNoBackground"); }
        }
        public static void LoadTextEffectTemplates(string dir_path, bool isUpdateBoot)
        {
            if (list != null)
            {
                list = new List<string>();
            }
            list.Clear();

            // dir_path is joined without a separator, so it has to end with one for the list file
            // to land inside the templates directory under dir_path.
            string list_path = dir_path + templatesDirName + System.IO.Path.DirectorySeparatorChar + vision_file_name;
            // 更新のため最初にファイルを消去する(これは最初に行うべき)
            if (isUpdateBoot && System.IO.File.Exists(list_path))
            {
                System.IO.FileInfo list_file = new System.IO.FileInfo(list_path);
                if (list_file.IsReadOnly)
                {
                    // XOR flips the attribute, and since this runs only on a read-only file it
                    // clears the flag that would otherwise make the delete fail.
                    list_file.Attributes ^= System.IO.FileAttributes.ReadOnly;
                }
                System.IO.File.Delete(list_path);
            }

			if( !System.IO.File.Exists( list_path ) ){
                // 最初にファイルが空かどうかチェック：編集ファイルが存在しないなら
                // もし存在しない場合はインスコパス直下のTextEffectTemplatesの
                // ls.tfinfファイルをコピーしてくる
				try{

					string list_dir = System.IO.Path.GetDirectoryName( list_path );
					if( !System.IO.Directory.Exists( list_dir ) ){
						System.IO.Directory.CreateDirectory( list_dir );
					}
					// The source is the list file in the executable's templates directory. Copy
					// failures are printed and asserted but not rethrown, and the list file then
					// stays missing, which leads to the directory scan below.
					System.IO.File.Copy( Engine.getExeDirPath() + System.IO.Path.DirectorySeparatorChar + templatesDirName + System.IO.Path.DirectorySeparatorChar + vision_file_name
					                    , list_path );
					System.IO.FileInfo fi = new System.IO.FileInfo( list_path );
					if( fi.IsReadOnly ){
						fi.Attributes ^= System.IO.FileAttributes.ReadOnly;
					}
				}catch( Exception ex ){
					Debug.Print( ex.Message );
					Debug.DebugAssert( false );
				}

			}

            bool file_opened = false;
            // 次に編集ファイルを使用してリストをインポート
			if( System.IO.File.Exists( list_path ) ){
                System.Xml.XmlTextReader reader = null;
                try
                {
                    reader = new System.Xml.XmlTextReader(list_path);
					if( reader != null ){
                        reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
						// Each element named "Name" contributes its "Name" attribute. Elements
						// without that attribute are skipped, and duplicate names are kept.
						while( reader.Read() ){
							if( reader.NodeType == System.Xml.XmlNodeType.Element
							&& reader.Name.CompareTo( "Name" ) == 0 ){
								string str = reader.GetAttribute( "Name" );
								if( str != null ){
									list.Add( str );
								}
							}
						}
						reader.Close();
						reader = null;
                        // Set only after the whole file is read; a parse error part-way drops the
                        // entries read so far, and the scanned files are listed instead.
                        file_opened = true;
					}
				}
				catch (Exception ex){
					Debug.Print( ex.Message );
					Debug.DebugAssert( false );
					if( reader != null ){
						reader.Close();
					}
					list.Clear();
				}
			}
            // 最後に編集ファイルから読んだ内容が正しくないならインスコパス直下をコピー

            if( !file_opened ){

                // Lists every .xaml file under the executable's templates directory, searching
                // recursively, and stores each path relative by replacing the directory prefix
                // with templatesDirName. For example, <exe dir>\TextEffectTemplates\cool\a.xaml
                // becomes TextEffectTemplates\cool\a.xaml. If that directory does not exist,
                // GetFiles throws out of this method.
                string check_path = Engine.getExeDirPath() + System.IO.Path.DirectorySeparatorChar + templatesDirName;
                string[] files = System.IO.Directory.GetFiles( check_path
                                                               , "*.xaml", System.IO.SearchOption.AllDirectories );
                for (int i = 0; i < files.Length; i++) {
                    list.Add( files[i].Replace( check_path, templatesDirName ) );
                }
            }
        }

        public static void SaveTextEffectTemplates(string dir_path) {
            return;
        }
        /// <summary>
        /// old_one must be in the list and new_one must not be. Replacing keeps the old position,
        /// removing needs only old_one, and adding only new_one. Returns false when both are null.
        /// </summary>
        public static bool EditTextEffectTemplates(string old_one, string new_one)
        {
            if (old_one == null && new_one == null)
            {
                return false;
            }
            if (old_one != null && !list.Contains(old_one))
            {
                return false;
            }
            if (new_one != null && list.Contains(new_one))
            {
                return false;
            }
            if (old_one != null && new_one != null) {
                // The index is taken before removal so the new name lands in the old slot. With a,
                // b, c and b replaced by x: i is 1, the list becomes a, c, and then a, x, c.
                int i = list.IndexOf(old_one);
                list.Remove(old_one);
                list.Insert(i, new_one);
            }
            else if (old_one != null) {
                list.Remove(old_one);
            }
            else if (new_one != null) {
                list.Add(new_one);
            }
            return true;
        }


        /// <summary>
        /// Returns null only when the static list is null. Each name's group comes from the first
        /// case-sensitive substring found, checked in the order cool, fancy, Illust, message,
        /// ribbon, with the message group as the fallback;
        /// "TextEffectTemplates\ribbon\fancy_01.xaml", for example, lands in the fancy group. Every
        /// entry gets white as its colour.
        /// </summary>
        public static List<XamlListParam> getTextEffectTemplatesList()
        {
            if (list == null)
            {
                return null;
            }
            List<XamlListParam> list_text = new List<XamlListParam>();
            foreach (string item_text in list)
            {
                string group;
                string type = string.Copy(item_text);
                if (type.Contains("cool"))
                {
                    group = TextGroupCool;
                }
                else if (type.Contains("fancy"))
                {
                    group = TextGroupFancy;
                }
                else if (type.Contains("Illust"))
                {
                    group = TextGroupIllust;
                }
                else if (type.Contains("message"))
                {
                    group = TextGroupMessage;
                }
                else if (type.Contains("ribbon"))
                {
                    group = TextGroupRibbon;
                }
                else
                {
                    group = TextGroupMessage;
                }
                Color color = Colors.White;
                list_text.Add(new XamlListParam(type, group, color));
            }
            return list_text;
        }

        /// <summary>
        /// The local list hides the static field of the same name.
        /// </summary>
        public static List<ParamTemplateListElement> getParamTemplateList()
        {
            List<ParamTemplateListElement> list = new List<ParamTemplateListElement>();
            List<XamlListParam> texts = getTextEffectTemplatesList();
            if (texts == null)
            {
                return null;
            }
            foreach (XamlListParam text in texts)
            {
                list.Add(text.templateListElement);
            }
            return list;
        }

        /// <summary>
        /// Matches the name with culture-aware CompareTo. Since every entry carries white, the
        /// result is white for a listed name and black for any other.
        /// </summary>
        public static Color getTextEffectTemplatesDefaultColor(string name)
        {
            foreach (XamlListParam p in getTextEffectTemplatesList())
            {
                if (p.templateListElement.itemName.CompareTo(name) == 0)
                {
                    return p.itemColor;
                }
            }
            return Colors.Black;
        }
        #endregion

        public TextTemplate getSetting(long time)
        {
            return getSetting(this.ParamList, time);
        }
        /// <summary>
        /// Scans every parameter. The template value and view mode come from the one named
        /// "Template", and the opacity from the one named TextOpacity, both evaluated at time. A
        /// later match overwrites an earlier one, and a matching name on another parameter type
        /// throws InvalidCastException.
        /// </summary>
        public static TextTemplate getSetting(List<IParam> param_list, long time)
        {
            TextTemplate set = new TextTemplate();
            for (int i = 0; i < param_list.Count; ++i)
            {
                if (param_list[i].Name.CompareTo("Template") == 0)
                {
                    ParamTemplate p = (ParamTemplate)param_list[i];
                    set.viewName = p.GetValue(time);
                    set.viewMode = p.viewMode;
                }
                else if (param_list[i].Name.CompareTo(TextTemplateSetting.TextOpacity) == 0)
                {
                    ParamDouble p = (ParamDouble)param_list[i];
                    set.opacity = p.GetValue(time);
                }
            }
            return set;
        }
        public void setSetting(TextTemplate set_setting)
        {
            setSetting(set_setting, this.ParamList);
        }
        /// <summary>
        /// Mirror of getSetting: writes non-animated values into the same two parameters and also
        /// sets the template parameter's selected name and view mode. Parameters with other names
        /// are left unchanged.
        /// </summary>
        public static void setSetting(TextTemplate set_setting, List<IParam> param_list)
        {
            for (int i = 0; i < param_list.Count; ++i)
            {
                if (param_list[i].Name.CompareTo("Template") == 0)
                {
                    ParamTemplate p = (ParamTemplate)param_list[i];
                    p.ValueNotAnimated = set_setting.viewName;
                    p.selectedXamlName = set_setting.viewName;
                    p.viewMode = set_setting.viewMode;
                }
                else if (param_list[i].Name.CompareTo(TextTemplateSetting.TextOpacity) == 0)
                {
                    ((ParamDouble)param_list[i]).ValueNotAnimated = set_setting.opacity;
                }
            }
        }

        #region Loc
        /// <summary>
        /// Returned by GetMyName and passed to the loader as this element's name.
        /// </summary>
        public static string MyName = "TextTemplateSetting";

        /// <summary>
        /// These strings are read from the message table once, when the class is first initialized.
        /// TextOpacity also serves as the lookup name for the opacity parameter, so getSetting and
        /// setSetting find that parameter only when its name equals this string.
        /// </summary>
        public static string TextName = MessageTable.get("TextEffectTemplate");
        public static string TextGroupMessage = MessageTable.get("TextEffectGroupMessage");
        public static string TextGroupRibbon = MessageTable.get("TextEffectGroupRibbon");
        public static string TextGroupCool = MessageTable.get("TextEffectGroupCool");
        public static string TextGroupFancy = MessageTable.get("TextEffectGroupFancy");
        public static string TextGroupIllust = MessageTable.get("TextEffectGroupIllust");
        public static string TextOpacity = MessageTable.get("TextEffectOpacity");
        #endregion

        /// <summary>
        /// Also the prefix that scanned paths are rewritten to, and the prefix that
        /// noBackgroundTemplateName begins with.
        /// </summary>
        public static string templatesDirName = "TextEffectTemplates";
    }
}
