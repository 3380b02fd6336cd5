/*
 * Sizes the window to the number of shown endpoint consoles and handles the main window's buttons,
 * dragging and profile popup. Most buttons open their content control through the modal
 * OpenSubWindow.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TordaVan.ControlWindow.Content;
using TordaVan.ControlWindow.Content.AutoSwitch;
using TordaVan.Helpers;
using TordaVan.UserControls.GlobalProfile;

namespace TordaVan
{
    public partial class MainWindow
    {
        #region UI Event--------------

        /// <summary>
        /// Similar to switch...case...
        /// </summary>
        public void AutoSize(bool enable = true)
        {
            // Passing false forces full width, and the window also stays full width while a
            // MainGuideControl is in Panel_GuideControl. Otherwise the shown consoles set the
            // width: 0 to 2 give DualSize, 3 gives TripleSize, and 4 or more give FullSize.
            if (enable == false)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.Width = FullSize;
                    Rect_Background.Width = FullSize;
                });

                return;
            }

            foreach (var child in Panel_GuideControl.Children)
            {
                if (child is UserControls.MainGuideControl)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.Width = FullSize;
                        Rect_Background.Width = FullSize;
                    });

                    return;
                }
            }

            // Counts isShow flags in epConsoleList rather than children of the canvas.
            int countShown = 0;
            foreach (var epConsole in epConsoleList)
            {
                if (epConsole.isShow)
                {
                    countShown++;
                }
            }

            // When already on the UI thread, as when RefreshCanvas calls this, Dispatcher.Invoke
            // runs the delegate inline.
            this.Dispatcher.Invoke(() =>
            {
                if (countShown <= 2)
                {
                    this.Width = DualSize;
                    Rect_Background.Width = DualSize;
                }
                else if (countShown == 3)
                {
                    this.Width = TripleSize;
                    Rect_Background.Width = TripleSize;
                }
                else
                {
                    this.Width = FullSize;
                    Rect_Background.Width = FullSize;
                }
            });
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the window; the tray can bring it back, and a real close comes through
            // the tray's close request.
            Hide();
        }

        private void Btn_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Grid_Main_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove is called only while the left button is down, which WPF requires.
                DragMove();
            }
        }

        private void Btn_AddDevice_Click(object sender, RoutedEventArgs e)
        {
            EndpointList endpointList = new EndpointList();
            OpenSubWindow(endpointList);
        }

        private void Btn_Info_Click(object sender, RoutedEventArgs e)
        {
            Information info = new Information();
            OpenSubWindow(info);
        }

        public void Button_GlobalProfile_Click(object sender, RoutedEventArgs e)
        {
            ProfilePopup.IsOpen = true;
        }

        private void Button_ProfileAutoSwitch_Click(object sender, RoutedEventArgs e)
        {
            ProfileAutoSwitch profileAutoSwitch = new ProfileAutoSwitch();
            OpenSubWindow(profileAutoSwitch);
        }

        private void ProfilePopup_Opened(object sender, EventArgs e)
        {
            LogHelper.Trace(); 

            // The popup content is refreshed each time it opens, so it shows profile changes made
            // while it was closed.
            if (ProfilePopup.Child is ProfilePopupControl profilePopupControl)
            { 
                profilePopupControl.Refresh();  
            }
        }

        private void ProfilePopup_Closed(object sender, EventArgs e)
        {
            LogHelper.Trace();
        }
        #endregion

        // For test
        void Btn_Test_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
