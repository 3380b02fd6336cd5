/*
 * Lists the audio sessions of one endpoint by the file name of each process, refreshed on load or
 * through UpdateUI. ShowGamingBorder shows or hides a surrounding border.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cmedia;
using static Cmedia.XearSDK;

namespace TordaVan.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelSession.xaml
    /// </summary>
    public partial class PanelSession : UserControl
    {
        private Guid _endpointUID;

        public PanelSession(Guid audEndptUID)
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
            // Hidden rather than Collapsed keeps the border's layout space.
            if (show)
                Border_IsCMDevice.Visibility = Visibility.Visible;
            else
                Border_IsCMDevice.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Lists the file name of each process that has an audio session on the endpoint.
        /// </summary>
        public void UpdateUI()
        {
            ProcessInfo[] sessions;
            CmErr err;
            XearSDK.GetAudioSessions(_endpointUID, out sessions, out err);
            // Path.GetFileName keeps only the last path segment, so C:\Games\app.exe becomes
            // app.exe. ToList hands the ItemsControl a fixed snapshot, which the next UpdateUI
            // replaces.
            ItemsControl_Session.ItemsSource = sessions.Select(s => Path.GetFileName(s.FilePath)).ToList();
        }
    }
}
