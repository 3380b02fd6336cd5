/*
 * Each test gets a DriverInstance from TestEnvironment.Start in the constructor, and xUnit builds
 * a new instance of this class for every test method. A Device helper picks the list entry for the
 * render or capture endpoint of TestEnvironment. The tests cover the joined device list and its
 * handles, show flags and display order saved and loaded back, firmware-update IDs, the ordered
 * effect list for each data flow, and language selection. The language tests read the stored
 * language first and put it back in a finally block, so later tests start from the same setting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TordaVan.Driver;
using TordaVan.Driver.DeviceInfo;
using Xunit;
using static Cmedia.XearSDK;

namespace TordaVan.Tests
{
    public class DriverInstanceTests
    {
        private readonly DriverInstance driver;

        public DriverInstanceTests()
        {
            driver = TestEnvironment.Start();
        }

        /// <summary>
        /// Single throws unless exactly one listed device has this audEndptUID, so a missing or
        /// duplicated endpoint fails the calling test here rather than at a later assertion.
        /// </summary>
        private JackDeviceInfo Device(Guid audEndptUID)
        {
            return driver.GetDeviceList().Single(x => x.audEndptUID == audEndptUID);
        }

        [Fact]
        public void DeviceList_JoinsEachHIDEndpointToItsJacks()
        {
            // Exactly two entries are expected: the render and the capture jack checked below, and
            // nothing else.
            Assert.Equal(2, driver.GetDeviceList().Count);
            foreach (Guid jack in new[] { TestEnvironment.Render, TestEnvironment.Capture })
            {
                JackDeviceInfo dev = Device(jack);
                // The same four handle values are expected on both jacks, with CMediaHIDObj and
                // CMedia108DHIDObj holding the same value.
                Assert.Equal(new IntPtr(0x100), dev.CMediaHIDObj);
                Assert.Equal(new IntPtr(0x100), dev.CMedia108DHIDObj);
                Assert.Equal(new IntPtr(0x101), dev.CMediaLEDObj);
                Assert.Equal(new IntPtr(0x102), dev.HeadTrackingHIDObj);
            }
            // headtrackingDevice pairs an endpoint with a handle. It must name the render endpoint
            // and carry the same handle as that jack's HeadTrackingHIDObj.
            Assert.Equal((TestEnvironment.Render, new IntPtr(0x102)), driver.headtrackingDevice);
        }

        [Fact]
        public void ShowFlagsAndOrder_RoundTrip()
        {
            string render = Device(TestEnvironment.Render).instanceID;
            string capture = Device(TestEnvironment.Capture).instanceID;

            // An instance ID with no saved flag gives -1, kept apart from 1 for a flag saved as
            // true and 0 for one saved as false.
            Assert.Equal(-1, driver.LoadEndpointShow("unknown device"));
            driver.SaveEndpointShow(render, true);
            driver.SaveEndpointShow(capture, false);
            Assert.Equal(1, driver.LoadEndpointShow(render));
            Assert.Equal(0, driver.LoadEndpointShow(capture));

            // Capture is saved before render, and Assert.Equal compares the arrays element by
            // element, so LoadAllOrder must return the sequence exactly as it was saved.
            driver.SaveAllOrder(new List<string> { capture, render });
            Assert.Equal(new[] { capture, render }, driver.LoadAllOrder());
        }

        [Fact]
        public void FirmwareUpdateIds_AreReadAsHexadecimal()
        {
            JackDeviceInfo dev = Device(TestEnvironment.Render);
            Assert.Equal(dev.usbVendorID, driver.LoadFWUpdateVid());
            Assert.Equal(dev.usbProductID, driver.LoadFWUpdatePid());
        }

        [Fact]
        public void RenderEffects_InPanelOrder_WithReadableSwitches()
        {
            // The order matters because Assert.Equal fails on the same categories in another
            // order.
            AssertEffects(TestEnvironment.Render,
                CmLicenseCategory.CLC_Equalizer10Bands, CmLicenseCategory.CLC_SpeakerShifter,
                CmLicenseCategory.CLC_XearSurroundHeadphone, CmLicenseCategory.CLC_XearDynamicBass,
                CmLicenseCategory.CLC_AINoiseReduction, CmLicenseCategory.CLC_HeadTracking);
        }

        [Fact]
        public void CaptureEffects_InPanelOrder_WithReadableSwitches()
        {
            AssertEffects(TestEnvironment.Capture,
                CmLicenseCategory.CLC_AIMagicVoice, CmLicenseCategory.CLC_Equalizer10Bands,
                CmLicenseCategory.CLC_AINoiseReduction);
        }

        /// <summary>The ordered list, and each category's switch name is a property the device has.</summary>
        private void AssertEffects(Guid audEndptUID, params CmLicenseCategory[] expected)
        {
            JackDeviceInfo dev = Device(audEndptUID);
            // The list is seeded with CLC_None before the ref call, and no expected array contains
            // it. The call must therefore leave no CLC_None behind, which a call that only
            // appended would do.
            var list = new List<CmLicenseCategory> { CmLicenseCategory.CLC_None };
            driver.GetOrderedSupportedEffectList(dev, ref list);
            Assert.Equal(expected, list.ToArray());

            foreach (CmLicenseCategory category in list)
            {
                // name starts as null and is filled through ref. The value returned by Get is
                // ignored; the call itself is the check.
                string name = null;
                driver.GetPropertyKeyName(dev.dataFlow, category, ref name);
                TestEnvironment.Get(audEndptUID, name);
            }
        }

        [Fact]
        public void ChangeLanguage_IsStoredAndAnnounced()
        {
            // existLanguages must hold exactly these two codes with these display names.
            Assert.Equal(new Dictionary<string, string> { { "en-US", "English" }, { "zh-TW", "繁體中文" } }, driver.existLanguages);

            // Read before any change so the finally block can restore it.
            string stored = driver.configManager.jsonTempConfig.Language;
            string announced = null;
            // The lambda is kept in a variable so that the same delegate can be removed in
            // finally; writing the lambda again there would create a different delegate, and the
            // removal would not match.
            Action<string> handler = code => announced = code;
            driver.LanguageChanged += handler;
            try
            {
                driver.ChangeLanguage("zh-TW");
                driver.configManager.jsonTempConfigAutoSave.Reload();
                Assert.Equal("zh-TW", announced);
                Assert.Equal("zh-TW", driver.GetCurrentLang());
            }
            finally
            {
                driver.LanguageChanged -= handler;
                // Restores the language read at the start, so the next test does not begin in
                // zh-TW.
                driver.ChangeLanguage(stored);
            }
        }

        [Fact]
        public void SystemLanguage_FollowsUICulture_ElseEnglish()
        {
            string stored = driver.configManager.jsonTempConfig.Language;
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                // With "System" stored, GetCurrentLang is expected to follow CurrentUICulture at
                // the time of the call. The culture is therefore changed after ChangeLanguage and
                // read again after each change: zh-TW is one of existLanguages and comes back
                // unchanged, while fr-FR is not and gives en-US.
                driver.ChangeLanguage("System");
                CultureInfo.CurrentUICulture = new CultureInfo("zh-TW");
                Assert.Equal("zh-TW", driver.GetCurrentLang());
                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.Equal("en-US", driver.GetCurrentLang());
            }
            finally
            {
                // Setting CurrentUICulture affects the current thread, so restoring it keeps later
                // tests on this thread from running under fr-FR.
                CultureInfo.CurrentUICulture = culture;
                driver.ChangeLanguage(stored);
            }
        }
    }
}
