/*
 * Helpers that push language changes and battery readings to the endpoint consoles currently on
 * the canvas, always through the UI thread's dispatcher.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TordaVan.Driver;
using TordaVan.Driver.DeviceInfo;
using TordaVan.UserControls.EndpointControl;

namespace TordaVan
{
    public partial class MainWindow
    {
        /// <summary>
        /// Blocks until every console on the canvas, and the sub window if one is open, has
        /// reloaded its language; hidden consoles are not on the canvas and are skipped.
        /// </summary>
        public void RefreshLang()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                foreach (EndpointConsole ep in EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList())
                {
                    ep.RefreshLang();
                }

                if (subWindow is not null)
                {
                    subWindow.RefreshLang();
                }
            }));
        }

        async void UpdateBatteryInfo(IntPtr hidObj, int percentage, int charging)
        {
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (EndpointConsole ep in EndpointControlCanvas.Children.Cast<EndpointConsole>().ToList())
                    {
                        // A console with a zero HID handle never matches, even when hidObj is
                        // zero.
                        if (ep.devInfo.HeadTrackingHIDObj == hidObj && ep.devInfo.HeadTrackingHIDObj != IntPtr.Zero)
                        {

                            ep.RefreshPanelBattery(percentage, charging);
                        }
                    }

                }));
            });
        }
    }
}
