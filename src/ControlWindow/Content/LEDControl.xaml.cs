/*
 * When loaded, shows the LED settings stored in the driver's config. On each later user change,
 * builds a full JsonLEDConfig from every control and hands it to DriverInstance.SetLED, which
 * writes it to the LED endpoint and saves it. The isRefreshing flag keeps the loading step from
 * sending half-set values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TordaVan.Driver;
using TordaVan.Driver.DeviceInfo;
using TordaVan.Driver.Settings;

namespace TordaVan.ControlWindow.Content
{
    /// <summary>
    /// The device's LED: on/off, colour, mode and speed. Every user change is written to the LED
    /// endpoint and stored in LED.json.
    /// </summary>
    public partial class LEDControl : UserControl
    {
        private JackDeviceInfo _devInfo;
        /// <summary>
        /// True until the stored settings are shown, so setting the controls writes nothing back.
        /// </summary>
        private bool isRefreshing = true;

        public LEDControl(JackDeviceInfo devInfo)
        {
            _devInfo = devInfo;
            InitializeComponent();
            this.Name = "LEDControl";
            this.Width = 360;
            this.Height = 200;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            JsonLEDConfig config = DriverInstance.getInstance().configManager.LoadLEDConfig();

            // Each slider assignment raises ValueChanged; with the flag set, the handler skips
            // ApplyLED, so no partial reports are sent.
            isRefreshing = true;
            CheckBox_Enable.IsChecked = config.Enable != 0;
            Slider_ColorR.Value = config.ColorR;
            Slider_ColorG.Value = config.ColorG;
            Slider_ColorB.Value = config.ColorB;
            Slider_Mode.Value = config.Mode;
            Slider_Speed.Value = config.Speed;
            isRefreshing = false;
        }

        private void CheckBox_Enable_Click(object sender, RoutedEventArgs e)
        {
            // This handler needs no flag check, because Click is raised by the user and not by
            // setting IsChecked.
            ApplyLED();
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!isRefreshing)
            {
                ApplyLED();
            }
        }

        private void ApplyLED()
        {
            // Slider values are truncated to int, so 127.8 becomes 127, and SetLED then casts each
            // one to a byte.
            var config = new JsonLEDConfig
            {
                Enable = CheckBox_Enable.IsChecked == true ? 1 : 0,
                ColorR = (int)Slider_ColorR.Value,
                ColorG = (int)Slider_ColorG.Value,
                ColorB = (int)Slider_ColorB.Value,
                Mode = (int)Slider_Mode.Value,
                Speed = (int)Slider_Speed.Value,
            };
            DriverInstance.getInstance().SetLED(_devInfo.CMediaLEDObj, config);
        }
    }
}
