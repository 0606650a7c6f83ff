using melvimex.Utilities;
using engine.data.Signal;
using engine.data_file;
using engine.Display2;
using engine.EditableProperty2;
using engine.graphics;
using engine.IO2;
using engine.matrix;
using engine.Node2;
using engine.Property2;
using engine.property;
using plugin_std.Util.rendering;
using plugin_std.Util.rendering.CS;
using utilities;

namespace melvimex
{
    [EffectElementPriority(-1.0)]
    public sealed partial class ParticleEffect : ParticleEffectElement
    {
        /// <summary>
        /// Per-instance resource object for this particle effect; its type ties it to
        /// ParticleEffectElement, the base class this effect extends.
        /// </summary>
        private ParticleEffectElementResource io;
    }
}
