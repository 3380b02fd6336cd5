/*
 * A radio-button panel that shows and sets the recording effect of one audio endpoint. The
 * constructor builds a RecordingEffectHandler for the endpoint and reads the current device state
 * through RefreshAllControls. A user click sets the chosen mode through the handler and stores the
 * button's Tag as LastMode in the recording-effect ini.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using TordaVan.Driver;
using static Cmedia.XearSDK;

namespace TordaVan.EffectControls.RecordingEffect
{
    /// <summary>
    /// One of Off, Compressor, LDR and AI noise reduction; the choice is remembered as LastMode
    /// for RecEffectSwitchControl.
    /// </summary>
    public partial class RecordingEffectControl : UserControl, IUsrCtrlProperty
    {
        private readonly Guid audEndptUID;
        private readonly RecordingEffectHandler recordingEffectHandler;

        /// <summary>
        /// Order matters here. RefreshAllControls pairs entry i with radios[i], so Compressor, LDR
        /// and AI_NR_Enable must stay in step with Radio_Compressor, Radio_LDR and Radio_AINR.
        /// </summary>
        public List<string> propertyNames { get; } = new List<string> { "Compressor", "LDR", "AI_NR_Enable" };

        public RecordingEffectControl(Guid audEndptUID)
        {
            InitializeComponent();
            this.audEndptUID = audEndptUID;
            recordingEffectHandler = new RecordingEffectHandler(audEndptUID);
            RefreshAllControls();
        }

        public void RefreshAllControls()
        {
            // The first property that reads 1 wins. Off is the fallback when none reads 1 or every
            // read fails.
            RadioButton active = Radio_Off;
            RadioButton[] radios = { Radio_Compressor, Radio_LDR, Radio_AINR };
            for (int i = 0; i < radios.Length; i++)
            {
                if (GetProperty(audEndptUID, propertyNames[i], out int value, out _) && value == 1)
                {
                    active = radios[i];
                    break;
                }
            }
            active.IsChecked = true;
        }

        private void RadioMode_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must be a RecordingEffectMode name, or Enum.Parse throws. The same string is
            // the one GetLastMode later matches.
            string mode = (string)((RadioButton)sender).Tag;
            recordingEffectHandler.SetMode((RecordingEffectMode)Enum.Parse(typeof(RecordingEffectMode), mode));
            DriverInstance.getInstance().iniRecordingEffect.WriteString("LastMode", mode);
        }
    }
}
