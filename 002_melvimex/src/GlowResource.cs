namespace melvimex
{
    /// <summary>
    /// Holds the shaders for a glow effect, created once and shared by the instances that use them.
    /// Every field is null until it is assigned.
    /// </summary>
    public sealed class GlowResource : aviutl2.plugin.ParticleEffectElementResource
    {
        public aviutl2.plugin.PixelShader extractShader = null;
        public aviutl2.plugin.PixelShader AveShader = null;
        public aviutl2.plugin.VertexShader UVShiftShader = null;
        public aviutl2.plugin.PixelShader addColor = null;
        public aviutl2.plugin.PixelShader addColorMask = null;
        public aviutl2.plugin.PixelShader invAddColorMask = null;
    }


}
