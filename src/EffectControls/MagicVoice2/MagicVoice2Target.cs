namespace TordaVan.EffectControls.MagicVoice2
{
    /// <summary>
    /// 0x80 | the target's index in TargetVoices.json; AiMagicVoice sends only the index.
    /// </summary>
    public enum MagicVoice2Target
    {
        ManAi = 0x80,
        WomanAi = 0x81,
        Cartoon = 0x82,
        Monster = 0x83,
        Man = 0x84,
        Woman = 0x85
    }
}
