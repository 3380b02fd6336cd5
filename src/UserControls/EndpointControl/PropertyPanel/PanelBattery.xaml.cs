/*
 * Shows a HID device's battery level and charging state as a level image, a percentage label and a
 * state icon. UserControl_Loaded sends one battery request to the driver and keeps the content
 * collapsed when there is no handle or the request fails. UpdateUI takes a percentage and a
 * charging state, picks the level image and reveals the content, while BatteryInfoLost swaps the
 * readings for a disconnect image. A thread-pool timer started through resetTimerMonitorBattery
 * repeats the request and falls back to BatteryInfoLost whenever it fails.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Cmedia;
using TordaVan.Driver;
using TordaVan.Helpers;

namespace TordaVan.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelBattery.xaml
    /// </summary>
    public partial class PanelBattery : UserControl
    {
        /// <summary>
        /// The HID handle passed to the driver on each battery request. IntPtr.Zero keeps the panel
        /// collapsed.
        /// </summary>
        private IntPtr _hidObj;
        private System.Threading.Timer batteryQueryTimer;
        /// <summary>
        /// Kept as fields because the queued UI update in UpdateUI reads them later.
        /// </summary>
        private int _percentage;
        private int _chargingState;

        public PanelBattery(IntPtr hidObj)
        {
            InitializeComponent();
            _hidObj = hidObj;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            bool isShow = false;

            if (_hidObj == IntPtr.Zero)
            {
                isShow = false;
            }
            else
            {
                // Only the request's success decides visibility here. The readings themselves are
                // shown only by UpdateUI.
                if (DriverInstance.getInstance().RequestBattery(_hidObj))
                {
                    isShow = true;
                }
                else
                {
                    isShow = false;
                }
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (isShow)
                {
                    Grid_Content.Visibility = Visibility.Visible;
                }
                else
                {
                    Grid_Content.Visibility = Visibility.Collapsed;
                }

            }));

        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Stops any running timer before replacing it, so this method leaves at most one polling
        /// timer. With monitor true, the new timer fires at once (due time 0) and then every
        /// updateInterval milliseconds, on a thread-pool thread. The default of 10000 gives every
        /// 10 seconds.
        /// </summary>
        private void resetTimerMonitorBattery(bool monitor, int updateInterval = 10000)
        {
            if (batteryQueryTimer != null)
                batteryQueryTimer.Change(Timeout.Infinite, Timeout.Infinite);
            batteryQueryTimer = null;

            if (monitor)
            {
                batteryQueryTimer = new System.Threading.Timer((obj) =>
                {
                    OnUpdateUI();
                }, this, 0, updateInterval);
            }


        }

        /// <summary>
        /// Runs on the timer's thread-pool thread. A failed request shows the disconnect state, and
        /// a successful one changes nothing here.
        /// </summary>
        public void OnUpdateUI()
        {
            Console.WriteLine("OnUpdateUI()");
            if (!DriverInstance.getInstance().RequestBattery(_hidObj))
            {
               BatteryInfoLost();
            }
        }

        /// <summary>
        /// The level image is chosen by range: 75-100 selects Img_BatteryLevel_100, 50-74 the 75
        /// image, 25-49 the 50 image, 5-24 the 25 image and 0-4 the 00 image. For example, 30
        /// selects Img_BatteryLevel_50. Values outside 0-100 leave bImage null, so the image source
        /// is cleared.
        /// </summary>
        public void UpdateUI(int percentage, int chargingState)
        {
            LogHelper.Debug(String.Format("{0}: percentage: {1}, chargingState: 0x{2:X2}", _hidObj, percentage, chargingState));
            _percentage = percentage;
            _chargingState = chargingState;
            BitmapImage bImage = null;

            //Battery level Image
            if (_percentage <= 100 && _percentage >= 75)
            {
                bImage = (BitmapImage)this.FindResource("Img_BatteryLevel_100");
            }
            else if (_percentage < 75 && _percentage >= 50)
            {
                bImage = (BitmapImage)this.FindResource("Img_BatteryLevel_75");
            }
            else if (_percentage < 50 && _percentage >= 25)
            {
                bImage = (BitmapImage)this.FindResource("Img_BatteryLevel_50");
            }
            else if (_percentage < 25 && _percentage >= 5)
            {
                bImage = (BitmapImage)this.FindResource("Img_BatteryLevel_25");
            }
            else if (_percentage < 5 && _percentage >= 0)
            {
                bImage = (BitmapImage)this.FindResource("Img_BatteryLevel_00");
            }

            // Each call makes the readings visible and hides the disconnect image before the
            // charging state is checked.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                //Show when state is "collapsed"
                if (Grid_Content.Visibility == Visibility.Collapsed)
                {
                    Grid_Content.Visibility = Visibility.Visible;
                }
                Img_Battery.Source = bImage;
                Img_Battery.Visibility = Visibility.Visible;
                Label_Battery.Content = String.Format("{0}%", _percentage);
                Label_Battery.Visibility = Visibility.Visible;
                Img_Battery_Disconnect.Visibility = Visibility.Hidden;
                
                // States 2 and 4 hide the state icon, 3 shows the charging image, and other values
                // leave the icon as it was. For 0x1A, BatteryInfoLost queues a second dispatcher
                // operation that runs after this one and hides the readings just shown.
                if(_chargingState == 2 || _chargingState == 4)
                {
                    //Battery is not present or present but not charging-AC
                    Img_Battery_State.Visibility = Visibility.Hidden;
                }
                else if(_chargingState == 3)
                {
                    //Charging
                    Img_Battery_State.Visibility = Visibility.Visible;
                    Img_Battery_State.Source = (BitmapImage)this.FindResource("Img_BatteryState_Charging");
                }
                else if (_chargingState == 0x1A)
                {
                    //Battery info lost
                    BatteryInfoLost();
                }

            }));
        }

        /// <summary>
        /// Queued on the dispatcher, which lets the timer thread call it. It hides the readings but
        /// leaves Grid_Content visible.
        /// </summary>
        private void BatteryInfoLost()
        {
            Console.WriteLine("BatteryInfoLost()");
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Img_Battery.Visibility = Visibility.Hidden;
                Img_Battery_State.Visibility = Visibility.Hidden;
                Label_Battery.Visibility = Visibility.Hidden;
                Img_Battery_Disconnect.Visibility = Visibility.Visible;
            }));
        }
    }
}
