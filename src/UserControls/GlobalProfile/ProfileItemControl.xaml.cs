/*
 * Represents one profile in the profile list as a radio button plus a delete button. Pressing the
 * radio switches the driver to this profile; delete opens a popup whose DeletePopupControl answers
 * through its Confirmed event. A confirmed delete removes the profile from the driver and raises
 * RefreshProfileList so the owner rebuilds the list, and every outcome of the popup except a
 * failed delete asks the main window to refresh its profile button.
 */
using TordaVan.Helpers;

namespace TordaVan.UserControls.GlobalProfile
{
    public partial class ProfileItemControl
    {
        public string profileName { get; set; }
        public bool isDefaultProfile { get; set; }
        public bool isCurrentProfile { get; set; }

        public event EventHandler RefreshProfileList;

        public ProfileItemControl(string _profileName)
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this control's own properties.
            DataContext = this;

            profileName = _profileName;

            // The profile named exactly "Default" gets no delete button.
            if (profileName.Equals("Default"))
            {
                isDefaultProfile = true;
            }

            if (profileName.Equals(Driver.DriverInstance.getInstance().CurrentProfileName))
            {
                isCurrentProfile = true;
            }
        }

        private void ProfileItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (isDefaultProfile)
                {
                    Button_Delete.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    Button_Delete.Visibility = System.Windows.Visibility.Visible;
                }

                if (isCurrentProfile)
                {
                    RadioButton_Profile.IsChecked = true;
                }
            });
        }

        private void RadioButton_Profile_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the profile that is already current does nothing.
            if (!profileName.Equals(Driver.DriverInstance.getInstance().CurrentProfileName))
            {
                Driver.DriverInstance.getInstance().ProfileChanged(profileName);

                RefreshProfileButton();
            }
        }

        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            DeletePopup.IsOpen = true;
        }

        private void DeletePopup_Opened(object sender, EventArgs e)
        {
            LogHelper.Trace();

            if (DeletePopup.Child is DeletePopupControl control)
            {
                // Removing before adding keeps a single subscription even though Opened fires each
                // time the popup is shown.
                control.Confirmed -= DeletePopupControl_Confirmed;
                control.Confirmed += DeletePopupControl_Confirmed;
            }
        }

        private void DeletePopup_Closed(object sender, EventArgs e)
        {
            LogHelper.Trace();
        }

        private void DeletePopupControl_Confirmed(object sender, bool isOk)
        {
            if (isOk)
            {
                if (!Driver.DriverInstance.getInstance().DeleteProfile(profileName))
                {
                    // If deletion fails, the popup stays open and nothing else is refreshed.
                    return;
                }

                Driver.DriverInstance.getInstance().BindProfileToDefault(profileName);
                // The owning popup's handler rebuilds its panel, discarding this item while this
                // method is still running.
                RefreshProfileList?.Invoke(this, EventArgs.Empty);
            }

            RefreshProfileButton();
            DeletePopup.IsOpen = false;
        }

        private void RefreshProfileButton()
        {
            ((MainWindow)System.Windows.Application.Current.MainWindow).RefreshProfileButton();
        }
    }
}
