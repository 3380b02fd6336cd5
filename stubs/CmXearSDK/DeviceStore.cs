// Stand-in for the vendor's driver-side device data (not the real SDK): the audio and HID
// endpoints of the stand-in SDKs, loaded from XearDevices.json beside the program, or from the
// file the environment variable XEARSDK_DEVICES names.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using static Cmedia.XearSDK;

namespace Cmedia
{
    internal class DeviceFile
    {
        public List<AudioEndpoint> Endpoints { get; set; } = new List<AudioEndpoint>();
        public List<HIDEndpoint> HIDEndpoints { get; set; } = new List<HIDEndpoint>();

        internal static DeviceFile Load()
        {
            string path = Environment.GetEnvironmentVariable("XEARSDK_DEVICES");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XearDevices.json");
            }
            return File.Exists(path) ? JsonConvert.DeserializeObject<DeviceFile>(File.ReadAllText(path)) : new DeviceFile();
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
