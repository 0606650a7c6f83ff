/*
 * Holds four public pixel shader fields as one shared particle-effect resource.
 */
namespace melvimex
{
	public sealed class ClippingEffectResource : ParticleEffectElementResource 
	{
		public PixelShader color2Alpha;
		public PixelShader invColor2Alpha;

		public PixelShader color2AlphaPreview;
		public PixelShader invColor2AlphaPreview;
	}
}
