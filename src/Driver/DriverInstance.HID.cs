using Cmedia;
using System;
using System.Linq;
using TordaVan.ControlWindow.ContentControl;
using TordaVan.Helpers;
using static Cmedia.XearSDK;

namespace TordaVan.Driver
{
    public partial class DriverInstance
    {
        /// <summary>Report id of the Xear HID effect report: { 0xED, function id, value }.</summary>
        private const byte reportID_XearHID = 0xED;
        private const byte htReportID = 0x55;
        private const byte htBatteryID = 0x65;
        private const byte htCommandID = 0x6F;
        private const byte htRecenter = 0xC9;

        /// <summary>Tick (Environment.TickCount) of the tracker's last coordinate report.</summary>
        public int lastHIDTime;
        /// <summary>Byte 2 of the tracker's last command response.</summary>
        public byte lastCommandResponse;
        /// <summary>Tick (Environment.TickCount) of the tracker's last command response.</summary>
        public int lastResponseTime;
        /// <summary>Tick (Environment.TickCount) of the tracker's last status (battery) report.</summary>
        public int lastStatusTime;

        public bool HIDSDKInit()
        {
            return hidSDK.Initialize();
        }

        public void HIDSDKUninit()
        {
            hidSDK.Uninitialize();
        }

        public void RegisterHIDCallBack(HIDSDK.CmValueEventCallbackHIDData callbackValue)
        {
            foreach (var hid in hidDeviceList)
            {
                hidSDK.SetEventCallbackHIDData(hid.hidEndpointObj, callbackValue);
            }
        }

        public void SetHIDEventCallbackValue(HIDSDK.CmValueEventCallbackHIDRemovalArrival value)
        {
            hidSDK.SetEventCallbackHIDRemovalArrival(value);
        }

        public byte[] GetSupportedList(IntPtr hidObj)
        {
            return hidDeviceList.FirstOrDefault(x => x.hidEndpointObj == hidObj)?.supportedHIDEffect;
        }

        /// <summary>The effect property behind each HID function id; AINS is the AI noise reduction of either data flow.</summary>
        private static readonly (string property, byte functionId)[] hidFunctions =
        {
            ("Enable_CONLAB_HPSPK_LFX", (byte)Cmid_Func.CONLAB_FUNC_SURROUND),
            ("AI_NR_Enable", (byte)Cmid_Func.CONLAB_FUNC_AINS),
            ("AI_Playback_NR_Enable", (byte)Cmid_Func.CONLAB_FUNC_AINS),
            ("HeadTracking_Enable", (byte)CMID_HIDFunctionType.CONLAB_FUNC_HEAD_TRACKING),
            ("Enable_SS_LFX", (byte)CMID_HIDFunctionType.CONLAB_FUNC_SPEAKER_SHIFTER),
        };

        /// <summary>Tells the device the state of the effect behind the property; other properties have no HID function.</summary>
        public void SetHIDStatus(IntPtr hidObj, string property, byte value)
        {
            foreach (var function in hidFunctions.Where(x => x.property == property))
            {
                if (!hidSDK.WriteOutputReport(hidObj, new byte[] { reportID_XearHID, function.functionId, value }))
                {
                    LogHelper.Warning($"hidObj {hidObj}: writing {property} = {value} failed");
                }
            }
        }

        public void SetHIDStatus(Guid audEndptUID, string property, byte value)
        {
            IntPtr hidObj = deviceList.FirstOrDefault(x => x.audEndptUID == audEndptUID)?.CMediaHIDObj ?? IntPtr.Zero;
            if (hidObj != IntPtr.Zero)
            {
                SetHIDStatus(hidObj, property, value);
            }
        }

        /// <summary>
        /// A device's effect button: toggles the function's property on every endpoint joined to
        /// hidObj that has it.
        /// </summary>
        public void OnHID_PropertyChanged(IntPtr hidObj, byte functionId)
        {
            foreach (var dev in deviceList.Where(x => x.CMediaHIDObj == hidObj))
            {
                foreach (var function in hidFunctions.Where(x => x.functionId == functionId))
                {
                    ToggleProperty(dev.audEndptUID, function.property);
                }
            }
        }

        /// <summary>The 7.1 virtual surround button: toggles the surround of the render endpoint joined to hidObj.</summary>
        public void OnHID_PropertyChanged(IntPtr hidObj)
        {
            foreach (var dev in deviceList.Where(x => x.dataFlow == CmDataFlow.CDF_Render &&
                (x.CMediaHIDObj == hidObj || x.CMedia108DHIDObj == hidObj || x.CMediaLEDObj == hidObj || x.HeadTrackingHIDObj == hidObj)))
            {
                ToggleProperty(dev.audEndptUID, "Enable_CONLAB_HPSPK_LFX");
            }
        }

        /// <summary>An endpoint without the property is left alone.</summary>
        private void ToggleProperty(Guid audEndptUID, string property)
        {
            if (XearSDK.GetProperty(audEndptUID, property, out int value, out CmErr err))
            {
                int newValue = value == 1 ? 0 : 1;
                XearSDK.SetProperty(audEndptUID, property, newValue, out err);
                LogHelper.Debug($"{audEndptUID} {property}: {value} -> {newValue}");
            }
        }

        /// <summary>The answer arrives through the data callback (0x55 0x65 level charging).</summary>
        public bool RequestBattery(IntPtr hidObj)
        {
            return hidSDK.WriteOutputReport(hidObj, new byte[] { htReportID, htBatteryID });
        }

        public void HeadTrackingReset()
        {
            hidSDK.WriteOutputReport(headtrackingDevice.hidObj, new byte[] { htReportID, htCommandID, htRecenter });
        }

        public void UpdateDeviceStatus(byte response)
        {
            lastCommandResponse = response;
            lastResponseTime = Environment.TickCount;
        }

        public void UpdateDeviceStatus()
        {
            lastStatusTime = Environment.TickCount;
        }
    }
}
