using System;
using TordaVan.Driver.Settings;
using TordaVan.Helpers;

namespace TordaVan.Driver
{
    public partial class DriverInstance
    {
        private const byte LEDReportID = 0xE0;
        private const byte LEDSetCommand = 0x01;

        /// <summary>
        /// Writes the LED report (enable, R, G, B, mode, speed) to the LED HID endpoint and keeps
        /// the settings in LED.json, also when the write fails.
        /// </summary>
        public bool SetLED(IntPtr ledObj, JsonLEDConfig config)
        {
            byte[] report = new byte[] { LEDReportID, LEDSetCommand, (byte)config.Enable, (byte)config.ColorR, (byte)config.ColorG, (byte)config.ColorB, (byte)config.Mode, (byte)config.Speed };
            bool isWritten = hidSDK.WriteOutputReport(ledObj, report);
            if (!isWritten)
            {
                LogHelper.Warning($"LED report not written to {ledObj}");
            }

            configManager.SaveLEDConfig(config);
            return isWritten;
        }
    }
}
