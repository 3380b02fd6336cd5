/*
 * A checkbox tied by hand to the endpoint's Mute property. UpdateUI reads the property on load or
 * on request, and a user click writes the checkbox state back to the device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cmedia;
using static Cmedia.XearSDK;

namespace TordaVan.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelMute.xaml
    /// </summary>
    public partial class PanelMute : UserControl
    {
        private Guid _endpointUID;

        public PanelMute(CmDataFlow dataFlow, Guid audEndptUID)
        {
            InitializeComponent();

            _endpointUID = audEndptUID;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Setting IsChecked does not raise Click, so a refresh never writes the value back.
        /// </summary>
        public void UpdateUI()
        {
            int mute;
            CmErr err;
            // A failed read leaves the checkbox as it was and only writes a line to the console.
            if (XearSDK.GetProperty(_endpointUID, "Mute", out mute, out err))
                CheckBox_Mute.IsChecked = mute == 1;
            else
                Console.WriteLine("Get Mute Failed.");
        }

        private void CheckBox_Mute_Click(object sender, RoutedEventArgs e)
        {
            CmErr err;
            // A null IsChecked counts as unmuted, and the result of SetProperty is ignored.
            XearSDK.SetProperty(_endpointUID, "Mute", CheckBox_Mute.IsChecked.GetValueOrDefault() ? 1 : 0, out err);
        }
    }
}
