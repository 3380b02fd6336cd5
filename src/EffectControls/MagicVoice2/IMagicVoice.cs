/*
 * Declares the contract that MagicVoice2Handler calls for one endpoint's AI voice changer. It
 * covers target voice choice, speaker gender, manual, default and estimated pitch, recording mode,
 * on/off and availability checks. With no access modifier the interface is internal to its
 * assembly.
 */
using System.Collections.Generic;

namespace TordaVan.EffectControls.MagicVoice2
{
    interface IMagicVoice
    {
        string GetLastErrorString();
        int GetLastErrorCode();
        int SetTarget(MagicVoice2Target target);
        MagicVoice2Target GetTarget();
        List<string> GetTargetVoiceFriendlyNames();
        string GetTargetVoiceTargetName(int index);
        bool IsChangeTargetDone();
        int GetSpeakerGender();
        int SetSpeakerGender(int gender);
        double GetPitch();
        int SetPitchValue(double pitchValue);
        double GetDefaultPitchValue(int targetVoiceIndex, int speakerGender);
        int StartPitchEstimation();
        int StopPitchEstimation();
        bool GetAutoPitchEnable();
        /// <summary>
        /// Returns the pitch value, while the ref flag carries back whether the automatic pitch has
        /// finished.
        /// </summary>
        float GetAutoPitchValue(ref bool autoPitchFinish);
        bool IsPitchEstimationDone();
        int GetPitchEstimationResult();
        float GetPitchEstimationValue();
        int ClearPitchEstimationResult();
        int SetDebugModePropertyDefaultSetting();
        int SetAiNrRecordingMode(int mode);
        int GetAiNrRecordingMode();
        int SetEnable(bool enable);
        bool IsEnabled();
        bool IsAvailable();
        int GetCheckResults(ref int cpuCheckResult, ref int gpuCheckResult, ref int dummyCheckResult);
    }
}
