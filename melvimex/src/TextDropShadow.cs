/*
 * TextDropShadow holds the shadow values for text and turns them into a WPF DropShadowEffect.
 * TextDropShadowSetting exposes those values as editable parameters: an on/off checkbox, a colour
 * picker whose alpha channel carries the opacity, and three bounded doubles. getSetting reads the
 * parameters at a given time into a new TextDropShadow, clamping each value. setSetting writes a
 * TextDropShadow back into the non-animated parameter values. Both match parameters by their
 * localized display names.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Xml;
using System.Runtime.InteropServices;

namespace melvimex {
	/// <summary>
	/// テクスト用ドロップシャドウのための値
	/// </summary>
	public sealed class TextDropShadow
	{
		/// <summary>
		/// When isActivated is false the effect is not removed; getEffect gives it zero opacity
		/// instead.
		/// </summary>
		public bool		isActivated;
		public Color	color;
		public double	direction;
		public double	opacity;
		public double	shadowDepth;
		public double	blurRadius;

		/// <summary>
		/// 定数数値にセットされる
		/// </summary>
		public TextDropShadow()
		{
			// These defaults are the starting values for load and for getSetting, and they stay in
			// place for any parameter that is missing from a list.
			isActivated = true;
			color = Colors.Black;
			direction = 315;
			opacity = 1.0;
			shadowDepth = 3;
			blurRadius = 5;
		}

		/// <summary>
		/// ドロップシャドーエフェクトを生成し、リターン
		/// </summary>
		public DropShadowEffect getEffect()
		{
			DropShadowEffect new_effect = new DropShadowEffect();

			new_effect.Color = color;
			new_effect.Direction = direction;
			// An inactive shadow still yields a full effect object, only fully transparent, so
			// callers always receive a usable effect.
			if( isActivated)
			{
				new_effect.Opacity = opacity;
			}
			else
			{
				new_effect.Opacity = 0;
			}
			new_effect.ShadowDepth = shadowDepth;
			new_effect.BlurRadius = blurRadius;

			return( new_effect);
		}

		/// <summary>
		/// ディープコピーして、DropShadowをリターン
		/// </summary>
		public TextDropShadow deepCopy()
		{
			// Every field is a bool, a double or the Color struct, so a memberwise clone already
			// copies all of the state.
			return( ( TextDropShadow)this.MemberwiseClone());
		}

		/// <summary>
		/// テクスト用ドロップシャドーをチェックして同じなら真を返す。そうでなけれっば偽を返す
		/// </summary>
		/// <param name="that">テクスト用ドロップシャドー</param>
		[return: MarshalAs( UnmanagedType.U1)]
		public bool Equals( TextDropShadow that)
		{
			if( that == null)
			{
				return( false);
			}

			if( !( this.isActivated == that.isActivated))
			{
				return( false);
			}

			// Two inactive shadows compare equal whatever their other fields hold, because neither
			// is visible.
			if( !this.isActivated)
			{
				return( true);
			}

			if( !this.color.Equals( that.color))
			{
				return( false);
			}

			if( !this.direction.Equals( that.direction))
			{
				return( false);
			}

			if( !this.opacity.Equals( that.opacity))
			{
				return( false);
			}

			if( !this.shadowDepth.Equals( that.shadowDepth))
			{
				return( false);
			}

			if( !this.blurRadius.Equals( that.blurRadius))
			{
				return( false);
			}

			return( true);
		}
	}

	/// <summary>
	/// テクスト用ドロップシャドウのパラメータ
	/// </summary>
	public sealed class TextDropShadowSetting : SubElement
	{
		/// <summary>
		/// This is returned by GetMyName and passed to loadParamListAndSet as the element name.
		/// </summary>
		public static String MyName = "TextDropShadowSetting";

		/// <summary>
		/// These bounds are given to the ParamDouble controls and reused to clamp values in
		/// getSetting and setSetting. Opacity has no control of its own; its bounds clamp the
		/// alpha-derived value.
		/// </summary>
		public static double maxDirection	=  360;
		public static double minDirection	=    0;
		public static double maxOpacity		=    1;
		public static double minOpacity		=    0;
		public static double maxShadowDepth	=  180;
		public static double minShadowDepth	=    0;
		public static double maxBlurRadius	=   30;
		public static double minBlurRadius	=    0;

		/// <summary>
		/// These localized labels are read once when the type is initialized. They serve both as
		/// display names and as the keys that getSetting and setSetting match on.
		/// </summary>
		public static String TextName = MessageTable.get( "TextEffectShadow");
		public static String TextActivate = MessageTable.get( "TextEffectActivate");
		public static String TextColorPicker = MessageTable.get( "textColorPicker");
		public static String TextBlurRadius = MessageTable.get( "TextEffectBlurRadius");
		public static String TextDirection = MessageTable.get( "TextEffectDirection");
		public static String TextDepth = MessageTable.get( "TextEffectDepth");

		private void setInfo()
		{
			Info.Name = TextName;
			Info.Auth = "DravoNia inc.";
			Info.DetailInfo = "Setter of Text DropShadow";
			Info.CharCode = "DravoNia.TextDropShadow";
			Info.MajorVersion = 1;
			Info.MinorVersion = 0;
			Info.BuildVersion = 0;
		}

		#region function
		/// <summary>
		/// SubElementで定義されている関数
		/// </summary>
		public sealed override String GetMyName()
		{
			return( MyName);
		}
		#endregion

		#region function
		/// <summary>
		/// コンストラクタ
		/// パラメータリストを生成して、取れた値を加算
		/// </summary>
		public TextDropShadowSetting( TextDropShadow drop_shadow)
		{
			try
			{
				// The assert only runs in debug builds. In other builds a null argument throws at
				// the first dereference below, which the catch turns into dispose-and-rethrow.
				Debug.Assert( drop_shadow != null);

				setInfo();
				
				List<String> tmp_str_list = new List<String>();
				// These are the labels shown for the checkbox's two states.
				tmp_str_list.Add( "ON");
				tmp_str_list.Add( "OFF");
				ParamList.Add( new ParamCheckBox( TextActivate, "Activate", drop_shadow.isActivated, tmp_str_list, ""));

				ParamList.Add( new ParamLine());

				Color wk_color = drop_shadow.color;
                // Opacity is folded into the colour's alpha byte. For example, 0.5 × 255 = 127.5,
                // which truncates to 127, so the picker starts with alpha 127.
                wk_color.A = (byte)((uint)(drop_shadow.opacity * 255) & 0xFF);
				ParamList.Add( new ParamColorPicker( TextColorPicker, "Color", wk_color, false, "")
						   { AnimationIsEnable = true});

				ParamList.Add( new ParamDouble( TextBlurRadius, "BlurRadius", maxBlurRadius, minBlurRadius, drop_shadow.blurRadius)
						   { AnimationIsEnable = true});
				
				ParamList.Add( new ParamDouble( TextDirection, "Direction", maxDirection, minDirection, drop_shadow.direction)
						   { AnimationIsEnable = true});

                ParamList.Add(new ParamDouble(TextDepth, "Depth", maxShadowDepth, minShadowDepth, drop_shadow.shadowDepth)
						   { AnimationIsEnable = true});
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
		static public SubElement load( System.Xml.XmlReader reader)
		{
			// A default-built instance supplies the full parameter list that loadParamListAndSet
			// receives together with MyName.
			return( loadParamListAndSet( reader, new TextDropShadowSetting( new TextDropShadow()), MyName)); 
		}
		#endregion

		#region function
		/// <summary>
		/// 프로펄티 텍스트를 리턴
		/// </summary>
		static public TextDropShadow getSetting( List<IParam> param_list, long time)
		{
			// The result starts from the constructor defaults, so any parameter missing from the
			// list keeps its default value.
			TextDropShadow ret_setting = new TextDropShadow();

			for( int param_count=0; param_count<param_list.Count; param_count++)
			{
				// The whole list is scanned. If two parameters share a name, the later one wins.
				if( param_list[param_count].Name.CompareTo( TextActivate) == 0)
				{
					ParamCheckBox tp = ( ParamCheckBox)param_list[param_count];
					ret_setting.isActivated = tp.GetValue( time);
				}
				else if( param_list[param_count].Name.CompareTo( TextColorPicker) == 0)
				{
					ParamColorPicker tpc = ( ParamColorPicker)param_list[param_count];
					// The colour, including its alpha, is taken at the given time, but opacity
					// comes from the non-animated alpha. For example, alpha 127 gives 127 / 255 ≈
					// 0.498.
					Color tp = tpc.GetValue( time);
					ret_setting.color = tp;

					Color wk_c = tpc.ValueNotAnimated;
					double wk_opacity = wk_c.A / 255d;
					if( wk_opacity > maxOpacity)
					{
						wk_opacity = maxOpacity;
					}
					else if( wk_opacity < minOpacity)
					{
						wk_opacity = minOpacity;
					}
					ret_setting.opacity = wk_opacity;
				}
				else if( param_list[param_count].Name.CompareTo( TextDirection) == 0)
				{
					// The value is clamped to 0–360, so 400 becomes 360 and −10 becomes 0.
					double tp = ( ( ParamDouble)param_list[param_count]).GetValue( time);
					if( tp > maxDirection)
					{
						tp = maxDirection;
					}
					else if( tp < minDirection)
					{
						tp = minDirection;
					}
					ret_setting.direction = tp;
				}
				else if( param_list[param_count].Name.CompareTo( TextDepth) == 0)
				{
					// The value is clamped to 0–180.
					double tp = ( ( ParamDouble)param_list[param_count]).GetValue( time);
					if( tp > maxShadowDepth)
					{
						tp = maxShadowDepth;
					}
					else if( tp < minShadowDepth)
					{
						tp = minShadowDepth;
					}
					ret_setting.shadowDepth = tp;
				}
				else if( param_list[param_count].Name.CompareTo( TextBlurRadius) == 0)
				{
					// The value is clamped to 0–30.
					double tp = ( ( ParamDouble)param_list[param_count]).GetValue( time);
					if( tp > maxBlurRadius)
					{
						tp = maxBlurRadius;
					}
					else if( tp < minBlurRadius)
					{
						tp = minBlurRadius;
					}
					ret_setting.blurRadius = tp;
				}
			}

			return( ret_setting);
		}
		#endregion

		#region function
		/// <summary>
		/// 셋팅에서 텍스트를 리턴
		/// </summary>
		public TextDropShadow getSetting( long time)
		{
			return( getSetting( ParamList, time));
		}
		#endregion

		#region function
		/// <summary>
		/// This is the reverse of getSetting. Each value is clamped to the same bounds and stored
		/// as the parameter's non-animated value. Parameters whose names match no case are left
		/// alone.
		/// </summary>
		static public void setSetting( TextDropShadow set_setting, List<IParam> param_list)
		{
			for( int param_count=0; param_count<param_list.Count; param_count++)
			{
				if( param_list[param_count].Name.CompareTo( TextActivate) == 0)
				{
					( ( ParamCheckBox)param_list[param_count]).ValueNotAnimated = set_setting.isActivated;
				}
				else if( param_list[param_count].Name.CompareTo( TextColorPicker) == 0)
				{
					ParamColorPicker pcp = ( ParamColorPicker)param_list[param_count];
					Color wk_c = set_setting.color;
					// Opacity is clamped before it is folded into alpha. For example, 1.5 becomes
					// 1, which gives alpha 255.
					double wk_o = set_setting.opacity;
					if( wk_o > maxOpacity)
					{
						wk_o = maxOpacity;
					}
					else if( wk_o < minOpacity)
					{
						wk_o = minOpacity;
					}
                    wk_c.A = (byte)((uint)(wk_o * 255) & 0xFF);
					pcp.ValueNotAnimated = wk_c;
				}
				else if( param_list[param_count].Name.CompareTo( TextDirection) == 0)
				{
					ParamDouble pd = ( ParamDouble)param_list[param_count];
					double tp = set_setting.direction;
					if( tp > maxDirection)
					{
						tp = maxDirection;
					}
					else if( tp < minDirection)
					{
						tp = minDirection;
					}
					pd.ValueNotAnimated = tp;
				}
				else if( param_list[param_count].Name.CompareTo( TextDepth) == 0)
				{
					ParamDouble pd = ( ParamDouble)param_list[param_count];
					double tp = set_setting.shadowDepth;
					if( tp > maxShadowDepth)
					{
						tp = maxShadowDepth;
					}
					else if( tp < minShadowDepth)
					{
						tp = minShadowDepth;
					}
					pd.ValueNotAnimated = tp;
				}
				else if( param_list[param_count].Name.CompareTo( TextBlurRadius) == 0)
				{
					ParamDouble pd = ( ParamDouble)param_list[param_count];
					double tp = set_setting.blurRadius;
					if( tp > maxBlurRadius)
					{
						tp = maxBlurRadius;
					}
					else if( tp < minBlurRadius)
					{
						tp = minBlurRadius;
					}
					pd.ValueNotAnimated = tp;
				}
			}
		}
		#endregion

		#region function
		/// <summary>
		/// This writes into this element's own parameter list.
		/// </summary>
		public void setSetting( TextDropShadow set_setting)
		{
			setSetting( set_setting, ParamList);
		}
		#endregion
	}
}
