/*
 * TextPropertySetting exposes text properties as editable parameters: font family, size, weight,
 * style, alignment, colour, the text itself and a hidden restrict-rendering flag. getSetting reads
 * the parameters at a given time into a new TextProperty. setSetting writes a TextProperty back
 * into the non-animated values. The makeListFrom helpers build the key-to-display choice lists for
 * the combo boxes. The matching convListStringTo helpers turn a chosen key back into the WPF value
 * and fall back to a fixed default for any unknown string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Collections;
using System.Xml;
using System.Windows;

namespace melvimex {

	/// <summary>
	/// 테크스트 이펙트 프로펄티 세터 엘리멘트
	/// </summary>
	public sealed class TextPropertySetting : SubElement
	{
		/// <summary>
		/// MyName의 스타틱 패러미터
		/// </summary>
		public static String MyName = "TextPropertySetting";

		/// <summary>
		/// 이펙트의 가장 최소의 폰트 사이즈
		/// </summary>
		public static double minFontSize = 8;

		/// <summary>
		/// Together with minFontSize, this bounds the Size control and the clamping in getSetting
		/// and setSetting.
		/// </summary>
		public static double maxFontSize = 128;

		/// <summary>
		/// These localized labels double as the keys that getSetting and setSetting match on.
		/// RestrictRendering is not localized, because it is used both as the name and as the
		/// CharCode of the hidden flag.
		/// </summary>
		public static String TextName = MessageTable.get( "TextEffectProperty");
		public static String TextFont = MessageTable.get( "TextEffectFont");
		public static String TextSize = MessageTable.get( "TextEffectSize");
		public static String TextWeight = MessageTable.get( "TextEffectWeight");
		public static String TextStyle = MessageTable.get( "TextEffectStyle");
		public static String TextAlign = MessageTable.get( "TextEffectAlign");
		public static String TextColorPicker = MessageTable.get( "textColorPicker");
		public static String TextTitle = MessageTable.get( "TextEffectTitle");
		public static String RestrictRendering = "RestrictRendering";

		private void setInfo()
		{
			Info.Name = TextName;
			Info.Auth = "DravoNia inc.";
			Info.DetailInfo = "Setter of Text Property";
			Info.CharCode = "DravoNia.TextProperty";
			Info.MajorVersion = 1;
			Info.MinorVersion = 0;
			Info.BuildVersion = 0;
		}

		#region function

        /// <summary>
		/// SubElement에서 상속하는 함수.
		/// MyName를 리턴
		/// </summary>
        public sealed override String GetMyName()
        {
            return MyName;
        }

		#endregion

		#region function

		/// <summary>
		/// 컨스트럭터
		/// 피라메터 리스트를 만들어주고 간단한 초기화해줌.
		/// </summary>
		public TextPropertySetting( TextProperty text_property)
		{
			try
			{
				Debug.Assert( text_property != null);

				setInfo();

				// The initial value is family.ToString(), the same form makeListFromFont uses for
				// its keys, so it selects an existing entry.
				ParamList.Add( new ParamComboBox( TextFont, "Font", text_property.family.ToString(), makeListFromFont())
						   { AnimationIsEnable = true});

                ParamList.Add(new ParamDouble(TextSize, "Size", maxFontSize, minFontSize, text_property.size)
						   { AnimationIsEnable = true});

				// A value such as "Bold" from ToString matches a key in makeListFromWeight.
				ParamList.Add( new ParamComboBox( TextWeight, "Weight", text_property.weight.ToString(), makeListFromWeight())
						   { AnimationIsEnable = true});

                ParamList.Add(new ParamComboBox(TextStyle, "Style", text_property.style.ToString(), makeListFromStyle())
						   { AnimationIsEnable = true});

				ParamList.Add( new ParamComboBox( TextAlign, "Align", text_property.alignment.ToString(), makeListFromAlign())
						   { AnimationIsEnable = true});

				ParamList.Add( new ParamColorPicker(TextColorPicker, "Color", text_property.color, false, "")
						   { AnimationIsEnable = true});

				// The text parameter is the only one added without AnimationIsEnable.
				ParamList.Add( new ParamString( TextTitle, "Text", text_property.textData, false));

				String param_name = RestrictRendering;
				// The fixed string serves as both name and CharCode. getSetting finds the flag by
				// name, and paramDeepCopy finds it by CharCode.
				ParamCheckBox restrict = new ParamCheckBox( param_name, param_name, text_property.restrictRendering, "");
				restrict. Visible = false;						// restrictRenderingは、編集用でなくフラグなので、取りあえず非表示にしておく
				ParamList.Add( restrict);
			}
			catch
			{
				// Disposing the base before rethrowing releases whatever the partly built element
				// already holds.
				base.Dispose( true);
				throw;
			}
		}

		#endregion

		#region function

		/// <summary>
		/// 파일 리더로 부터 로드하는 함수
		/// </summary>
		/// <param name="reader">파일 리더</param>
		static public SubElement load( XmlReader reader)
		{
			// A default-built instance supplies the full parameter list that loadParamListAndSet
			// receives together with MyName.
			return( loadParamListAndSet( reader, new TextPropertySetting( new TextProperty()), MyName)); 
		}

		#endregion

		/// <summary>
		/// 모든 패러미터의 딥 카피를 리턴
		/// </summary>
		public sealed override List<IParam> paramDeepCopy()
		{
			// The base copy is taken first and only the copy is changed. Its first
			// restrict-rendering flag is cleared, so a duplicated element does not inherit the
			// flag, while this element keeps its own value.
			List<IParam> param_list = base.paramDeepCopy();
			foreach( IParam param in param_list)
			{
				if( param.CharCode.CompareTo( RestrictRendering) == 0)
				{
					( ( ParamCheckBox)param).ValueNotAnimated = false;
					break;
				}
			}

			return( param_list);
		}

		#region function
		/// <summary>
		/// 프로펄티 텍스트를 리턴
		/// </summary>
		static public TextProperty getSetting( List<IParam> param_list, long time)
		{
			// The result starts from a default TextProperty, so any parameter missing from the
			// list keeps the default.
			TextProperty ret_setting = new TextProperty();

			for( int param_count=0; param_count<param_list.Count; param_count++)
			{
				if( param_list[param_count].Name.CompareTo( TextAlign) == 0)
				{
					ParamComboBox tp = ( ParamComboBox)param_list[param_count];
					// An unrecognized alignment string becomes Center.
					ret_setting.alignment = convListStringToAlign( tp.GetValue( time));
				}
				else if( param_list[param_count].Name.CompareTo( TextColorPicker) == 0)
				{
					Color tp = ( ( ParamColorPicker)param_list[param_count]).GetValue( time);
					ret_setting.color = tp;
				}
				else if( param_list[param_count].Name.CompareTo( TextWeight) == 0)
				{
					FontWeight tp = convListStringToWeight( ( ( ParamComboBox)param_list[param_count]).GetValue( time));
					ret_setting.weight = tp;
				}
				else if( param_list[param_count].Name.CompareTo( TextSize) == 0)
				{
					// The size is clamped to 8–128, so 200 becomes 128 and 4 becomes 8.
					double tp = ( ( ParamDouble)param_list[param_count]).GetValue( time);
					if( tp > maxFontSize)
					{
						tp = maxFontSize;
					}
					else if( tp < minFontSize)
					{
						tp = minFontSize;
					}
					ret_setting.size = tp;
				}
				else if( param_list[param_count].Name.CompareTo( TextFont) == 0)
				{
					ParamComboBox tp = ( ParamComboBox)param_list[param_count];
					// The font name is resolved by a linear scan of the system font families in
					// convListStringToFont.
					ret_setting.family = convListStringToFont( tp.GetValue( time));
				}
				else if( param_list[param_count].Name.CompareTo( TextStyle) == 0)
				{
					FontStyle tp = convListStringToStyle( ( ( ParamComboBox)param_list[param_count]).GetValue( time));
					ret_setting.style = tp;
				}
				else if( param_list[param_count].Name.CompareTo( TextTitle) == 0)
				{
					ParamString tp = ( ParamString)param_list[param_count];
					ret_setting.textData = tp.GetValue( time);
				}
				else if( param_list[param_count].Name.CompareTo( RestrictRendering) == 0)
				{
					ParamCheckBox tp = ( ParamCheckBox)param_list[param_count];
					// The hidden flag is read at the given time like the visible parameters.
					ret_setting.restrictRendering = tp.GetValue( time);
				}
			}

			return( ret_setting);
		}
		#endregion

		#region function
		/// <summary>
		/// 셋팅에서 텍스트를 리턴
		/// </summary>
		public TextProperty getSetting(long time)
		{
			return( getSetting( ParamList, time));
		}
		#endregion

		#region function
		/// <summary>
		/// Alignment, weight, style and family are stored through ToString so that they match the
		/// combo-box keys. Only the size is clamped; the other values are written as given.
		/// </summary>
		static public void setSetting( TextProperty set_setting, List<IParam> param_list)
		{
			for( int param_count=0; param_count<param_list.Count; param_count++)
			{
				if( param_list[param_count].Name.CompareTo( TextAlign) == 0)
				{
					( ( ParamComboBox)param_list[param_count]).ValueNotAnimated = set_setting.alignment.ToString();
				}
				else if( param_list[param_count].Name.CompareTo( TextColorPicker) == 0)
				{
					( ( ParamColorPicker)param_list[param_count]).ValueNotAnimated = set_setting.color;
				}
				else if( param_list[param_count].Name.CompareTo( TextWeight) == 0)
				{
					( ( ParamComboBox)param_list[param_count]).ValueNotAnimated = set_setting.weight.ToString();
				}
				else if( param_list[param_count].Name.CompareTo( TextSize) == 0)
				{
					ParamDouble pd = ( ParamDouble)param_list[param_count];
					double tp = set_setting.size;
					if( tp > maxFontSize)
					{
						tp = maxFontSize;
					}
					else if( tp < minFontSize)
					{
						tp = minFontSize;
					}
					pd.ValueNotAnimated = tp;
				}
				else if( param_list[param_count].Name.CompareTo( TextFont) == 0)
				{
					( ( ParamComboBox)param_list[param_count]).ValueNotAnimated = set_setting.family.ToString();
				}
				else if( param_list[param_count].Name.CompareTo( TextStyle) == 0)
				{
					( ( ParamComboBox)param_list[param_count]).ValueNotAnimated = set_setting.style.ToString();
				}
				else if( param_list[param_count].Name.CompareTo( TextTitle) == 0)
				{
					( ( ParamString)param_list[param_count]).ValueNotAnimated = set_setting.textData;
				}
				else if( param_list[param_count].Name.CompareTo( RestrictRendering) == 0)
				{
					( ( ParamCheckBox)param_list[param_count]).ValueNotAnimated = set_setting.restrictRendering;
				}
			}
		}
		#endregion

		#region function
		public void setSetting( TextProperty set_setting)
		{
			setSetting( set_setting, ParamList);
		}
		#endregion

		#region function
		/// <summary>
		/// Each key and its display text are identical. SortedList keeps the keys in alphabetical
		/// order: Center, Justify, Left, Right.
		/// </summary>
		static public SortedList<string, string> makeListFromAlign()
		{
			SortedList<string, string> ret_list = new SortedList<string, string>();

			ret_list.Add( TextAlignment.Center.ToString(), TextAlignment.Center.ToString());
			ret_list.Add( TextAlignment.Justify.ToString(), TextAlignment.Justify.ToString());
			ret_list.Add( TextAlignment.Left.ToString(), TextAlignment.Left.ToString());
			ret_list.Add( TextAlignment.Right.ToString(), TextAlignment.Right.ToString());

			return( ret_list);
		}
		#endregion

		#region function
		/// <summary>
		/// The comparison is an exact string equality. Anything else, including a null string,
		/// returns Center.
		/// </summary>
		static public TextAlignment convListStringToAlign( string str)
		{
			if( str == TextAlignment.Center.ToString())
			{
				return( TextAlignment.Center);
			}
			else if( str == TextAlignment.Justify.ToString())
			{
				return( TextAlignment.Justify);
			}
			else if( str == TextAlignment.Left.ToString())
			{
				return( TextAlignment.Left);
			}
			else if( str == TextAlignment.Right.ToString())
			{
				return( TextAlignment.Right);
			}

			return( TextAlignment.Center);
		}
		#endregion

		#region function
		/// <summary>
		/// Only Normal and Bold are offered. convListStringToWeight still recognizes the other
		/// named weights, so a stored value such as "Light" still converts.
		/// </summary>
		static public SortedList<string, string> makeListFromWeight()
		{
			SortedList<string, string> ret_list = new SortedList<string, string>();

			ret_list.Add( FontWeights.Normal.ToString(), FontWeights.Normal.ToString());
			ret_list.Add( FontWeights.Bold.ToString(), FontWeights.Bold.ToString());

			return( ret_list);
		}
		#endregion

		#region function
		/// <summary>
		/// Each branch compares with CompareTo against the weight's ToString name. A null str
		/// throws NullReferenceException, and an unknown name returns Normal.
		/// </summary>
		static public FontWeight convListStringToWeight( string str)
		{
			if( str.CompareTo( FontWeights.Black.ToString()) == 0)
			{
				return( FontWeights.Black);
			}
			else if( str.CompareTo( FontWeights.Bold.ToString()) == 0)
			{
				return( FontWeights.Bold);
			}
			else if( str.CompareTo( FontWeights.ExtraBlack.ToString()) == 0)
			{
				return( FontWeights.ExtraBlack);
			}
			else if( str.CompareTo( FontWeights.ExtraBold.ToString()) == 0)
			{
				return( FontWeights.ExtraBold);
			}
			else if( str.CompareTo( FontWeights.ExtraLight.ToString()) == 0)
			{
				return( FontWeights.ExtraLight);
			}
			else if( str.CompareTo( FontWeights.Light.ToString()) == 0)
			{
				return( FontWeights.Light);
			}
			else if( str.CompareTo( FontWeights.Medium.ToString()) == 0)
			{
				return( FontWeights.Medium);
			}
			else if( str.CompareTo( FontWeights.Normal.ToString()) == 0)
			{
				return( FontWeights.Normal);
			}
			else if( str.CompareTo( FontWeights.SemiBold.ToString()) == 0)
			{
				return( FontWeights.SemiBold);
			}
			else if( str.CompareTo( FontWeights.Thin.ToString()) == 0)
			{
				return( FontWeights.Thin);
			}
			return( FontWeights.Normal);
		}
		#endregion

		#region function
		static public SortedList<string, string> makeListFromFont()
		{
			// The language tag from Engine.CultureInfo selects which localized family name is
			// shown.
			System.Windows.Markup.XmlLanguage def_xml_lang = System.Windows.Markup.XmlLanguage.GetLanguage( Engine.CultureInfo.IetfLanguageTag);

			SortedList<string, string> ret_list = new SortedList<string, string>();

			IEnumerator<FontFamily> ie = Fonts.SystemFontFamilies.GetEnumerator();

			int count;

			// The enumerator is advanced once per counted family, so it walks the collection
			// exactly once.
			for( count=0; count<Fonts.SystemFontFamilies.Count; count++)
			{
				ie.MoveNext();
				FontFamily font_family = ie.Current;

				// The key is the family's ToString form, which convListStringToFont compares
				// against. The display text is the family name for the current language when one
				// exists, and otherwise the key.
				String font_list_class_title = font_family.ToString();
				String display = String.Copy( font_list_class_title);
				System.Windows.Media.LanguageSpecificStringDictionary names = font_family.FamilyNames;
				if( names.ContainsKey( def_xml_lang))
				{
					display = names[def_xml_lang];
				}

				ret_list.Add( font_list_class_title, display);
			}

			return( ret_list);
		}
		#endregion

		#region function
		static public System.Windows.Media.FontFamily convListStringToFont( string str)
		{
			System.Windows.Media.FontFamily ret_font_family = new System.Windows.Media.FontFamily();

			int count;

			IEnumerator<FontFamily> ie = Fonts.SystemFontFamilies.GetEnumerator();
			// The first enumerated system family is the fallback when no name matches.
			ie.MoveNext();
			ret_font_family = ie.Current;
			// The enumerator is rewound so that the search loop starts again from the first
			// family.
			ie.Reset();

			// 遅い
			for( count=0; count<Fonts.SystemFontFamilies.Count; count++)
			{
				ie.MoveNext();
				// This is an exact CompareTo match against the same ToString keys that
				// makeListFromFont produces. The cost grows with the number of installed fonts.
				if( str.CompareTo( ie.Current.ToString()) == 0)
				{
					ret_font_family = ie.Current;
					break;
				}
			}

			return( ret_font_family);
		}
        #endregion

        #region function

        /// <summary>
        /// This offers the three WPF font styles, keyed and displayed by their ToString names and
        /// kept in alphabetical order.
        /// </summary>
        static public System.Collections.Generic.SortedList<string, string> makeListFromStyle()
        {
            System.Collections.Generic.SortedList<string, string> retList = new System.Collections.Generic.SortedList<string, string>();

            retList.Add(FontStyles.Italic.ToString(), FontStyles.Italic.ToString());
            retList.Add(FontStyles.Normal.ToString(), FontStyles.Normal.ToString());
            retList.Add(FontStyles.Oblique.ToString(), FontStyles.Oblique.ToString());

            return (retList);
        }

        #endregion

        #region function

        /// <summary>
        /// An unknown style name returns Normal, and a null str throws NullReferenceException.
        /// </summary>
        static public FontStyle convListStringToStyle(string str)
        {
            if (str.CompareTo(FontStyles.Italic.ToString()) == 0)
            {
                return (FontStyles.Italic);
            }
            else if (str.CompareTo(FontStyles.Normal.ToString()) == 0)
            {
                return (FontStyles.Normal);
            }
            else if (str.CompareTo(FontStyles.Oblique.ToString()) == 0)
            {
                return (FontStyles.Oblique);
            }

            return (FontStyles.Normal);
        }
        #endregion
    }
}
