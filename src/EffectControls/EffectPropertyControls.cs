/*
 * Declares the concrete effect panels. Each one is just a constructor that hands the base its
 * licence category, switch property and a table of slider names with inclusive ranges. Every
 * switch name equals what DriverInstance.GetPropertyKeyName gives for that category and the
 * control's data flow. So Equalizer10Bands stays as is, while SpeakerShifter on render becomes
 * Enable_SS_LFX. Sliders appear in the given order, below the header and the switch.
 */
using System.Linq;
using static Cmedia.XearSDK;

namespace TordaVan.EffectControls
{
    public class EQControl : EffectPropertyControl
    {
        /// <summary>
        /// Enumerable.Range(1, 10) yields the ten slider names EqBnad1 to EqBnad10, each ranging
        /// from -12 to 12.
        /// </summary>
        public EQControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_Equalizer10Bands, "Equalizer10Bands",
                  Enumerable.Range(1, 10).Select(band => ("EqBnad" + band, -12, 12)).ToArray())
        {
        }
    }

    /// <summary>
    /// Same rows and header as EQControl. The endpoint GUID passed in decides which device it
    /// drives.
    /// </summary>
    public class MicEQControl : EQControl
    {
        public MicEQControl(Guid audEndptUID) : base(audEndptUID)
        {
        }
    }

    public class VirtualSpeakerShifterControl : EffectPropertyControl
    {
        /// <summary>
        /// Eight channels times two properties give 16 sliders, ordered SS_LF_ANGLE, SS_LF_DIST,
        /// SS_RF_ANGLE and so on. These are the SDK names that DriverInstance's property map gives
        /// for the LF_ANGLE-style keys. With the header and switch that makes 18 rows, so the
        /// height is 30 * 18 + 10 = 550.
        /// </summary>
        public VirtualSpeakerShifterControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_SpeakerShifter, "Enable_SS_LFX",
                  new[] { "LF", "RF", "LS", "RS", "LB", "RB", "C", "LFE" }
                      .SelectMany(ch => new[] { ($"SS_{ch}_ANGLE", -180, 180), ($"SS_{ch}_DIST", -10, 0) }).ToArray())
        {
        }
    }

    public class XearSurroundHeadphoneControl : EffectPropertyControl
    {
        public XearSurroundHeadphoneControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_XearSurroundHeadphone, "Enable_CONLAB_HPSPK_LFX",
                  ("XearSurroundHeadphone_Mode", 0, 2), ("XearSurroundHeadphone_Room", 0, 3))
        {
        }
    }

    public class EnvironmentEffectsControl : EffectPropertyControl
    {
        public EnvironmentEffectsControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_EnvironmentEffects, "EnvironmentEffects",
                  ("EnvironmentEffects_Mode", 0, 3), ("EnvironmentEffects_Room", 0, 3))
        {
        }
    }

    public class XearSingFxKeyShiftingControl : EffectPropertyControl
    {
        public XearSingFxKeyShiftingControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_XearSingFX_KeyShifting, "XearSingFX_KeyShifting",
                  ("XearSingFX_KeyShifting_Level", -6, 6))
        {
        }
    }

    public class XearSingFxVocalFadingControl : EffectPropertyControl
    {
        public XearSingFxVocalFadingControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_XearSingFX_VocalFading, "XearSingFX_VocalFading",
                  ("XearSingFX_VocalFading_Level", 0, 100))
        {
        }
    }

    public class XearAudioBrilliantControl : EffectPropertyControl
    {
        public XearAudioBrilliantControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_XearAudioBrilliant, "XearAudioBrilliant",
                  ("XearAudioBrilliant_Level", 1, 5))
        {
        }
    }

    public class XearDynamicBassControl : EffectPropertyControl
    {
        /// <summary>
        /// The frequency slider steps by 1 from 50 to 400, giving 351 positions.
        /// </summary>
        public XearDynamicBassControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_XearDynamicBass, "XearDynamicBass",
                  ("XearDynamicBass_Level", 0, 10), ("XearDynamicBass_Freq", 50, 400))
        {
        }
    }

    public class XearSmartVolumeControl : EffectPropertyControl
    {
        public XearSmartVolumeControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_XearSmartVolume, "XearSmartVolume",
                  ("XearSmartVolume_Level", 0, 100), ("XearSmartVolume_Mode", 0, 2))
        {
        }
    }

    public class XearVoiceClarityControl : EffectPropertyControl
    {
        public XearVoiceClarityControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_XearVoiceClarity, "XearVoiceClarity",
                  ("XearVoiceClarity_Level", 0, 10), ("XearVoiceClarity_NSLevel", 0, 10))
        {
        }
    }

    public class XearSurroundMaxControl : EffectPropertyControl
    {
        /// <summary>
        /// No sliders, only a header and the switch, so the control is 30 * 2 + 10 = 70 high.
        /// </summary>
        public XearSurroundMaxControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_SurroundMax, "SurroundMax")
        {
        }
    }

    public class AINRPlaybackControl : EffectPropertyControl
    {
        /// <summary>
        /// Playback and capture AI noise reduction share the AINoiseReduction_Level slider and
        /// differ only in the switch. The two switch names match the render and capture entries of
        /// DriverInstance's property map.
        /// </summary>
        public AINRPlaybackControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_AINoiseReduction, "AI_Playback_NR_Enable",
                  ("AINoiseReduction_Level", 0, 100))
        {
        }
    }

    public class VigilanceModeControl : EffectPropertyControl
    {
        /// <summary>
        /// The header key comes from CLC_MultiChannelEQ, so it reads
        /// Effect_ShortName_MultiChannelEQ whatever the class is called.
        /// </summary>
        public VigilanceModeControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_MultiChannelEQ, "MultiChannelEQ")
        {
        }
    }

    public class XearSingFxEchoControl : EffectPropertyControl
    {
        public XearSingFxEchoControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_XearSingFX_Echo, "XearSingFX_Echo",
                  ("XearSingFX_Echo_Level", 0, 100))
        {
        }
    }

    public class NoiseReductionControl : EffectPropertyControl
    {
        public NoiseReductionControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_NoiseReduction, "NoiseReduction",
                  ("NoiseReduction_Level", 0, 30))
        {
            // Runs after the base constructor, so this second switch lands below the level slider
            // as the fourth row and Height becomes 30 * 4 + 10 = 130. It is already in _switches
            // before Loaded fires, so RefreshAllControls reads it too.
            AddSwitch("HDNoiseReduction");
        }
    }

    public class XearMagicVoiceControl : EffectPropertyControl
    {
        public XearMagicVoiceControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_XearSingFX_MagicVoice, "XearSingFX_MagicVoice",
                  ("XearSingFX_MagicVoice_Mode", 0, 5))
        {
        }
    }

    public class AINRCaptureControl : EffectPropertyControl
    {
        public AINRCaptureControl(Guid audEndptUID)
            : base(audEndptUID, CmLicenseCategory.CLC_AINoiseReduction, "AI_NR_Enable",
                  ("AINoiseReduction_Level", 0, 100))
        {
        }
    }
}
