/*
 * Two factories map an XML element name to a new object and let it load itself from the reader.
 * LoadKeyframe builds keyframes for the parameter loaders, and ParameterListLoad_Element builds
 * parameters for Element.loadParameterList. A name that neither factory knows returns null, and
 * callers skip it.
 */
using System.Xml;

namespace melvimex
{
	class ParamKeyframeLoad
	{
		//! 要素名からキーフレームを作成して読み込む
		public static IParamKeyframe<T> LoadKeyframe<T>(XmlReader reader)
		{
			IParamKeyframe<T> new_kf = null;
			if (reader.Name == "LinearDoubleKeyframe")
			{
				// The cast goes through object because the concrete keyframe type is fixed while T
				// is chosen by the caller. If they disagree, for example a BoolKeyframe read by
				// ParamVector2 with T as Vector2, the cast throws InvalidCastException.
				new_kf = (IParamKeyframe<T>)(object)new melvimex.LinearDoubleKeyframe();
				if (null != new_kf) new_kf.load(reader);
			}
			else if (reader.Name == "LinearVector2Keyframe")
			{
				new_kf = (IParamKeyframe<T>)(object)new melvimex.LinearVector2Keyframe();
				if (null != new_kf) new_kf.load(reader);
			}
			else if (reader.Name == "StringKeyframe")
			{
				new_kf = (IParamKeyframe<T>)(object)new melvimex.StringKeyframe();
				if (null != new_kf) new_kf.load(reader);
			}
			else if (reader.Name == "LinearColorKeyframe")
			{
				new_kf = (IParamKeyframe<T>)newLinearColorKeyframe();
				if (null != new_kf) new_kf.load(reader);
			}
			else if (reader.Name == "BoolKeyframe")
			{
				new_kf = (IParamKeyframe<T>)(object)new melvimex.BoolKeyframe();
				if (null != new_kf) new_kf.load(reader);
			}
			return new_kf;
		}

		// Kept apart so that loading the other keyframe kinds never needs the WPF Color type.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static object newLinearColorKeyframe()
		{
			return new melvimex.LinearColorKeyframe();
		}
	}

	class ParameterListLoad
	{
		//! 要素名からパラメータを作成して読み込む
		public static IParam ParameterListLoad_Element(XmlReader reader)
		{
			IParam new_p = null;
			if (reader.Name == "ParamDouble")
			{
				new_p = new melvimex.ParamDouble();
				new_p.load(reader);
			}
			else if (reader.Name == "ParamString")
			{
				new_p = new melvimex.ParamString();
				new_p.load(reader);
			}
			else if (reader.Name == "ParamTemplate")
			{
				new_p = new melvimex.ParamTemplate();
				new_p.load(reader);
			}
			else if (reader.Name == "ParamComboBox")
			{
				new_p = new melvimex.ParamComboBox();
				new_p.load(reader);
			}
			else if (reader.Name == "ParamRadioButton")
			{
				new_p = new melvimex.ParamRadioButton();
				new_p.load(reader);
			}
			else if (reader.Name == "ParamCheckBox")
			{
				new_p = new melvimex.ParamCheckBox();
				new_p.load(reader);
			}
			else if (reader.Name == "ParamStrokeCollection")
			{
				new_p = new melvimex.ParamStrokeCollection();
				new_p.load(reader);
			}
			else if (reader.Name == "ParamVector2")
			{
				// These two are built through their constructors with empty name and code and an
				// all-zero value. load then overwrites each of those that the element carries as
				// an attribute.
				new_p = new melvimex.ParamVector2("", "", 0f, 0f);
				new_p.load(reader);
			}
			else if (reader.Name == "ParamColorPicker")
			{
				new_p = new melvimex.ParamColorPicker("", "", new System.Windows.Media.Color(), false, "");
				new_p.load(reader);
			}
			return new_p;
		}
	}
}
