namespace melvimex
{
    /// <summary>
    /// Holds three pixel shaders for colour inversion: no mask, a mask, or an inverted mask.
    /// </summary>
    public sealed class InvertColorsResource : aviutl2.plugin.ParticleEffectElementResource
    {
        public aviutl2.plugin.PixelShader withoutMask = null;
        public aviutl2.plugin.PixelShader withMask = null;
        public aviutl2.plugin.PixelShader withInvMask = null;
    }


}
