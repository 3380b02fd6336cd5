/*
 * Checks that one SetLED call reaches two places. The device must receive a report whose bytes,
 * after the two header bytes, follow Enable, R, G, B, Mode and Speed in that order. A new
 * ConfigManager over the same temp folder must also load those values back, which is what the next
 * start would read.
 */
using System;
using TordaVan.Driver;
using TordaVan.Driver.Settings;
using Xunit;

namespace TordaVan.Tests
{
    public class LEDTests
    {
        private readonly DriverInstance driver;

        public LEDTests()
        {
            driver = TestEnvironment.Start();
        }

        [Fact]
        public void SetLED_ReachesLEDEndpoint_AndIsLoadedAtNextStart()
        {
            IntPtr ledObj = driver.GetDeviceList()[0].CMediaLEDObj;
            var config = new JsonLEDConfig { Enable = 1, ColorR = 255, ColorG = 128, ColorB = 7, Mode = 2, Speed = 80 };

            Assert.True(driver.SetLED(ledObj, config));

            Assert.True(driver.hidSDK.GetReport(ledObj, 0xE0, 0x01, out byte[] report));
            Assert.Equal(new byte[] { 0xE0, 0x01, 1, 255, 128, 7, 2, 80 }, report);
            var loaded = new ConfigManager(AppDomain.CurrentDomain.BaseDirectory, TestEnvironment.TempFolder).LoadLEDConfig();
            Assert.Equal((1, 255, 128, 7, 2, 80), (loaded.Enable, loaded.ColorR, loaded.ColorG, loaded.ColorB, loaded.Mode, loaded.Speed));
        }
    }
}
