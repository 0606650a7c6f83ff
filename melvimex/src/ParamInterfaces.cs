/*
 * Declares the contracts for animatable parameters and their keyframes. A parameter saves and
 * loads itself as XML and can take another parameter's value. A keyframe holds a time, a value and
 * a role, and blends toward its right neighbour. The comparer orders keyframes by Time alone.
 */
using System.Collections.Generic;
using System.Xml;

namespace melvimex
{
	//! パラメータ
	public interface IParam : IDeepCopyable
	{
		string Name { get; set; }
		string CharCode { get; set; }
		bool Visible { get; set; }
		bool Animated { get; set; }

		void save(ProjectWriter writer);
		void load(XmlReader reader);
		void setValue(IParam a);
	}

	//! キーフレームを持つパラメータ
	public interface IParamWithKeyframe : IParam
	{
	}

	//! キーフレームの役割
	public enum KeyframeRoleID
	{
		Normal,
		GroupStart,
	}

	//! キーフレーム
	public interface IParamKeyframe<T> : IDeepCopyable
	{
		long Time { get; set; }
		T Value { get; set; }
		KeyframeRoleID RoleID { get; set; }

		//! ratio は自分（左のキーフレーム）の重み
		T InterpolateValue(T right, double ratio);

		void save(ProjectWriter writer);
		void load(XmlReader reader);
	}

	//! キーフレームを時間順に並べる
	public class ParamKeyframeComparer<T> : IComparer<IParamKeyframe<T>>
	{
		public int Compare(IParamKeyframe<T> a, IParamKeyframe<T> b)
		{
			// Keyframes with equal times compare as 0, so a sort gives them no set order.
			return a.Time.CompareTo(b.Time);
		}
	}

	//! テンプレートの表示モード
	public enum TemplateViewModeList
	{
		Default,
		FlipHorizontal,
		FlipVertical,
	}
}
