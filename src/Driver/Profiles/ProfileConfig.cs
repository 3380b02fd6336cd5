/*
 * JSON models for named profiles: a ProfileConfig has a name and a list of ProfileTemplate
 * entries, and each template is tied to a device by instance, vendor and product ID and carries
 * playback and capture settings as string-to-JToken dictionaries. A new template comes with a full
 * set of default settings, so each key below has a value even before anything is loaded.
 * JsonProperty attributes pin the PascalCase file keys apart from the camelCase C# names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TordaVan.Driver.Profiles
{
    public class ProfileConfig
    {
        [JsonProperty("ProfileName")]
        public string profileName { get; set; }

        /// <summary>
        /// Starts empty, so a new profile has no device templates until some are added.
        /// </summary>
        [JsonProperty("Templates")]
        public List<ProfileTemplate> templates { get; set; }

        public ProfileConfig()
        {
            profileName = string.Empty;
            templates = new List<ProfileTemplate>();
        }
    }

    public class ProfileTemplate
    {
        [JsonProperty("InstanceID")]
        public string instanceID { get; set; }

        /// <summary>
        /// IDs are kept as text, with a four-character "0000" default, not as numbers.
        /// </summary>
        [JsonProperty("VendorID")]
        public string vendorID { get; set; }

        [JsonProperty("ProductID")]
        public string productID { get; set; }

        /// <summary>
        /// JToken values let one key hold any JSON value; the integer defaults below convert
        /// implicitly to JToken.
        /// </summary>
        [JsonProperty("PlaybackProperties")]
        public Dictionary<string, JToken> playbackProperties { get; set; }

        [JsonProperty("CaptureProperties")]
        public Dictionary<string, JToken> captureProperties { get; set; }

        public ProfileTemplate()
        {
            instanceID = "";
            vendorID = "0000";
            productID = "0000";

            // Most effects are a switch key at 0 followed by companion keys ending in _Level,
            // _Mode, _Room or _Freq. The *_ANGLE defaults come in mirrored pairs, such as LF_ANGLE
            // -45 with RF_ANGLE 45 and LB_ANGLE -135 with RB_ANGLE 135, with C_ANGLE at 0, and
            // every *_DIST default is -4. A repeated key in this initializer would throw
            // ArgumentException when a template is built.
            playbackProperties = new Dictionary<string, JToken>()
            {
                { "AINoiseReduction", 0 },
                { "AINoiseReduction_Level", 0 },
                { "EnvironmentEffects", 0 },
                { "EnvironmentEffects_Mode", 0 },
                { "EnvironmentEffects_Room", 0 },
                { "Equalizer10Bands", 0 },
                { "EqBnad1", 0 },
                { "EqBnad2", 0 },
                { "EqBnad3", 0 },
                { "EqBnad4", 0 },
                { "EqBnad5", 0 },
                { "EqBnad6", 0 },
                { "EqBnad7", 0 },
                { "EqBnad8", 0 },
                { "EqBnad9", 0 },
                { "EqBnad10", 0 },
                { "SpeakerShifter", 0 },
                { "LF_ANGLE", -45 },
                { "RF_ANGLE", 45 },
                { "LS_ANGLE", -90 },
                { "RS_ANGLE", 90 },
                { "LB_ANGLE", -135 },
                { "RB_ANGLE", 135 },
                { "C_ANGLE", 0 },
                { "LFE_ANGLE", 15 },
                { "LF_DIST", -4 },
                { "RF_DIST", -4 },
                { "LS_DIST", -4 },
                { "RS_DIST", -4 },
                { "LB_DIST", -4 },
                { "RB_DIST", -4 },
                { "C_DIST", -4 },
                { "LFE_DIST", -4 },
                { "SurroundMax", 0 },
                { "XearAudioBrilliant", 0 },
                { "XearAudioBrilliant_Level", 3 },
                { "XearDynamicBass", 0 },
                { "XearDynamicBass_Level", 5 },
                { "XearDynamicBass_Freq", 200 },
                { "XearSingFX_KeyShifting", 0 },
                { "XearSingFX_KeyShifting_Level", 0 },
                { "XearSingFX_VocalFading", 0 },
                { "XearSingFX_VocalFading_Level", 50 },
                { "XearSmartVolume", 0 },
                { "XearSmartVolume_Level", 70 },
                { "XearSmartVolume_Mode", 0 },
                { "XearSurroundHeadphone", 0 },
                { "XearSurroundHeadphone_Mode", 0 },
                { "XearSurroundHeadphone_Room", 1 },
                { "XearVoiceClarity", 0 },
                { "XearVoiceClarity_Level", 3 },
                { "XearVoiceClarity_NSLevel", 0 },
                { "HeadTracking", 0 }
            };

            // Keys shared with the playback set, such as AINoiseReduction and the EQ bands, live
            // in a separate dictionary, so playback and capture keep their own values; only
            // NoiseReduction_Level starts above 0, at 15.
            captureProperties = new Dictionary<string, JToken>()
            {
                { "NoiseReduction", 0 },
                { "NoiseReduction_Level", 15 },
                { "HDNoiseReduction", 0 },
                { "AINoiseReduction", 0 },
                { "AINoiseReduction_Level", 0 },
                { "Equalizer10Bands", 0 },
                { "EqBnad1", 0 },
                { "EqBnad2", 0 },
                { "EqBnad3", 0 },
                { "EqBnad4", 0 },
                { "EqBnad5", 0 },
                { "EqBnad6", 0 },
                { "EqBnad7", 0 },
                { "EqBnad8", 0 },
                { "EqBnad9", 0 },
                { "EqBnad10", 0 },
                { "Compressor", 0 },
                { "NoiseGate", 0 },
                { "LDR", 0 },
                { "XearSingFX_Echo", 0 },
                { "XearSingFX_Echo_Level", 0 },
                { "XearSingFX_MagicVoice", 0 },
                { "XearSingFX_MagicVoice_Mode", 0 },
                { "AIMagicVoice", 0 }
            };
        }
    }
}
