/*
 * Shows application and SDK versions, a language picker, links, and a firmware update button. On
 * load it reads the versions and binds the language list. It then scans the driver's device list
 * for a device whose USB IDs select a firmware chip type, storing that type in cmFirmwareIC. The
 * update button is visible only when such a device exists. Clicking it opens the chip-specific
 * update window centred over the main window. The language Apply button is enabled only while the
 * selection differs from the driver's current language.
 */
using Zalrerel.FirmwareUpdateSDK;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using TordaVan.Driver;
using TordaVan.Driver.DeviceInfo;

namespace TordaVan.ControlWindow.Content
{
    /// <summary>
    /// Information.xaml 的互動邏輯
    /// </summary>
    public partial class Information : UserControl
    {
        /// <summary>
        /// Chip type chosen in UserControl_Loaded; Button_FWUpdate_Click picks the update window
        /// from it.
        /// </summary>
        private CmFirmwareIC cmFirmwareIC;

        private MainWindow MW
        {
            get { return (MainWindow)Application.Current.MainWindow; }
        }

        public Information()
        {
            InitializeComponent();
            this.Name = "Information";
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
            var uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            // The SDK version is the file version of CmXearSDK.dll, looked up in the same folder
            // as the running assembly. That folder comes from the unescaped path of the assembly's
            // CodeBase URI.
            Version sdkVersion = new Version(FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.AbsolutePath.ToString())), "CmXearSDK.dll")).FileVersion);
            Label_APPVersionNumber.Content = appVersion.ToString();
            Label_SDKVersionNumber.Content = sdkVersion.ToString();

            // Items are shown by their Value and selected by their Key. The selected Key is
            // compared with GetCurrentLang and passed to ChangeLanguage.
            ComboBox_Lang.ItemsSource = DriverInstance.getInstance().existLanguages;
            ComboBox_Lang.DisplayMemberPath = "Value";
            ComboBox_Lang.SelectedValuePath = "Key";
            ComboBox_Lang.SelectedValue = DriverInstance.getInstance().GetCurrentLang();

            bool isLoadedHandle = false;
            List<JackDeviceInfo> deviceList = DriverInstance.getInstance().GetDeviceList();
            int updatedUsbVID = DriverInstance.getInstance().LoadFWUpdateVid();
            int updatedUsbPID = DriverInstance.getInstance().LoadFWUpdatePid();
            // The first matching device wins. For each device, the VID/PID pair stored by the
            // driver is tested before the fixed pair, and a match on the stored pair selects
            // CFI_CM2025.
            foreach (JackDeviceInfo dev in deviceList)
            {
                if (dev.usbVendorID == updatedUsbVID && dev.usbProductID == updatedUsbPID)
                {
                    cmFirmwareIC = CmFirmwareIC.CFI_CM2025;
                    isLoadedHandle = true;
                    break;
                }
                else if (dev.usbVendorID == 0x3837 && dev.usbProductID == 0x6005)
                {
                    cmFirmwareIC = CmFirmwareIC.CFI_CM2206;
                    isLoadedHandle = true;
                    break;
                }
            }
            // Hidden rather than collapsed, so the button's layout space stays reserved.
            Button_FWUpdate.Visibility = isLoadedHandle ? Visibility.Visible : Visibility.Hidden;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {            
            // Opens the link's absolute URI through the shell; setting Handled stops the
            // hyperlink's own navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;

        }

        private void ComboBox_Lang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBox_Lang.SelectedValue.Equals(DriverInstance.getInstance().GetCurrentLang()))
            {
                Button_LangApply.IsEnabled = false;
            }
            else
            {
                Button_LangApply.IsEnabled = true;
            }
        }

        /// <summary>
        /// The driver switches language before the main window refreshes its text, so the refresh
        /// reads the new language. Apply is disabled again because the selection now equals the
        /// current language.
        /// </summary>
        private void Button_LangApply_Click(object sender, RoutedEventArgs e)
        {
            DriverInstance.getInstance().ChangeLanguage(ComboBox_Lang.SelectedValue.ToString());
            Button_LangApply.IsEnabled = false;
            MW.RefreshLang();
        }


        private void Button_Website_Click(object sender, RoutedEventArgs e)
        {
            Process.Start($"http://{Button_Website.Content}");
        }

        private void Button_FWUpdate_Click(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);
            Window fwUpdateWindow = null;
            // CFI_CM2025 opens FirmwareUpdateWindow and CFI_CM2206 opens
            // FirmwareUpdateWindowCM2026; any other value opens nothing.
            if (cmFirmwareIC == CmFirmwareIC.CFI_CM2025)
            {
                fwUpdateWindow = new FirmwareUpdateWindow(parentWindow);
            }
            else if (cmFirmwareIC == CmFirmwareIC.CFI_CM2206)
            {
                fwUpdateWindow = new FirmwareUpdateWindowCM2026(parentWindow);
            }
            else return;
            // Centres the dialog on the main window. For example, a main window 800 wide at Left
            // 100 with a 400-wide dialog gives an offset of 200, so the dialog's Left is 300.
            // ShowDialog blocks until it closes, then the parent window is re-activated.
            double left = (Application.Current.MainWindow.Width - fwUpdateWindow.Width) / 2;
            double top = (Application.Current.MainWindow.Height - fwUpdateWindow.Height) / 2;
            fwUpdateWindow.Left = Application.Current.MainWindow.Left + left;
            fwUpdateWindow.Top = Application.Current.MainWindow.Top + top;
            fwUpdateWindow.ShowDialog();
            parentWindow.Activate();
            parentWindow.Focus();
        }
    }
}
