// Stand-in for the vendor's HID SDK (not the real SDK): the called members only. The HID
// endpoints come from the device data; each report written to an endpoint is kept as that
// endpoint's state under its first two bytes, and a battery request (0x55 0x65) is answered
// through the endpoint's registered data callback with the device's battery bytes. A change of the
// device file brings in its HID endpoints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;

namespace Cmedia
{
    public class HIDSDK
    {
        public enum CmHIDEventID { CHE_Unknown, CHE_DeviceToHost, CHE_Removal, CHE_Arrival }

        public delegate void fp_NotifyEventHIDData(IntPtr sdkObj, IntPtr hidEndpointObj, CmHIDEventID eventID, IntPtr data, int dataSize, IntPtr userData);
        public delegate void fp_NotifyEventHIDRemovalArrival(IntPtr sdkObj, IntPtr hidEndpointObj, CmHIDEventID eventID, IntPtr userData);

        public struct CmValueEventCallbackHIDData
        {
            public fp_NotifyEventHIDData callback;
            public IntPtr userData;
        }

        public struct CmValueEventCallbackHIDRemovalArrival
        {
            public fp_NotifyEventHIDRemovalArrival callback;
            public IntPtr userData;
        }

        public class HIDEndpointInfo
        {
            public int VendorID;
            public int ProductID;
            public string UsbDeviceInstanceID = "";
            public int RevisionNumber;
            public int InputReportByteLength;
            public int OutputReportByteLength;
            public int FeatureReportByteLength;
            public bool IsXearHID;
            public bool IsCM108DHID;
            public bool IsXearLED;
            public bool IsHeadTrackingHID;
            public byte[] SupportedHIDEffect = new byte[0];
        }

        const byte BatteryReportID = 0x55;
        const byte BatteryRequest = 0x65;
        const int FirstHandle = 0x100;

        readonly object sync = new object();
        readonly IntPtr sdkObj = new IntPtr(1);
        List<HIDEndpoint> hidEndpoints;
        CmValueEventCallbackHIDRemovalArrival removalArrival;

        public bool Initialize()
        {
            lock (sync)
            {
                hidEndpoints = DeviceFile.Load(watch: true).HIDEndpoints;
            }
            DeviceFile.Changed -= OnDeviceFileChanged;
            DeviceFile.Changed += OnDeviceFileChanged;
            return true;
        }

        /// <summary>
        /// Takes the changed device file's HID endpoints; one whose info is unchanged stays, with its
        /// reports and data callback. The program joins new ones on the rebuild that the audio
        /// SDK's device-state event starts.
        /// </summary>
        void OnDeviceFileChanged(DeviceFile file)
        {
            lock (sync)
            {
                if (hidEndpoints == null) return;
                var kept = hidEndpoints;
                hidEndpoints = file.HIDEndpoints.Select(loaded => kept.FirstOrDefault(x =>
                    JsonConvert.SerializeObject(x.Info) == JsonConvert.SerializeObject(loaded.Info)) ?? loaded).ToList();
            }
        }

        public void Uninitialize()
        {
            DeviceFile.Changed -= OnDeviceFileChanged;
            lock (sync)
            {
                hidEndpoints = null;
            }
        }

        /// <summary>Handles of every HID endpoint; an uninitialised SDK has none.</summary>
        public IntPtr[] GetHIDEndpoints()
        {
            lock (sync)
            {
                return hidEndpoints?.Select((x, i) => new IntPtr(FirstHandle + i)).ToArray() ?? new IntPtr[0];
            }
        }

        public bool GetHIDEndpointInfo(IntPtr hidEndpointObj, out HIDEndpointInfo info)
        {
            lock (sync)
            {
                info = Find(hidEndpointObj)?.Info;
                return info != null;
            }
        }

        public bool SetEventCallbackHIDData(IntPtr hidEndpointObj, CmValueEventCallbackHIDData value)
        {
            lock (sync)
            {
                var ep = Find(hidEndpointObj);
                if (ep == null) return false;
                ep.DataCallback = value;
                return true;
            }
        }

        /// <summary>The stand-in's endpoints never leave, so this callback is only stored.</summary>
        public bool SetEventCallbackHIDRemovalArrival(CmValueEventCallbackHIDRemovalArrival value)
        {
            lock (sync)
            {
                removalArrival = value;
                return true;
            }
        }

        /// <summary>
        /// Writes an output report: it becomes the endpoint's state for its report ID and first
        /// data byte. Fails for an unknown endpoint, an empty report or one longer than the
        /// endpoint's output report.
        /// </summary>
        public bool WriteOutputReport(IntPtr hidEndpointObj, byte[] report)
        {
            byte[] answer = null;
            CmValueEventCallbackHIDData callback;
            lock (sync)
            {
                var ep = Find(hidEndpointObj);
                if (ep == null || report == null || report.Length == 0 || report.Length > ep.Info.OutputReportByteLength) return false;
                ep.Reports[Key(report[0], report.Length > 1 ? report[1] : (byte)0)] = (byte[])report.Clone();
                callback = ep.DataCallback;

                if (report.Length > 1 && report[0] == BatteryReportID && report[1] == BatteryRequest && ep.Battery != null)
                {
                    answer = new byte[Math.Max(ep.Info.InputReportByteLength, 2 + ep.Battery.Length)];
                    answer[0] = BatteryReportID;
                    answer[1] = BatteryRequest;
                    Array.Copy(ep.Battery, 0, answer, 2, ep.Battery.Length);
                }
            }

            if (answer != null && callback.callback != null)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    IntPtr data = Marshal.AllocHGlobal(answer.Length);
                    try
                    {
                        Marshal.Copy(answer, 0, data, answer.Length);
                        callback.callback(sdkObj, hidEndpointObj, CmHIDEventID.CHE_DeviceToHost, data, answer.Length, callback.userData);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(data);
                    }
                });
            }
            return true;
        }

        /// <summary>The last report written to the endpoint with this report ID and first data byte.</summary>
        public bool GetReport(IntPtr hidEndpointObj, byte reportID, byte firstByte, out byte[] report)
        {
            lock (sync)
            {
                report = null;
                var ep = Find(hidEndpointObj);
                return ep != null && ep.Reports.TryGetValue(Key(reportID, firstByte), out report);
            }
        }

        static int Key(byte reportID, byte firstByte) => (reportID << 8) | firstByte;

        HIDEndpoint Find(IntPtr hidEndpointObj)
        {
            int index = hidEndpointObj.ToInt32() - FirstHandle;
            return hidEndpoints != null && index >= 0 && index < hidEndpoints.Count ? hidEndpoints[index] : null;
        }
    }
}
