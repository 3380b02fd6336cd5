/*
 * Shows the chip's firmware version and flashes a chosen .bin file through FirmwareUpdater on a
 * worker thread. Progress goes to the bar and the outcome to a label. The one updater built in the
 * constructor serves the version read and every update. Subclasses supply the chip and VID/PID
 * through the protected constructor.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using TordaVan.Driver;
using Zalrerel.FirmwareUpdateSDK;

namespace TordaVan.ControlWindow.Content
{
    /// <summary>
    /// Firmware update of the CM2025 device (the VID/PID in the head-tracking settings). Other
    /// chips derive from this window with their own chip and VID/PID.
    /// </summary>
    public partial class FirmwareUpdateWindow : Window
    {
        private FirmwareUpdater updater;

        /// <summary>
        /// The VID/PID are read from DriverInstance each time a window is built.
        /// </summary>
        public FirmwareUpdateWindow(Window owner)
            : this(owner, CmFirmwareIC.CFI_CM2025, DriverInstance.getInstance().LoadFWUpdateVid(), DriverInstance.getInstance().LoadFWUpdatePid())
        {
        }

        protected FirmwareUpdateWindow(Window owner, CmFirmwareIC chip, int vendorID, int productID)
        {
            InitializeComponent();
            Owner = owner;
            updater = new FirmwareUpdater(chip, vendorID, productID);
            // When the version cannot be read, the label shows the error text instead.
            Label_Version.Content = updater.GetVersion(out string version, out string error) ? version : error;
        }

        private void Button_Browse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Firmware (*.bin)|*.bin|All files (*.*)|*.*" };
            if (dialog.ShowDialog(this) == true)
            {
                TextBox_File.Text = dialog.FileName;
            }
        }

        private async void Button_Update_Click(object sender, RoutedEventArgs e)
        {
            string filePath = TextBox_File.Text;
            // The Progress is created on the UI thread, so each Report is posted back there and
            // the worker can move the bar.
            var progress = new Progress<int>(value => ProgressBar_Update.Value = value);
            bool isUpdated = false;
            string error = null;

            // All three buttons stay disabled until Update returns, so a second update or a close
            // cannot start mid-flash.
            Button_Update.IsEnabled = false;
            Button_Browse.IsEnabled = false;
            Button_Close.IsEnabled = false;
            Label_Result.Content = "Updating...";

            // The cast is needed because Progress exposes Report only through IProgress.
            await Task.Run(() => isUpdated = updater.Update(filePath, ((IProgress<int>)progress).Report, out error));

            Label_Result.Content = isUpdated ? "Update completed." : error;
            Button_Update.IsEnabled = true;
            Button_Browse.IsEnabled = true;
            Button_Close.IsEnabled = true;
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
