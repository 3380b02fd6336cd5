/*
 * A live level meter. A 50 ms DispatcherTimer polls the endpoint's PeakValue on the UI thread and
 * writes the channel peaks into one or two progress bars. Loaded starts the timer and Unloaded
 * stops it, so polling runs only while the control is in the tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Cmedia;
using static Cmedia.XearSDK;

namespace TordaVan.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelPeakMeter.xaml
    /// </summary>
    public partial class PanelPeakMeter : UserControl
    {
        private bool _isMono;
        private Guid _endpointUID;
        private DispatcherTimer _peakTimer;

        public PanelPeakMeter(CmDataFlow dataFlow, bool isMono, Guid audEndptUID)
        {
            InitializeComponent();

            _isMono = isMono;
            _endpointUID = audEndptUID;
            // Mono endpoints collapse the right bar and only ever read peaks[0].
            if (_isMono)
                ProgressBar_Right.Visibility = Visibility.Collapsed;

            // 50 ms gives about 20 updates a second.
            _peakTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            _peakTimer.Tick += PeakTimer_Tick;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _peakTimer.Start();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _peakTimer.Stop();
        }

        private void PeakTimer_Tick(object sender, EventArgs e)
        {
            float[] peaks;
            CmErr err;
            // The final -1 argument is passed the same way as in PanelVolume's volume read. A
            // failed read skips this tick and leaves the bars at their last values.
            if (!XearSDK.GetProperty(_endpointUID, "PeakValue", out peaks, out err, -1))
                return;

            ProgressBar_Left.Value = peaks[0];
            if (!_isMono)
                ProgressBar_Right.Value = peaks[1];
        }
    }
}
