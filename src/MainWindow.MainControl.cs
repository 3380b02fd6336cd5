/*
 * Manages the modal sub window and the two refresh callbacks its content registers, and refreshes
 * the profile button. Event handlers queue those callbacks on the UI thread, and when nothing is
 * registered the queued calls do nothing.
 */
using Cmedia;
using System;
using System.Windows;
using System.Windows.Controls;
using TordaVan.Driver;
using TordaVan.Driver.Profiles;
using TordaVan.Driver.DeviceInfo;
using TordaVan.ControlWindow;
using TordaVan.Helpers;

namespace TordaVan
{
    public partial class MainWindow
    {
        #region Open / Close SubWindow
        /// <summary>
        /// Centres the dialog over the application's main window, then blocks in ShowDialog until
        /// it closes. subWindow is non-null only during that time, which is what
        /// CloseSubWindowOnDeviceChange and RefreshLang test.
        /// </summary>
        public void OpenSubWindow(UserControl userControl)
        {
            subWindow = new SubWindow(userControl, isRegisterCallback: true);

            double dw = (Application.Current.MainWindow.Width - subWindow.Width) / 2;   // subWindow is Dialog here. Use MainWindow's Width instead.
            double dh = (Application.Current.MainWindow.Height - subWindow.Height) / 2;
            subWindow.Left = Application.Current.MainWindow.Left + dw;
            subWindow.Top = Application.Current.MainWindow.Top + dh;

            subWindow.Owner = this;
            subWindow.ShowDialog();

            subWindow = null;

            Activate();
            Focus();
        }
        #endregion


        #region Register events

        public void RegisterEventRefresh(FuncPtrRefresh fnPtr)
        {
            // Wraps the passed delegate's Invoke in a new delegate; only one target is kept, so
            // registering again replaces the previous one.
            FnPtrRefresh = new FuncPtrRefresh(fnPtr.Invoke);
        }

        public void UnregisterEventRefresh()
        {
            FnPtrRefresh = null;
        }


        public void RegisterEventRefreshEffect(FuncPtrRefreshEffect fnPtr)
        {
            FnPtrRefreshEffect = new FuncPtrRefreshEffect(fnPtr.Invoke);
        }

        public void UnregisterEventRefreshEffect()
        {
            FnPtrRefreshEffect = null;
        }

        #endregion

        private void RefreshSubWindow()
        {
            // InvokeAsync queues the call and returns at once; the field is read when the call
            // runs, so a callback unregistered in the meantime is skipped.
            this.Dispatcher.InvokeAsync(() => FnPtrRefresh?.Invoke());
        }

        private void RefreshSubWindow(String prop)
        {
            this.Dispatcher.InvokeAsync(() => FnPtrRefreshEffect?.Invoke(prop));
        }

        /// <summary>
        /// Blocks on the UI thread; the sub window decides through IsNeedToClosed whether a device
        /// change should close it.
        /// </summary>
        private void CloseSubWindowOnDeviceChange()
        {
            this.Dispatcher.Invoke(() =>
            {
                if ( subWindow is not null)
                {
                    if (subWindow.IsNeedToClosed())
                    {
                        subWindow.Close();
                    }
                }
            });
        }

        #region Profile

        /// <summary>
        /// Refresh all button's string by configs.
        /// </summary>
        public void RefreshProfileButton()
        {
            LogHelper.Trace();
            Button_Profile.Refresh();
        }

        #endregion Profile
    }
}
