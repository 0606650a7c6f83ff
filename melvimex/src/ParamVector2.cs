 /*
  * Parameter whose value is a two-component Vector2, with optional keyframes. The non-animated
  * value goes through Vector2.deepCopy on every set and in deepCopy, and keyframes can be moved or
  * scaled in place under the base class lock. save writes each axis as its own attribute and each
  * keyframe as a child node. load reads them back, and setValue copies flags, both axes and
  * keyframes from another ParamVector2.
  */
 using System;
using System.Xml;
using System.Diagnostics;
using System.Globalization;

namespace melvimex
{
	//！Vector2型のパラメータを扱うクラス。
	public class ParamVector2 : ParamBase<Vector2>
	{
		public ParamVector2(string name , string code , Vector2 default_val)
			: base(name, code, default_val)
		{
		}

		public ParamVector2(string name, string code, float default_x, float default_y)
			: base(name, code, new Vector2(default_x , default_y))
		{
		}

		public override IParamKeyframe<Vector2> AddKeyframe(IParamKeyframe<Vector2> keyframe)
		{
			return base.AddKeyframe(keyframe);
		}

		public override bool IsSameValue(Vector2 a, Vector2 b)
		{
			// Exact float comparison on both axes, with no tolerance.
			return a.x == b.x && a.y == b.y;
		}

		public override object deepCopy()
		{
			// Rebuilt through the constructor rather than cloned, so each carried property is
			// listed here. A property added to the class must be added here too, or the copy keeps
			// the constructor's value.
			ParamVector2 ret = new ParamVector2(this.Name, this.CharCode, this.DefaultValue);
			ret.Enable = this.Enable;
			ret.Visible = this.Visible;
			ret.GroupName = this.GroupName;
			ret.IsExpanded = this.IsExpanded;
			ret.Animated = this.Animated;
			ret.AnimationIsEnable = this.AnimationIsEnable;
			ret.ValueNotAnimated = (Vector2)this.ValueNotAnimated.deepCopy();

			ParamBase<Vector2>.CopyKeyframe(ret, this);

			return ret;
		}

		public override Vector2 ValueNotAnimated
		{
			get
			{
				return base.ValueNotAnimated;
			}
			set
			{
				base.ValueNotAnimated = (Vector2)value.deepCopy();
			}
		}

		public void ShiftKeyframeValue(Vector2 shift_value)
		{
			// unLock sits in finally, so the lock is released even if a keyframe setter throws
			// partway; the earlier keyframes then stay shifted. Each keyframe gets a new Vector2:
			// (1, 2) shifted by (3, -1) becomes (4, 1).
			try
			{
				@lock();
				foreach (IParamKeyframe<Vector2> v in PrivateKeyframeList)
				{
					v.Value = new Vector2(v.Value.x + shift_value.x, v.Value.y + shift_value.y);
				}
			}
			finally
			{
				unLock();
			}
		}

		public void MultiplyKeyframeValue(Vector2 multiply_value)
		{
			try
			{
				@lock();
				foreach (IParamKeyframe<Vector2> v in PrivateKeyframeList)
				{
					// Scales each axis separately: (4, 6) multiplied by (2, 0.5) becomes (8, 3).
					v.Value = new Vector2(v.Value.x * multiply_value.x, v.Value.y * multiply_value.y);
				}
			}
			finally
			{
				unLock();
			}
		}

		public override void save(ProjectWriter writer)
		{
			writer.beginNode("ParamVector2");
			writer.writeAttribute("Name", this.Name);
			writer.writeAttribute("CharCode", this.CharCode);
			writer.writeAttribute("Enable", this.Enable.ToString());
			writer.writeAttribute("Animated", this.Animated.ToString());
			// Each axis goes out as its own attribute, and load reads them back under the same
			// names.
			// Written and read in the invariant culture, so a file reads the same under any locale.
			writer.writeAttribute("ValueNotAnimatedX", this.ValueNotAnimated.x.ToString(CultureInfo.InvariantCulture));
			writer.writeAttribute("ValueNotAnimatedY", this.ValueNotAnimated.y.ToString(CultureInfo.InvariantCulture));
			foreach (IParamKeyframe<Vector2> keyf in this.PrivateKeyframeList)
			{
				keyf.save(writer);
			}
			writer.endNode();
		}
		public override void load(System.Xml.XmlReader reader)
		{
			Debug.Assert(reader.Name == "ParamVector2" && reader.NodeType == XmlNodeType.Element);
			string attr;
			attr = reader.GetAttribute("Name");
			if (null != attr) this.Name = attr;
			attr = reader.GetAttribute("CharCode");
			if (null != attr) this.CharCode = attr;
			attr = reader.GetAttribute("Enable");
			if (null != attr) this.Enable = bool.Parse(attr);
			attr = reader.GetAttribute("Animated");
			if (null != attr) this.Animated = bool.Parse(attr);
			attr = reader.GetAttribute("ValueNotAnimatedX");
			// A missing X or Y attribute skips that axis, and unparsable text throws
			// FormatException.
			if (null != attr) this.ValueNotAnimated.x = float.Parse(attr, CultureInfo.InvariantCulture);
			attr = reader.GetAttribute("ValueNotAnimatedY");
			if (null != attr) this.ValueNotAnimated.y = float.Parse(attr, CultureInfo.InvariantCulture);

			if (false == reader.IsEmptyElement)
			{
				int depth = reader.Depth;
				if (reader.Read())
				{
					do
					{
						if (reader.NodeType == XmlNodeType.Element)
							{
							IParamKeyframe<Vector2> new_kf = ParamKeyframeLoad.LoadKeyframe<Vector2>(reader);
							if (null != new_kf) this.PrivateKeyframeList.Add(new_kf);
							}
						else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ParamVector2" && reader.Depth == depth) break;
					} while (reader.Depth > depth && reader.Read());
				}
			}
		}
		public override void setValue(IParam a)
		{
			// A null argument passes the cast and is skipped, while any other parameter type
			// throws InvalidCastException.
			ParamVector2 p = (ParamVector2)a;
			if (null != (Object)p)
			{
				this.Enable = p.Enable;
				this.Animated = p.Animated;
				this.ValueNotAnimated.x = p.ValueNotAnimated.x;
				this.ValueNotAnimated.y = p.ValueNotAnimated.y;
				this.PrivateKeyframeList.Clear();
				foreach (IParamKeyframe<Vector2> k in p.KeyframeList)
				{
					this.AddKeyframe(k);
				}
			}
		}
	}
}
