/*
 * Describes one audio endpoint: its IDs, data flow and jack type, the owning USB device's IDs and
 * revision, driver version, channel count, license categories, and native handles for HID, LED and
 * head-tracking objects. Every field is public, and the constructor gives each one an empty or
 * unknown starting value: Guid.Empty, empty strings, the Unknown enum members, zeros, a new list
 * and zero handles.
 */
using static Cmedia.XearSDK;
using System;
using System.Collections.Generic;

namespace TordaVan.Driver.DeviceInfo
{
    public class JackDeviceInfo
    {
        public Guid audEndptUID;

        public string displayName;

        public string controllerDisplayName;

        public CmDataFlow dataFlow;

        public CmJackType jackType;

        public string endpointID;

        public string instanceID;

        public int usbVendorID;

        public int usbProductID;

        public string usbDeviceInstanceID;

        public string driverVersion;

        public string usbRevisionNumber;

        public int channelCount;

        public string string50;
        /// <summary>
        /// A fresh list per instance, so entries can be added without a null check.
        /// </summary>
        public List<CmLicenseCategory> licenseCategoryList;
        /// <summary>
        /// Each handle stays IntPtr.Zero until a native object is assigned.
        /// </summary>
        public IntPtr CMediaHIDObj;
        public IntPtr CMedia108DHIDObj;
        public IntPtr CMediaLEDObj;
        public IntPtr HeadTrackingHIDObj;

        public JackDeviceInfo()
        {
            audEndptUID = Guid.Empty;
            displayName = "";
            controllerDisplayName = "";
            dataFlow = CmDataFlow.CDF_Unknown;
            jackType = CmJackType.CJT_Unknown;
            endpointID = "";
            instanceID = "";
            usbVendorID = 0;
            usbProductID = 0;
            usbDeviceInstanceID = "";
            driverVersion = "";
            usbRevisionNumber = "";
            channelCount = 0;
            string50 = "";
            licenseCategoryList = new List<CmLicenseCategory>();
            CMediaHIDObj = IntPtr.Zero;
            CMedia108DHIDObj = IntPtr.Zero;
            CMediaLEDObj = IntPtr.Zero;
            HeadTrackingHIDObj = IntPtr.Zero;
        }
    }
}
