using System.Collections.Generic;
using System.Windows.Controls;
using TordaVan.Driver;
using TordaVan.EffectControls;
using TordaVan.EffectControls.MagicVoice2;
using TordaVan.Helpers;

namespace TordaVan.ControlWindow.Content.MagicVoice2
{
    /// <summary>
    /// AI magic voice switch, target and pitch. The chosen target is remembered per profile as
    /// MV2SwitchControl reads it back.
    /// </summary>
    public partial class MagicVoice2Control : UserControl, IUsrCtrlProperty
    {
        private readonly MagicVoice2Handler magicVoice2Handler;
        /// <summary>Set while RefreshAllControls fills the controls, so their change events write nothing.</summary>
        private bool refreshing;

        public List<string> propertyNames { get; } = new List<string> { "AI_MagicVoice_Enable", "AI_MagicVoice_TargetIndex", "AI_MagicVoice_Pitch" };

        public MagicVoice2Control(Guid audEndptUID)
        {
            InitializeComponent();
            magicVoice2Handler = new MagicVoice2Handler(audEndptUID);
            ComboBox_Target.ItemsSource = Enum.GetValues(typeof(MagicVoice2Target));
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            refreshing = true;
            CheckBox_Enable.IsChecked = magicVoice2Handler.IsEnabled();
            ComboBox_Target.SelectedItem = magicVoice2Handler.GetTarget();
            Slider_Pitch.Value = magicVoice2Handler.GetPitch();
            Label_Pitch.Content = Slider_Pitch.Value.ToString("0.0");
            Label_Error.Content = magicVoice2Handler.GetLastErrorString();
            refreshing = false;
        }

        private void CheckBox_Enable_Click(object sender, RoutedEventArgs e)
        {
            magicVoice2Handler.SetEnable(CheckBox_Enable.IsChecked == true);
            Label_Error.Content = magicVoice2Handler.GetLastErrorString();
        }

        private void ComboBox_Target_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (refreshing || ComboBox_Target.SelectedItem == null)
            {
                return;
            }
            MagicVoice2Target target = (MagicVoice2Target)ComboBox_Target.SelectedItem;
            magicVoice2Handler.SetTarget(target);
            IniFileHelper ini = DriverInstance.getInstance().iniMagicVoice2;
            ini.WriteString("LastTarget", target.ToString(), ini.ReadString("ProfileName", "Settings", null));
            Label_Error.Content = magicVoice2Handler.GetLastErrorString();
        }

        private void Slider_Pitch_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (refreshing)
            {
                return;
            }
            magicVoice2Handler.SetPitchValue(Slider_Pitch.Value);
            Label_Pitch.Content = Slider_Pitch.Value.ToString("0.0");
        }
    }
}
