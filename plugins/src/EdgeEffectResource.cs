/*
 * Keeps one vertex shader and one pixel shader in a ParticleEffectElementResource subclass. Both
 * fields are public and stay null until assigned.
 */
namespace melvimex
{
    using Microsoft.VisualC.StlClr;
    using System.Drawing.Imaging;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Resources;
    using System.Windows.Threading;

    public sealed class EdgeEffectResource : ParticleEffectElementResource
    {
        public VertexShader vertexShader;
        public PixelShader pixelShader;

        public EdgeEffectResource()
        {
        }
    }
}
