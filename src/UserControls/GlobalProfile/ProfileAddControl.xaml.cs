/*
 * Lets the user type a new profile name and adds it to the driver's profile collection when it is
 * non-empty and not already present. After a successful add it raises RefreshProfileList so the
 * hosting list can rebuild itself, then asks the main window to refresh its profile button; a
 * rejected name only logs a warning and shows a message in the error label.
 */
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using TordaVan.Driver;
using TordaVan.Driver.Profiles;
using TordaVan.Helpers;

namespace TordaVan.UserControls.GlobalProfile
{
    public partial class ProfileAddControl
    {
        public event EventHandler RefreshProfileList;

        public ProfileAddControl()
        {
            InitializeComponent();
        }


        private void ProfileAddControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Button_AddProfile_Click(object sender, RoutedEventArgs e)
        {
            string profileName = TextBox_ProfileName.Text;

            // Only null or empty text is rejected here.
            if (string.IsNullOrEmpty(profileName))
            {
                LogHelper.Warning($"Profile name is empty");
                ShowErrorText("Name can NOT empty !");
                return;
            }
          
            // Names are matched with ordinal, case-sensitive equality, so "work" and "Work" count
            // as different profiles.
            var existingProfile = DriverInstance.getInstance().ProfileCollection.Find(x => x.profileName == profileName);

            if (existingProfile == null)
            {
                LogHelper.Info($"Save Profile: {profileName}");
                DriverInstance.getInstance().AddNewProfile(profileName);
                RefreshProfileList?.Invoke(this, EventArgs.Empty);
                RefreshProfileButton();
            }
            else
            {
                LogHelper.Warning($"Profile already exist: {profileName}");
                ShowErrorText("Name already exist !");
            }

        }


        private void ShowErrorText(string errorMsg)
        {
            Dispatcher.BeginInvoke(() =>
            {
                Label_Error.Content = errorMsg;
            });
        }

        private void RefreshProfileButton()
        {
            ((MainWindow)System.Windows.Application.Current.MainWindow).RefreshProfileButton();
        }
    }
}
