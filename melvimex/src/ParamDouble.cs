/*
 * Specializes the keyframed parameter for doubles with a fixed range. It clamps into that range
 * the static value, each keyframe added through AddKeyframe, and the values copied from another
 * parameter. save writes the static value and the keyframes as one XML element. load reads them
 * back under the same attribute names and hands each child element to the keyframe loader.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using System.Xml;//アニメーションデータセーブ用

namespace melvimex
{
	public class ParamDouble : ParamBase<double>
	{
		public enum UIType{ Slider, InputNumber}

		private double mMaxValue;
		public double MaxValue { get{return mMaxValue;} }

		private double mMinValue;
		public double MinValue { get{return mMinValue;} }

		private Color mStartColor;
		public Color backGroundGradientStartColor{get{return mStartColor;}}

		private Color mEndColor;
		public Color backGroundGradientEndColor{get{return mEndColor;}}

		private UIType mUIType;
		public ParamDouble.UIType uiType{
			get{return mUIType;}
			set{mUIType=value;}
		}

		private bool mPercentValue;

		//最大値最小値の範囲内に収める
		private double saturateValue(double val)
		{
			if(val>mMaxValue)
			{
				return mMaxValue;
			}
			if(val<mMinValue)
			{
				return mMinValue;
			}
			return val;
		}
		
		/// <summary>
		/// For load: the file holds no range, so the range is left open and the loaded value is
		/// kept as written. setValue onto an element's own parameter applies that one's range.
		/// </summary>
		public ParamDouble():base("","",0.0)
		{
			mMaxValue = double.MaxValue;
			mMinValue = double.MinValue;
			
			mUIType = UIType.Slider;
			
			mStartColor = Colors.Black;
			mEndColor = Colors.Black;
		}

		//コンストラクタ
		public ParamDouble(string name,string code,double max_val,double min_val,double default_val):base(name,code,default_val)
		{
			//propertyの初期化
			mMaxValue = max_val;
			// max comes before min in the argument list. The base constructor writes default_val
			// into the backing field directly, so the default is stored without clamping.
			mMinValue = min_val;
			
			mUIType = UIType.Slider;
			
			//各クラス内部パラメータの初期化
			mStartColor = Colors.Black;
			mEndColor = Colors.Black;
		}

		//コンストラクタ
		public ParamDouble(string name,string code,double max_val,double min_val,double default_val,string group,bool is_expanded):base(name,code,default_val,group)
		{
			//初期化
			IsExpanded = is_expanded;
			
			//propertyの初期化
			mMaxValue = max_val;
			// Runs after the base constructor and replaces its initial true.
			mMinValue = min_val;
			
			mUIType= UIType.Slider;
			
			//各クラス内部パラメータの初期化
			mStartColor = Colors.Black;
			mEndColor = Colors.Black;
		}

		//コンストラクタ
		public ParamDouble(string name,string code,double max_val,double min_val,double default_val, string group):base(name,code,default_val,group)
		{
			//propertyの初期化
			mMaxValue = max_val;
			mMinValue = min_val;
			
			mUIType = UIType.Slider;
			
			//各クラス内部パラメータの初期化
			mStartColor = Colors.Black;
			mEndColor = Colors.Black;
		}

		public ParamDouble(string name,string code,double max_val,double min_val,double default_val,ParamDouble.UIType ui_type):base(name,code,default_val)
		{
			//propertyの初期化
			mMaxValue = max_val;
			mMinValue = min_val;
			
			mUIType = ui_type;
			
			//各クラス内部パラメータの初期化
			mStartColor = Colors.Black;
			mEndColor = Colors.Black;
		}

		public ParamDouble(string name,string code,double max_val,double min_val,double default_val,Color grad_startColor,Color grad_endColor):base(name,code,default_val)
		{
			//propertyの初期化
			mMaxValue = max_val;
			mMinValue = min_val;
			
			mUIType = UIType.Slider;
			
			//各クラス内部パラメータの初期化
			mStartColor = grad_startColor;
			mEndColor = grad_endColor;
		}

		public ParamDouble(string name,string code,double max_val,double min_val,double default_val,Color grad_startColor,Color grad_endColor,string group):base(name,code,default_val,group)
		{
			//propertyの初期化
			mMaxValue = max_val;
			mMinValue = min_val;
			
			mUIType = UIType.Slider;
			
			//各クラス内部パラメータの初期化
			mStartColor = grad_startColor;
			mEndColor = grad_endColor;
		}

		

		/// <summary>
		/// Clamps the passed keyframe's Value in place, so the caller's object changes too: with
		/// range 0..1, a value of 1.5 is stored as 1.0. CopyKeyframe and setValue also add
		/// keyframes through here.
		/// </summary>
		public override IParamKeyframe<double> AddKeyframe(IParamKeyframe<double> keyframe)
		{
			//最大値最小値で比で変更
			double val = keyframe.Value;
			double saturation = (val>mMaxValue) ? mMaxValue : ((val<mMinValue) ? mMinValue : val);//上限下限以内にセーブ
			
			keyframe.Value = saturation;
			
			return base.AddKeyframe(keyframe);
		}

		/// <summary>
		/// Exact comparison: NaN never matches itself, and 0.1+0.2 does not match 0.3.
		/// </summary>
		public override bool IsSameValue(double a,double b)
		{
			 return a==b ? true : false;
		}

		public override object deepCopy()
		{
			// The clone shares the source's keyframe lists until CopyKeyframe replaces them; the
			// range and colors are copied as values.
			ParamDouble my_param=(ParamDouble)this.MemberwiseClone();
			
			//参照クローンだったkeyframelistを深いクローンで再生
			ParamBase<double>.CopyKeyframe(my_param,this);
			
			return my_param;
		}

		////////////////////////////////////////////////
		//ParamDouble特有
		
		public override double ValueNotAnimated {
			get{return base.ValueNotAnimated;}
			set{
					// Every write is clamped, including the sample that getValueCore caches: with
					// max 100, a write of 120 stores 100. The parameterless constructor's open
					// range keeps any value.
					double max_backstore = (value>mMaxValue)?mMaxValue:((value<mMinValue)?mMinValue:value);
					base.ValueNotAnimated=max_backstore;
				}
		}

		public bool isPercentValue {
			get{return mPercentValue;}
			set{mPercentValue=value;}
		}
		//複数キーフレームに対し値を掛け算する
		public void MultiplyKeyframeValue(double multiply_value)
		{
			try
			{
				this.@lock();//ロック
				
				foreach(IParamKeyframe<double> keyframe in PrivateKeyframeList)
				{
					// Scales the stored values directly, without clamping: with range 0..1, 0.8
					// times 2 stays 1.6. The temporary list and ValueNotAnimated are left
					// untouched.
					keyframe.Value=keyframe.Value*multiply_value;
				}
			}
			finally
			{
				unLock();
			}
		}
		
		public override void save(ProjectWriter writer)
		{
			writer.beginNode( "ParamDouble" );
			writer.writeAttribute("Name", Name );
			writer.writeAttribute("CharCode", CharCode );
			// bool.ToString writes True or False, which Boolean.Parse in load reads back.
			writer.writeAttribute("Enable", Enable.ToString());
			writer.writeAttribute("Animated", Animated.ToString());
			// Written and read in the invariant culture, so a file reads the same under any locale.
			writer.writeAttribute("ValueNotAnimated", ValueNotAnimated.ToString(CultureInfo.InvariantCulture) );
			// Each keyframe writes its own child element, in list order.
			foreach(IParamKeyframe<double> keyframe in PrivateKeyframeList)
			{
				keyframe.save(writer);
			}
			writer.endNode();
		}

		public override void load(XmlReader reader)
		{
			// The reader must sit on the ParamDouble start element; attributes that are missing
			// leave the current values in place.
			if( reader.Name != "ParamDouble" || reader.NodeType != XmlNodeType.Element )
			{
				Debug.Assert(false);
			}
			
			//attribute取得部分
			string attr="";
			
			string name = reader.GetAttribute("Name");
			
			if(name != null)
			{
				Name=name;
			}
			
			var code = reader.GetAttribute("CharCode");
			if(code != null)
			{
				CharCode=code;
			}
			
			attr = reader.GetAttribute("Enable");
			if(attr != null)
			{
				Enable	= Boolean.Parse(attr);
			}
			
			attr = reader.GetAttribute("Animated");
			if(attr != null)
			{
				Animated= Boolean.Parse(attr);
			}
			
			attr = reader.GetAttribute("ValueNotAnimated");
			if(attr != null)
			{
				// Goes through the clamping setter, against whatever range this instance has.
				ValueNotAnimated=Double.Parse(attr, CultureInfo.InvariantCulture);
			}
			
			//更にリーダーを進める
			if(!reader.IsEmptyElement)
			{
				// Children are read until the reader climbs back to this depth at the matching end
				// element; an empty element reads no children and leaves the reader on it.
				int start_depth = reader.Depth;

				if(reader.Read())
				{
					do{
						if( reader.NodeType == XmlNodeType.Element )
						{
							IParamKeyframe<double> keyframe=ParamKeyframeLoad.LoadKeyframe<double>(reader);
							if(keyframe!=null)
							{
								// Appended in file order without addKeyframeCore or the clamp, so
								// the list keeps the order that save wrote.
								PrivateKeyframeList.Add(keyframe);
							}
						}
						//ParamDoubleの終わりを見つけたら抜ける
						else if(reader.NodeType==XmlNodeType.EndElement&&reader.Name=="ParamDouble"&&reader.Depth==start_depth)
						{
							break;
						}
					}while(reader.Depth>start_depth&&reader.Read());
				}
			}
		}

		public override void setValue(IParam a)
		{
			// A non-ParamDouble argument throws at this cast.
			ParamDouble src_param=(ParamDouble)a;
			if(src_param!=null)
			{
				this.Enable=src_param.Enable;
				this.Animated=src_param.Animated;
				
				//最大最小でサチュレート
				double val = src_param.ValueNotAnimated;
				// Clamps into this instance's range, not the source's: a source value of 250 with
				// this range 0..100 stores 100. Name, CharCode and the range itself are not
				// copied.
				double saturated_val = (val>mMaxValue)?mMaxValue:((val<mMinValue)?mMinValue:val);
				ValueNotAnimated=saturated_val;
				
				// Copies of the source keyframes are added and clamped, so the source keeps its
				// values.
				this.PrivateKeyframeList.Clear();
				foreach(IParamKeyframe<double> k in src_param.KeyframeList)
				{
					//キーフレームを追加
					AddKeyframe((IParamKeyframe<double>)k.deepCopy());
				}
			}
		}
	}
}
