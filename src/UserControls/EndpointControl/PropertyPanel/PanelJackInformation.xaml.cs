/*
 * Shows a jack endpoint's display name and controller name once, at construction. It shows whether
 * the endpoint is the default device of its data flow on each load and each UpdateUI call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cmedia;
using static Cmedia.XearSDK;
using TordaVan.Driver.DeviceInfo;

namespace TordaVan.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelJackInformation.xaml
    /// </summary>
    public partial class PanelJackInformation : UserControl
    {
        private JackDeviceInfo _devInfo;

        public PanelJackInformation(JackDeviceInfo devInfo)
        {
            InitializeComponent();

            _devInfo = devInfo;
            Label_DisplayName.Content = _devInfo.displayName;
            Label_ControllerDisplayName.Content = _devInfo.controllerDisplayName;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Shows the "Default" label while this endpoint is the default device of its data flow.
        /// </summary>
        public void UpdateUI()
        {
            Guid defaultUID;
            CmErr err;
            // A failed GetDefaultDevice counts as not default. The data flow and the endpoint ID
            // both come from the same JackDeviceInfo.
            bool isDefault = XearSDK.GetDefaultDevice(_devInfo.dataFlow, out defaultUID, out err) && defaultUID == _devInfo.audEndptUID;
            // Hidden rather than Collapsed keeps the label's space, so the layout does not shift
            // when the default device changes.
            Label_Default.Visibility = isDefault ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
