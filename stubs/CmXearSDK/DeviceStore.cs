// Stand-in for the vendor's driver-side device data (not the real SDK): the audio and HID
// endpoints of the stand-in SDKs, loaded from XearDevices.json beside the program, or from the
// file the environment variable XEARSDK_DEVICES names. The file an SDK loaded is watched while the
// program runs, and each change is handed to the SDKs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using static Cmedia.XearSDK;

namespace Cmedia
{
    internal class DeviceFile
    {
        public List<AudioEndpoint> Endpoints { get; set; } = new List<AudioEndpoint>();
        public List<HIDEndpoint> HIDEndpoints { get; set; } = new List<HIDEndpoint>();

        /// <summary>Raised on a worker thread with the file's new content when the watched file changes.</summary>
        internal static event Action<DeviceFile> Changed;

        static readonly object watchSync = new object();
        static string watchedPath;
        static DateTime watchedWriteTime;
        static Timer watchTimer;

        /// <summary>Reads the device file; with watch, its later changes are raised as Changed.</summary>
        internal static DeviceFile Load(bool watch = false)
        {
            string path = Environment.GetEnvironmentVariable("XEARSDK_DEVICES");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XearDevices.json");
            }
            if (watch)
            {
                lock (watchSync)
                {
                    watchedPath = path;
                    watchedWriteTime = File.GetLastWriteTimeUtc(path);
                    watchTimer = watchTimer ?? new Timer(_ => Poll(), null, 1000, 1000);
                }
            }
            return Read(path);
        }

        static DeviceFile Read(string path)
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<DeviceFile>(File.ReadAllText(path)) : new DeviceFile();
        }

        /// <summary>
        /// Once a second: when the watched file's write time has changed, reads it and raises
        /// Changed. A file caught half written is read again on the next tick.
        /// </summary>
        static void Poll()
        {
            DeviceFile file;
            lock (watchSync)
            {
                DateTime writeTime = File.GetLastWriteTimeUtc(watchedPath);
                if (writeTime == watchedWriteTime) return;
                try
                {
                    file = Read(watchedPath);
                }
                catch (Exception e) when (e is IOException || e is JsonException)
                {
                    return;
                }
                if (file == null) return;
                watchedWriteTime = writeTime;
            }
            Changed?.Invoke(file);
        }
    }

    internal class AudioEndpoint
    {
        public EndpointInfo Info { get; set; } = new EndpointInfo();
        public bool IsDefault { get; set; }
        public float Volume { get; set; }
        public float[] ChannelVolumes { get; set; } = new float[0];
        public float[] Peaks { get; set; } = new float[0];
        public Dictionary<string, int> Properties { get; set; } = new Dictionary<string, int>();
        public List<ProcessInfo> Sessions { get; set; } = new List<ProcessInfo>();
        public List<WaveFormat> Formats { get; set; } = new List<WaveFormat>();
        public int DefaultFormat { get; set; }
    }

    internal class HIDEndpoint
    {
        public HIDSDK.HIDEndpointInfo Info { get; set; } = new HIDSDK.HIDEndpointInfo();
        /// <summary>Bytes 2 and 3 of the answer to a battery request: level and charging state.</summary>
        public byte[] Battery { get; set; }
        [JsonIgnore] public Dictionary<int, byte[]> Reports = new Dictionary<int, byte[]>();
        [JsonIgnore] public HIDSDK.CmValueEventCallbackHIDData DataCallback;
    }
}
