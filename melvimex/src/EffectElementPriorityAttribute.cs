using System;

namespace melvimex
{
	/// <summary>
	/// エフェクトの優先度
	/// Priority of an effect plugin class; Module1.CreateEffectPluginFactory reads it when it
	/// builds the EffectPluginFactory.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class EffectElementPriorityAttribute : Attribute
	{
		private readonly double priority;

		public EffectElementPriorityAttribute( double priority)
		{
			this.priority = priority;
		}

		public double Priority
		{
			get { return priority; }
		}
	}
}
