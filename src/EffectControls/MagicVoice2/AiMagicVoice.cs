/*
 * Controls an AI voice-conversion effect on one audio endpoint through two stores: live settings
 * read and written as Cmedia.XearSDK properties on that endpoint, and values kept under one
 * registry subkey. The constructor reads the registry for a work folder, loads the target voice
 * list from a JSON file there, checks that at least four targets and each voice file exist, and
 * starts the server executable if no process by that name is running. Pitch crosses both stores as
 * an integer ten times the displayed value. Pitch estimation runs through the DebugMode property:
 * start it, poll the registry result, then stop it or reset the mode.
 */
using NAudio.CoreAudioApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using TordaVan.EffectControls.RecordingEffect;
using TordaVan.Helpers;

namespace TordaVan.EffectControls.MagicVoice2
{
    /// <summary>
    /// Failures are reported through lastErrorCode and lastErrorString rather than exceptions, and
    /// most methods leave those fields untouched on success, so they hold the most recent failure
    /// and not the outcome of the latest call.
    /// </summary>
    class AiMagicVoice : IMagicVoice
    {
        /// <summary>
        /// Stays null when the JSON file is missing, so methods that index TargetVoices need the
        /// constructor to have found the file.
        /// </summary>
        Root myDeserializedClass;
        /// <summary>
        /// Endpoint id passed to every SDK property call.
        /// </summary>
        Guid AudioEndpointUID = Guid.Empty;

        /// <summary>
        /// Filled in JSON order before the count and file checks run, so it can hold names even
        /// when the constructor ends with an error.
        /// </summary>
        List<string> targetVoiceFriendlyNames = new List<string>();
        string lastErrorString = "";
        const string RVC_REG_SUB_KEY = @"Software\C-Media\RVC\";
        int lastErrorCode = 0;
        public int GetLastErrorCode()
        {
            return lastErrorCode;
        }

        public string GetLastErrorString()
        {
            return lastErrorString;
        }

        void DebugMessageWriteLine(string message)
        {
        }

        /// <summary>
        /// Checks run in order and the first failure returns: -991 when the JSON is missing, -995
        /// when it has fewer than four targets, -992 when a voice file is missing, and -993 or -994
        /// when the server process cannot be found or started.
        /// </summary>
        public AiMagicVoice(Guid audioEndpointUID)
        {
            this.AudioEndpointUID = audioEndpointUID;

            //locate TargetVoices.json
            string rvcWorkFolder = ToolsHelper.GetRegistryDataString(RVC_REG_SUB_KEY, "RvcWorkFolder");
            string targetVoicesFolder = rvcWorkFolder + @"\pretrain_target\TargetVoices.json";
            //check voice json
            if (File.Exists(targetVoicesFolder))
            {
                string strVoiceJson = File.ReadAllText(targetVoicesFolder);
                myDeserializedClass = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(strVoiceJson);
                foreach (var item in myDeserializedClass.TargetVoices)
                {
                    targetVoiceFriendlyNames.Add(item.friendlyName);
                }
            }
            else
            {
                lastErrorCode = -991;
                lastErrorString = "Error: Unable to find TargetVoices.json file in pretrain_target folder!";
                return;
            }
            if (myDeserializedClass.TargetVoices.Count < 4)
            {
                lastErrorCode = -995;
                lastErrorString = "TargetVoices.json does Not have 4 targets.";
                DebugMessageWriteLine("Error: " + lastErrorString);
                return;
            }

            //check target voice file existed
            foreach (var item in myDeserializedClass.TargetVoices)
            {
                // Each fileName is resolved against the same pretrain_target folder. The first
                // missing file stops the loop and the constructor.
                if (!File.Exists(rvcWorkFolder + @"\pretrain_target\" + item.fileName))
                {
                    lastErrorCode = -992;
                    lastErrorString = "Unable to find the target voice file: " + item.fileName;
                    return;
                }
            }
            //check CmRVCServerCpp is running
            if (Process.GetProcessesByName("CmRVCServerCpp").Length == 0)
            {
                DebugMessageWriteLine("CmRVCServerCpp is NOT running. Starting CmRVCServerCpp.exe...");
                try
                {
                    Process.Start(rvcWorkFolder + @"\CmRVCServerCpp.exe");
                    // The server is looked up by name again right after Process.Start. An
                    // exception from Process.Start, such as one for a missing executable, is
                    // caught below and gives -994 instead.
                    if (Process.GetProcessesByName("CmRVCServerCpp").Length == 0)
                    {
                        lastErrorCode = -993;
                        lastErrorString = "Unable to find CmRVCServerCpp running.";
                        return;
                    }
                }
                catch
                {
                    lastErrorCode = -994;
                    lastErrorString = "Unable to run CmRVCServerCpp.";
                }
            }
        }

        public List<string> GetTargetVoiceFriendlyNames()
        {
            return targetVoiceFriendlyNames;
        }

        /// <summary>
        /// No range check; index must be below TargetVoices.Count and the JSON must have loaded.
        /// </summary>
        public string GetTargetVoiceTargetName(int index)
        {
            return myDeserializedClass.TargetVoices[index].targetName;
        }

        /// <summary>
        /// Masking with 0x7F drops the high bit that GetTarget adds back, so a target whose value
        /// were 0x82 would store index 2. The index goes to both the registry and the SDK, but only
        /// the SDK error is returned.
        /// </summary>
        public int SetTarget(MagicVoice2Target target)
        {
            Cmedia.XearSDK.CmErr err;

            int targetValue = (int)target & 0x7F;
            //set to registry
            ToolsHelper.SetRegistryDataInt(RVC_REG_SUB_KEY, "TargetVoiceIndex", targetValue);
            //enable processing 
            Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_TargetIndex", targetValue, out err);

            return (int)err;
        }

        /// <summary>
        /// On success the stored index is ORed with 0x80 to rebuild the enum value. On failure the
        /// error is recorded and Monster is returned.
        /// </summary>
        public MagicVoice2Target GetTarget()
        {
            Cmedia.XearSDK.CmErr err;
            int value;
            Cmedia.XearSDK.GetProperty(AudioEndpointUID, "AI_MagicVoice_TargetIndex", out value, out err);
            if ((int)err == 0)
            {
                return (MagicVoice2Target)(0x80 | value);
            }
            lastErrorCode = (int)err;
            lastErrorString = "Unable to get AI_MagicVoice_TargetIndex property.";
            return MagicVoice2Target.Monster;
        }


        /// <summary>
        /// Uses pitch estimation when PitchEstResult is 0 and PitchEstAll is non-empty. PitchEstAll
        /// is read as name,value pairs in tenths, so "A,35,B,-20" gives 3.5 for target A and -2.0
        /// for B. Otherwise it falls back to a table keyed by speaker gender and the target's
        /// gender.
        /// </summary>
        public double GetDefaultPitchValue(int targetVoiceIndex, int speakerGender)
        {
            int res = GetPitchEstimationResult();
            string strAll = ToolsHelper.GetRegistryDataString(RVC_REG_SUB_KEY, "PitchEstAll");

            if (res == 0 && strAll != "")
            {
                //parse the strAll first
                Dictionary<string, int> dict = new Dictionary<string, int>();
                string[] voices = strAll.Split(',');
                // An odd number of fields cannot form pairs, so the string is rejected and the
                // method ends with 0. A duplicate name throws from Dictionary.Add, a non-integer
                // value throws from Convert.ToInt32, and a target name absent from the list throws
                // KeyNotFoundException.
                if (voices.Length % 2 == 0)
                {
                    for (int i = 0; i < voices.Length; i += 2)
                    {
                        dict.Add(voices[i], Convert.ToInt32(voices[i + 1]));
                    }
                    //get the right voice id and find pitch estimation result
                    string keyName = myDeserializedClass.TargetVoices[targetVoiceIndex].targetName;
                    int pitchEstValue = dict[keyName];
                    lastErrorCode = 0;
                    lastErrorString = "Return default pitch according pitch estimation.";
                    return (double)pitchEstValue / (double)10;
                }
                else
                {
                    lastErrorCode = -1;
                    lastErrorString = "PitchEstAll registry data string is Not valid!";
                }
            }
            else
            {
                lastErrorCode = 0;
                lastErrorString = "Pitch estimation is Not available, just use default pitch according speaker gender and target gender.";
                //no pitch estimation, return by default
                string voiceGender = myDeserializedClass.TargetVoices[targetVoiceIndex].gender;
                // speakerGender 1 with a Male target or 0 with a Female target needs no shift. 1
                // with a Female target gives +8, and 0 with a Male target gives -8. Any other
                // gender combination reaches the final return of 0.
                if (speakerGender == 1 && voiceGender == "Male")
                {
                    return 0;
                }
                else if (speakerGender == 1 && voiceGender == "Female")
                {
                    return 8;
                }
                else if (speakerGender == 0 && voiceGender == "Male")
                {
                    return (double)-8;
                }
                else if (speakerGender == 0 && voiceGender == "Female")
                {
                    return 0;
                }
            }
            return 0;
        }
        /// <summary>
        /// The property holds tenths, so 35 reads as 3.5. A failed read also returns 0, which
        /// matches a stored pitch of zero, so only the error fields tell the two apart.
        /// </summary>
        public double GetPitch()
        {
            Cmedia.XearSDK.CmErr err;
            int value;
            Cmedia.XearSDK.GetProperty(AudioEndpointUID, "AI_MagicVoice_Pitch", out value, out err);
            if ((int)err == 0)
            {
                return (float)value / (float)10;
            }
            lastErrorCode = (int)err;
            lastErrorString = "Unable to get AI_MagicVoice_Pitch property.";
            return (double)0;
        }

        /// <summary>
        /// Enabling the effect also turns AI noise reduction on. Only the error from the last
        /// SetProperty call is returned.
        /// </summary>
        public int SetEnable(bool enable)
        {
            int valEnable, valNr;
            Cmedia.XearSDK.CmErr err;

            valEnable = enable == true ? 1 : 0;
            Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_Enable", valEnable, out err);
            if (enable == true)
            {
                valNr = 1;
                Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_NR_Enable", valNr, out err);
            }
            else
            {
                // Noise reduction is turned off only when the recording effect handler reports
                // itself enabled and its last mode is Off. In every other case NR is left as it
                // was, and the returned error is the one from the AI_MagicVoice_Enable call.
                bool bNrNeedDisabled = true;
                RecordingEffectHandler rec = new RecordingEffectHandler(AudioEndpointUID);
                if (!rec.IsEnabled())
                {
                    bNrNeedDisabled = false;
                }
                else if(rec.GetLastMode() != RecordingEffectMode.Off)
                {
                    bNrNeedDisabled = false;
                }
                if (bNrNeedDisabled)
                {
                    valNr = 0;
                    Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_NR_Enable", valNr, out err);
                }
            }

            return (int)err;
        }

        /// <summary>
        /// Only the value 1 counts as enabled. A failed read returns false and records the error.
        /// </summary>
        public bool IsEnabled()
        {
            bool isEnabled = false;
            int value;
            Cmedia.XearSDK.CmErr err;
            Cmedia.XearSDK.GetProperty(AudioEndpointUID, "AI_MagicVoice_Enable", out value, out err);
            if ((int)err == 0)
            {
                isEnabled = (value == 1 ? true : false);
                return isEnabled;
            }
            lastErrorCode = (int)err;
            lastErrorString = "Unable to get AI Magic Voice Enable property.";
            return isEnabled;
        }
        public bool GetAutoPitchEnable()
        {
            int enable = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "AutoF0Enable");
            if (enable == 1)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Scaling by ten and casting truncates toward zero, so 3.57 becomes 35 and -0.85 becomes
        /// -8. The SDK error is discarded and the registry write result is returned.
        /// </summary>
        public int SetPitchValue(double pitchValue)
        {
            //pitch needs x10
            int ivalue = (int)(pitchValue * (double)10);
            Cmedia.XearSDK.CmErr err;
            Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_Pitch", ivalue, out err);
            //set to registry
            return ToolsHelper.SetRegistryDataInt(RVC_REG_SUB_KEY, "Pitch", ivalue);
        }

        /// <summary>
        /// Scans the registry values GPUInfo0 up to GPUInfoCount-1, each a comma list of at least
        /// five fields. The first entry whose fourth field parses to a nonzero integer supplies the
        /// name, both memory sizes and the fifth field. Returns -1 when a fourth field fails to
        /// parse, -2 when no entry qualified or any chosen field is empty, and 0 otherwise.
        /// </summary>
        private int GetGPUInfo(ref string gpuName, ref string videoMemory, ref string systemMemory, ref string hardwareCheck)
        {
            int count = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "GPUInfoCount");
            gpuName = "";
            videoMemory = "";
            systemMemory = "";
            hardwareCheck = "";
            for (int i = 0; i < count; i++)
            {
                string keyName = "GPUInfo" + i.ToString();
                string gpuInfo = ToolsHelper.GetRegistryDataString(RVC_REG_SUB_KEY, keyName);
                string[] gpuInfoArray = gpuInfo.Split(',');
                if (gpuInfoArray.Length >= 5)
                {
                    int hwCheckResult = 0;
                    try
                    {
                        hwCheckResult = Convert.ToInt32(gpuInfoArray[3]);
                        if (hwCheckResult != 0)
                        {
                            gpuName = gpuInfoArray[0];
                            videoMemory = gpuInfoArray[1];
                            systemMemory = gpuInfoArray[2];
                            hardwareCheck = gpuInfoArray[4];

                            //0.000000
                            int pidx = videoMemory.IndexOf(".");
                            int pidx2 = systemMemory.IndexOf(".");
                            // Both sizes are cut to one digit after the point, so "8.000000"
                            // becomes "8.0". The length checks make sure a digit follows the
                            // point, and neither is trimmed unless both qualify.
                            if (pidx != -1 && pidx2 != -1 && videoMemory.Length >= pidx + 2 && systemMemory.Length >= pidx2 + 2)
                            {
                                videoMemory = videoMemory.Substring(0, pidx + 2);
                                systemMemory = systemMemory.Substring(0, pidx2 + 2);
                            }

                            break;
                        }
                    }
                    catch
                    {
                        // A parse failure in any entry ends the whole scan, even if a later entry
                        // would have qualified.
                        return -1;
                    }
                }
            }

            if (gpuName == "" || videoMemory == "" || systemMemory == "" || hardwareCheck == "")
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// IsEnabled is called only for its effect on lastErrorCode. Because that field is not
        /// cleared on success, an earlier failure from any method also makes this return false.
        /// Otherwise only a dummy_check_result of 1 gives true.
        /// </summary>
        public bool IsAvailable()
        {
            IsEnabled();
            if (lastErrorCode != 0)
            {
                return false;
            }

            int dummy_check_result = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "dummy_check_result");
            if (dummy_check_result == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets DebugMode to 4 on every call, ignoring its error. Any nonzero AutoF0Finish counts
        /// as finished, and AutoF0Value is read in tenths, so 35 returns 3.5.
        /// </summary>
        public float GetAutoPitchValue(ref bool autoPitchFinish)
        {
            Cmedia.XearSDK.CmErr err;
            int mode = 4;//4 is updating..
            Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_DebugMode", mode, out err);
            int auto_pitch_finish = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "AutoF0Finish");
            if (auto_pitch_finish == 0)
            {
                autoPitchFinish = false;
            }
            else
            {
                autoPitchFinish = true;
            }
            int auto_pitch_value = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "AutoF0Value");
            return (float)auto_pitch_value / (float)10;
        }
        /// <summary>
        /// Uses the same test as GetDefaultPitchValue: only a PitchEstResult of 0 means done.
        /// </summary>
        public bool IsPitchEstimationDone()
        {
            int pitch_est_result = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "PitchEstResult");
            if (pitch_est_result == 0)
            {
                return true;//pitch estimation is done
            }
            return false;
        }

        /// <summary>
        /// SetEnable(true) runs first, which also turns on noise reduction. Its error is
        /// overwritten, so only the DebugMode error is returned.
        /// </summary>
        public int StartPitchEstimation()
        {
            SetEnable(true);
            Cmedia.XearSDK.CmErr err;

            int mode = 2;//means start pitch estimation
            Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_DebugMode", mode, out err);

            return (int)err;
        }

        public int StopPitchEstimation()
        {
            Cmedia.XearSDK.CmErr err;

            int mode = 3;//means stop pitch estimation
            Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_DebugMode", mode, out err);

            return (int)err;
        }
        public int SetDebugModePropertyDefaultSetting()
        {
            Cmedia.XearSDK.CmErr err;

            int mode = 0;//means default setting
            Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_MagicVoice_DebugMode", mode, out err);

            return (int)err;
        }

        public int GetPitchEstimationResult()
        {
            int pitch_est_result = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "PitchEstResult");
            return pitch_est_result;
        }

        public float GetPitchEstimationValue()
        {
            int pitch_est_result = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "PitchEstValue");
            return (float)pitch_est_result / (float)10;
        }

        /// <summary>
        /// Writes "1" so that IsPitchEstimationDone returns false and GetDefaultPitchValue falls
        /// back to the gender table until PitchEstResult is 0 again.
        /// </summary>
        public int ClearPitchEstimationResult()
        {
            return ToolsHelper.SetRegistryDataInt(RVC_REG_SUB_KEY, "PitchEstResult", "1");
        }

        public int SetAiNrRecordingMode(int mode)
        {
            //defaultOff = 0, aiNRMode = 1, aiAECMode = 2
            int valEnable = 0;
            // Starts at 0, so any mode outside 0, 1 and 2 returns success without touching the
            // endpoint.
            Cmedia.XearSDK.CmErr err = 0;
            // Only modes 0, 1 and 2 change anything. NR and AEC are never both turned on here.
            // Only the error from the last SetProperty call is returned.
            if (mode == 0)
            {
                valEnable = 0;
                Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_NR_Enable", valEnable, out err);
                valEnable = 0;
                Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_AEC_Enable", valEnable, out err);
            }
            else if (mode == 1)
            {
                valEnable = 1;
                Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_NR_Enable", valEnable, out err);
                valEnable = 0;
                Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_AEC_Enable", valEnable, out err);
            }
            else if (mode == 2)
            {
                valEnable = 0;
                Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_NR_Enable", valEnable, out err);
                valEnable = 1;
                Cmedia.XearSDK.SetProperty(AudioEndpointUID, "AI_AEC_Enable", valEnable, out err);
            }

            return (int)err;
        }

        /// <summary>
        /// A failed read of either property records the error and returns 0, the same value as both
        /// being off.
        /// </summary>
        public int GetAiNrRecordingMode()
        {
            //defaultOff = 0, aiNRMode = 1, aiAECMode = 2
            int valNr = 0, valAec = 0, value = 0;

            Cmedia.XearSDK.CmErr err;
            Cmedia.XearSDK.GetProperty(AudioEndpointUID, "AI_NR_Enable", out value, out err);
            valNr = value;
            if ((int)err != 0)
            {
                lastErrorCode = (int)err;
                lastErrorString = "Unable to find AI_NR_Enable property.";
                return 0;
            }
            Cmedia.XearSDK.GetProperty(AudioEndpointUID, "AI_AEC_Enable", out value, out err);
            valAec = value;
            if ((int)err != 0)
            {
                lastErrorCode = (int)err;
                lastErrorString = "Unable to find AI_AEC_Enable property.";
                return 0;
            }

            // NR set to 1 wins even when AEC is also 1. Values other than 0 and 1 fall through to
            // 0 unless the other flag is 1.
            if (valNr == 0 && valAec == 0)
            {
                return 0;
            }
            else if (valNr == 1)
            {
                return 1;
            }
            else if (valAec == 1)
            {
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// The stored code is the speakerGender value GetDefaultPitchValue expects, where its table
        /// handles 0 and 1.
        /// </summary>
        public int GetSpeakerGender()
        {
            return ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "SpeakerGender");
        }

        public int SetSpeakerGender(int gender)
        {
            return ToolsHelper.SetRegistryDataInt(RVC_REG_SUB_KEY, "SpeakerGender", gender);
        }

        /// <summary>
        /// Always returns 0. The outputs are raw registry integers, and only dummy_check_result is
        /// interpreted elsewhere, by IsAvailable.
        /// </summary>
        public int GetCheckResults(ref int cpuCheckResult, ref int gpuCheckResult, ref int dummyCheckResult)
        {
            cpuCheckResult = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "cpu_check_result");
            gpuCheckResult = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "gpu_check_result");
            dummyCheckResult = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "dummy_check_result");
            return 0;
        }

        /// <summary>
        /// Only a stored value of 1 means the target change is done.
        /// </summary>
        public bool IsChangeTargetDone()
        {
            int nChangeTargetVoiceDone = ToolsHelper.GetRegistryDataInt(RVC_REG_SUB_KEY, "IsChangeTargetDone");
            if (nChangeTargetVoiceDone == 1)
            {
                return true;
            }
            return false;
        }
    }
}
