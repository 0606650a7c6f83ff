 /*
  * Color parameter holding a WPF Color with optional keyframes, stored as a ParamColorPicker XML
  * node. save writes name, code, flags and the color as text, followed by each keyframe's own
  * node. load reads those attributes back, converts the color text with ColorConverter and hands
  * each child element to ParamKeyframeLoad. setValue overwrites flags, value and keyframes from
  * another instance, and deepCopy clones the object, then copies keyframes through the base
  * helper.
  */
 using System;
using System.Xml;
using System.Diagnostics;

using System.Windows.Media;

namespace melvimex
{
	public class ParamColorPicker : ParamBase<System.Windows.Media.Color> , IDisposable
	{
		/// <summary>
		/// Set only by the constructor. It is neither saved nor loaded and setValue leaves it
		/// alone, though deepCopy carries it over through the member-wise clone.
		/// </summary>
		public bool dispSelectedColorView;

		//! コンストラクタ
		/*!
		　* @brief		 色を指定するパラメータ　ｺﾝｽﾄﾗｸﾀ
		 * @param[in]		名称
		 * @param[in]		キャラクターコード
		 */
		public ParamColorPicker(string name  ,string code , System.Windows.Media.Color default_value, bool disp_selectedColorView, string group)
			:base(name, code , default_value ,group)
		{
			dispSelectedColorView = disp_selectedColorView;
		}

		public override System.Windows.Media.Color ValueNotAnimated
		{
			get
			{
				return base.ValueNotAnimated;
			}
			set
			{
				base.ValueNotAnimated = value;
			}
		}

		//! ColorPicker値比較
		public override bool IsSameValue(Color a, Color b)
		{
			return a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B;
		}
		
		//!　ﾃﾞｨｰﾌﾟｺﾋﾟｰ
		/*!
		*　@brief		オブジェクトのディープコピー
		*　@return		ディープコピーしたオブジェクト
		*/
		public override object deepCopy()
		{
			ParamColorPicker ret = (ParamColorPicker)this.MemberwiseClone();
			ParamBase<System.Windows.Media.Color>.CopyKeyframe(ret, this);
			return ret; 
		}
		
		public override void save(ProjectWriter writer){
			writer.beginNode("ParamColorPicker");
			writer.writeAttribute("Name", this.Name);
			writer.writeAttribute("CharCode", this.CharCode);
			writer.writeAttribute("Enable" , this.Enable.ToString());
			writer.writeAttribute("Animated", this.Animated.ToString());
			// Color.ToString gives hexadecimal text such as #FF0080C0, which
			// ColorConverter.ConvertFromString in load turns back into the same color.
			writer.writeAttribute("ValueNotAnimated", this.ValueNotAnimated.ToString());
			foreach (IParamKeyframe<System.Windows.Media.Color> keyf in this.PrivateKeyframeList)
			{
				keyf.save(writer);
			}
			writer.endNode();
		}
		
		public override void load(System.Xml.XmlReader reader){
			Debug.Assert(reader.Name == "ParamColorPicker" && reader.NodeType == XmlNodeType.Element);
			string attr;
			attr = reader.GetAttribute("Name");
			if (null != attr) this.Name = attr;
			attr = reader.GetAttribute("CharCode");
			if (null != attr) this.CharCode = attr;
			attr = reader.GetAttribute("Enable");
			// bool.ToString writes True or False, which bool.Parse accepts in any case; other text
			// throws FormatException. A missing attribute leaves the current value untouched.
			if (null != attr) this.Enable = bool.Parse(attr);
			attr = reader.GetAttribute("Animated");
			if (null != attr) this.Animated = bool.Parse(attr);
			attr = reader.GetAttribute("ValueNotAnimated");
			if (null != attr)
			{
				//Colorのタイプコンバーターを新規作成
				System.Windows.Media.ColorConverter Converter = new System.Windows.Media.ColorConverter();
				//ColorConverterにより文字列形式のデータをColor型に変換
				this.ValueNotAnimated = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(attr); 
			}

			// Keyframe children are read until the matching ParamColorPicker end tag, or until the
			// reader returns to this node's depth. A self-closing node has no children to read.
			if (false == reader.IsEmptyElement)
			{
				int depth = reader.Depth;
				if (reader.Read())
				{
					do
					{
						if (reader.NodeType == XmlNodeType.Element)
							{
							IParamKeyframe<System.Windows.Media.Color> new_kf = ParamKeyframeLoad.LoadKeyframe<System.Windows.Media.Color>(reader);
							if (null != new_kf) this.PrivateKeyframeList.Add(new_kf);
							}
						else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ParamColorPicker" && reader.Depth == depth) break;
					} while (reader.Depth > depth && reader.Read());
				}
			}
		}
		
		public override void setValue(IParam param)
		{
			// A null argument passes the cast and is skipped, while an argument of another
			// parameter type throws InvalidCastException. Element.setParameter checks the type
			// before calling.
			ParamColorPicker param_c = (ParamColorPicker)param;
			if (null != (Object)param_c)
			{
				this.Enable = param_c.Enable;
				this.Animated = param_c.Animated;
				this.ValueNotAnimated = param_c.ValueNotAnimated;
				this.PrivateKeyframeList.Clear();
				foreach (IParamKeyframe<System.Windows.Media.Color> k in param_c.KeyframeList)
				{
					this.AddKeyframe(k);
				}
			}
		}


		#region IDisposable メンバ
		protected virtual void Dispose(bool disposing)
		{
		}


		public void Dispose()
		{
			Dispose(true);
			// GC.SuppressFinalize() は、クラスの主要となる部分を中心に、デストラクタを呼びだすののオーバーヘッドを減らすように、 
			// クラスの Dispose() メソッドに加えられます。
			GC.SuppressFinalize(this);
		}

		#endregion
	} //  public class ParamColorPicker : IDisposable
}
