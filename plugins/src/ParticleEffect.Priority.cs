/*
 * Tags the particle effect with element priority -1.0 and holds an element resource field.
 */
namespace melvimex
{
    [EffectElementPriority(-1.0)]
    public sealed partial class ParticleEffect : ParticleEffectElement
    {
        private ParticleEffectElementResource io;
    }
}
