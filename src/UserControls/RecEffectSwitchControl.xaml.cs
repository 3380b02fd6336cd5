/*
 * A checkbox that turns the recording effect for one audio endpoint on or off. The handler is
 * built in Loaded from AudioEndpointUID, so that property must be set before the control loads,
 * and RefreshEffect needs Loaded to have run. Turning the switch on applies the mode named by the
 * INI key LastMode; turning it off sets mode None.
 */
namespace TordaVan.UserControls
{
    public partial class RecEffectSwitchControl
    {
        private EffectControls.RecordingEffect.RecordingEffectHandler recordingEffectHandler;
        private Helpers.IniFileHelper iniRecordingEffect;
        public Guid AudioEndpointUID { get; set; }

        public RecEffectSwitchControl()
        {
            InitializeComponent();

            iniRecordingEffect = Driver.DriverInstance.getInstance().iniRecordingEffect;
        }

        private void RecEffectSwitchControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A new handler is created each time Loaded fires, which WPF can raise more than once.
            recordingEffectHandler = new EffectControls.RecordingEffect.RecordingEffectHandler(AudioEndpointUID);
            RefreshEffect();
        }

        public void RefeshLang()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // FindResource throws if the key is not found in the resource lookup chain.
                Label_EffectName.Content = this.FindResource("Effect_ShortName_REC_Effect").ToString();
                CheckBox_EffectSwitch.ToolTip = this.FindResource("ToolTip_CheckBox_REC_Switch").ToString();
            });
        }

        public void RefreshEffect()
        {
            if (recordingEffectHandler.IsEnabled())
                CheckBox_EffectSwitch.IsChecked = true;
            else
                CheckBox_EffectSwitch.IsChecked = false;
        }

        private void EffectSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (CheckBox_EffectSwitch.IsChecked ?? false)
            {
                var LastMode = iniRecordingEffect.ReadString("LastMode", "");
                // Matching is exact: "LDR" selects LDR, while "ldr", an unknown value or a missing
                // key (which reads as empty) falls back to Compressor.
                if (LastMode == "Compressor")
                    recordingEffectHandler.SetMode(EffectControls.RecordingEffect.RecordingEffectMode.Compressor);
                else if (LastMode == "LDR")
                    recordingEffectHandler.SetMode(EffectControls.RecordingEffect.RecordingEffectMode.LDR);
                else if (LastMode == "AINR")
                    recordingEffectHandler.SetMode(EffectControls.RecordingEffect.RecordingEffectMode.AINR);
                else
                    recordingEffectHandler.SetMode(EffectControls.RecordingEffect.RecordingEffectMode.Compressor);
            }
            else
            {
                recordingEffectHandler.SetMode(EffectControls.RecordingEffect.RecordingEffectMode.None);
            }
        }
    }
}
