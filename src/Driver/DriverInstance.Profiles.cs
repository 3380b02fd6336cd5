/*
 * Keeps the named profiles, each holding one template of effect values per device instance, and
 * the auto-switch entries bound to them; both are persisted through configManager. Switching
 * profiles first stores the current values of listed devices the old profile lacks, then applies
 * the new profile's values to each listed device it has a template for. CheckProfileChanged keeps
 * the current profile in step with later property changes. A Default profile is added on load when
 * absent, cannot be deleted, and BindProfileToDefault moves auto-switch entries onto it.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TordaVan.Driver.DeviceInfo;
using TordaVan.Driver.Profiles;
using TordaVan.Helpers;
using static Cmedia.XearSDK;

namespace TordaVan.Driver
{
    /// <summary>
    /// Global profiles (per-device effect values under ProfileTemplate keys) and the auto-switch
    /// entries that pick a profile when an application starts playing.
    /// </summary>
    public partial class DriverInstance
    {
        private const string defaultProfileName = "Default";

        public List<ProfileConfig> ProfileCollection { get; private set; }

        public List<AutoSwitchTemplate> AutoSwitchCollection { get; private set; }

        public string CurrentProfileName
        {
            get
            {
                return configManager.jsonTempConfig.CurrentProfileName;
            }
            set
            {
                configManager.jsonTempConfigAutoSave.Update(config => config.CurrentProfileName = value);
            }
        }

        private void LoadProfiles()
        {
            ProfileCollection = configManager.LoadProfile();
            // The Default entry is added and saved when missing, because DeleteProfile and
            // BindProfileToDefault fall back to it.
            if (!ProfileCollection.Exists(x => x.profileName == defaultProfileName))
            {
                ProfileCollection.Add(new ProfileConfig { profileName = defaultProfileName });
                configManager.SaveProfile(ProfileCollection);
            }
        }

        private void LoadAutoSwitches()
        {
            AutoSwitchCollection = configManager.LoadAutoSwitch();
        }

        private static Dictionary<string, JToken> GetFlowProperties(ProfileTemplate template, CmDataFlow dataFlow)
        {
            // Render devices use the playback set, and every other data flow uses the capture set.
            return dataFlow == CmDataFlow.CDF_Render ? template.playbackProperties : template.captureProperties;
        }

        /// <summary>A template holding the device's current values; unsupported keys keep their defaults.</summary>
        private static ProfileTemplate CreateTemplate(JackDeviceInfo device)
        {
            // Vendor and product IDs are stored as four-digit uppercase hex, so 0x1234 is stored
            // as 1234.
            var template = new ProfileTemplate
            {
                instanceID = device.instanceID,
                vendorID = device.usbVendorID.ToString("X4"),
                productID = device.usbProductID.ToString("X4"),
            };
            var properties = GetFlowProperties(template, device.dataFlow);
            // The keys are copied to a list because assigning into the dictionary while
            // enumerating its Keys throws. Each key is mapped to the SDK property name for the
            // device's data flow, and a key whose read fails keeps the template's default.
            foreach (string key in properties.Keys.ToList())
            {
                if (GetProperty(device.audEndptUID, ToSdkPropertyName(device.dataFlow, key), out int value, out _))
                {
                    properties[key] = value;
                }
            }
            return template;
        }

        /// <summary>
        /// The profile being left takes the current values of each listed device it holds no
        /// template for, so that going back to it restores them.
        /// </summary>
        private void CompleteCurrentProfile()
        {
            ProfileConfig current = ProfileCollection.Find(x => x.profileName == CurrentProfileName);
            // Only devices in deviceList are checked, and the file is written only when at least
            // one template was added.
            List<JackDeviceInfo> missing = deviceList.FindAll(d => !current.templates.Exists(x => x.instanceID == d.instanceID));
            if (missing.Count > 0)
            {
                current.templates.AddRange(missing.Select(CreateTemplate));
                configManager.SaveProfile(ProfileCollection);
            }
        }

        public void AddNewProfile(string name)
        {
            // The profile being left is completed before CurrentProfileName moves on, because
            // CompleteCurrentProfile finds that profile by the current name.
            CompleteCurrentProfile();
            var profile = new ProfileConfig { profileName = name };
            // The new profile starts as a snapshot of every listed device's current values; no
            // property is set on the devices.
            foreach (JackDeviceInfo device in deviceList)
            {
                profile.templates.Add(CreateTemplate(device));
            }
            ProfileCollection.Add(profile);
            CurrentProfileName = name;
            configManager.SaveProfile(ProfileCollection);
        }

        public void ProfileChanged(string name)
        {
            LogHelper.Info($"Profile: {name}");
            CompleteCurrentProfile();
            CurrentProfileName = name;

            ProfileConfig profile = ProfileCollection.Find(x => x.profileName == name);
            // Templates for devices not in deviceList are skipped but kept. Each stored value is
            // converted from its JToken to int and set under the SDK name for the device's data
            // flow, and failures are ignored.
            foreach (ProfileTemplate template in profile.templates)
            {
                JackDeviceInfo device = deviceList.Find(x => x.instanceID == template.instanceID);
                if (device == null)
                {
                    continue;
                }
                foreach (var property in GetFlowProperties(template, device.dataFlow))
                {
                    SetProperty(device.audEndptUID, ToSdkPropertyName(device.dataFlow, property.Key), (int)property.Value, out _);
                }
            }
        }

        /// <summary>
        /// Takes the device's current values into the current profile when the changed property
        /// differs from the stored one; returns whether the profile was changed.
        /// </summary>
        public bool CheckProfileChanged(Guid audEndptUID, string property)
        {
            JackDeviceInfo device = deviceList.Find(x => x.audEndptUID == audEndptUID);
            if (device == null)
            {
                return false;
            }
            // A fresh ProfileTemplate supplies the full key set. A property that matches no key
            // after mapping to its SDK name is not part of profiles, so the method returns false.
            string key = GetFlowProperties(new ProfileTemplate(), device.dataFlow).Keys
                .FirstOrDefault(x => ToSdkPropertyName(device.dataFlow, x) == property);
            if (key == null)
            {
                return false;
            }

            ProfileConfig profile = ProfileCollection.Find(x => x.profileName == CurrentProfileName);
            ProfileTemplate stored = profile.templates.Find(x => x.instanceID == device.instanceID);
            GetProperty(audEndptUID, property, out int value, out _);
            // With no stored template, the device is always taken in. For example, stored 1 with
            // the device now at 0 gives a replacement template of all current values, a save, and
            // true.
            if (stored != null && (int)GetFlowProperties(stored, device.dataFlow)[key] == value)
            {
                return false;
            }

            LogHelper.Debug($"{profile.profileName}: {property} = {value}");
            profile.templates.Remove(stored);
            profile.templates.Add(CreateTemplate(device));
            configManager.SaveProfile(ProfileCollection);
            return true;
        }

        public bool DeleteProfile(string name)
        {
            ProfileConfig profile = ProfileCollection.Find(x => x.profileName == name);
            if (name == defaultProfileName || profile == null)
            {
                return false;
            }
            // The switch to Default happens before removal, so the profile being deleted is still
            // in the collection when ProfileChanged looks up the current profile.
            if (CurrentProfileName == name)
            {
                ProfileChanged(defaultProfileName);
            }
            ProfileCollection.Remove(profile);
            configManager.SaveProfile(ProfileCollection);
            return true;
        }

        public void BindProfileToDefault(string name)
        {
            // Entries bound to the name are moved to Default, and the collection is saved even
            // when none matched.
            foreach (AutoSwitchTemplate template in AutoSwitchCollection.FindAll(x => x.bindingProfileName == name))
            {
                template.bindingProfileName = defaultProfileName;
            }
            SaveAutoSwitchConfig();
        }

        public void AddNewAutoSwitchConfig(AutoSwitchTemplate template)
        {
            // This only adds the entry in memory; SaveAutoSwitchConfig writes the collection.
            AutoSwitchCollection.Add(template);
        }

        public void SaveAutoSwitchConfig()
        {
            configManager.SaveAutoSwitch(AutoSwitchCollection);
        }

        public void DeleteAutoSwitchConfig(AutoSwitchTemplate template)
        {
            AutoSwitchCollection.Remove(template);
            // The entry's icon file is deleted when present, and then the remaining entries are
            // saved.
            string iconPath = LoadAutoSwitchIcon(template.icon);
            if (File.Exists(iconPath))
            {
                File.Delete(iconPath);
            }
            SaveAutoSwitchConfig();
        }

        public string LoadAutoSwitchIcon(string iconName)
        {
            return Path.Combine(configManager.GetAutoSwitchIconPath(), iconName);
        }

        /// <summary>WPF only: never reached from the tests.</summary>
        public void SaveAutoSwitchIconAsPng(ImageSource source, string iconName)
        {
            // A null image writes nothing. Otherwise the icon folder is created if needed, and the
            // image is saved under iconName as a PNG, replacing any file of that name.
            if (source == null)
            {
                return;
            }
            Directory.CreateDirectory(configManager.GetAutoSwitchIconPath());
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)source));
            using (var stream = File.Create(LoadAutoSwitchIcon(iconName)))
            {
                encoder.Save(stream);
            }
        }
    }
}
