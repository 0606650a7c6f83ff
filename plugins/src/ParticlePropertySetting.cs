namespace melvimex
{
    /// <summary>
    /// Display strings of the particle effect.
    /// </summary>
    public static class ParticlePropertySetting
    {
        public static string TextTitle = MessageTable.get("textParticleEffectTitle");
    }
}
