/*
 * Shows one UserControl in a window owned by the application's main window, titled from a string
 * resource keyed by the control's Name. When isRegisterCallback is true, loading passes UpdateUI
 * to the main window's two refresh registrations and closing removes both, so the hosted control
 * follows main-window refreshes. Both UpdateUI overloads post to the dispatcher and scan
 * Grid_Content's direct children. The close button and Escape both go through CloseWindow.
 */
using System;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TordaVan.ControlWindow.Content;
using Window = System.Windows.Window;

namespace TordaVan.ControlWindow
{
    /// <summary>
    /// SubWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SubWindow : Window
    {
        private bool isRegisterCallback = false;
        private string _controlName = string.Empty;
        /// <summary>
        /// Window size follows the hosted control plus 40 pixels of height, so a 400x300 control
        /// gives a 400x340 window; the control becomes a child of Grid_Content.
        /// </summary>
        public SubWindow(UserControl userControl, bool isRegisterCallback = true)
        {
            InitializeComponent();
            Owner = System.Windows.Application.Current.MainWindow;  // Set Event 'Show in Taskbar' to false in UserControl.xaml.
            this.DataContext = this;
            // RefreshLang only queues its work with BeginInvoke, so the title is read after this
            // constructor has set _controlName below, not from its empty initial value.
            RefreshLang();

            _controlName = userControl.Name;
            this.Width = userControl.Width;
            this.Height = userControl.Height + 40;
            Grid_Content.Children.Add(userControl);
            this.isRegisterCallback = isRegisterCallback;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.isRegisterCallback)
            {
                // Owner was set to the application's main window in the constructor; it must be a
                // MainWindow here or this cast throws.
                MainWindow MW = (MainWindow)Owner;
                // Registration is queued on the dispatcher, so it runs after this Loaded handler
                // returns.
                this.Dispatcher.InvokeAsync(() => MW.RegisterEventRefresh(UpdateUI));
                this.Dispatcher.InvokeAsync(() => MW.RegisterEventRefreshEffect(UpdateUI));
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.isRegisterCallback)
            {
                MainWindow MW = (MainWindow)Owner;
                this.Dispatcher.InvokeAsync(() => MW.UnregisterEventRefresh());
                this.Dispatcher.InvokeAsync(() => MW.UnregisterEventRefreshEffect());
            }
        }


        /// <summary>
        /// Safe to call from any thread because the work is posted; each direct visual child
        /// implementing IUsrCtrlProperty refreshes itself.
        /// </summary>
        public void UpdateUI()
        {
            Console.WriteLine("SubWindow UpdateUI()");
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(Grid_Content); ++i)
                {
                    if(VisualTreeHelper.GetChild(Grid_Content, i) is WindowConstantDefinition.IUsrCtrlProperty)
                    {
                        ((WindowConstantDefinition.IUsrCtrlProperty)VisualTreeHelper.GetChild(Grid_Content, i)).UpdateUI();
                    }
                }
            }));
        }

        /// <summary>
        /// Only EffectControl children receive the changed property name.
        /// </summary>
        public void UpdateUI(string prop)//EffectControl property
        {
            Console.WriteLine("SubWindow UpdateUI(string prop)");
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                int childCount = VisualTreeHelper.GetChildrenCount(Grid_Content);
                for (int i = 0; i < childCount; ++i)
                {
                    if (VisualTreeHelper.GetChild(Grid_Content, i) is EffectControl usrCtrl)
                        usrCtrl.UpdateUI(prop);
                }
            }));
        }

        public void RefreshLang()
        {
            // Basic Label initalized.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Looks up Label_WindowTitle_ plus the control name; a missing resource or a
                // non-string value falls back to the bare name.
                WindowTitle.Content = this.TryFindResource($"Label_WindowTitle_{_controlName}") as string ?? _controlName;
            }));
        }

        private void Grid_Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CloseWindow();
            }
        }

        private void CloseWindow()
        {
            // Close raises Window_Closing, which queues the unregistration, before focus returns
            // to the owner.
            this.Close();
            this.Owner.Focus();
        }

        /// <summary>
        /// Compares exact runtime types, so subclasses of EffectControl, JackSetting or LEDControl
        /// do not count, and an empty grid returns false.
        /// </summary>
        public bool IsNeedToClosed()
        {
            foreach (var control in this.Grid_Content.Children)
            {
                if (control.GetType() == typeof(EffectControl) ||
                    control.GetType() == typeof(JackSetting) ||
                    control.GetType() == typeof(LEDControl)
                    )
                {
                    return true;
                }
            }

            return false;
        }
    }
}
