/*
 * Lists one audio endpoint as a checkbox whose state says whether the main window shows that
 * device. The initial IsAdded value comes from the main window's console for the endpoint, and
 * each click asks the main window to show or hide the device by its endpoint id.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using TordaVan.Driver;
using TordaVan.Driver.DeviceInfo;
namespace TordaVan.UserControls
{
    /// <summary>
    /// EndpointListButtonControl.xaml 的互動邏輯
    /// </summary>
    public partial class EndpointListButtonControl : UserControl
    {
        private JackDeviceInfo _devInfo;
        public string displayName { get; set; }
        public string controllerDisplayName { get; set; }
        public bool IsAdded { get; set; }
        private MainWindow MW => (MainWindow)System.Windows.Application.Current.MainWindow;
        public EndpointListButtonControl(JackDeviceInfo devInfo)
        {
            InitializeComponent();
            this.Margin = new Thickness(5.0, 5.0, 5.0, 5.0);
            _devInfo = devInfo;
            displayName = devInfo.displayName;
            controllerDisplayName = devInfo.controllerDisplayName;
            // IsAdded stays false when the main window has no console for this endpoint.
            var endpointConsole = this.MW.GetEndpointConsole(_devInfo.audEndptUID);
            if(endpointConsole != null) IsAdded = endpointConsole.isShow;
            // Set last, so the bindings read the values above.
            this.DataContext = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }


        private void CheckBox_IsAdded_Click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine(String.Format("EndpointListButtonControl: {0} Clicked, {1}", displayName,CheckBox_IsAdded.IsChecked.ToString()));
            // IsChecked already holds the new state here, so a checked box shows the device and an
            // unchecked box hides it.
            if(CheckBox_IsAdded.IsChecked.Value)
            {
                MW.ShowDevice(true,_devInfo.audEndptUID);
            }
            else
            {
                MW.ShowDevice(false,_devInfo.audEndptUID);
            }
        }
    }
}
