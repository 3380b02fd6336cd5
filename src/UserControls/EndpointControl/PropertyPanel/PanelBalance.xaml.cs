/*
 * Shows and sets the left/right balance of an audio endpoint on a 0-20 scale, where 10 is
 * centered, through a slider, two percentage labels and an icon. Moving the slider assigns
 * BalanceValue, whose setter writes channel volumes through XearSDK in OnBalanceChanged, then
 * picks the icon and refreshes the labels. UpdateUI works the other way: it reads the first two
 * channels' volumes, turns their ratio back into a balance value and assigns it, which writes to
 * the device again. Endpoints with one channel get a disabled panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cmedia;
using static Cmedia.XearSDK;
using TordaVan.Driver;
using TordaVan.Helpers;

namespace TordaVan.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelBalance.xaml
    /// </summary>
    public partial class PanelBalance : UserControl
    {
        /// <summary>
        /// Channel count of the endpoint. A count of 1 or less disables the panel, and
        /// OnBalanceChanged writes to channels 0 through this count minus 1.
        /// </summary>
        private int _channelCount;
        private Guid _endpointUID;
        /// <summary>
        /// Balance on the 0-20 scale. Below 10 leans left and above 10 leans right.
        /// </summary>
        private int _balanceValue;
        enum BalanceStatus
        {
            BS_Center,
            BS_Left,
            BS_Right,
        }
        /// <summary>
        /// The icon state last shown, so RefreshBalanceIcon swaps the image only when the side
        /// changes.
        /// </summary>
        private BalanceStatus _balanceStatus;

        /// <summary>
        /// Starts centered. Nothing reaches the device until UserControl_Loaded sets the slider.
        /// </summary>
        public PanelBalance(int channelCount, Guid endpointUID)
        {
            InitializeComponent();

            _channelCount = channelCount;
            _endpointUID = endpointUID;
            _balanceValue = 10;
            _balanceStatus = BalanceStatus.BS_Center;
        }

        public void ShowGamingBorder(bool show)
        {
            if (show)
                Border_IsCMDevice.Visibility = Visibility.Visible;
            else
                Border_IsCMDevice.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The setter does not check whether the value changed, so each assignment writes to the
        /// device before the UI is touched.
        /// </summary>
        private int BalanceValue
        {
            get { return _balanceValue; }
            set
            {
                _balanceValue = value;
                this.OnBalanceChanged();

                if (_balanceValue == 10)
                {
                    RefreshBalanceIcon(BalanceStatus.BS_Center);
                }
                else if (_balanceValue < 10)
                {
                    RefreshBalanceIcon(BalanceStatus.BS_Left);
                }
                else if (_balanceValue > 10)
                {
                    RefreshBalanceIcon(BalanceStatus.BS_Right);
                }
               
                // The right label shows value × 5 and the left shows the rest. For example, 14
                // gives R 70% and L 30%, and 10 gives 50% each.
                int rValue = _balanceValue * 5;
                string Balance_RValue = String.Format("{0}%", rValue);
                string Balance_LValue = String.Format("{0}%", 100 - rValue);

                // This label update is queued and runs after the setter returns. The icon change
                // in RefreshBalanceIcon, by contrast, completes synchronously.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Label_BalanceValueL.Content = Balance_LValue;
                    Label_BalanceValueR.Content = Balance_RValue;
                }));

            }
        }

        /// <summary>
        /// The order matters. Labels and the disabled state are set first, then the device volumes
        /// are read. Last, setting the slider raises ValueChanged when the value differs, and that
        /// writes the balance back to the device.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitBalancePanel();
            this.UpdateUI();
            Slider_Balance.Value = _balanceValue;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }



        /// <summary>
        /// The quieter of the first two channels is divided by the louder one, and the share
        /// missing out of ten steps becomes the offset from 10 toward the louder side. For example,
        /// left 0.5 and right 1.0 give ratio 0.5, offset 5 and BalanceValue 15. Equal volumes leave
        /// BalanceValue untouched, and a silent channel against a non-silent one gives ratio 0,
        /// offset 10, so the result is 0 or 20.
        /// </summary>
        public void UpdateUI()
        {
            if (_channelCount > 1)
            {
                //Get Left & Right channel volume
                float[] leftRightChannelVol = new float[2];
                for (int channel = 0; channel < 2; ++channel)
                {
                    float[] outDat;
                    CmErr err;
                    // A failed read, such as on an unplugged endpoint, leaves the balance as it is.
                    if (!XearSDK.GetProperty(_endpointUID, "VolumeLevelScalar", out outDat, out err, channel))
                        return;
                    leftRightChannelVol[channel] = outDat[0];
                }

                //Calculate channel's amount of balance offset
                double balanceOffsetPercentage = 0;
                //Left channel is attenuated
                if (leftRightChannelVol[0] < leftRightChannelVol[1])
                    balanceOffsetPercentage = (double)leftRightChannelVol[0] / (double)leftRightChannelVol[1];
                else if (leftRightChannelVol[0] > leftRightChannelVol[1])
                    balanceOffsetPercentage = (double)leftRightChannelVol[1] / (double)leftRightChannelVol[0];

                // The ratio is truncated to one decimal before scaling, so a ratio of 0.67 becomes
                // 0.6 and gives an offset of 4, not 3. Float noise is rounded off first, so a
                // stored 0.8 that reads back as 0.7999999 stays 0.8 and gives an offset of 2.
                double truncateVal = Math.Truncate(Math.Round(balanceOffsetPercentage * (double)10, 4)) / (double)10;
                int balanceOffset = (int)Math.Round((double)(1 - truncateVal) * (double)10);
                LogHelper.Debug(String.Format("balanceOffset: {0}", balanceOffset));

                if(leftRightChannelVol[0] < leftRightChannelVol[1])
                {
                    BalanceValue = 10 + balanceOffset;
                }
                else if(leftRightChannelVol[0] > leftRightChannelVol[1])
                {
                    BalanceValue = 10 - balanceOffset;
                }

            }
        }

        /// <summary>
        /// This runs before any device read, so the labels show the constructor's centered 50%
        /// each.
        /// </summary>
        private void InitBalancePanel()
        {
            int rValue = Convert.ToInt32(_balanceValue) * 5;
            string Balance_RValue = String.Format("{0}%", rValue);
            string Balance_LValue = String.Format("{0}%", 100 - rValue);

            Label_BalanceValueL.Content = Balance_LValue;
            Label_BalanceValueR.Content = Balance_RValue;

            // UpdateUI also does nothing for such endpoints, so the panel stays fixed.
            if(_channelCount <= 1)
            {
                Grid_Balance.IsEnabled = false;
                Img_Balance_Icon.Source = (ImageSource)this.FindResource("Img_Balance_Disable");
            }
        }

        private void Slider_Balance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Convert.ToInt32 rounds half to even, so a slider value of 10.5 becomes 10.
            BalanceValue = Convert.ToInt32(e.NewValue);
            LogHelper.Debug(String.Format("Balance Value: {0}", _balanceValue));
        }

        private void RefreshBalanceIcon(BalanceStatus balanceStatus)
        {
            // Invoke blocks until the UI thread has compared and possibly replaced the icon, so
            // _balanceStatus is read and written only on that thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (_balanceStatus != balanceStatus)
                {
                    LogHelper.Debug("Balance status changed.");
                    _balanceStatus = balanceStatus;

                    switch (_balanceStatus)
                    {
                        case BalanceStatus.BS_Center:
                            Img_Balance_Icon.Source = (ImageSource)this.FindResource("Img_Balance_Center");
                            break;
                        case BalanceStatus.BS_Left:
                            Img_Balance_Icon.Source = (ImageSource)this.FindResource("Img_Balance_Left");
                            break;
                        case BalanceStatus.BS_Right:
                            Img_Balance_Icon.Source = (ImageSource)this.FindResource("Img_Balance_Right");
                            break;
                    }
                }

            }));
        }

        /// <summary>
        /// Reads one volume with channel -1 and writes it to every channel, making them equal. It
        /// then scales one side: the odd channels when leaning left, the even channels when leaning
        /// right, and neither at 10. For example, balance 6 scales the odd channels by 0.6, balance
        /// 14 scales the even ones by (20 - 14) / 10 = 0.6, and 0 or 20 set that side to 0.
        /// </summary>
        private void OnBalanceChanged()
        {
            LogHelper.Trace("");

            int channel = -1;

            //5.0 ch. 2.0 ch
            //LR    LR
            //01    01
            //23
            //4

            float[] outDat;
            CmErr err;
            //Get current volume; a failed read, such as on an unplugged endpoint, writes nothing.
            if (!XearSDK.GetProperty(_endpointUID, "VolumeLevelScalar", out outDat, out err, channel))
                return;

            //Apply the volume to every channel
            channel = 0;
            for (; channel < _channelCount; channel++)
            {
                XearSDK.SetProperty(_endpointUID, "VolumeLevelScalar", new XearSDK.ChannelVolume { Channel = channel, Volume = outDat[0] }, out err);
            }


            //Calucate attenuation and change volume for 5 ch., L(front left channel), R(front right channel)
            //Balance to the left, right channel(odd channel) is attenuated.
            if (_balanceValue < 10)
            {
                float percent = 0;
                if (_balanceValue == 0)
                    outDat[0] = 0; //Change to mute state...
                else
                {
                    percent = (float)_balanceValue / (float)10;
                    outDat[0] *= percent;
                }

                channel = 1;
                for (; channel < _channelCount; channel += 2)
                {
                    XearSDK.SetProperty(_endpointUID, "VolumeLevelScalar", new XearSDK.ChannelVolume { Channel = channel, Volume = outDat[0] }, out err);
                }
            }
            //Balance to the right, left channel(even channel) is attenuated.
            else if (_balanceValue > 10)
            {
                float percent = 0;
                if (_balanceValue == 20)
                    outDat[0] = 0; //Change to mute state...
                else
                {
                    percent = (float)(20 - _balanceValue) / (float)10;
                    outDat[0] *= percent;
                }

                channel = 0;
                for (; channel <= _channelCount - 1; channel += 2)
                {
                    XearSDK.SetProperty(_endpointUID, "VolumeLevelScalar", new XearSDK.ChannelVolume { Channel = channel, Volume = outDat[0] }, out err);
                }
            }
            //Center
        }

        /// <summary>
        /// When the slider is off center, this raises ValueChanged, which makes all channels equal
        /// again.
        /// </summary>
        public void VolMinimizeTriggered(object sender, EventArgs e)
        {
            LogHelper.Debug("");
            Slider_Balance.Value = 10;
        }
    }
}
