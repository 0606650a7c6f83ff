using System;

namespace melvimex
{
	/// <summary>
	/// プラグインリソース
	/// The resource a plugin factory creates once and hands to every instance it builds
	/// (PluginObject.CreatePluginResource / SetPluginResource), e.g. shaders shared by all effects of
	/// one kind.
	/// </summary>
	public class PluginResource : IDisposable
	{
		public virtual void Dispose()
		{
		}
	}
}
