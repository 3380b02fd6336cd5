/*
 * Shows an on/off checkbox for the MagicVoice2 effect of one endpoint. Loaded creates a
 * MagicVoice2Handler for AudioEndpointUID, so that property must be set before the control loads,
 * and RefreshEffect can only run after Loaded. Switching on restores the last target stored
 * through the driver's iniMagicVoice2 helper before enabling the effect, while switching off only
 * disables it.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using TordaVan.Driver;
using TordaVan.Helpers;
using TordaVan.EffectControls.MagicVoice2;
namespace TordaVan.UserControls
{
    /// <summary>
    /// MV2SwitchControl.xaml 的互動邏輯
    /// </summary>
    public partial class MV2SwitchControl : UserControl
    {
        public Guid AudioEndpointUID { get; set; }
        private MagicVoice2Handler magicVoice2Handler;
        private IniFileHelper iniMagicVoice2;
        public MV2SwitchControl()
        {
            InitializeComponent();
            iniMagicVoice2 = DriverInstance.getInstance().iniMagicVoice2;
        }
        private void MV2SwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            magicVoice2Handler = new MagicVoice2Handler(AudioEndpointUID);
            RefeshLang();
            RefreshEffect();
        }
        public void RefeshLang()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // FindResource throws when a key is missing, so both resource keys must exist.
                Label_EffectName.Content = this.FindResource("Effect_ShortName_MagicVoiceII").ToString();
                CheckBox_EffectSwitch.ToolTip = this.FindResource("ToolTip_CheckBox_MV2_Switch").ToString();
            }));
        }
        public void RefreshEffect()
        {
            // Reads from the handler created in Loaded; if this runs before Loaded,
            // magicVoice2Handler is still null.
            CheckBox_EffectSwitch.IsChecked = magicVoice2Handler.IsEnabled();
        }

        private void EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (CheckBox_EffectSwitch.IsChecked == true)
            {
                // The value read for ProfileName in Settings is passed as the third argument of
                // the LastTarget read.
                string lastMode = iniMagicVoice2.ReadString("LastTarget", "", iniMagicVoice2.ReadString("ProfileName", "Settings", null));
                // The target is set before the effect is enabled. Any value outside the six names,
                // such as an empty or unknown entry, enables the effect without calling SetTarget,
                // so the handler keeps its current target.
                switch (lastMode)
                {
                    case "ManAi":
                        magicVoice2Handler.SetTarget(MagicVoice2Target.ManAi);
                        magicVoice2Handler.SetEnable(true);
                        break;
                    case "WomanAi":
                        magicVoice2Handler.SetTarget(MagicVoice2Target.WomanAi);
                        magicVoice2Handler.SetEnable(true);
                        break;
                    case "Cartoon":
                        magicVoice2Handler.SetTarget(MagicVoice2Target.Cartoon);
                        magicVoice2Handler.SetEnable(true);
                        break;
                    case "Monster":
                        magicVoice2Handler.SetTarget(MagicVoice2Target.Monster);
                        magicVoice2Handler.SetEnable(true);
                        break;
                    case "Man":
                        magicVoice2Handler.SetTarget(MagicVoice2Target.Man);
                        magicVoice2Handler.SetEnable(true);
                        break;
                    case "Woman":
                        magicVoice2Handler.SetTarget(MagicVoice2Target.Woman);
                        magicVoice2Handler.SetEnable(true);
                        break;
                    default:
                        magicVoice2Handler.SetEnable(true);
                        break;
                }
            }
            else
            {
                magicVoice2Handler.SetEnable(false);
            }

        }
    }
}
