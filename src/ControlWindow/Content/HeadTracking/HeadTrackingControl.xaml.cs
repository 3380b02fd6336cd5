/*
 * Shows and sets the endpoint's head-tracking switch and sends the recentre command. Once a second
 * while loaded, it shows whether the tracker is reporting and its last command response, read from
 * timestamps that DriverInstance keeps. The switch is written to the SDK property first and is
 * mirrored to the device over HID only when that write succeeds.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using TordaVan.Driver;
using TordaVan.EffectControls;
using static Cmedia.XearSDK;

namespace TordaVan.ControlWindow.Content.HeadTracking
{
    /// <summary>
    /// Head tracking switch, recentre, and the tracker state the HID reports leave in DriverInstance.
    /// </summary>
    public partial class HeadTrackingControl : UserControl, IUsrCtrlProperty
    {
        private const string EnableProperty = "HeadTracking_Enable";
        private readonly Guid audEndptUID;
        private readonly DispatcherTimer stateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public List<string> propertyNames { get; } = new List<string> { EnableProperty };

        public HeadTrackingControl(Guid audEndptUID)
        {
            InitializeComponent();
            this.audEndptUID = audEndptUID;
            stateTimer.Tick += (s, e) => RefreshState();
            RefreshAllControls();
        }

        private void HeadTrackingControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The timer runs only while the control is in the visual tree, and Unloaded stops it.
            stateTimer.Start();
        }

        private void HeadTrackingControl_Unloaded(object sender, RoutedEventArgs e)
        {
            stateTimer.Stop();
        }

        public void RefreshAllControls()
        {
            if (GetProperty(audEndptUID, EnableProperty, out int value, out _))
            {
                CheckBox_Enable.IsChecked = value == 1;
            }
            RefreshState();
        }

        private void RefreshState()
        {
            DriverInstance driver = DriverInstance.getInstance();
            // Tracking means a coordinate report came within the last second. For example,
            // TickCount 50000 and lastHIDTime 49400 differ by 600, which shows Tracking.
            Label_State.Content = Environment.TickCount - driver.lastHIDTime < 1000 ? "Tracking" : "Idle";
            // A response time of zero is read as no response yet; otherwise the byte shows as two
            // hex digits, such as 0x0A.
            Label_Response.Content = driver.lastResponseTime == 0 ? "Last response: -" : String.Format("Last response: 0x{0:X2}", driver.lastCommandResponse);
        }

        private void CheckBox_Enable_Click(object sender, RoutedEventArgs e)
        {
            int value = CheckBox_Enable.IsChecked == true ? 1 : 0;
            if (SetProperty(audEndptUID, EnableProperty, value, out _))
            {
                DriverInstance.getInstance().SetHIDStatus(audEndptUID, EnableProperty, (byte)value);
            }
        }

        private void Button_Recenter_Click(object sender, RoutedEventArgs e)
        {
            // The recentre command goes to the driver's head-tracking device whatever audEndptUID
            // is, and its answer shows up in the response label.
            DriverInstance.getInstance().HeadTrackingReset();
        }
    }
}
