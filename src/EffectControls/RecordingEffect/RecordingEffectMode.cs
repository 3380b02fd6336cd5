namespace TordaVan.EffectControls.RecordingEffect
{
    /// <summary>
    /// None turns every recording effect off; Off is also what the ini remembers when the user
    /// chose no effect.
    /// </summary>
    public enum RecordingEffectMode
    {
        None,
        Off,
        Compressor,
        LDR,
        AINR
    }
}
