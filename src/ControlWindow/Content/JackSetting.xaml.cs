/*
 * Shows a fixed description of one audio endpoint, taken from its JackDeviceInfo when the control
 * loads. It also shows the live default-device and default-format state, re-read from the SDK.
 * Picking a format in the list makes it the endpoint's default format. The button makes the
 * endpoint the default device for its data flow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TordaVan.Driver.DeviceInfo;
using WindowConstantDefinition;
using static Cmedia.XearSDK;

namespace TordaVan.ControlWindow.Content
{
    /// <summary>
    /// The endpoint's details, whether it is the default device, and its default format. Default
    /// device and default format events refresh it through UpdateUI.
    /// </summary>
    public partial class JackSetting : UserControl, IUsrCtrlProperty
    {
        private JackDeviceInfo _devInfo;
        /// <summary>
        /// Set while the format list is filled from the device, so that selection writes nothing back.
        /// </summary>
        private bool isRefreshing = false;

        public JackSetting(JackDeviceInfo devInfo)
        {
            _devInfo = devInfo;
            InitializeComponent();
            this.Name = "JackSetting";
            this.Width = 400;
            this.Height = 320;
        }

        void IUsrCtrlProperty.UpdateUI()
        {
            Console.WriteLine($"{this.GetType().ToString()}: UpdateUI()");
            // Invoke runs the refresh on the UI thread, so a caller on another thread can still
            // update the controls.
            this.Dispatcher.Invoke((Action)(() =>
            {
                RefreshDefaults();
            }));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Label_DisplayName.Content = _devInfo.displayName;
            Label_Controller.Content = _devInfo.controllerDisplayName;
            // The enum prefix is dropped, so CDF_Render shows as Render.
            Label_DataFlow.Content = _devInfo.dataFlow.ToString().Replace("CDF_", "");
            Label_JackType.Content = _devInfo.jackType.ToString().Replace("CJT_", "");
            Label_DriverVersion.Content = _devInfo.driverVersion;
            Label_ChannelCount.Content = _devInfo.channelCount.ToString();
            // Both IDs are four-digit uppercase hex; for example, 0x1234 and 0x5678 give
            // 1234:5678.
            Label_UsbID.Content = $"{_devInfo.usbVendorID:X4}:{_devInfo.usbProductID:X4}";

            RefreshDefaults();
        }

        /// <summary>
        /// Re-reads the default device and the default format from the SDK.
        /// </summary>
        private void RefreshDefaults()
        {
            GetDefaultDevice(_devInfo.dataFlow, out Guid defaultID, out _);
            // The endpoint is the default only when the SDK's default for its own data flow has
            // this endpoint's id. The button is then disabled, as there is nothing to set.
            bool isDefault = defaultID == _devInfo.audEndptUID;
            Label_IsDefault.Content = isDefault ? "Yes" : "No";
            Button_SetDefault.IsEnabled = !isDefault;

            // Replacing ItemsSource and SelectedItem raises SelectionChanged. The flag makes that
            // handler return, so the device's own format is not written back to it.
            isRefreshing = true;
            GetDeviceFormats(_devInfo.audEndptUID, out WaveFormat[] formats, out _);
            ComboBox_Format.ItemsSource = formats;
            if (GetDefaultFormat(_devInfo.audEndptUID, out WaveFormat format, out _))
            {
                ComboBox_Format.SelectedItem = format;
            }
            isRefreshing = false;
        }

        private void Button_SetDefault_Click(object sender, RoutedEventArgs e)
        {
            if (!SetDefaultDevice(_devInfo.audEndptUID, out CmErr err))
            {
                Console.WriteLine("SetDefaultDevice failed: {0}", err);
            }
        }

        private void ComboBox_Format_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is null while the list is replaced or cleared, and there is nothing to
            // set then.
            if (isRefreshing || ComboBox_Format.SelectedItem == null)
            {
                return;
            }

            if (!SetDefaultFormat(_devInfo.audEndptUID, (WaveFormat)ComboBox_Format.SelectedItem, out CmErr err))
            {
                Console.WriteLine("SetDefaultFormat failed: {0}", err);
            }
        }
    }
}
