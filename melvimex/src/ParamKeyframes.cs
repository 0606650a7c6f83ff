/*
 * Implements one keyframe class per value kind on a shared base. The base writes and reads the
 * common Time and RoleID attributes and leaves the value format and the blending to each subclass.
 * Double, Vector2 and colour keyframes blend linearly, with ratio as the left keyframe's weight,
 * while string and bool keyframes step from one value to the next. Numbers are written and parsed
 * in the invariant culture, so a project reads back the same under any locale.
 */
using System;
using System.Globalization;
using System.Xml;

namespace melvimex
{
	/// <summary>
	/// Common part of the keyframes: each saves itself as an element named after its class with
	/// Time and RoleID attributes, and the value written by writeValue.
	/// </summary>
	public abstract class ParamKeyframeBase<T> : IParamKeyframe<T>
	{
		public long Time { get; set; }
		public virtual T Value { get; set; }
		public KeyframeRoleID RoleID { get; set; }

		public abstract T InterpolateValue(T right, double ratio);

		protected abstract void writeValue(ProjectWriter writer);
		protected abstract void readValue(XmlReader reader);

		public virtual object deepCopy()
		{
			// MemberwiseClone gives a shallow copy, which is enough for double, bool, string and
			// colour values; LinearVector2Keyframe overrides this to copy its vector.
			return MemberwiseClone();
		}

		public void save(ProjectWriter writer)
		{
			writer.beginNode(GetType().Name);
			writer.writeAttribute("Time", Time.ToString(CultureInfo.InvariantCulture));
			writer.writeAttribute("RoleID", RoleID.ToString());
			writeValue(writer);
			writer.endNode();
		}

		public void load(XmlReader reader)
		{
			// load expects the reader to be on this keyframe's own start element, named like the
			// class as save writes it.
			Debug.Assert(reader.Name == GetType().Name && reader.NodeType == XmlNodeType.Element);
			string attr = reader.GetAttribute("Time");
			// A missing attribute leaves the current Time or RoleID in place instead of resetting
			// it.
			if (null != attr) Time = long.Parse(attr, CultureInfo.InvariantCulture);
			attr = reader.GetAttribute("RoleID");
			// Enum.Parse matches the names that RoleID.ToString wrote, such as GroupStart, and
			// throws on an unknown name.
			if (null != attr) RoleID = (KeyframeRoleID)Enum.Parse(typeof(KeyframeRoleID), attr);
			readValue(reader);
		}
	}

	//! 線形補間する実数キーフレーム
	public class LinearDoubleKeyframe : ParamKeyframeBase<double>
	{
		public override double InterpolateValue(double right, double ratio)
		{
			// With Value 10, right 20 and ratio 0.25, this gives 2.5 + 15 = 17.5. Ratio 1 returns
			// the left value and ratio 0 returns the right one.
			return Value * ratio + right * (1.0 - ratio);
		}

		protected override void writeValue(ProjectWriter writer)
		{
			// The "R" format writes a double that parses back to exactly the same value.
			writer.writeAttribute("Value", Value.ToString("R", CultureInfo.InvariantCulture));
		}

		protected override void readValue(XmlReader reader)
		{
			string attr = reader.GetAttribute("Value");
			if (null != attr) Value = double.Parse(attr, CultureInfo.InvariantCulture);
		}
	}

	//! 線形補間するVector2キーフレーム
	public class LinearVector2Keyframe : ParamKeyframeBase<Vector2>
	{
		public LinearVector2Keyframe()
		{
			// Starts at the origin so that readValue has components to fall back on when ValueX or
			// ValueY is missing.
			Value = new Vector2(0f, 0f);
		}

		public override Vector2 InterpolateValue(Vector2 right, double ratio)
		{
			return new Vector2((float)(Value.x * ratio + right.x * (1.0 - ratio)), (float)(Value.y * ratio + right.y * (1.0 - ratio)));
		}

		public override object deepCopy()
		{
			LinearVector2Keyframe ret = (LinearVector2Keyframe)MemberwiseClone();
			ret.Value = new Vector2(Value);
			return ret;
		}

		protected override void writeValue(ProjectWriter writer)
		{
			writer.writeAttribute("ValueX", Value.x.ToString("R", CultureInfo.InvariantCulture));
			writer.writeAttribute("ValueY", Value.y.ToString("R", CultureInfo.InvariantCulture));
		}

		protected override void readValue(XmlReader reader)
		{
			string attr = reader.GetAttribute("ValueX");
			// Each component is read on its own, so a missing one keeps its current value.
			float x = (null != attr) ? float.Parse(attr, CultureInfo.InvariantCulture) : Value.x;
			attr = reader.GetAttribute("ValueY");
			float y = (null != attr) ? float.Parse(attr, CultureInfo.InvariantCulture) : Value.y;
			Value = new Vector2(x, y);
		}
	}

	//! 線形補間する色キーフレーム
	public class LinearColorKeyframe : ParamKeyframeBase<System.Windows.Media.Color>
	{
		static byte lerp(byte left, byte right, double ratio)
		{
			// Each channel is blended and rounded on its own. For example, left 0 and right 255 at
			// ratio 0.5 gives 127.5, which Math.Round takes to the even 128.
			return (byte)Math.Round(left * ratio + right * (1.0 - ratio));
		}

		public override System.Windows.Media.Color InterpolateValue(System.Windows.Media.Color right, double ratio)
		{
			System.Windows.Media.Color left = Value;
			return System.Windows.Media.Color.FromArgb(lerp(left.A, right.A, ratio), lerp(left.R, right.R, ratio), lerp(left.G, right.G, ratio), lerp(left.B, right.B, ratio));
		}

		protected override void writeValue(ProjectWriter writer)
		{
			// "#AARRGGBB"
			writer.writeAttribute("Value", Value.ToString());
		}

		protected override void readValue(XmlReader reader)
		{
			string attr = reader.GetAttribute("Value");
			// ColorConverter reads back the "#AARRGGBB" text that writeValue wrote.
			if (null != attr) Value = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(attr);
		}
	}

	/// <summary>
	/// Holds the left value up to the right keyframe's own time (ratio 0), where the right value
	/// takes over.
	/// </summary>
	public class StringKeyframe : ParamKeyframeBase<string>
	{
		public override string InterpolateValue(string right, double ratio)
		{
			// Any ratio above 0 keeps the left value, so the right value appears only at ratio 0,
			// which is the right keyframe's own time.
			return ratio > 0.0 ? Value : right;
		}

		protected override void writeValue(ProjectWriter writer)
		{
			writer.writeAttribute("Value", Value);
		}

		protected override void readValue(XmlReader reader)
		{
			string attr = reader.GetAttribute("Value");
			if (null != attr) Value = attr;
		}
	}

	//! 左の値を保つ真偽値キーフレーム（StringKeyframe と同じ）
	public class BoolKeyframe : ParamKeyframeBase<bool>
	{
		public override bool InterpolateValue(bool right, double ratio)
		{
			return ratio > 0.0 ? Value : right;
		}

		protected override void writeValue(ProjectWriter writer)
		{
			writer.writeAttribute("Value", Value.ToString());
		}

		protected override void readValue(XmlReader reader)
		{
			string attr = reader.GetAttribute("Value");
			// bool.ToString writes "True" or "False", and bool.Parse reads either back regardless
			// of letter case.
			if (null != attr) Value = bool.Parse(attr);
		}
	}
}
