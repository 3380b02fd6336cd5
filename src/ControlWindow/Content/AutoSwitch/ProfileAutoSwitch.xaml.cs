using System;
using System.Windows;
using System.Windows.Controls;
using TordaVan.Driver;
using TordaVan.Driver.Profiles;
using TordaVan.Helpers;
using TordaVan.UserControls;

namespace TordaVan.ControlWindow.Content.AutoSwitch
{
    public class ProfileAutoSwitch : UserControl, System.Windows.Markup.IComponentConnector
    {
        #region Property

        #endregion
        #region ValueVariable
        #endregion
        #region CachedVariable
        #endregion

        #region UI_Variable
        #endregion
        public ProfileAutoSwitch()
        {
            InitializeComponent();
            this.Name = "ProfileAutoSwitch";
        }

        private void ProfileAutoSwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            LogHelper.Trace("", "ProfileAutoSwitchControl_Loaded");
            RefreshPanel();
        }

        private void Button_AddAutoSwitch_Click(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);
            SubWindow subWindow = new SubWindow(new AutoSwitchSettingControl(new AutoSwitchTemplate(), true), false);
            // 置中 
            var leftOffset = (System.Windows.Application.Current.MainWindow.Width - subWindow.Width) / 2;
            var topOffset = (System.Windows.Application.Current.MainWindow.Height - subWindow.Height) / 2;
            subWindow.Left = System.Windows.Application.Current.MainWindow.Left + leftOffset;
            subWindow.Top = System.Windows.Application.Current.MainWindow.Top + topOffset;

            subWindow.Owner = parentWindow;
            subWindow.ShowDialog();
            subWindow = null;
            parentWindow.Activate();   // 讓主視窗重新作用
            parentWindow.Focus();      // 讓控件取得焦點
            RefreshPanel();
        }

        private void RefreshPanel()
        {
            Panel_Apps.Children.Clear();
            foreach (AutoSwitchTemplate item in DriverInstance.getInstance().AutoSwitchCollection)
            {
                AutoSwitchItemControl itemControl = new AutoSwitchItemControl(item);
                itemControl.RefreshPanel += RefreshEvent;
                Panel_Apps.Children.Add(itemControl);
            }

        }

        private void RefreshEvent(object sender, EventArgs e)
        {
            RefreshPanel();
        }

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
            System.Uri resourceLocater = new System.Uri("/Garritia Audio Center;component/controlwindow/content/autoswitch/profileautoswitch.xaml", System.UriKind.Relative);

#line 1 "..\..\ControlWindow\Content\AutoSwitch\ProfileAutoSwitch.xaml"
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
                    ((TordaVan.ControlWindow.Content.AutoSwitch.ProfileAutoSwitch)(target)).Loaded += new System.Windows.RoutedEventHandler(this.ProfileAutoSwitchControl_Loaded);
                    return;
                case 2:
                    this.Panel_Apps = ((System.Windows.Controls.WrapPanel)(target));
                    return;
                case 3:
                    this.Button_AddAutoSwitch = ((System.Windows.Controls.Button)(target));

#line 60 "..\..\ControlWindow\Content\AutoSwitch\ProfileAutoSwitch.xaml"
                    this.Button_AddAutoSwitch.Click += new System.Windows.RoutedEventHandler(this.Button_AddAutoSwitch_Click);

#line default
#line hidden
                    return;
            }
            this._contentLoaded = true;
        }
        #endregion

        #region UI_element

        internal System.Windows.Controls.WrapPanel Panel_Apps;

        internal System.Windows.Controls.Button Button_AddAutoSwitch;

        private bool _contentLoaded;
        #endregion
    }

}
