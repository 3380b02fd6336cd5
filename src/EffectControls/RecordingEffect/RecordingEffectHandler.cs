/*
 * Reads and writes the three mutually exclusive recording-effect properties of one audio endpoint
 * through the XearSDK property calls. It also turns the LastMode string stored in the
 * recording-effect ini back into a mode.
 */
using TordaVan.Driver;
using static Cmedia.XearSDK;

namespace TordaVan.EffectControls.RecordingEffect
{
    /// <summary>
    /// Compressor, LDR and AI noise reduction exclude each other: at most one of their
    /// properties is 1.
    /// </summary>
    public class RecordingEffectHandler
    {
        private readonly Guid audEndptUID;

        public RecordingEffectHandler(Guid audEndptUID)
        {
            this.audEndptUID = audEndptUID;
        }

        /// <summary>
        /// Returns true as soon as any of the three properties reads 1. A failed read counts as
        /// off.
        /// </summary>
        public bool IsEnabled()
        {
            foreach (string property in new[] { "Compressor", "LDR", "AI_NR_Enable" })
            {
                if (GetProperty(audEndptUID, property, out int value, out _) && value == 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes all three properties, so the chosen effect is 1 and the other two are 0. Both Off
        /// and None give three zeros, and each write's error is discarded.
        /// </summary>
        public void SetMode(RecordingEffectMode mode)
        {
            SetProperty(audEndptUID, "Compressor", mode == RecordingEffectMode.Compressor ? 1 : 0, out _);
            SetProperty(audEndptUID, "LDR", mode == RecordingEffectMode.LDR ? 1 : 0, out _);
            SetProperty(audEndptUID, "AI_NR_Enable", mode == RecordingEffectMode.AINR ? 1 : 0, out _);
        }

        public RecordingEffectMode GetLastMode()
        {
            // An absent key reads as "", and any unrecognised string falls through to Off, so this
            // method never returns None.
            switch (DriverInstance.getInstance().iniRecordingEffect.ReadString("LastMode", ""))
            {
                case "Compressor":
                    return RecordingEffectMode.Compressor;
                case "LDR":
                    return RecordingEffectMode.LDR;
                case "AINR":
                    return RecordingEffectMode.AINR;
                default:
                    return RecordingEffectMode.Off;
            }
        }
    }
}
