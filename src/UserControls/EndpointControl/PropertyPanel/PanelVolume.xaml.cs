/*
 * A two-way link between a slider and the endpoint's master volume scalar. UpdateUI reads the 0..1
 * scalar and shows it as 0..100. A slider move by the user writes the value back as a scalar and
 * raises VolMinimizeTriggered when it reaches 0. The _isRefreshing flag keeps UpdateUI's own
 * slider change from being written back to the device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cmedia;
using static Cmedia.XearSDK;

namespace TordaVan.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelVolume.xaml
    /// </summary>
    public partial class PanelVolume : UserControl
    {
        private Guid _endpointUID;
        /// <summary>
        /// Set while UpdateUI moves the slider, so the device value is not written back.
        /// </summary>
        private bool _isRefreshing;

        /// <summary>
        /// Raised when the user brings the master volume to 0.
        /// </summary>
        public event EventHandler VolMinimizeTriggered;

        public PanelVolume(Guid audEndptUID)
        {
            InitializeComponent();

            _endpointUID = audEndptUID;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        public void ShowGamingBorder(bool show)
        {
            if (show)
                Border_IsCMDevice.Visibility = Visibility.Visible;
            else
                Border_IsCMDevice.Visibility = Visibility.Hidden;
        }

        public void UpdateUI()
        {
            float[] outDat;
            CmErr err;
            if (!XearSDK.GetProperty(_endpointUID, "VolumeLevelScalar", out outDat, out err, -1))
            {
                Console.WriteLine("Get VolumeLevelScalar Failed.");
                return;
            }

            // The scalar is scaled and then rounded, for example 0.456 becomes 45.6 and then 46.
            int volume = (int)Math.Round(outDat[0] * 100);
            // Setting Value raises ValueChanged synchronously, so the flag must be set before the
            // assignment and cleared after it.
            _isRefreshing = true;
            Slider_Volume.Value = volume;
            _isRefreshing = false;
            Label_VolumeValue.Content = volume.ToString();
        }

        private void Slider_Volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isRefreshing)
                return;

            // Convert.ToInt32 rounds to the nearest integer with halves going to even, so 45.5
            // becomes 46 and 44.5 becomes 44.
            int volume = Convert.ToInt32(e.NewValue);
            Label_VolumeValue.Content = volume.ToString();

            CmErr err;
            // Channel -1 is sent with the volume as a scalar, for example 46 becomes 0.46. The
            // returned error is ignored.
            XearSDK.SetProperty(_endpointUID, "VolumeLevelScalar", new XearSDK.ChannelVolume { Channel = -1, Volume = volume / 100f }, out err);

            // Fires on every user move that lands on 0, not only the first one.
            if (volume == 0)
                VolMinimizeTriggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
