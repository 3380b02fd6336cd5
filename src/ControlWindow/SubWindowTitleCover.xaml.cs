/*
 * A small window owned by a parent window that shows the effect-control title. Dragging it moves
 * the parent along, keeping the parent 2 units up and left of it. Its close button and the Escape
 * key close both windows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordaVan.ControlWindow
{
    /// <summary>
    /// SubWindowTitleCover.xaml 的互動邏輯
    /// </summary>
    public partial class SubWindowTitleCover : Window
    {
        private Window parentWindow;
        
        public SubWindowTitleCover(Window parentWindow)
        {
            InitializeComponent();
            this.parentWindow = parentWindow;
            this.Owner = parentWindow;

            // The title text comes from the resource key Label_WindowTitle_EffectControl.
            Label_Title.Content = FindResource("Label_WindowTitle_EffectControl");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing only after Loaded means moves made earlier, such as the initial
            // placement set before Show, do not move the parent.
            this.LocationChanged += Window_LocationChanged;
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // Closes the parent first and returns focus to the main window before this cover
            // closes itself.
            parentWindow.Close();
            Application.Current.MainWindow.Focus();
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
                parentWindow.Close();
            }
        }

        private void Grid_Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (this.parentWindow != null)
            {
                // Subtracting 2 reverses the +2 offset EffectControl used when placing this cover,
                // so the two windows keep their relative position while dragged.
                parentWindow.Left = this.Left - 2;                
                parentWindow.Top = this.Top - 2;
            }
        }
    }
}
