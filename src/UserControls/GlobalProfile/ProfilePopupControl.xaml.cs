/*
 * Rebuilds the profile popup's panel from the driver's profile collection: one ProfileItemControl
 * per profile in collection order, followed by a single ProfileAddControl.
 */
using System.Windows.Controls;
using TordaVan.Driver;
using TordaVan.Driver.Profiles;
using TordaVan.Helpers;

namespace TordaVan.UserControls.GlobalProfile
{
    public partial class ProfilePopupControl
    {
        public ProfilePopupControl()
        {
            InitializeComponent();
        }

        private void ProfilePopupControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
        public void Refresh()
        {
            LogHelper.Trace();

            // Clearing first keeps items from piling up across calls.
            Panel_Profiles.Children.Clear();

            foreach (var profile in DriverInstance.getInstance().ProfileCollection)
            {
                var itemControl = new ProfileItemControl(profile.profileName);
                // A child's add or delete raises this event, which calls Refresh again and
                // replaces every child with fresh controls wired the same way.
                itemControl.RefreshProfileList += RefreshProfileList;
                Panel_Profiles.Children.Add(itemControl);
            }

            var addControl = new ProfileAddControl();
            addControl.RefreshProfileList += RefreshProfileList;
            Panel_Profiles.Children.Add(addControl);
        }
        private void RefreshProfileList(object sender, EventArgs e)
        {
            Refresh();
        }
    }
}
