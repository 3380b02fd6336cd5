/*
 * Exercises the driver's profile and auto-switch handling. The tests add, switch and delete
 * profiles and auto-switch entries on the shared driver. They check that switching writes each
 * profile's stored values back to device properties, and they read the saved config through
 * configManager to confirm that changes were persisted.
 */
using System.IO;
using TordaVan.Driver;
using TordaVan.Driver.Profiles;
using Xunit;
using static Cmedia.XearSDK;

namespace TordaVan.Tests
{
    public class ProfileTests
    {
        private readonly DriverInstance driver;

        public ProfileTests()
        {
            driver = TestEnvironment.Start();
        }

        [Fact]
        public void SwitchingBackToAProfileWritesItsStoredValues()
        {
            // A fresh start: Default is current and holds no templates yet.
            driver.CurrentProfileName = "Default";
            // Emptying Default's templates makes the Default profile match the fresh-start state
            // described above.
            driver.ProfileCollection.Find(x => x.profileName == "Default").templates.Clear();
            int before = TestEnvironment.Get(TestEnvironment.Render, "SS_LF_ANGLE");
            driver.AddNewProfile("Switch A");
            // This write comes after Switch A was added, so A does not hold 30, while Switch B is
            // created with 30 in place.
            SetProperty(TestEnvironment.Render, "SS_LF_ANGLE", 30, out _);
            driver.AddNewProfile("Switch B");

            driver.ProfileChanged("Switch A");

            Assert.Equal("Switch A", driver.CurrentProfileName);
            // The expected value is -45, not the 30 written after A was created.
            Assert.Equal(-45, TestEnvironment.Get(TestEnvironment.Render, "SS_LF_ANGLE"));

            driver.ProfileChanged("Switch B");
            // Going through B first leaves the angle at 30, so the final assertion shows that
            // Default writes its own stored value back.
            driver.ProfileChanged("Default");

            Assert.Equal(before, TestEnvironment.Get(TestEnvironment.Render, "SS_LF_ANGLE"));
        }

        [Fact]
        public void ChangedDeviceValueIsTakenIntoCurrentProfile()
        {
            driver.AddNewProfile("Check");
            // A profile added just now matches the device, so no change is reported.
            Assert.False(driver.CheckProfileChanged(TestEnvironment.Capture, "AI_NR_Enable"));

            SetProperty(TestEnvironment.Capture, "AI_NR_Enable", 1, out _);

            // The first check after the write reports the change and takes the value into the
            // profile, so the repeated check below finds nothing new.
            Assert.True(driver.CheckProfileChanged(TestEnvironment.Capture, "AI_NR_Enable"));
            Assert.False(driver.CheckProfileChanged(TestEnvironment.Capture, "AI_NR_Enable"));
        }

        [Fact]
        public void DeleteRefusesDefaultAndUnknownAndRebindsAutoSwitch()
        {
            Assert.False(driver.DeleteProfile("Default"));
            Assert.False(driver.DeleteProfile("No such profile"));
            // Making Default current first means that before holds Default's value, which is what
            // the deletion must fall back to.
            driver.ProfileChanged("Default");
            int before = TestEnvironment.Get(TestEnvironment.Render, "SS_LF_ANGLE");
            driver.AddNewProfile("Delete me");
            SetProperty(TestEnvironment.Render, "SS_LF_ANGLE", 60, out _);
            driver.AddNewAutoSwitchConfig(new AutoSwitchTemplate { widgetName = "Bound", appPath = @"C:\bound.exe", bindingProfileName = "Delete me" });

            Assert.True(driver.DeleteProfile("Delete me"));
            // Entries that still name the deleted profile are pointed at Default; the last
            // assertion confirms this in the saved auto-switch config.
            driver.BindProfileToDefault("Delete me");

            Assert.Equal("Default", driver.CurrentProfileName);
            Assert.Equal(before, TestEnvironment.Get(TestEnvironment.Render, "SS_LF_ANGLE"));
            // Reads the saved profiles, not the in-memory collection.
            Assert.DoesNotContain(driver.configManager.LoadProfile(), x => x.profileName == "Delete me");
            Assert.Equal("Default", driver.configManager.LoadAutoSwitch().Find(x => x.widgetName == "Bound").bindingProfileName);
        }

        [Fact]
        public void AutoSwitchEntryIsSavedAndDeletedWithItsIcon()
        {
            var entry = new AutoSwitchTemplate { widgetName = "Player", appPath = @"C:\player.exe", bindingProfileName = "Default", icon = "player.png" };
            driver.AddNewAutoSwitchConfig(entry);
            driver.SaveAutoSwitchConfig();
            Assert.Contains(driver.configManager.LoadAutoSwitch(), x => x.appPath == @"C:\player.exe" && x.icon == "player.png");

            // The icon name resolves to a file path; creating a file there lets the test show that
            // deleting the entry also deletes its icon.
            string icon = driver.LoadAutoSwitchIcon(entry.icon);
            Directory.CreateDirectory(Path.GetDirectoryName(icon));
            File.WriteAllBytes(icon, new byte[] { 1 });
            driver.DeleteAutoSwitchConfig(entry);

            Assert.False(File.Exists(icon));
            Assert.DoesNotContain(driver.configManager.LoadAutoSwitch(), x => x.appPath == @"C:\player.exe");
        }
    }
}
