/*
 * Shows one auto-switch entry from an AutoSwitchTemplate and offers editing and deletion of it.
 * The widget and profile names are copied from the template once, at construction, and bound
 * through a DataContext set to the control itself; the icon is loaded when the control appears.
 * Both the settings dialog and deletion finish by raising RefreshPanel after the driver's data may
 * have changed.
 */
using System;

using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


using TordaVan.Driver;
using TordaVan.Driver.Profiles;
namespace TordaVan.UserControls
{
    /// <summary>
    /// AutoSwitchItemControl.xaml 的互動邏輯
    /// </summary>
    public partial class AutoSwitchItemControl : UserControl
    {
        public event EventHandler RefreshPanel;

        private AutoSwitchTemplate template;
        public string widgetName { get; set; }
        public string bindingProfileName { get; set; }
        public AutoSwitchItemControl(AutoSwitchTemplate template)
        {
            InitializeComponent();
            this.DataContext = this;

            this.template = template;
            this.widgetName = template.widgetName;
            this.bindingProfileName = template.bindingProfileName;

        }

        private void AutoSwitchItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            string appIconPath = DriverInstance.getInstance().LoadAutoSwitchIcon(template.icon);
            // A missing icon file leaves Image_AppIcon with whatever source it already had. OnLoad
            // reads the whole file during EndInit, IgnoreImageCache skips any cached image for the
            // same URI so that a replaced file is read again, and Freeze makes the bitmap
            // read-only.
            if (File.Exists(appIconPath))
            {
                BitmapImage mApp = new BitmapImage();
                mApp.BeginInit();
                mApp.CacheOption = BitmapCacheOption.OnLoad;
                mApp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                mApp.UriSource = new Uri(appIconPath, UriKind.Absolute);
                mApp.EndInit();
                mApp.Freeze();

                Image_AppIcon.Source = mApp;
            }
        }


        private void Button_AutoSwitchSetting_Click(object sender, RoutedEventArgs e)
        {
            Window owner = Window.GetWindow(this);

            Window window = new ControlWindow.SubWindow(new ControlWindow.Content.AutoSwitch.AutoSwitchSettingControl(template, false), false);
            // Centres the dialog over the main window. For example, with a 1000-wide main window
            // and a 400-wide dialog the offset is 300, which is added to the main window's Left;
            // the vertical position is worked out the same way.
            double controlWidth = (System.Windows.Application.Current.MainWindow.Width - window.Width) / 2;
            double controlHeight = (System.Windows.Application.Current.MainWindow.Height - window.Height) / 2;
            window.Left = System.Windows.Application.Current.MainWindow.Left + controlWidth;
            window.Top = System.Windows.Application.Current.MainWindow.Top + controlHeight;
            window.Owner = owner;
            window.ShowDialog();
            window = null;

            // ShowDialog blocks until the dialog closes, so the owner is reactivated and the panel
            // is refreshed only after any edits have been made.
            owner.Activate();
            owner.Focus();

            RefreshPanel?.Invoke(this, EventArgs.Empty);
        }

        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            DriverInstance.getInstance().DeleteAutoSwitchConfig(template);
            RefreshPanel?.Invoke(this, EventArgs.Empty);
        }

    }
}
