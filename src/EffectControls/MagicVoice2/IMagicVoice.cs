namespace TordaVan.EffectControls.MagicVoice2
{
    interface IMagicVoice
    {
        string GetLastErrorString();
        int SetTarget(MagicVoice2Target target);
        MagicVoice2Target GetTarget();
        double GetPitch();
        int SetPitchValue(double pitchValue);
        int SetEnable(bool enable);
        bool IsEnabled();
    }
}
