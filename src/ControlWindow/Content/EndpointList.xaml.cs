/*
 * Shows every device reported by the driver as a button, splitting them into a playback stack and
 * a recording stack. The lists are rebuilt from scratch on load and whenever UpdateUI is called
 * through IUsrCtrlProperty. That path marshals synchronously to the UI thread before rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static Cmedia.XearSDK;
using TordaVan.Driver;
using TordaVan.Driver.DeviceInfo;
using TordaVan.UserControls;
using WindowConstantDefinition;

namespace TordaVan.ControlWindow.Content
{
    /// <summary>
    /// 裝置列表
    /// 內部包含播放裝置與錄音裝置兩個部分
    /// </summary>
    public partial class EndpointList : UserControl, IUsrCtrlProperty
    {
        public EndpointList()
        {
            InitializeComponent();
            this.Name = "EndpointList";
        }

        /// <summary>
        /// Explicit interface entry point that can be called from any thread; Dispatcher.Invoke
        /// blocks until the rebuild finishes on the UI thread.
        /// </summary>
        void IUsrCtrlProperty.UpdateUI()
        {
            Console.WriteLine($"{this.GetType().ToString()}: UpdateUI()");
            this.Dispatcher.Invoke((Action)(() =>
            {
                UpdateUI();
                return;
            }));
        }
        private void UpdateUI()
        {
            RefreshAllControls();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        /// <summary>
        /// Both stacks are cleared synchronously before any button is added, so old buttons never
        /// mix with new ones. Buttons keep the driver's list order. Devices whose dataFlow is
        /// neither render nor capture get a button that is never added.
        /// </summary>
        public void RefreshAllControls()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                StackPanel_PlaybackDevice.Children.Clear();
                StackPanel_RecordingDevice.Children.Clear();
            }));
                        
            List<JackDeviceInfo> _JackDeviceList = DriverInstance.getInstance().GetDeviceList();
                        
            for (int i = 0; i < _JackDeviceList.Count; ++i)
            {
                EndpointListButtonControl btnControl = new EndpointListButtonControl(_JackDeviceList[i]);
                this.Dispatcher.Invoke((Action)(() =>
                {                    
                    if (_JackDeviceList[i].dataFlow == CmDataFlow.CDF_Render)
                    {
                        StackPanel_PlaybackDevice.Children.Add(btnControl);
                    }
                    else if (_JackDeviceList[i].dataFlow == CmDataFlow.CDF_Capture)
                    {
                        StackPanel_RecordingDevice.Children.Add(btnControl);
                    }

                }));
            }
        }
    }
}
