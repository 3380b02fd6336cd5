/*
 * Handles data reports that the HID SDK delivers for registered devices. The report bytes are
 * copied out of native memory, logged in hex and routed by their first byte. Head-tracking reports
 * are split by their second byte into command responses, coordinate reports that only update
 * lastHIDTime, and battery reports passed to the consoles. Reports starting with reportID_XearHID
 * pass their second byte to the driver. Any other 5-byte report is read as a button that fires
 * once per press, using _lastState.
 */
using Cmedia;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using TordaVan.Driver;
using TordaVan.Helpers;


namespace TordaVan
{
    public partial class MainWindow
    {

        #region HID function
        /// <summary>
        /// Runs on the thread the HID SDK calls it from and reaches the UI only through
        /// UpdateBatteryInfo, which dispatches. userData is the window handle given in
        /// InitHIDDevice, and a zero value makes the report be ignored.
        /// </summary>
        void HIDeventCallback(
            System.IntPtr sdkObj,
            System.IntPtr hidEndpointObj,
            HIDSDK.CmHIDEventID eventID,
            System.IntPtr data,
            int dataSize,
            System.IntPtr userData)
        {


            if (userData != IntPtr.Zero)
            {
                // dataSize bytes are copied; the head-tracking command path reads up to index 4,
                // so it needs reports of at least 5 bytes.
                byte[] managedArray = new byte[dataSize];
                Marshal.Copy(data, managedArray, 0, dataSize);

                StringBuilder sb = new StringBuilder();
                sb.Append( $"[DeviceToHostCallback] sdkObj: {sdkObj}, hidEndpointObj: {hidEndpointObj}, data: " );
                for (int idx = 0; idx < managedArray.Length; idx++)
                {
                    sb.Append(managedArray[idx].ToString("X2"));
                    sb.Append(" ");
                }
                Console.WriteLine(sb.ToString());

                if (managedArray[0] == htReportID)
                {
                    if (managedArray[1] == htCommandID)
                    {
                        Console.WriteLine($"Received HID response: 0x{managedArray[2]:X2}");
                        // Every command response passes its third byte to the driver before the
                        // recenter check.
                        DriverInstance.getInstance().UpdateDeviceStatus(managedArray[2]);

                        // 0x55 0x6F 0xC9 0xFF 0xFF Recenter button command
                        if (managedArray[2] == 0xC9 && managedArray[3] == 0xFF && managedArray[4] == 0xFF)
                        {
                            Console.WriteLine($"Received Recenter button command");
                            DriverInstance.getInstance().HeadTrackingReset();
                        }

                    }
                    else if (managedArray[1] == htCoordinateQ4 || managedArray[1] == htCoordinateRAW)
                    {
                        // Coordinate reports are not parsed here; they only record when
                        // head-tracking data last arrived, in milliseconds since system start.
                        DriverInstance.getInstance().lastHIDTime = Environment.TickCount;
                    }
                    else if (managedArray[1] == htBatteryID)
                    {
                        LogHelper.Debug($"hidObj {hidEndpointObj} Received Data: {managedArray[0]:X2} {managedArray[1]:X2} {managedArray[2]:X2} {managedArray[3]:X2}");
                        // Check New Status (Battery Level, connection state.)
                        DriverInstance.getInstance().UpdateDeviceStatus();

                        // Byte 2 is passed as the percentage and byte 3 as the charging value;
                        // UpdateBatteryInfo matches consoles by their HeadTrackingHIDObj.
                        UpdateBatteryInfo(hidEndpointObj, managedArray[2], managedArray[3]);
                    }
                }
                else if (managedArray[0] == reportID_XearHID)
                {
                    // Passes the report's second byte to the driver together with the HID object
                    // that sent it.
                    DriverInstance.getInstance().OnHID_PropertyChanged(hidEndpointObj, managedArray[1]);
                }




                // Any other 5-byte report is also read as a button state from bit 0 of byte 2;
                // head-tracking and Xear HID reports are not. Only a change to Pressed from
                // Released or None triggers, so repeated Pressed reports fire once.
                if (dataSize == 5 && managedArray[0] != htReportID && managedArray[0] != reportID_XearHID)
                {
                    byte rawData = managedArray[2];
                    ButtonState buttonState;
                    if ( (rawData & 0x01) == 0x01 )
                    {
                        buttonState = ButtonState.Pressed;
                    }
                    else if ( (rawData & 0x01) == 0x00 )
                    {
                        buttonState = ButtonState.Released;
                    }
                    else
                    {
                        buttonState = ButtonState.None;
                    }


                    if (_lastState == ButtonState.Released || _lastState == ButtonState.None)
                    {
                        if (buttonState == ButtonState.Pressed)
                        {
                            LogHelper.Debug($"Button pressed, Triggered 7.1 VSS");

                            // Unlike the path for reportID_XearHID, only the HID object is passed,
                            // with no property byte.
                            DriverInstance.getInstance().OnHID_PropertyChanged(hidEndpointObj);
                        }
                    }

                    // Stored on every button report, so a release arms the next press.
                    _lastState = buttonState;
                }
            }
        }
        #endregion
    }
}
