/*
 * Builds the column of audio effect panels for one device and keeps them refreshed. On load,
 * RebuildEffectPanel asks the driver singleton for the device's ordered supported effect list. It
 * then adds one panel per recognised category, using different panel sets for playback and capture
 * devices. RefreshEffectPanel, reached directly or through UpdateUI, queues work on the UI thread.
 * That work asks each child implementing IUsrCtrlProperty to refresh, either every child or only
 * those listing a given property name. For head-tracking devices, loading also places a
 * SubWindowTitleCover over the hosting SubWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static Cmedia.XearSDK;
using TordaVan.EffectControls;
using TordaVan.EffectControls.RecordingEffect;
using TordaVan.Driver;
using TordaVan.Driver.DeviceInfo;

namespace TordaVan.ControlWindow.Content
{
    /// <summary>
    /// EffectControl.xaml 的互動邏輯
    /// </summary>
    public partial class EffectControl : UserControl
    {
        /// <summary>
        /// Device this control was built for, set once in the constructor; every panel created
        /// below receives its audEndptUID, and its dataFlow and licenseCategoryList decide which
        /// panels appear.
        /// </summary>
        private JackDeviceInfo _devInfo;

        public EffectControl(JackDeviceInfo devInfo)
        {
            InitializeComponent();
            this.Name = "EffectControl";
            _devInfo = devInfo;
        }

        /// <summary>
        /// Fills the panel first, then, only for devices licensed for head tracking, shows the
        /// title cover window over the hosting SubWindow.
        /// </summary>
        private void EffectControl_Loaded(object sender, RoutedEventArgs e)
        {
            RebuildEffectPanel();

            if (_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_HeadTracking))
            {
                // The cover sits 2 units inside the sub window's top-left corner and is 4 units
                // narrower, 2 per side. For example, a SubWindow at Left 100, Top 50, Width 400
                // gets a cover at Left 102, Top 52, Width 396. Its own height is reduced by 2.
                // SubWindowTitleCover reverses the 2-unit offset when it moves the parent.
                SubWindow subWindow = Window.GetWindow(this) as SubWindow;
                SubWindowTitleCover coverWindow = new SubWindowTitleCover(subWindow);
                coverWindow.Top = subWindow.Top + 2;
                coverWindow.Height = coverWindow.Height - 2;
                coverWindow.Left = subWindow.Left + 2;
                coverWindow.Width = subWindow.Width - 4;
                coverWindow.Show();                
            }
        }

        public void UpdateUI(string prop)
        {
            RefreshEffectPanel(prop);
        }

        public void RebuildEffectPanel()
        {
            // Clearing first lets this method be called again without duplicating panels.
            EffectStackPanel.Children.Clear();

            List<CmLicenseCategory> supportedEffectList = new List<CmLicenseCategory>();            
            // The driver fills supportedEffectList in order, and the playback loop adds panels in
            // that same order, top to bottom.
            DriverInstance.getInstance().GetOrderedSupportedEffectList(_devInfo, ref supportedEffectList);

            // Playback devices: each recognised category in the list adds its own panel.
            // Unrecognised categories add nothing, and a category listed twice adds two panels.
            if (_devInfo.dataFlow == CmDataFlow.CDF_Render)
            {                
                for (int i = 0; i < supportedEffectList.Count; ++i)
                {
                    if (supportedEffectList[i] == CmLicenseCategory.CLC_Equalizer10Bands)
                    {
                        EQControl eq = new EQControl(_devInfo.audEndptUID);
                        AddEffectToPanel(eq);
                    }
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_SpeakerShifter)
                    {						
                        VirtualSpeakerShifterControl vSpeaker = new VirtualSpeakerShifterControl(_devInfo.audEndptUID);
                        AddEffectToPanel(vSpeaker);
                    }
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_XearSurroundHeadphone)
                    {						
                        XearSurroundHeadphoneControl xearSurround = new XearSurroundHeadphoneControl(_devInfo.audEndptUID);
                        AddEffectToPanel(xearSurround);
                    }
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_EnvironmentEffects)
                    {						
                        EnvironmentEffectsControl environmentEffects = new EnvironmentEffectsControl(_devInfo.audEndptUID);
                        AddEffectToPanel(environmentEffects);
                    }                    
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_XearSingFX_KeyShifting)
                    {                        
                        XearSingFxKeyShiftingControl xearSing = new XearSingFxKeyShiftingControl(_devInfo.audEndptUID);
                        AddEffectToPanel(xearSing);
                    }
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_XearSingFX_VocalFading)
                    {                        
                        XearSingFxVocalFadingControl xearSing = new XearSingFxVocalFadingControl(_devInfo.audEndptUID);
                        AddEffectToPanel(xearSing);
                    }
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_XearAudioBrilliant)
                    {                        
                        XearAudioBrilliantControl xearAB = new XearAudioBrilliantControl(_devInfo.audEndptUID);
                        AddEffectToPanel(xearAB);
                    }                    
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_XearDynamicBass)
                    {						
                        XearDynamicBassControl xearDynamicBass = new XearDynamicBassControl(_devInfo.audEndptUID);
                        AddEffectToPanel(xearDynamicBass);
                    }		
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_XearSmartVolume)
                    {						
                        XearSmartVolumeControl xearSmartVolume = new XearSmartVolumeControl(_devInfo.audEndptUID);
                        AddEffectToPanel(xearSmartVolume);
                    }				
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_XearVoiceClarity)
                    {						
                        XearVoiceClarityControl xearVoiceClarity = new XearVoiceClarityControl(_devInfo.audEndptUID);
                        AddEffectToPanel(xearVoiceClarity);
                    }			
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_SurroundMax) 
                    {						
                        XearSurroundMaxControl surroundMax = new XearSurroundMaxControl(_devInfo.audEndptUID);
                        AddEffectToPanel(surroundMax);
                    }
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_AINoiseReduction)
                    {
                        AINRPlaybackControl ainr = new AINRPlaybackControl(_devInfo.audEndptUID);
                        AddEffectToPanel(ainr);
                    }
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_HeadTracking)
                    {
                        HeadTracking.HeadTrackingControl headTracking = new HeadTracking.HeadTrackingControl(_devInfo.audEndptUID);
                        AddEffectToPanel(headTracking);
                    }
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_MultiChannelEQ)
                    {
                        // The multi-channel EQ category is shown through the vigilance mode panel.
                        VigilanceModeControl vigilanceMode = new VigilanceModeControl(_devInfo.audEndptUID);
                        AddEffectToPanel(vigilanceMode);
                    }
                }                
            }
            else
            {
                // Capture devices: the combined recording panel needs all four categories in
                // licenseCategoryList, not in supportedEffectList. It is always placed first when
                // present.
                if (_devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_NoiseGate) &&
                    _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_Compressor) &&                    
                    _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_LDR) &&
                    _devInfo.licenseCategoryList.Contains(CmLicenseCategory.CLC_AINoiseReduction))
                {
                    RecordingEffectControl recordingEffect = new RecordingEffectControl(_devInfo.audEndptUID);
                    AddEffectToPanel(recordingEffect);
                }

                // The AI magic voice panel is checked against supportedEffectList and placed ahead
                // of every loop-added panel, whatever its position in the list.
                if (supportedEffectList.Contains(CmLicenseCategory.CLC_AIMagicVoice))
                {
                    MagicVoice2.MagicVoice2Control magicVoice = new MagicVoice2.MagicVoice2Control(_devInfo.audEndptUID);
                    AddEffectToPanel(magicVoice);
                }

                // The remaining capture panels follow in list order. CLC_AINoiseReduction here
                // adds an AINRCaptureControl even when the combined recording panel above was also
                // added.
                for (int i = 0; i < supportedEffectList.Count; ++i)
                {                    
                    if (supportedEffectList[i] == CmLicenseCategory.CLC_Equalizer10Bands)
                    {
                        MicEQControl micEQ = new MicEQControl(_devInfo.audEndptUID);
                        AddEffectToPanel(micEQ);
                    }                    
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_XearSingFX_Echo)
                    {                        
                        XearSingFxEchoControl xearSing = new XearSingFxEchoControl(_devInfo.audEndptUID);
                        AddEffectToPanel(xearSing);
                    }                    
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_NoiseReduction)
                    {    
                        NoiseReductionControl noiseReduction = new NoiseReductionControl(_devInfo.audEndptUID);
                        AddEffectToPanel(noiseReduction);
                    }
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_XearSingFX_MagicVoice)
                    {                        
                        XearMagicVoiceControl xearSing = new XearMagicVoiceControl(_devInfo.audEndptUID);
                        AddEffectToPanel(xearSing);
                    }
                    else if (supportedEffectList[i] == CmLicenseCategory.CLC_AINoiseReduction)
                    {                        
                        AINRCaptureControl ainr = new AINRCaptureControl(_devInfo.audEndptUID);
                        AddEffectToPanel(ainr);
                    }
                }
            }
        }

        /// <summary>
        /// Gives every panel the same layout: a 10-unit top gap, horizontally centred, top-aligned,
        /// appended at the end of the stack.
        /// </summary>
        private void AddEffectToPanel(FrameworkElement effect)
        {
            effect.Margin = new Thickness(0, 10, 0, 0);
            effect.HorizontalAlignment = HorizontalAlignment.Center;
            effect.VerticalAlignment = VerticalAlignment.Top;
            EffectStackPanel.Children.Add(effect);
        }

        /// <summary>
        /// A null propName refreshes every control; otherwise every control whose propertyNames
        /// contains it is refreshed.
        /// </summary>
        public void RefreshEffectPanel(string propName = null)
        {
            Console.WriteLine("RefreshEffectPanel()");
            // BeginInvoke queues the refresh and returns at once, so callers on other threads
            // don't wait. The children are enumerated when the queued work runs, not when it is
            // requested.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                
                if (propName == null)
                {
                    Console.WriteLine("RefreshEffectPanel()");
                    foreach (UIElement ele in EffectStackPanel.Children)
                    {
                        // Children that don't implement IUsrCtrlProperty are skipped in both
                        // branches.
                        IUsrCtrlProperty usrCtrlElement = ele as IUsrCtrlProperty;
                        if (usrCtrlElement != null)
                        {                            
                            usrCtrlElement.RefreshAllControls();
                        }
                    }
                }
                else
                {
                    Console.WriteLine("RefreshEffectPanel(): {0}", propName);
                    foreach (UIElement ele in EffectStackPanel.Children)
                    {
                        IUsrCtrlProperty usrCtrlElement = ele as IUsrCtrlProperty;
                        if (usrCtrlElement != null)
                        {
                            // Only panels whose propertyNames include the changed name are
                            // refreshed; a name no panel lists refreshes nothing.
                            if (usrCtrlElement.propertyNames.Contains(propName))
                            {                                
                                Console.WriteLine("Found UserControl, Refresh it.");
                                usrCtrlElement.RefreshAllControls();
                            }
                        }
                    }
                }
            }));
        }
    }
}
