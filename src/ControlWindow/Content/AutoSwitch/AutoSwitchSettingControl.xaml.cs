using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using TordaVan.Driver;
using TordaVan.Driver.Profiles;
using TordaVan.Helpers;
using DrawingBitmap = System.Drawing.Bitmap;
using System.Windows.Media;

namespace TordaVan.ControlWindow.Content.AutoSwitch 
{
    public class AutoSwitchSettingControl : UserControl, System.Windows.Markup.IComponentConnector
    {
        #region Property
        public string widgetName { get; set; }
        public string appPath { get; set; }

        #endregion
        #region ValueVariable
        private AutoSwitchTemplate template = null;
        private bool isNewConfig = false;

        #endregion
        #region CachedVariable
        #endregion

        #region UI_Variable
        #endregion
        public AutoSwitchSettingControl(AutoSwitchTemplate template,bool isNewConfig = false)
        {
            InitializeComponent();
            DataContext = this;
            this.template = template;
            this.widgetName = template.widgetName;
            this.appPath = template.appPath;
            this.isNewConfig = isNewConfig;
            this.oldWidgetName = widgetName;
            this.oldAppPath = appPath;
        }

        private void AutoSwitchSettingControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitBindingProfile();
            string path = DriverInstance.getInstance().LoadAutoSwitchIcon(template.icon);

            if (File.Exists(path))
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bi.UriSource = new Uri(path, UriKind.Absolute);
                bi.EndInit();
                bi.Freeze();

                Image_Icon.Source = bi;
            }
        }

        private void Button_Browser_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "選擇執行檔",
                Filter = "Executable (*.exe)|*.exe|All files (*.*)|*.*",
                Multiselect = false,
                CheckFileExists = true,
                CheckPathExists = true,
                DereferenceLinks = true
            };

            if (dialog.ShowDialog() == true)
            {
                string fileName = dialog.FileName;
                fileName = Path.GetFullPath(fileName);

                TextBox_WidgetName.Text = Path.GetFileNameWithoutExtension(fileName);
                TextBox_AppPath.Text = fileName;
                Image_Icon.Source = IconHelper.GetExeIcon(fileName, true);
            }
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            widgetName = TextBox_WidgetName.Text;
            appPath = TextBox_AppPath.Text;

            if (!ValidateInputs())
            {
                return;
            }
            template.widgetName = widgetName;
            template.appPath = appPath;
            if (ComboBox_Profile.SelectedItem != null)
            {
                ProfileConfig item = ComboBox_Profile.SelectedItem as ProfileConfig;
                template.bindingProfileName = item.profileName;
            }
            else
            {
                template.bindingProfileName = "Default";
            }

            // The path's hash keeps programs of the same file name in different folders apart.
            template.icon = Path.GetFileNameWithoutExtension(appPath) + "_" + appPath.Trim().ToUpperInvariant().GetHashCode().ToString("X8") + ".png";
            DriverInstance.getInstance().SaveAutoSwitchIconAsPng(Image_Icon.Source, template.icon);
            if (isNewConfig)
            {
                DriverInstance.getInstance().AddNewAutoSwitchConfig(template);
            }
            DriverInstance.getInstance().SaveAutoSwitchConfig();
            Window.GetWindow(this).Close();
        }

        private void Button_Icon_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "選擇檔案",
                Filter = "所有檔案 (*.*)|*.*",
                Multiselect = false,
                CheckFileExists = true,
                CheckPathExists = true,
                DereferenceLinks = true
            };

            bool? ok = dialog.ShowDialog();
            if (ok != true) return;

            string file = dialog.FileName;
            string ext = Path.GetExtension(file).ToLower();

            string[] imgExts = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff", ".ico" };

            System.Windows.Media.ImageSource chosen = null;

            if (Array.Exists(imgExts, x => x == ext))
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bi.UriSource = new Uri(file, UriKind.Absolute);
                bi.EndInit();
                bi.Freeze();
                chosen = bi;
            }
            else
            {
                using (Icon icon = Icon.ExtractAssociatedIcon(file))
                {
                    chosen = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }

            if (chosen != null)
            {
                Image_Icon.Source = chosen;
            }
        }

        private void InitBindingProfile()
        {
            ComboBox_Profile.ItemsSource = DriverInstance.getInstance().ProfileCollection;
            ComboBox_Profile.DisplayMemberPath = "profileName";
            ComboBox_Profile.SelectedValuePath = "profileName";
            // 假設此模板已綁定到某個 profile
            if (DriverInstance.getInstance().ProfileCollection.Find(x => x.profileName == this.template.bindingProfileName) != null)
            {
                ComboBox_Profile.SelectedValue = this.template.bindingProfileName;
            }
            else
            {
                ComboBox_Profile.SelectedValue = "Default";
                template.bindingProfileName = "Default";
            }
        }

        #region ValidateInput

        private string oldWidgetName = "";
        private string oldAppPath = "";
        private bool ValidateInputs()
        {
            Border_ErrorWidgetName.Visibility = System.Windows.Visibility.Hidden;
            Border_ErrorAppLocation.Visibility = System.Windows.Visibility.Hidden;

            // 正規化（避免大小寫或前後空白造成比對錯誤）
            string newWidget = (widgetName ?? string.Empty).Trim();
            string oldWidget = (oldWidgetName ?? string.Empty).Trim();
            string newPath = (appPath ?? string.Empty).Trim();
            string oldPath = (oldAppPath ?? string.Empty).Trim();

            // 必填檢查
            if (string.IsNullOrWhiteSpace(newWidget))
            {
                Border_ErrorWidgetName.Visibility = System.Windows.Visibility.Visible;
                return false;
            }
            if (string.IsNullOrWhiteSpace(newPath))
            {
                Border_ErrorAppLocation.Visibility = System.Windows.Visibility.Visible;
                return false;
            }

            // 只有在「相較原值有更動」時，才檢查重複
            bool widgetChanged = !string.Equals(oldWidget, newWidget, StringComparison.OrdinalIgnoreCase);
            bool pathChanged = !string.Equals(oldPath, newPath, StringComparison.OrdinalIgnoreCase);

            if (widgetChanged && !IsWidgetNameUnique())
            {
                Border_ErrorWidgetName.Visibility = System.Windows.Visibility.Visible;
                return false;
            }

            if (pathChanged && !IsAppUnique())
            {
                Border_ErrorAppLocation.Visibility = System.Windows.Visibility.Visible;
                return false;
            }

            return true;
        }

        private bool IsWidgetNameUnique()
        {
            // 假設同名 profile 已存在就不唯一
            if (DriverInstance.getInstance().AutoSwitchCollection.Find(x => string.Equals(x.widgetName?.Trim(), widgetName.Trim(), StringComparison.OrdinalIgnoreCase)) != null)
            {
                return false;
            }

            return true;
        }

        private bool IsAppUnique()
        {
            if (DriverInstance.getInstance().AutoSwitchCollection.Find(x => string.Equals(x.appPath?.Trim(), appPath.Trim(), StringComparison.OrdinalIgnoreCase)) != null)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region InitializeComponent
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Garritia Audio Center;component/controlwindow/content/autoswitch/autoswitchsettingcontrol.xaml", System.UriKind.Relative);

#line 1 "..\..\ControlWindow\Content\AutoSwitch\AutoSwitchSettingControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((TordaVan.ControlWindow.Content.AutoSwitch.AutoSwitchSettingControl)(target)).Loaded += new System.Windows.RoutedEventHandler(this.AutoSwitchSettingControl_Loaded);
                    return;
                case 2:
                    this.TextBox_WidgetName = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 3:
                    this.Border_ErrorWidgetName = ((System.Windows.Controls.Border)(target));
                    return;
                case 4:
                    this.Image_Icon = ((System.Windows.Controls.Image)(target));
                    return;
                case 5:
                    this.Button_Icon = ((System.Windows.Controls.Button)(target));

#line 90 "..\..\ControlWindow\Content\AutoSwitch\AutoSwitchSettingControl.xaml"
                    this.Button_Icon.Click += new System.Windows.RoutedEventHandler(this.Button_Icon_Click);

#line default
#line hidden
                    return;
                case 6:
                    this.TextBox_AppPath = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 7:
                    this.Border_ErrorAppLocation = ((System.Windows.Controls.Border)(target));
                    return;
                case 8:
                    this.Button_Browser = ((System.Windows.Controls.Button)(target));

#line 113 "..\..\ControlWindow\Content\AutoSwitch\AutoSwitchSettingControl.xaml"
                    this.Button_Browser.Click += new System.Windows.RoutedEventHandler(this.Button_Browser_Click);

#line default
#line hidden
                    return;
                case 9:
                    this.ComboBox_Profile = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 10:
                    this.Button_Save = ((System.Windows.Controls.Button)(target));

#line 193 "..\..\ControlWindow\Content\AutoSwitch\AutoSwitchSettingControl.xaml"
                    this.Button_Save.Click += new System.Windows.RoutedEventHandler(this.Button_Save_Click);

#line default
#line hidden
                    return;
            }
            this._contentLoaded = true;
        }
        #endregion

        #region UI_element

        internal System.Windows.Controls.TextBox TextBox_WidgetName;

        internal System.Windows.Controls.Border Border_ErrorWidgetName;

        internal System.Windows.Controls.Image Image_Icon;

        internal System.Windows.Controls.Button Button_Icon;

        internal System.Windows.Controls.TextBox TextBox_AppPath;

        internal System.Windows.Controls.Border Border_ErrorAppLocation;

        internal System.Windows.Controls.Button Button_Browser;

        internal System.Windows.Controls.ComboBox ComboBox_Profile;

        internal System.Windows.Controls.Button Button_Save;

        private bool _contentLoaded;
        #endregion
    }
}
