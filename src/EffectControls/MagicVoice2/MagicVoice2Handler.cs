namespace TordaVan.EffectControls.MagicVoice2
{
    public class MagicVoice2Handler
    {
        private readonly IMagicVoice magicVoice;

        public MagicVoice2Handler(Guid audEndptUID)
        {
            magicVoice = new AiMagicVoice(audEndptUID);
        }

        public bool IsEnabled()
        {
            return magicVoice.IsEnabled();
        }

        public int SetEnable(bool enable)
        {
            return magicVoice.SetEnable(enable);
        }

        public int SetTarget(MagicVoice2Target target)
        {
            return magicVoice.SetTarget(target);
        }

        public MagicVoice2Target GetTarget()
        {
            return magicVoice.GetTarget();
        }

        public double GetPitch()
        {
            return magicVoice.GetPitch();
        }

        public int SetPitchValue(double pitchValue)
        {
            return magicVoice.SetPitchValue(pitchValue);
        }

        public string GetLastErrorString()
        {
            return magicVoice.GetLastErrorString();
        }
    }
}
