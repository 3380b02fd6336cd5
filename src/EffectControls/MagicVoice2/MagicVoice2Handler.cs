/*
 * Gives the rest of the program a public entry point to one endpoint's AI voice changer. The
 * constructor binds an AiMagicVoice to the endpoint. Every public method passes its arguments to
 * the same-named member of that object and returns its result unchanged. The handler adds no
 * state, checks or call order of its own, so any sequence the voice changer needs is left to the
 * caller.
 */
using System.Collections.Generic;

namespace TordaVan.EffectControls.MagicVoice2
{
    public class MagicVoice2Handler
    {
        /// <summary>
        /// Typed as the internal interface and kept private. A public class may hold such a field
        /// but could not expose that type in a public signature.
        /// </summary>
        private readonly IMagicVoice magicVoice;

        public MagicVoice2Handler(Guid audEndptUID)
        {
            // One AiMagicVoice per handler, fixed to this endpoint for the handler's life.
            magicVoice = new AiMagicVoice(audEndptUID);
        }

        public bool IsEnabled()
        {
            return magicVoice.IsEnabled();
        }

        public int SetEnable(bool enable)
        {
            return magicVoice.SetEnable(enable);
        }

        public int SetTarget(MagicVoice2Target target)
        {
            return magicVoice.SetTarget(target);
        }

        public MagicVoice2Target GetTarget()
        {
            return magicVoice.GetTarget();
        }

        public double GetPitch()
        {
            return magicVoice.GetPitch();
        }

        public int SetPitchValue(double pitchValue)
        {
            return magicVoice.SetPitchValue(pitchValue);
        }

        /// <summary>
        /// The error string and code come from the same wrapped object that took the earlier calls,
        /// so read them through the same handler.
        /// </summary>
        public string GetLastErrorString()
        {
            return magicVoice.GetLastErrorString();
        }

        public List<string> GetTargetVoiceFriendlyNames()
        {
            return magicVoice.GetTargetVoiceFriendlyNames();
        }

        public string GetTargetVoiceTargetName(int index)
        {
            return magicVoice.GetTargetVoiceTargetName(index);
        }

        public bool IsChangeTargetDone()
        {
            return magicVoice.IsChangeTargetDone();
        }

        public int GetSpeakerGender()
        {
            return magicVoice.GetSpeakerGender();
        }

        public int SetSpeakerGender(int gender)
        {
            return magicVoice.SetSpeakerGender(gender);
        }

        public double GetDefaultPitchValue(int targetVoiceIndex, int speakerGender)
        {
            return magicVoice.GetDefaultPitchValue(targetVoiceIndex, speakerGender);
        }

        public int StartPitchEstimation()
        {
            return magicVoice.StartPitchEstimation();
        }

        public int StopPitchEstimation()
        {
            return magicVoice.StopPitchEstimation();
        }

        public bool GetAutoPitchEnable()
        {
            return magicVoice.GetAutoPitchEnable();
        }

        /// <summary>
        /// The ref flag is passed straight through, so whatever the wrapped object writes there
        /// lands in the caller's variable.
        /// </summary>
        public float GetAutoPitchValue(ref bool autoPitchFinish)
        {
            return magicVoice.GetAutoPitchValue(ref autoPitchFinish);
        }

        public bool IsPitchEstimationDone()
        {
            return magicVoice.IsPitchEstimationDone();
        }

        public int GetPitchEstimationResult()
        {
            return magicVoice.GetPitchEstimationResult();
        }

        public float GetPitchEstimationValue()
        {
            return magicVoice.GetPitchEstimationValue();
        }

        public int ClearPitchEstimationResult()
        {
            return magicVoice.ClearPitchEstimationResult();
        }

        public int SetDebugModePropertyDefaultSetting()
        {
            return magicVoice.SetDebugModePropertyDefaultSetting();
        }

        public int SetAiNrRecordingMode(int mode)
        {
            return magicVoice.SetAiNrRecordingMode(mode);
        }

        public int GetAiNrRecordingMode()
        {
            return magicVoice.GetAiNrRecordingMode();
        }

        public bool IsAvailable()
        {
            return magicVoice.IsAvailable();
        }

        /// <summary>
        /// All three ref results are passed through the same way, and the int return is the wrapped
        /// call's own.
        /// </summary>
        public int GetCheckResults(ref int cpuCheckResult, ref int gpuCheckResult, ref int dummyCheckResult)
        {
            return magicVoice.GetCheckResults(ref cpuCheckResult, ref gpuCheckResult, ref dummyCheckResult);
        }

        public int GetLastErrorCode()
        {
            return magicVoice.GetLastErrorCode();
        }
    }
}
