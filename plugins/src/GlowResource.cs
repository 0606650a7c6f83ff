/*
 * Holds the vertex and pixel shaders that a glow effect shares across instances; every field stays
 * null until assigned.
 */
namespace melvimex
{
    public sealed class GlowResource : ParticleEffectElementResource
    {
        public PixelShader extractShader = null;
        public PixelShader AveShader = null;
        public VertexShader UVShiftShader = null;
        public PixelShader addColor = null;
        public PixelShader addColorMask = null;
        public PixelShader invAddColorMask = null;
    }


}
