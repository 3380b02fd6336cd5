/*
 * Runs a three-step click-through guide over the main window. Each left click on the rectangle
 * advances stepPhase, hides every message image, and then shows the background and message for the
 * new step. Past the last step it raises RequestRemoval. The checkbox stores whether the guide is
 * disabled.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TordaVan.Driver;
namespace TordaVan.UserControls
{
    /// <summary>
    /// MainGuideControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainGuideControl : UserControl
    {
        private int stepPhase;
        private const int stepPhaseMin = 1;
        private const int stepPhaseMax = 3;
        public event EventHandler RequestRemoval;

        public MainGuideControl()
        {
            InitializeComponent();
            stepPhase = stepPhaseMin;
        }
        private MainWindow MW => (MainWindow)System.Windows.Application.Current.MainWindow;
        private void MainGuideControl_Loaded(object sender, RoutedEventArgs e)
        {
            MW.AutoSize(false);
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // stepPhase starts at 1, so the first click gives 2 and the second gives 3. The third
            // click gives 4, which matches no case and is above stepPhaseMax, so RequestRemoval is
            // raised. Every later click raises it again while the control remains.
            stepPhase++;
            HideAllMsg();
            switch (stepPhase)
            {
                case 2:
                    Img_Main_Guide_Bg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Properties.Resources.Img_Main_Guide02,UriKind.Absolute));
                    Img_Main_Guide_Msg04.Visibility = Visibility.Visible;
                    break;
                case 3:
                    Img_Main_Guide_Bg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Properties.Resources.Img_Main_Guide03, UriKind.Absolute));
                    Img_Main_Guide_Msg05.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
            if(stepPhase > stepPhaseMax)
            {
                RequestRemoval?.Invoke(this, EventArgs.Empty);
            }
        }

        private void HideAllMsg()
        {
            // Hidden, unlike Collapsed, keeps each image's layout space, so the guide's layout
            // does not shift between steps.
            Img_Main_Guide_Msg01.Visibility = Visibility.Hidden;
            Img_Main_Guide_Msg02.Visibility = Visibility.Hidden;
            Img_Main_Guide_Msg03.Visibility = Visibility.Hidden;
            Img_Main_Guide_Msg04.Visibility = Visibility.Hidden;
            Img_Main_Guide_Msg05.Visibility = Visibility.Hidden;
        }

        private void CheckBox_DisableGuide_Click(object sender, RoutedEventArgs e)
        {
            bool needEnable = (bool)CheckBox_DisableGuide.IsChecked;
            DriverInstance.getInstance().SaveIsDisableMainGuide(needEnable);
        }
    }
}
