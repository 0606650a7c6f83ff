/*
 * Holds three pixel shader variants for inverting colours: unmasked, masked and inverse-masked.
 */
namespace melvimex
{
    public sealed class InvertColorsResource : ParticleEffectElementResource
    {
        public PixelShader withoutMask = null;
        public PixelShader withMask = null;
        public PixelShader withInvMask = null;
    }


}
