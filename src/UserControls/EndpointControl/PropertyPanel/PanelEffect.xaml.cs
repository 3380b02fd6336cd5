/*
 * Shows the effect controls for one audio jack endpoint: a master checkbox bound to the endpoint's
 * SystemEffectsControl property, a stack of switch controls for supported effects, and a button
 * that opens EffectControl in a sub-window of the main window. On load, ArrangeEffectButton builds
 * the switch stack and records whether the panel is enabled. RefreshSystemEffectsControl then
 * reads that flag, so the two must run in that order. UpdateUI and RefreshLang pass
 * property-change and language notifications down to the child switches. With one or no license
 * category, the panel is covered by a disabling rectangle and the checkbox is unchecked and
 * disabled.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Cmedia;
using static Cmedia.XearSDK;
using TordaVan.Driver;
using TordaVan.Driver.DeviceInfo;
using TordaVan.Helpers;
using Point = System.Windows.Point;

namespace TordaVan.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PanelEffect.xaml
    /// </summary>
    public partial class PanelEffect : UserControl
    {
        private JackDeviceInfo _devInfo;
        /// <summary>
        /// Set by ArrangeEffectButton. It is true only when more than one license category is
        /// listed.
        /// </summary>
        private bool _isEffectPanelEnabled;

        /// <summary>
        /// An explicit cast, which throws InvalidCastException if the application's main window is
        /// of another type.
        /// </summary>
        private MainWindow MW
        {
            get { return (MainWindow)App.Current.MainWindow; }
        }

        public PanelEffect(JackDeviceInfo devInfo)
        {
            InitializeComponent();

            _devInfo = devInfo;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ArrangeEffectButton();
            RefreshSystemEffectsControl();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public void ShowGamingBorder(bool show)
        {
            if (show)
                Border_IsCMDevice.Visibility = Visibility.Visible;
            else
                Border_IsCMDevice.Visibility = Visibility.Hidden;
        }


        private void CheckBox_EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            CmErr err;
            // A null IsChecked counts as unchecked and writes 0. The checkbox is synced from the
            // device only by RefreshSystemEffectsControl.
            XearSDK.SetProperty(_devInfo.audEndptUID, "SystemEffectsControl", CheckBox_EffectSwitch.IsChecked.GetValueOrDefault() ? 1 : 0, out err);
        }

        /// <summary>
        /// Each click builds a new EffectControl for this endpoint and hands it to the main window.
        /// </summary>
        private void Button_EffectSetting_Click(object sender, RoutedEventArgs e)
        {
            var subControl = new TordaVan.ControlWindow.Content.EffectControl(_devInfo);
            MW.OpenSubWindow(subControl);
        }

        /// <summary>
        /// The list is cleared first, so repeated calls never duplicate switches. Capture endpoints
        /// get a combined recording switch when all four of CLC_NoiseGate, CLC_Compressor, CLC_LDR
        /// and CLC_AINoiseReduction are licensed. They also get an MV2 switch when the ordered list
        /// has CLC_AIMagicVoice. Every other ordered category then gets its own
        /// EffectSwitchControl. CLC_AIMagicVoice never gets a plain switch, so on render endpoints
        /// it has none at all.
        /// </summary>
        private void ArrangeEffectButton()
        {
            StackPanel_EffectButtonList.Children.Clear();

            if (_devInfo.licenseCategoryList.Count > 1)
            {
                Rect_EffectPanel_Disbale.Visibility = Visibility.Hidden;
                _isEffectPanelEnabled = true;

                List<CmLicenseCategory> orderedSupportEffectList = new List<CmLicenseCategory>();  
                // The driver fills this list, and switches are stacked in its order. The combined
                // switch instead checks licenseCategoryList directly.
                DriverInstance.getInstance().GetOrderedSupportedEffectList(_devInfo, ref orderedSupportEffectList);
                if (_devInfo.dataFlow == CmDataFlow.CDF_Capture)
                {
                    if(_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_NoiseGate)
                        && _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_Compressor)
                        && _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_LDR)
                        && _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_AINoiseReduction))
                    {
                        var recEffectSwitch = new RecEffectSwitchControl();
                        recEffectSwitch.AudioEndpointUID = _devInfo.audEndptUID;
                        recEffectSwitch.Margin = new Thickness(0, 0, 0, 5);
                        StackPanel_EffectButtonList.Children.Add(recEffectSwitch);
                    }

                    if (orderedSupportEffectList.Contains(CmLicenseCategory.CLC_AIMagicVoice))
                    {
                        var mv2Switch = new MV2SwitchControl();
                        mv2Switch.AudioEndpointUID = _devInfo.audEndptUID;
                        mv2Switch.Margin = new Thickness(0, 0, 0, 5);
                        StackPanel_EffectButtonList.Children.Add(mv2Switch);
                    }
                }

                // EffectSwitch
                foreach (var licenseCategory in orderedSupportEffectList)
                {
                    if (licenseCategory != CmLicenseCategory.CLC_AIMagicVoice)
                    {
                        EffectSwitchControl effectSwitch = new EffectSwitchControl();
                        effectSwitch.AudioEndpointUID = _devInfo.audEndptUID;
                        effectSwitch.licenseCategoryObj = licenseCategory;
                        effectSwitch.dataFlow = _devInfo.dataFlow;
                        // A 5-unit bottom margin spaces the stacked switches.
                        effectSwitch.Margin = new Thickness(0, 0, 0, 5);
                        StackPanel_EffectButtonList.Children.Add(effectSwitch);
                    }
                }
            }
            else
            {
                Rect_EffectPanel_Disbale.Visibility = Visibility.Visible;
                _isEffectPanelEnabled = false;
            }
            
        }

        /// <summary>
        /// When enabled, the checkbox is checked only if the property reads exactly 1. A failed
        /// read logs to the console and leaves the checkbox as it was. When disabled, the checkbox
        /// is forced unchecked and made unclickable.
        /// </summary>
        private void RefreshSystemEffectsControl()
        {
            if (_isEffectPanelEnabled)
            {
                int propVal;
                CmErr err;
                if (XearSDK.GetProperty(_devInfo.audEndptUID, "SystemEffectsControl", out propVal, out err))
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CheckBox_EffectSwitch.IsChecked = propVal == 1;
                    }));
                }
                else
                {
                    Console.WriteLine("Get SystemEffectsControl Failed.");
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CheckBox_EffectSwitch.IsChecked = _isEffectPanelEnabled;
                    CheckBox_EffectSwitch.IsEnabled = _isEffectPanelEnabled;
                }));
            }   
        }


        /// <summary>
        /// An EffectSwitchControl refreshes only when its PropertyName equals propName, while the
        /// recording and MV2 switches refresh on every notification. A SystemEffectsControl change
        /// also resyncs the master checkbox.
        /// </summary>
        public void UpdateUI(string propName)
        {
            if (StackPanel_EffectButtonList.Children.Count > 0)
            {
                foreach(var item in StackPanel_EffectButtonList.Children)
                {
                    if(item is EffectSwitchControl)
                    {
                        if((item as EffectSwitchControl).PropertyName().CompareTo(propName) == 0)
                            (item as EffectSwitchControl).RefreshEffect();
                    }
                    else if(item is RecEffectSwitchControl)
                    {
                        (item as RecEffectSwitchControl).RefreshEffect();
                    }
                    else if(item is MV2SwitchControl)
                    {
                        (item as MV2SwitchControl).RefreshEffect();
                    }
                }
            }
            if(propName == "SystemEffectsControl")
            {
                RefreshSystemEffectsControl();
            }
        }

        /// <summary>
        /// The whole pass is queued on the dispatcher, so the child switches are walked and
        /// relabelled on the UI thread whichever thread calls this.
        /// </summary>
        public void RefreshLang()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {

                if (StackPanel_EffectButtonList.Children.Count > 0)
                {
                    foreach (var item in StackPanel_EffectButtonList.Children)
                    {
                        if (item is EffectSwitchControl)
                        {
                            (item as EffectSwitchControl).RefeshLang();
                        }
                        else if(item is RecEffectSwitchControl)
                        {
                            (item as RecEffectSwitchControl).RefeshLang();
                        }
                        else if(item is MV2SwitchControl)
                        {
                            (item as MV2SwitchControl).RefeshLang();
                        }
                    }
                }

            }));
        }
    }
}
