// Stand-in for the vendor's Xear audio SDK (not the real SDK): the called members only. Device
// state lives in memory, loaded from the device data at Initialize; what is set is what is read
// back, and every change raises the event callback on a worker thread, as the driver does. A change
// of the device file plugs or unplugs endpoints and changes their sessions and peaks.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Cmedia
{
    public static class XearSDK
    {
        public enum CmErr { CER_Success = 0, CER_Fail, CER_NotInitialized, CER_InvalidParameter, CER_NotFound, CER_NotSupported, CER_LicenseDenied }
        public enum CmDataFlow { CDF_Unknown, CDF_Render, CDF_Capture }
        public enum CmJackType { CJT_Unknown, CJT_Speaker, CJT_Headphone, CJT_Headset, CJT_Microphone, CJT_LineIn, CJT_LineOut, CJT_SPDIF, CJT_HDMI }
        public enum CmDeviceState { CDS_Active = 1, CDS_Disabled = 2, CDS_NotPresent = 4, CDS_Unplugged = 8 }
        public enum CmCallbackType { CCT_Unknown, CCT_DeviceState, CCT_DefaultDevice, CCT_DefaultFormat, CCT_DeviceVolume, CCT_EffectValue, CCT_AudioSession, CCT_Foreground, CCT_SystemDynamicLighting }
        public enum CmDataType { CDT_None, CDT_Int, CDT_String, CDT_ProcessInfo }
        public enum CmLicenseCategory
        {
            CLC_None, CLC_Equalizer10Bands, CLC_SpeakerShifter, CLC_XearSurroundHeadphone, CLC_EnvironmentEffects,
            CLC_XearSingFX_KeyShifting, CLC_XearSingFX_VocalFading, CLC_XearAudioBrilliant, CLC_XearDynamicBass,
            CLC_XearSmartVolume, CLC_XearVoiceClarity, CLC_SurroundMax, CLC_AINoiseReduction, CLC_HeadTracking,
            CLC_MultiChannelEQ, CLC_NoiseGate, CLC_Compressor, CLC_LDR, CLC_AIMagicVoice, CLC_XearSingFX_Echo,
            CLC_NoiseReduction, CLC_XearSingFX_MagicVoice,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ProcessInfo
        {
            public int ProcessID;
            public string FilePath;
        }

        public struct ChannelVolume
        {
            /// <summary>-1 is the master volume.</summary>
            public int Channel;
            public float Volume;
        }

        public struct WaveFormat
        {
            public int SampleRate;
            public int BitsPerSample;
            public int Channels;

            public override string ToString() => $"{Channels} ch, {BitsPerSample} bit, {SampleRate} Hz";
        }

        public delegate void CmFuncPtrCallback(CmCallbackType cbType, Guid audEndptUID, CmDataType datType, int arrLen, IntPtr arrDat, IntPtr usrDat);

        public class EventSettings
        {
            public CmFuncPtrCallback Callback;
            public IntPtr UserData;
        }

        public class EndpointInfo
        {
            public Guid AudEndptUID;
            public string DisplayName = "";
            public string ControllerDisplayName = "";
            public CmDataFlow DataFlow;
            public CmJackType JackType;
            public string EndpointID = "";
            public string InstanceID = "";
            public int UsbVendorID;
            public int UsbProductID;
            public string UsbDeviceInstanceID = "";
            public string DriverVersion = "";
            public string UsbRevisionNumber = "";
            public int ChannelCount;
            public string String50 = "";
            public List<CmLicenseCategory> LicenseCategories = new List<CmLicenseCategory>();
        }

        static readonly object sync = new object();
        static List<AudioEndpoint> endpoints;
        static EventSettings eventSettings = new EventSettings();
        static Timer foregroundTimer;
        static string lastForeground;

        public static bool Initialize(out CmErr err)
        {
            lock (sync)
            {
                endpoints = DeviceFile.Load(watch: true).Endpoints;
            }
            DeviceFile.Changed -= OnDeviceFileChanged;
            DeviceFile.Changed += OnDeviceFileChanged;
            return Done(CmErr.CER_Success, out err);
        }

        public static bool Deinitialize(out CmErr err)
        {
            DeviceFile.Changed -= OnDeviceFileChanged;
            lock (sync)
            {
                endpoints = null;
                foregroundTimer?.Dispose();
                foregroundTimer = null;
            }
            return Done(CmErr.CER_Success, out err);
        }

        /// <summary>
        /// Takes in a change of the device file, matching endpoints by AudEndptUID: an endpoint that
        /// appears is added (CCT_DeviceState, CDS_Active) and one that is gone removed (CCT_DeviceState,
        /// CDS_NotPresent); changed sessions are taken (CCT_AudioSession) and the peaks follow the
        /// file. What the program has set on a kept endpoint stays.
        /// </summary>
        static void OnDeviceFileChanged(DeviceFile file)
        {
            var events = new List<(CmCallbackType, Guid, CmDataType, Array)>();
            lock (sync)
            {
                if (endpoints == null) return;
                foreach (var gone in endpoints.Where(x => !file.Endpoints.Exists(y => y.Info.AudEndptUID == x.Info.AudEndptUID)).ToList())
                {
                    endpoints.Remove(gone);
                    events.Add((CmCallbackType.CCT_DeviceState, gone.Info.AudEndptUID, CmDataType.CDT_Int, new[] { (int)CmDeviceState.CDS_NotPresent }));
                }
                foreach (var loaded in file.Endpoints)
                {
                    var ep = endpoints.FirstOrDefault(x => x.Info.AudEndptUID == loaded.Info.AudEndptUID);
                    if (ep == null)
                    {
                        endpoints.Add(loaded);
                        events.Add((CmCallbackType.CCT_DeviceState, loaded.Info.AudEndptUID, CmDataType.CDT_Int, new[] { (int)CmDeviceState.CDS_Active }));
                        continue;
                    }
                    ep.Peaks = loaded.Peaks;
                    if (!ep.Sessions.SequenceEqual(loaded.Sessions))
                    {
                        ep.Sessions = loaded.Sessions;
                        events.Add((CmCallbackType.CCT_AudioSession, ep.Info.AudEndptUID, CmDataType.CDT_None, null));
                    }
                }
            }
            foreach (var (cbType, audEndptUID, datType, payload) in events)
            {
                Raise(cbType, audEndptUID, datType, payload);
            }
        }

        /// <summary>
        /// Registers the event callback; while one is registered the foreground process is
        /// watched and reported as CCT_Foreground.
        /// </summary>
        public static bool SetEventSettings(EventSettings settings, out CmErr err)
        {
            lock (sync)
            {
                eventSettings = settings ?? new EventSettings();
                foregroundTimer?.Dispose();
                foregroundTimer = eventSettings.Callback == null ? null : new Timer(_ => WatchForeground(), null, 500, 500);
            }
            return Done(CmErr.CER_Success, out err);
        }

        /// <summary>The stand-in has no licence server: every activation is refused.</summary>
        public static bool ActivateLicense(Guid appGuid, out CmErr err)
        {
            return Done(CmErr.CER_LicenseDenied, out err);
        }

        public static bool GetEndpoints(out EndpointInfo[] list, out CmErr err)
        {
            lock (sync)
            {
                list = endpoints?.Select(x => x.Info).ToArray() ?? new EndpointInfo[0];
                return Done(endpoints == null ? CmErr.CER_NotInitialized : CmErr.CER_Success, out err);
            }
        }

        public static bool GetDefaultDevice(CmDataFlow dataFlow, out Guid audEndptUID, out CmErr err)
        {
            lock (sync)
            {
                audEndptUID = endpoints?.FirstOrDefault(x => x.IsDefault && x.Info.DataFlow == dataFlow)?.Info.AudEndptUID ?? Guid.Empty;
                return Done(audEndptUID == Guid.Empty ? CmErr.CER_NotFound : CmErr.CER_Success, out err);
            }
        }

        public static bool SetDefaultDevice(Guid audEndptUID, out CmErr err)
        {
            lock (sync)
            {
                var ep = Find(audEndptUID, out err);
                if (ep == null) return false;
                foreach (var other in endpoints.Where(x => x.Info.DataFlow == ep.Info.DataFlow))
                {
                    other.IsDefault = other == ep;
                }
            }
            Raise(CmCallbackType.CCT_DefaultDevice, audEndptUID, CmDataType.CDT_None, null);
            return true;
        }

        public static bool GetDeviceFormats(Guid audEndptUID, out WaveFormat[] formats, out CmErr err)
        {
            lock (sync)
            {
                formats = Find(audEndptUID, out err)?.Formats.ToArray() ?? new WaveFormat[0];
                return err == CmErr.CER_Success;
            }
        }

        public static bool GetDefaultFormat(Guid audEndptUID, out WaveFormat format, out CmErr err)
        {
            lock (sync)
            {
                var ep = Find(audEndptUID, out err);
                format = default;
                if (ep == null) return false;
                if (ep.DefaultFormat < 0 || ep.DefaultFormat >= ep.Formats.Count) return Done(CmErr.CER_NotFound, out err);
                format = ep.Formats[ep.DefaultFormat];
                return true;
            }
        }

        public static bool SetDefaultFormat(Guid audEndptUID, WaveFormat format, out CmErr err)
        {
            lock (sync)
            {
                var ep = Find(audEndptUID, out err);
                if (ep == null) return false;
                int index = ep.Formats.IndexOf(format);
                if (index < 0) return Done(CmErr.CER_NotSupported, out err);
                ep.DefaultFormat = index;
            }
            Raise(CmCallbackType.CCT_DefaultFormat, audEndptUID, CmDataType.CDT_None, null);
            return true;
        }

        public static bool GetAudioSessions(Guid audEndptUID, out ProcessInfo[] sessions, out CmErr err)
        {
            lock (sync)
            {
                sessions = Find(audEndptUID, out err)?.Sessions.ToArray() ?? new ProcessInfo[0];
                return err == CmErr.CER_Success;
            }
        }

        public static bool GetProperty(Guid audEndptUID, string propName, out int value, out CmErr err)
        {
            lock (sync)
            {
                value = 0;
                var ep = Find(audEndptUID, out err);
                if (ep == null) return false;
                if (propName == null || !ep.Properties.TryGetValue(propName, out value)) return Done(CmErr.CER_NotSupported, out err);
                return true;
            }
        }

        /// <summary>
        /// Float properties: "VolumeLevelScalar" (channel -1 is the master volume) and
        /// "PeakValue" (channel -1 gives every channel's peak).
        /// </summary>
        public static bool GetProperty(Guid audEndptUID, string propName, out float[] values, out CmErr err, int channel = -1)
        {
            lock (sync)
            {
                values = new float[1];
                var ep = Find(audEndptUID, out err);
                if (ep == null) return false;
                float[] source;
                if (propName == "VolumeLevelScalar") source = channel == -1 ? new[] { ep.Volume } : ep.ChannelVolumes;
                else if (propName == "PeakValue") source = ep.Peaks;
                else return Done(CmErr.CER_NotSupported, out err);

                if (channel == -1) values = (float[])source.Clone();
                else if (channel >= 0 && channel < source.Length) values = new[] { source[channel] };
                else return Done(CmErr.CER_InvalidParameter, out err);
                return true;
            }
        }

        public static bool SetProperty(Guid audEndptUID, string propName, int value, out CmErr err)
        {
            lock (sync)
            {
                var ep = Find(audEndptUID, out err);
                if (ep == null) return false;
                if (propName == null || !ep.Properties.ContainsKey(propName)) return Done(CmErr.CER_NotSupported, out err);
                ep.Properties[propName] = value;
            }
            if (propName == "Mute")
                Raise(CmCallbackType.CCT_DeviceVolume, audEndptUID, CmDataType.CDT_None, null);
            else
                Raise(CmCallbackType.CCT_EffectValue, audEndptUID, CmDataType.CDT_String, new[] { propName });
            return true;
        }

        public static bool SetProperty(Guid audEndptUID, string propName, ChannelVolume volume, out CmErr err)
        {
            lock (sync)
            {
                var ep = Find(audEndptUID, out err);
                if (ep == null) return false;
                if (propName != "VolumeLevelScalar") return Done(CmErr.CER_NotSupported, out err);
                if (volume.Volume < 0 || volume.Volume > 1) return Done(CmErr.CER_InvalidParameter, out err);
                if (volume.Channel == -1) ep.Volume = volume.Volume;
                else if (volume.Channel >= 0 && volume.Channel < ep.ChannelVolumes.Length) ep.ChannelVolumes[volume.Channel] = volume.Volume;
                else return Done(CmErr.CER_InvalidParameter, out err);
            }
            Raise(CmCallbackType.CCT_DeviceVolume, audEndptUID, CmDataType.CDT_None, null);
            return true;
        }

        /// <summary>
        /// Copies the native payload of an event into a managed array: int[], string[] or
        /// ProcessInfo[] by data type; no payload gives an empty int[].
        /// </summary>
        public static bool ToCSWrappedArray(CmDataType datType, int arrLen, IntPtr arrDat, out object csArrDat)
        {
            csArrDat = null;
            if (arrLen < 0 || (arrLen > 0 && arrDat == IntPtr.Zero)) return false;
            switch (datType)
            {
                case CmDataType.CDT_None:
                case CmDataType.CDT_Int:
                    var ints = new int[arrLen];
                    if (arrLen > 0) Marshal.Copy(arrDat, ints, 0, arrLen);
                    csArrDat = ints;
                    return true;
                case CmDataType.CDT_String:
                    var ptrs = new IntPtr[arrLen];
                    if (arrLen > 0) Marshal.Copy(arrDat, ptrs, 0, arrLen);
                    csArrDat = ptrs.Select(p => Marshal.PtrToStringUni(p)).ToArray();
                    return true;
                case CmDataType.CDT_ProcessInfo:
                    int size = Marshal.SizeOf(typeof(ProcessInfo));
                    csArrDat = Enumerable.Range(0, arrLen).Select(i => (ProcessInfo)Marshal.PtrToStructure(arrDat + i * size, typeof(ProcessInfo))).ToArray();
                    return true;
            }
            return false;
        }

        static bool Done(CmErr result, out CmErr err)
        {
            err = result;
            return result == CmErr.CER_Success;
        }

        static AudioEndpoint Find(Guid audEndptUID, out CmErr err)
        {
            var ep = endpoints?.FirstOrDefault(x => x.Info.AudEndptUID == audEndptUID);
            err = endpoints == null ? CmErr.CER_NotInitialized : ep == null ? CmErr.CER_NotFound : CmErr.CER_Success;
            return ep;
        }

        /// <summary>
        /// Marshals the payload to native memory and calls the registered callback on a worker
        /// thread; the memory is freed when the callback returns.
        /// </summary>
        static void Raise(CmCallbackType cbType, Guid audEndptUID, CmDataType datType, Array payload)
        {
            EventSettings settings;
            lock (sync) settings = eventSettings;
            if (settings.Callback == null) return;

            ThreadPool.QueueUserWorkItem(_ =>
            {
                var allocated = new List<IntPtr>();
                IntPtr data = IntPtr.Zero;
                int length = payload?.Length ?? 0;
                try
                {
                    if (payload is string[] strings)
                    {
                        data = Marshal.AllocHGlobal(IntPtr.Size * length);
                        var ptrs = strings.Select(s => Marshal.StringToHGlobalUni(s)).ToArray();
                        allocated.AddRange(ptrs);
                        Marshal.Copy(ptrs, 0, data, length);
                    }
                    else if (payload is int[] ints)
                    {
                        data = Marshal.AllocHGlobal(sizeof(int) * length);
                        Marshal.Copy(ints, 0, data, length);
                    }
                    else if (payload is ProcessInfo[] infos)
                    {
                        int size = Marshal.SizeOf(typeof(ProcessInfo));
                        data = Marshal.AllocHGlobal(size * length);
                        for (int i = 0; i < length; i++) Marshal.StructureToPtr(infos[i], data + i * size, false);
                    }
                    settings.Callback(cbType, audEndptUID, datType, length, data, settings.UserData);
                }
                finally
                {
                    if (payload is ProcessInfo[])
                    {
                        int size = Marshal.SizeOf(typeof(ProcessInfo));
                        for (int i = 0; i < length; i++) Marshal.DestroyStructure(data + i * size, typeof(ProcessInfo));
                    }
                    allocated.ForEach(Marshal.FreeHGlobal);
                    if (data != IntPtr.Zero) Marshal.FreeHGlobal(data);
                }
            });
        }

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        /// <summary>Reports the foreground window's process when it changes (Windows only).</summary>
        static void WatchForeground()
        {
            try
            {
                GetWindowThreadProcessId(GetForegroundWindow(), out int pid);
                string path = Process.GetProcessById(pid).MainModule.FileName;
                if (path == lastForeground) return;
                lastForeground = path;
                Raise(CmCallbackType.CCT_Foreground, Guid.Empty, CmDataType.CDT_ProcessInfo, new[] { new ProcessInfo { ProcessID = pid, FilePath = path } });
            }
            catch (Exception)
            {
                // No foreground window API here, or the process is gone or not accessible.
            }
        }
    }
}
