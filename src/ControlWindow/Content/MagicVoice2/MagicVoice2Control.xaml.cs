using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using TordaVan.Driver;
using TordaVan.EffectControls;
using TordaVan.EffectControls.MagicVoice2;
using TordaVan.Helpers;

namespace TordaVan.ControlWindow.Content.MagicVoice2
{
    /// <summary>
    /// AI magic voice switch, target voice, speaker gender, pitch and its estimation, the
    /// recording's AI noise-reduction mode and availability. The chosen target is remembered per
    /// profile as MV2SwitchControl reads it back.
    /// </summary>
    public partial class MagicVoice2Control : UserControl, IUsrCtrlProperty
    {
        private readonly MagicVoice2Handler magicVoice2Handler;
        /// <summary>Set while RefreshAllControls fills the controls, so their change events write nothing.</summary>
        private bool refreshing;
        /// <summary>Set from the start of a pitch estimation to its stop; the timer shows its value meanwhile.</summary>
        private bool estimating;
        private readonly DispatcherTimer stateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public List<string> propertyNames { get; } = new List<string> { "AI_MagicVoice_Enable", "AI_MagicVoice_TargetIndex", "AI_MagicVoice_Pitch", "AI_NR_Enable", "AI_AEC_Enable" };

        public MagicVoice2Control(Guid audEndptUID)
        {
            InitializeComponent();
            magicVoice2Handler = new MagicVoice2Handler(audEndptUID);
            // Item i is the target 0x80 | i.
            ComboBox_Target.ItemsSource = magicVoice2Handler.GetTargetVoiceFriendlyNames();
            stateTimer.Tick += (s, e) => RefreshState();
            RefreshAllControls();
        }

        private void MagicVoice2Control_Loaded(object sender, RoutedEventArgs e)
        {
            stateTimer.Start();
        }

        private void MagicVoice2Control_Unloaded(object sender, RoutedEventArgs e)
        {
            stateTimer.Stop();
            if (estimating)
            {
                StopEstimation();
            }
        }

        public void RefreshAllControls()
        {
            refreshing = true;
            CheckBox_Enable.IsChecked = magicVoice2Handler.IsEnabled();
            ComboBox_Target.SelectedIndex = (int)magicVoice2Handler.GetTarget() & 0x7F;
            ComboBox_Gender.SelectedIndex = magicVoice2Handler.GetSpeakerGender();
            Slider_Pitch.Value = magicVoice2Handler.GetPitch();
            Label_Pitch.Content = Slider_Pitch.Value.ToString("0.0");
            CheckBox_AutoPitch.IsChecked = magicVoice2Handler.GetAutoPitchEnable();
            RadioButton[] nrModes = { Radio_NrOff, Radio_NrOn, Radio_Aec };
            nrModes[magicVoice2Handler.GetAiNrRecordingMode()].IsChecked = true;
            int cpuCheckResult = 0, gpuCheckResult = 0, dummyCheckResult = 0;
            magicVoice2Handler.GetCheckResults(ref cpuCheckResult, ref gpuCheckResult, ref dummyCheckResult);
            Label_Available.Content = String.Format("{0}  CPU {1}  GPU {2}  Dummy {3}",
                magicVoice2Handler.IsAvailable() ? "Available" : "Not available", cpuCheckResult, gpuCheckResult, dummyCheckResult);
            RefreshState();
            ShowLastError();
            refreshing = false;
        }

        /// <summary>
        /// Whether the chosen target has been taken, and while an estimation runs the value
        /// estimated so far; the estimation is stopped once it reports itself finished.
        /// </summary>
        private void RefreshState()
        {
            int index = ComboBox_Target.SelectedIndex;
            Label_TargetState.Content = index < 0 ? "" : String.Format("{0}: {1}",
                magicVoice2Handler.GetTargetVoiceTargetName(index), magicVoice2Handler.IsChangeTargetDone() ? "done" : "pending");
            if (estimating)
            {
                bool autoPitchFinish = false;
                Label_Estimation.Content = magicVoice2Handler.GetAutoPitchValue(ref autoPitchFinish).ToString("0.0");
                if (autoPitchFinish || magicVoice2Handler.IsPitchEstimationDone())
                {
                    StopEstimation();
                }
            }
        }

        private void ShowLastError()
        {
            Label_Error.Content = String.Format("[{0}] {1}", magicVoice2Handler.GetLastErrorCode(), magicVoice2Handler.GetLastErrorString());
        }

        private void CheckBox_Enable_Click(object sender, RoutedEventArgs e)
        {
            magicVoice2Handler.SetEnable(CheckBox_Enable.IsChecked == true);
            ShowLastError();
        }

        private void ComboBox_Target_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (refreshing || ComboBox_Target.SelectedIndex < 0)
            {
                return;
            }
            MagicVoice2Target target = (MagicVoice2Target)(0x80 | ComboBox_Target.SelectedIndex);
            magicVoice2Handler.SetTarget(target);
            IniFileHelper ini = DriverInstance.getInstance().iniMagicVoice2;
            ini.WriteString("LastTarget", target.ToString(), ini.ReadString("ProfileName", "Settings", null));
            RefreshState();
            ShowLastError();
        }

        private void ComboBox_Gender_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (refreshing || ComboBox_Gender.SelectedIndex < 0)
            {
                return;
            }
            magicVoice2Handler.SetSpeakerGender(ComboBox_Gender.SelectedIndex);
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

        /// <summary>The radio button's Tag is the mode: 0 off, 1 noise reduction, 2 echo cancellation.</summary>
        private void RadioNrMode_Click(object sender, RoutedEventArgs e)
        {
            magicVoice2Handler.SetAiNrRecordingMode(int.Parse((string)((RadioButton)sender).Tag));
            ShowLastError();
        }

        private void Button_Estimate_Click(object sender, RoutedEventArgs e)
        {
            if (estimating)
            {
                StopEstimation();
                return;
            }
            magicVoice2Handler.ClearPitchEstimationResult();
            magicVoice2Handler.StartPitchEstimation();
            estimating = true;
            Button_Estimate.Content = "Stop";
            ShowLastError();
        }

        /// <summary>
        /// Ends the estimation and sets the chosen target's default pitch for the speaker's gender:
        /// from the estimation when it has a result, else from the gender rule. The debug mode then
        /// goes back to its default setting.
        /// </summary>
        private void StopEstimation()
        {
            estimating = false;
            Button_Estimate.Content = "Estimate";
            magicVoice2Handler.StopPitchEstimation();
            Label_Estimation.Content = magicVoice2Handler.IsPitchEstimationDone()
                ? magicVoice2Handler.GetPitchEstimationValue().ToString("0.0")
                : String.Format("Result {0}", magicVoice2Handler.GetPitchEstimationResult());
            if (ComboBox_Target.SelectedIndex >= 0)
            {
                magicVoice2Handler.SetPitchValue(magicVoice2Handler.GetDefaultPitchValue(ComboBox_Target.SelectedIndex, magicVoice2Handler.GetSpeakerGender()));
            }
            magicVoice2Handler.SetDebugModePropertyDefaultSetting();
            RefreshAllControls();
        }
    }
}
