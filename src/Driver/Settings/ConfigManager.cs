/*
 * Reads and writes the app's JSON settings files, split between a config folder and a temp (cache)
 * folder given to the constructor. Every file goes through one JsonConfigHelper, whose Load and
 * Save also back the AutoSave wrapper, so the temp Settings.json is rewritten whenever
 * jsonTempConfig is assigned. The constructor loads app settings, temp settings and the language
 * display table, and writes Path.json into the config folder when it is absent; head-tracking
 * settings load on first access. Each Save/Load pair maps one data shape to one fixed file, and
 * the Json* classes below define those shapes and their default values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using TordaVan.Driver.Profiles;
using TordaVan.Helpers;

namespace TordaVan.Driver.Settings
{
    public class ConfigManager
    {
        /// <summary>
        /// The single helper through which every load and save in this class passes.
        /// </summary>
        private JsonConfigHelper configHelper;
        /// <summary>
        /// Public, so callers may also call Update on it directly, which saves just as the
        /// jsonTempConfig setter does.
        /// </summary>
        public AutoSave<JsonTempConfig> jsonTempConfigAutoSave;
        /// <summary>
        /// Stays null until jsonHeadTrackingConfig is first read.
        /// </summary>
        private JsonHeadTrackingConfig _jsonHeadTrackingConfig = null;
        /// <summary>
        /// Base folders are set once in the constructor; every path helper joins file names onto
        /// one of them.
        /// </summary>
        private string appConfigPath = string.Empty;
        private string appTempPath = string.Empty;
        //============================== config file ==============================
        // temp folder
        private const string pathFileName = "Path.json";
        // appdata folder
        private const string appConfigFileName = "Settings.json";               // appdata folder
        private const string headTrackingConfigFileName = "HeadTracking.json";  // appdata folder
        // cache folder
        private const string tempConfigFileName = "Settings.json";              // cache folder
        /// <summary>
        /// The endpoint order, endpoint show, EQ and LED files all go into the temp folder through
        /// GetTempConfigPath.
        /// </summary>
        private const string endpointListOrderFileName = "EndpointListOrder.json";
        private const string endpointListShowFileName = "EndpointListShow.json";
        private const string eqProfileFileName = "EQProfile.json";
        private const string ledFileName = "LED.json";
        /// <summary>
        /// Read from Resources/Language under the config folder, not from the config folder itself.
        /// </summary>
        private const string langDisplay = "LanguageDisplayName.json";
        //=========================================================================

        //------------------ Duplicate Setting Config ------------------
        public JsonAppConfig jsonAppConfig { get; set; }
        /// <summary>
        /// The getter returns the live instance held by AutoSave, so changing its properties
        /// directly alters memory without saving. The setter copies only Language, DisableMainGuide
        /// and CurrentProfileName into that instance and saves it; the assigned object itself is
        /// not kept, and a null value throws inside Update.
        /// </summary>
        public JsonTempConfig jsonTempConfig
        {
            get
            {
                return jsonTempConfigAutoSave.Value;
            }
            set
            {
                this.jsonTempConfigAutoSave.Update((tempConfig) =>
                {
                    tempConfig.Language = value.Language;
                    tempConfig.DisableMainGuide = value.DisableMainGuide;
                    tempConfig.CurrentProfileName = value.CurrentProfileName;
                });
            }
        }
        // Lazy Loading
        public JsonHeadTrackingConfig jsonHeadTrackingConfig
        {
            // After the first load the cached object is returned, so later changes to the file are
            // not seen.
            get
            {
                if (_jsonHeadTrackingConfig == null)
                {
                    _jsonHeadTrackingConfig = configHelper.Load<JsonHeadTrackingConfig>(GetAppConfigPath(headTrackingConfigFileName));
                }

                return _jsonHeadTrackingConfig;
            }
        }

        // language ui text.
        private Dictionary<string, string> dictLangDisplay = new Dictionary<string, string>();

        /// <summary>
        /// Returns the dictionary itself, not a copy, so changes made by callers affect this
        /// manager.
        /// </summary>
        public Dictionary<string, string> GetLangDisplay()
        {
            return dictLangDisplay;
        }

        private string GetAppConfigPath(string fileName)
        {
            return System.IO.Path.Combine(appConfigPath, fileName);
        }

        private string GetTempConfigPath(string fileName)
        {
            return System.IO.Path.Combine(appTempPath, fileName);
        }

        private string GetLangDisplayNamePath()
        {
            return System.IO.Path.Combine(appConfigPath, "Resources", "Language", langDisplay);
        }

        /// <summary>
        /// Builds a path in a Profiles subfolder of the temp folder; the parameterless overload
        /// below points at Profiles.json directly in the temp folder and is the one SaveProfile and
        /// LoadProfile use.
        /// </summary>
        private string GetProfileConfigPath(string fileName)
        {
            return System.IO.Path.Combine(appTempPath, "Profiles", fileName);
        }

        public string GetProfileConfigPath()
        {
            return System.IO.Path.Combine(appTempPath, "Profiles.json");
        }
        public string GetAutoSwitchConfigPath()
        {
            return System.IO.Path.Combine(appTempPath, "AutoSwitches.json");
        }

        /// <summary>
        /// Only builds the folder path; nothing here creates the folder.
        /// </summary>
        public string GetAutoSwitchIconPath()
        {
            return System.IO.Path.Combine(appTempPath, "AutoSwitchIcon");
        }

        public ConfigManager(string configPath, string tempPath)
        {
            // The folders must be assigned before any Get*Path call below, because those helpers
            // combine file names with them.
            appConfigPath = configPath;
            appTempPath = tempPath;

            configHelper = new JsonConfigHelper();
            jsonAppConfig = configHelper.Load<JsonAppConfig>(GetAppConfigPath(appConfigFileName));
            // AutoSave writes a default temp Settings.json if none exists, so the temp folder must
            // be writable at this point.
            jsonTempConfigAutoSave = new AutoSave<JsonTempConfig>(GetTempConfigPath(tempConfigFileName),
                                     this.configHelper.Load<JsonTempConfig>,
                                     this.configHelper.Save<JsonTempConfig>);

            dictLangDisplay = LoadLangDisplay();

            // Configs Available Check.
            if (File.Exists(GetAppConfigPath(pathFileName)) == false)
            {
                JsonTempPathConfig jsonTempPathConfig = new JsonTempPathConfig();
                jsonTempPathConfig.Path = tempPath;
                configHelper.Save(GetAppConfigPath(pathFileName), jsonTempPathConfig);
            }
        }

        /// <summary>
        /// Save endpoint display order into json file.
        /// <para>Save into temp folder</para>
        /// </summary>
        /// <param name="deviceList"></param>
        public void SaveEndpointListOrder(List<string> deviceList)
        {
            // Turns position into keys, so the saved order survives as key names rather than
            // relying on JSON array order.
            var saveDict = ListToIndexedDict(deviceList, "Device");

            configHelper.Save(GetTempConfigPath(endpointListOrderFileName), saveDict);
        }

        /// <summary>
        /// Load endpoint display order from json file.
        /// <para>Load from temp folder</para>
        /// </summary>
        public List<string> LoadEndpointListOrder()
        {
            var loadedDict = configHelper.Load<Dictionary<string, string>>(GetTempConfigPath(endpointListOrderFileName));
            return IndexedDictToList(loadedDict, "Device");
        }

        /// <summary>
        /// Save endpoint list child controller doesn't Effect.
        /// <para>Save into temp folder</para>
        /// </summary>
        /// <param name="deviceList"></param>
        public void SaveEndpointListShow(Dictionary<string, int> deviceList)
        {
            // Saved as given, without the indexed-key conversion used for the order list.
            configHelper.Save(GetTempConfigPath(endpointListShowFileName), deviceList);
        }

        /// <summary>
        /// Load endpoint list child controller doesn't Effect.
        /// <para>Load from temp folder</para>
        /// <para>Key: CM_INSTANCE</para>
        /// <para>Value: ChileController_IgnoreBit_XXXXXXXXX</para>
        /// <para>0:Show 1:Ignore</para>
        /// </summary>
        public Dictionary<string, int> LoadEndpointListShow()
        {
            return configHelper.Load<Dictionary<string, int>>(GetTempConfigPath(endpointListShowFileName));
        }

        /// <summary>
        /// Save EQ profile into json file and save into cache folder.
        /// </summary>
        /// <param name="eqProfile"></param>
        public void SaveEQProfile(Dictionary<string, string> eqProfile)
        {
            configHelper.Save(GetTempConfigPath(eqProfileFileName), eqProfile);
        }

        public Dictionary<string, string> LoadEQProfile()
        {
            return configHelper.Load<Dictionary<string, string>>(GetTempConfigPath(eqProfileFileName));
        }

        /// <summary>
        /// Save LED settings into json file and save into cache folder.
        /// </summary>
        /// <param name="config"></param>
        public void SaveLEDConfig(JsonLEDConfig config)
        {
            configHelper.Save(GetTempConfigPath(ledFileName), config);
        }

        public JsonLEDConfig LoadLEDConfig()
        {
            return configHelper.Load<JsonLEDConfig>(GetTempConfigPath(ledFileName));
        }

        private Dictionary<string, string> LoadLangDisplay()
        {
            return configHelper.Load<Dictionary<string, string>>(GetLangDisplayNamePath());
        }

        // Profile
        public void SaveProfile(List<ProfileConfig> profileConfigs)
        {
            // The whole list goes into one file, so each save replaces every stored profile at
            // once.
            configHelper.Save(GetProfileConfigPath(), profileConfigs);
        }
        public List<ProfileConfig> LoadProfile()
        {
            return configHelper.Load<List<ProfileConfig>>(GetProfileConfigPath());
        }

        // AutoSwitch

        public void SaveAutoSwitch(List<AutoSwitchTemplate> autoSwitchTemplates)
        {
            // Like SaveProfile, each call rewrites the full auto-switch list.
            configHelper.Save(GetAutoSwitchConfigPath(), autoSwitchTemplates);
        }
        public List<AutoSwitchTemplate> LoadAutoSwitch()
        {
            return configHelper.Load<List<AutoSwitchTemplate>>(GetAutoSwitchConfigPath());
        }

        /// <summary>
        /// ['{Guid}',...] to ['Device00':'{Guid}','Device01':...]
        /// </summary>
        /// <param name="list"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private Dictionary<string, string> ListToIndexedDict(List<string> list, string prefix = "Device")
        {
            // The :00 format pads the index to at least two digits, so index 5 gives Device05 and
            // index 123 gives Device123; keys come from positions, so ToDictionary never sees a
            // duplicate even when items repeat.
            return list.Select((item, index) => new KeyValuePair<string, string>(
                $"{prefix}{index:00}", item))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// ['Device00':'{Guid}','Device01':...] to ['{Guid}',...]
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private List<string> IndexedDictToList(Dictionary<string, string> dict, string prefix = "Device")
        {
            // Reads consecutive keys from Device00 upward and stops at the first missing one, so
            // {Device00:a, Device01:b, Device03:c} yields [a, b] and an empty dictionary yields an
            // empty list.
            var list = new List<string>();
            int i = 0;
            while (true)
            {
                string key = $"{prefix}{i:00}";
                if (!dict.ContainsKey(key)) break;
                list.Add(dict[key]);
                i++;
            }
            return list;
        }
    }

    /// <summary>
    /// Records the temp folder path; the constructor writes it into Path.json in the config folder.
    /// </summary>
    public class JsonTempPathConfig
    {
        public string Path { get; set; } = "";
    }

    public class JsonAppConfig
    {
        public int DisableMainGuide { get; set; } = 0;
    }

    /// <summary>
    /// The initializers set the values a new instance starts with, used when the head-tracking file
    /// is first created or loaded.
    /// </summary>
    public class JsonHeadTrackingConfig
    {
        public double DetectionTime { get; set; } = 10;
        public double FadingTime { get; set; } = 1;
        public double YawShiftThreshold { get; set; } = 3;
        public double YawPathThreshold { get; set; } = 20;
        public int AutoReset { get; set; } = 1;
        public string TestSound { get; set; } = "Wav_Guitar.wav";
        public int BatteryThreshold { get; set; } = 50;
        public int HotKey { get; set; } = 0;
        public string FWVid { get; set; } = "0x0D8C";
        public string FWPid { get; set; } = "0x0337";
    }

    /// <summary>
    /// Holds exactly the three properties the jsonTempConfig setter copies; a property added here
    /// also needs a line in that setter, or assigning jsonTempConfig will not persist it.
    /// </summary>
    public class JsonTempConfig
    {
        public string Language { get; set; } = "System";
        public int DisableMainGuide { get; set; } = 0;
        public string CurrentProfileName { get; set; } = "Default";
    }

    /// <summary>
    /// Ten zero-based bands, Band_00 to Band_09, all starting at 0, whereas profile templates name
    /// their bands EqBnad1 to EqBnad10.
    /// </summary>
    public class JsonEQConfig
    {
        public string Name { get; set; } = string.Empty;

        public int Band_00 { get; set; } = 0;
        public int Band_01 { get; set; } = 0;
        public int Band_02 { get; set; } = 0;
        public int Band_03 { get; set; } = 0;
        public int Band_04 { get; set; } = 0;
        public int Band_05 { get; set; } = 0;
        public int Band_06 { get; set; } = 0;
        public int Band_07 { get; set; } = 0;
        public int Band_08 { get; set; } = 0;
        public int Band_09 { get; set; } = 0;
    }

    /// <summary>
    /// A new LED config starts disabled with all three color components at 0, mode 0 and speed 50.
    /// </summary>
    public class JsonLEDConfig
    {
        public int Enable { get; set; } = 0;
        public int ColorR { get; set; } = 0;
        public int ColorG { get; set; } = 0;
        public int ColorB { get; set; } = 0;
        public int Mode { get; set; } = 0;
        public int Speed { get; set; } = 50;
    }
}
