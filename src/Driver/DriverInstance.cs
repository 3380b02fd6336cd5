using Cmedia;
using System;
using System.Collections.Generic;
using System.IO;
using TordaVan.Driver.DeviceInfo;
using TordaVan.Driver.Settings;
using TordaVan.Helpers;
using static Cmedia.XearSDK;

namespace TordaVan.Driver
{
    /// <summary>
    /// The program's one link to the audio and HID SDKs and to its settings. Split like
    /// MainWindow: this file holds devices, order and show, settings and language; the HID and
    /// profile parts live in DriverInstance.HID.cs and DriverInstance.Profiles.cs.
    /// No member here touches WPF types, so the driver layer also runs without a UI.
    /// </summary>
    public partial class DriverInstance
    {
        private static readonly Lazy<DriverInstance> instance = new Lazy<DriverInstance>(() => new DriverInstance());

        public static DriverInstance getInstance()
        {
            return instance.Value;
        }

        public ConfigManager configManager;
        public IniFileHelper iniMagicVoice2;
        public IniFileHelper iniRecordingEffect;

        /// <summary>Every audio endpoint, rebuilt by RebuildAllDeviceList.</summary>
        private List<JackDeviceInfo> deviceList = new List<JackDeviceInfo>();
        /// <summary>Every HID endpoint, rebuilt by RebuildAllDeviceList.</summary>
        private List<HIDDeviceInfo> hidDeviceList = new List<HIDDeviceInfo>();

        /// <summary>The HID SDK; started by HIDSDKInit.</summary>
        internal readonly HIDSDK hidSDK = new HIDSDK();

        /// <summary>The render endpoint licensed for head tracking and its head-tracking HID endpoint.</summary>
        public (Guid audEndptUID, IntPtr hidObj) headtrackingDevice;

        /// <summary>
        /// SDK names of the ProfileTemplate keys that differ from the key, per data flow. Profiles
        /// and GetPropertyKeyName both go through ToSdkPropertyName.
        /// </summary>
        private static readonly Dictionary<(CmDataFlow, string), string> propertyKeyMap = BuildPropertyKeyMap();

        private static Dictionary<(CmDataFlow, string), string> BuildPropertyKeyMap()
        {
            var map = new Dictionary<(CmDataFlow, string), string>
            {
                { (CmDataFlow.CDF_Render, "SpeakerShifter"), "Enable_SS_LFX" },
                { (CmDataFlow.CDF_Render, "XearSurroundHeadphone"), "Enable_CONLAB_HPSPK_LFX" },
                { (CmDataFlow.CDF_Render, "AINoiseReduction"), "AI_Playback_NR_Enable" },
                { (CmDataFlow.CDF_Render, "HeadTracking"), "HeadTracking_Enable" },
                { (CmDataFlow.CDF_Capture, "AINoiseReduction"), "AI_NR_Enable" },
                { (CmDataFlow.CDF_Capture, "AIMagicVoice"), "AI_MagicVoice_Enable" },
            };
            // LF_ANGLE ... LFE_DIST are the speaker shifter's SS_LF_ANGLE ... SS_LFE_DIST.
            foreach (string channel in new[] { "LF", "RF", "LS", "RS", "LB", "RB", "C", "LFE" })
            {
                map[(CmDataFlow.CDF_Render, channel + "_ANGLE")] = "SS_" + channel + "_ANGLE";
                map[(CmDataFlow.CDF_Render, channel + "_DIST")] = "SS_" + channel + "_DIST";
            }
            return map;
        }

        /// <summary>The SDK property name of a ProfileTemplate key for that data flow.</summary>
        public static string ToSdkPropertyName(CmDataFlow dataFlow, string key)
        {
            return propertyKeyMap.TryGetValue((dataFlow, key), out string name) ? name : key;
        }

        private DriverInstance()
        {
            string configFolder = AppDomain.CurrentDomain.BaseDirectory;
            string tempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garritia Audio Center");

            configManager = new ConfigManager(configFolder, tempFolder);
            iniMagicVoice2 = new IniFileHelper(Path.Combine(tempFolder, "MagicVoice2.ini"), "Settings");
            iniRecordingEffect = new IniFileHelper(Path.Combine(tempFolder, "RecordingEffect.ini"), "Settings");

            LoadLanguages();
            LoadProfiles();
            LoadAutoSwitches();
        }
    }
}
