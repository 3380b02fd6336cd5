using System;
using System.IO;
using Microsoft.Win32;
using TordaVan.Driver;
using Xunit;
using static Cmedia.XearSDK;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TordaVan.Tests
{
    /// <summary>
    /// Every test class calls Start() first. The first call of a run empties the program's temp
    /// folder and the RVC registry key, so nothing an earlier run left is read; every call reloads
    /// the stand-in SDKs' device data and rebuilds the device list, so each test starts from the
    /// shipped device state.
    /// </summary>
    public static class TestEnvironment
    {
        public const string RvcSubKey = @"Software\C-Media\RVC\";
        public static readonly string TempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garritia Audio Center");
        public static readonly Guid Render = new Guid("6f1d8a52-3c4b-4e0f-9a7d-2b8e5c1f0a11");
        public static readonly Guid Capture = new Guid("b3e94c27-8d15-4a6b-bf02-7c9d1e4a5f22");

        private static readonly Lazy<bool> cleaned = new Lazy<bool>(() =>
        {
            if (Directory.Exists(TempFolder)) Directory.Delete(TempFolder, true);
            Registry.CurrentUser.DeleteSubKeyTree(RvcSubKey, false);
            return true;
        });

        public static DriverInstance Start()
        {
            _ = cleaned.Value;
            Assert.True(Initialize(out _));
            var driver = DriverInstance.getInstance();
            Assert.True(driver.HIDSDKInit());
            driver.RebuildAllDeviceList();
            return driver;
        }

        public static int Get(Guid endpoint, string property)
        {
            Assert.True(GetProperty(endpoint, property, out int value, out _), property);
            return value;
        }
    }
}
