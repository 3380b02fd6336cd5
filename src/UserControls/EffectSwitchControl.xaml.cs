/*
 * Shows an on/off checkbox for one audio effect on one endpoint and keeps it in step with the
 * driver. The creator sets AudioEndpointUID, licenseCategoryObj and dataFlow. On Loaded, the
 * driver maps the category and flow to a property key name, which RefreshEffect reads and
 * EffectSwitch_Click writes through the SDK. RefeshLang builds the label and tooltip from
 * localized resources, and falls back to fixed text when a key is missing.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using TordaVan.Driver;
using TordaVan.Helpers;

using static Cmedia.XearSDK;

namespace TordaVan.UserControls
{
    /// <summary>
    /// EffectSwitchControl.xaml 的互動邏輯
    /// </summary>
    public partial class EffectSwitchControl : UserControl
    {
        private string propertyKeyName;
        private const string EffectPrefix = "Effect_ShortName_";
        public Guid AudioEndpointUID { get; set; }
        public CmLicenseCategory licenseCategoryObj { get; set; }
        public CmDataFlow dataFlow { get; set; }

        public string PropertyName()
        {
            return propertyKeyName;
        }

        public EffectSwitchControl()
        {
            InitializeComponent();
        }

        private void EffectSwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The key name has to be fetched first, because RefreshEffect and the click handler
            // both read and write through propertyKeyName.
            DriverInstance.getInstance().GetPropertyKeyName(dataFlow,licenseCategoryObj, ref propertyKeyName);
            RefeshLang();
            RefreshEffect();
        }
        public void RefeshLang()
        {
            // Substring(4) drops the first four characters of the enum name. For example,
            // CLC_Equalizer10Bands gives the resource key Effect_ShortName_Equalizer10Bands.
            String effectSPName = EffectPrefix + licenseCategoryObj.ToString().Substring(4);
            var effectName = this.TryFindResource(effectSPName)?.ToString() ?? "DefaultEffect";


            String toolTipName;
            if (licenseCategoryObj == CmLicenseCategory.CLC_Equalizer10Bands &&
                dataFlow == CmDataFlow.CDF_Capture)
            {
                toolTipName = this.TryFindResource("ToolTip_CLC_Equalizer10Bands_Mic")?.ToString() ?? "Mic_EQ";
            }
            else
            {
                String toolTipSPName = String.Format("ToolTip_{0}", licenseCategoryObj.ToString());
                toolTipName = this.TryFindResource(toolTipSPName)?.ToString() ?? "DefaultEffect";

            }

            // BeginInvoke queues the UI update on the dispatcher, so the label and tooltip change
            // after this method has returned.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Label_EffectName.Content = effectName;
                CheckBox_EffectSwitch.ToolTip = toolTipName;
            }));
        }
        public void RefreshEffect()
        {

            int ret;
            CmErr cmErr;
            // The checkbox is updated only when the read succeeds, and it is ticked only for a
            // value of exactly 1.
            if (Cmedia.XearSDK.GetProperty(AudioEndpointUID, propertyKeyName, out ret, out cmErr))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CheckBox_EffectSwitch.IsChecked = (ret == 1) ? true : false;
                }));
            }
        }

        private void EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            // By the time Click fires, the checkbox has already toggled, so IsChecked holds the
            // state the user asked for.
            int needEnable = (CheckBox_EffectSwitch.IsChecked == true) ? 1 : 0;

            CmErr cmErr;
            if (Cmedia.XearSDK.SetProperty(AudioEndpointUID, propertyKeyName, needEnable, out cmErr))
            {
                DriverInstance.getInstance().SetHIDStatus(AudioEndpointUID, propertyKeyName, (Byte)needEnable);
            }
            else
            {
                // The driver kept the old value, so the checkbox goes back to it.
                CheckBox_EffectSwitch.IsChecked = needEnable != 1;
            }
        }
    }
}
