/*
 * Holds the USB/HID identity of one device, its report lengths, a native HID endpoint handle,
 * capability flags and the list of supported effects, all as public mutable fields. The
 * constructor sets numbers to zero, strings to empty, flags to false and the handle to
 * IntPtr.Zero, so an unfilled instance reads as an unsupported device rather than holding nulls.
 */
using System;
using static Cmedia.XearSDK;
using TordaVan.Helpers;
using TordaVan.Driver.Settings;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Runtime.Remoting.Messaging;

namespace TordaVan.Driver.DeviceInfo
{
    public class HIDDeviceInfo
    {
        /// <summary>
        /// USB/HID basic infomation
        /// </summary>
        public int vendorID; 

        public int productID;

        public string usbDeviceInstanceID;

        public int revisionNumber;

        public int inputReportByteLength;

        public int outputReportByteLength;

        public int featureReportByteLength;

        /// <summary>
        /// Store 'IDeviceHIDEndpoint Interface'
        /// </summary>
        public IntPtr hidEndpointObj;

        public bool isSupportCM108DHID;

        /// <summary>
        /// Is support audio effect control and read.
        /// </summary>
        public bool isSupportXearHID;

        /// <summary>
        /// Is support LED control.
        /// </summary>
        public bool isSupportXearLED;
        
        public bool isSupportHeadTrackingHID;

        /// <summary>
        /// Starts as an empty array rather than null, so callers can read its Length without a null
        /// check.
        /// </summary>
        public byte[] supportedHIDEffect;

        public HIDDeviceInfo()
        {
            vendorID = 0;
            productID = 0;
            usbDeviceInstanceID = "";
            revisionNumber = 0;
            inputReportByteLength = 0;
            outputReportByteLength = 0;
            featureReportByteLength = 0;
            // IntPtr.Zero marks that no endpoint interface is held yet.
            hidEndpointObj = IntPtr.Zero;
            isSupportXearHID = false;
            isSupportXearLED = false;
            isSupportHeadTrackingHID = false;
            isSupportCM108DHID = false;
            supportedHIDEffect = new byte[0];
        }
    }
}
