using Cmedia;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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

        /// <summary>
        /// The application's licence id, given to the SDK by ActivateGUIDLicense. The program's own id
        /// is not known, so none is made up: Guid.Empty is passed, and a refusal is logged.
        /// </summary>
        private static readonly Guid applicationLicenseGuid = Guid.Empty;

        /// <summary>
        /// The effect categories in the order EffectControl.RebuildEffectPanel tests them, per data
        /// flow; categories without an effect control of their own are not listed.
        /// </summary>
        private static readonly CmLicenseCategory[] renderEffectOrder =
        {
            CmLicenseCategory.CLC_Equalizer10Bands,
            CmLicenseCategory.CLC_SpeakerShifter,
            CmLicenseCategory.CLC_XearSurroundHeadphone,
            CmLicenseCategory.CLC_EnvironmentEffects,
            CmLicenseCategory.CLC_XearSingFX_KeyShifting,
            CmLicenseCategory.CLC_XearSingFX_VocalFading,
            CmLicenseCategory.CLC_XearAudioBrilliant,
            CmLicenseCategory.CLC_XearDynamicBass,
            CmLicenseCategory.CLC_XearSmartVolume,
            CmLicenseCategory.CLC_XearVoiceClarity,
            CmLicenseCategory.CLC_SurroundMax,
            CmLicenseCategory.CLC_AINoiseReduction,
            CmLicenseCategory.CLC_HeadTracking,
            CmLicenseCategory.CLC_MultiChannelEQ,
        };

        private static readonly CmLicenseCategory[] captureEffectOrder =
        {
            CmLicenseCategory.CLC_AIMagicVoice,
            CmLicenseCategory.CLC_Equalizer10Bands,
            CmLicenseCategory.CLC_XearSingFX_Echo,
            CmLicenseCategory.CLC_NoiseReduction,
            CmLicenseCategory.CLC_XearSingFX_MagicVoice,
            CmLicenseCategory.CLC_AINoiseReduction,
        };

        /// <summary>Language code -> display name, for the codes whose dictionary is shipped.</summary>
        public Dictionary<string, string> existLanguages = new Dictionary<string, string>();

        /// <summary>Raised by ChangeLanguage with the new code; the App swaps the dictionary.</summary>
        public event Action<string> LanguageChanged;

        public List<JackDeviceInfo> GetDeviceList()
        {
            return deviceList;
        }

        public void RebuildAllDeviceList()
        {
            XearSDK.GetEndpoints(out EndpointInfo[] endpoints, out _);
            var jacks = endpoints.Select(ep => new JackDeviceInfo
            {
                audEndptUID = ep.AudEndptUID,
                displayName = ep.DisplayName,
                controllerDisplayName = ep.ControllerDisplayName,
                dataFlow = ep.DataFlow,
                jackType = ep.JackType,
                endpointID = ep.EndpointID,
                instanceID = ep.InstanceID,
                usbVendorID = ep.UsbVendorID,
                usbProductID = ep.UsbProductID,
                usbDeviceInstanceID = ep.UsbDeviceInstanceID,
                driverVersion = ep.DriverVersion,
                usbRevisionNumber = ep.UsbRevisionNumber,
                channelCount = ep.ChannelCount,
                string50 = ep.String50,
                licenseCategoryList = new List<CmLicenseCategory>(ep.LicenseCategories),
            }).ToList();

            var hids = new List<HIDDeviceInfo>();
            foreach (IntPtr hidObj in hidSDK.GetHIDEndpoints())
            {
                if (hidSDK.GetHIDEndpointInfo(hidObj, out HIDSDK.HIDEndpointInfo info))
                {
                    hids.Add(new HIDDeviceInfo
                    {
                        vendorID = info.VendorID,
                        productID = info.ProductID,
                        usbDeviceInstanceID = info.UsbDeviceInstanceID,
                        revisionNumber = info.RevisionNumber,
                        inputReportByteLength = info.InputReportByteLength,
                        outputReportByteLength = info.OutputReportByteLength,
                        featureReportByteLength = info.FeatureReportByteLength,
                        hidEndpointObj = hidObj,
                        isSupportXearHID = info.IsXearHID,
                        isSupportCM108DHID = info.IsCM108DHID,
                        isSupportXearLED = info.IsXearLED,
                        isSupportHeadTrackingHID = info.IsHeadTrackingHID,
                        supportedHIDEffect = info.SupportedHIDEffect,
                    });
                }
            }

            foreach (JackDeviceInfo jack in jacks)
            {
                foreach (HIDDeviceInfo hid in hids.Where(x => x.usbDeviceInstanceID == jack.usbDeviceInstanceID))
                {
                    if (hid.isSupportXearHID) jack.CMediaHIDObj = hid.hidEndpointObj;
                    if (hid.isSupportCM108DHID) jack.CMedia108DHIDObj = hid.hidEndpointObj;
                    if (hid.isSupportXearLED) jack.CMediaLEDObj = hid.hidEndpointObj;
                    if (hid.isSupportHeadTrackingHID) jack.HeadTrackingHIDObj = hid.hidEndpointObj;
                }
            }

            JackDeviceInfo tracker = jacks.FirstOrDefault(x => x.dataFlow == CmDataFlow.CDF_Render &&
                                                               x.licenseCategoryList.Contains(CmLicenseCategory.CLC_HeadTracking));
            headtrackingDevice = tracker == null ? default : (tracker.audEndptUID, tracker.HeadTrackingHIDObj);

            hidDeviceList = hids;
            deviceList = jacks;
        }

        public List<string> LoadAllOrder()
        {
            return configManager.LoadEndpointListOrder();
        }

        public void SaveAllOrder(List<string> order)
        {
            configManager.SaveEndpointListOrder(order);
        }

        /// <summary>-1 when nothing is stored for the endpoint, else the stored flag (0 hidden, 1 shown).</summary>
        public int LoadEndpointShow(string instanceID)
        {
            return configManager.LoadEndpointListShow().TryGetValue(instanceID, out int isShow) ? isShow : -1;
        }

        public void SaveEndpointShow(string instanceID, bool isShow)
        {
            Dictionary<string, int> showList = configManager.LoadEndpointListShow();
            showList[instanceID] = isShow ? 1 : 0;
            configManager.SaveEndpointListShow(showList);
        }

        public bool LoadIsDisableMainGuide()
        {
            return configManager.jsonTempConfig.DisableMainGuide == 1;
        }

        public void SaveIsDisableMainGuide(bool isDisable)
        {
            configManager.jsonTempConfigAutoSave.Update(config => config.DisableMainGuide = isDisable ? 1 : 0);
        }

        public bool LoadHotKey()
        {
            return configManager.jsonHeadTrackingConfig.HotKey == 1;
        }

        /// <summary>FWVid as stored ("0x0D8C"), read as hexadecimal.</summary>
        public int LoadFWUpdateVid()
        {
            return Convert.ToInt32(configManager.jsonHeadTrackingConfig.FWVid, 16);
        }

        public int LoadFWUpdatePid()
        {
            return Convert.ToInt32(configManager.jsonHeadTrackingConfig.FWPid, 16);
        }

        public void ActivateGUIDLicense()
        {
            if (!XearSDK.ActivateLicense(applicationLicenseGuid, out CmErr err))
            {
                LogHelper.Warning($"License activation refused: {err}");
            }
        }

        private void LoadLanguages()
        {
            string languageFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Language");
            foreach (var language in configManager.GetLangDisplay())
            {
                if (File.Exists(Path.Combine(languageFolder, language.Key + ".xaml")))
                {
                    existLanguages[language.Key] = language.Value;
                }
            }
        }

        /// <summary>The stored language; "System" is the UI culture when that language exists, else en-US.</summary>
        public string GetCurrentLang()
        {
            string language = configManager.jsonTempConfig.Language;
            if (language == "System")
            {
                string uiLanguage = CultureInfo.CurrentUICulture.Name;
                return existLanguages.ContainsKey(uiLanguage) ? uiLanguage : "en-US";
            }
            return language;
        }

        public void ChangeLanguage(string code)
        {
            configManager.jsonTempConfigAutoSave.Update(config => config.Language = code);
            LanguageChanged?.Invoke(code);
        }

        /// <summary>The device's licensed effect categories in the effect panel's order for its data flow.</summary>
        public void GetOrderedSupportedEffectList(JackDeviceInfo devInfo, ref List<CmLicenseCategory> list)
        {
            CmLicenseCategory[] order = devInfo.dataFlow == CmDataFlow.CDF_Render ? renderEffectOrder : captureEffectOrder;
            list.Clear();
            list.AddRange(order.Where(devInfo.licenseCategoryList.Contains));
        }

        /// <summary>The SDK name of the category's on/off switch.</summary>
        public void GetPropertyKeyName(CmDataFlow dataFlow, CmLicenseCategory category, ref string name)
        {
            name = ToSdkPropertyName(dataFlow, category.ToString().Substring("CLC_".Length));
        }
    }
}
