/*
 * Shows the active profile name from the driver singleton and routes clicks on the profile button
 * to the main window's own handler.
 */
namespace TordaVan.UserControls.GlobalProfile
{
    public partial class GlobalProfileControl
    {
        public GlobalProfileControl()
        {
            InitializeComponent();
        }

        public void Refresh()
        {
            RefreshCurrentProfile();
        }

        private void GlobalProfileControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Queued on the UI dispatcher, so callers on other threads can use Refresh; the label
        /// changes after it returns.
        /// </summary>
        private void RefreshCurrentProfile()
        {
            Dispatcher.BeginInvoke(() =>
            {
                Label_ProfileName.Content = Driver.DriverInstance.getInstance().CurrentProfileName;
            });
        }

        private void Button_Profile_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)System.Windows.Application.Current.MainWindow).Button_GlobalProfile_Click(this, e);
        }
    }
}
