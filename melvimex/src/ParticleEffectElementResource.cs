namespace melvimex
{
	/// <summary>
	/// パーチクルエフェクトのリソース
	/// Shared resource of the pen effects. Subclasses add their own shaders; the pen mask shader is
	/// filled in by CustomParticleEffectElement.createParticleEffectPluginResource.
	/// </summary>
	public class ParticleEffectElementResource : PluginResource
	{
		/// <summary>
		/// Turns the pen strokes into a mask: every colour channel takes the stroke coverage (alpha).
		/// </summary>
		public PixelShader penMaskShader;
	}
}
