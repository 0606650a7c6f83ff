using System;

namespace melvimex
{
    /// <summary>
    /// The YUY2 to RGB pixel shader and its even/odd pixel mask, shared by every SourceCaptor of
    /// one factory. Both are the Engine's own, so they are not disposed here.
    /// </summary>
    public sealed class SourceCaptorResource : PluginResource
    {
        public PixelShader YUY2ToRGBPixelShader;
        public StaticTexture MaskTexture;

        public SourceCaptorResource()
        {
            YUY2ToRGBPixelShader = Engine.psYUY2toRGB;
            MaskTexture = Engine.psYUY2toRGBMask;
        }
    }
}
