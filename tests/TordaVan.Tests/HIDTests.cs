/*
 * Drives the driver's HID entry points with two fixed device handles and checks the effect in
 * three ways: through endpoint properties, through the registered HID callback, or through reports
 * read back from hidSDK. The constructor calls TestEnvironment.Start, which reinitializes the SDKs
 * and rebuilds the device list before each test. Tests run one at a time because parallelization
 * is disabled at assembly level, so they can share the driver returned by getInstance.
 */
using Cmedia;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using TordaVan.ControlWindow.ContentControl;
using TordaVan.Driver;
using Xunit;

namespace TordaVan.Tests
{
    public class HIDTests
    {
        private static readonly IntPtr XearHID = new IntPtr(0x100);
        private static readonly IntPtr HeadTrackingHID = new IntPtr(0x102);
        private readonly DriverInstance driver;

        public HIDTests()
        {
            driver = TestEnvironment.Start();
        }

        [Fact]
        public void DeviceButton_TogglesItsPropertyOnEachJoinedEndpoint()
        {
            // One press with the function byte must set the matching property on both Render and
            // Capture.
            driver.OnHID_PropertyChanged(XearHID, (byte)Cmid_Func.CONLAB_FUNC_AINS);
            Assert.Equal(1, TestEnvironment.Get(TestEnvironment.Render, "AI_Playback_NR_Enable"));
            Assert.Equal(1, TestEnvironment.Get(TestEnvironment.Capture, "AI_NR_Enable"));

            // The same press again brings both back to 0, which shows the call toggles the value
            // instead of setting it.
            driver.OnHID_PropertyChanged(XearHID, (byte)Cmid_Func.CONLAB_FUNC_AINS);
            Assert.Equal(0, TestEnvironment.Get(TestEnvironment.Render, "AI_Playback_NR_Enable"));
            Assert.Equal(0, TestEnvironment.Get(TestEnvironment.Capture, "AI_NR_Enable"));
        }

        [Fact]
        public void SurroundButton_OnAnyJoinedHandle_TogglesRenderSurround()
        {
            // No function byte is passed here, only the handle, and the expected result is
            // Render's surround property switched on.
            driver.OnHID_PropertyChanged(HeadTrackingHID);

            Assert.Equal(1, TestEnvironment.Get(TestEnvironment.Render, "Enable_CONLAB_HPSPK_LFX"));
        }

        [Fact]
        public void RequestBattery_AnswerArrivesThroughRegisteredCallback()
        {
            byte[] received = null;
            var done = new ManualResetEventSlim();
            driver.RegisterHIDCallBack(new HIDSDK.CmValueEventCallbackHIDData
            {
                callback = (sdkObj, hidObj, eventID, data, dataSize, userData) =>
                {
                    received = new byte[dataSize];
                    // Copies dataSize bytes out of the native buffer so the test can read them
                    // after the callback returns.
                    Marshal.Copy(data, received, 0, dataSize);
                    done.Set();
                },
            });

            Assert.True(driver.RequestBattery(HeadTrackingHID));

            // The answer arrives asynchronously, so the test waits up to five seconds and fails
            // instead of hanging.
            Assert.True(done.Wait(TimeSpan.FromSeconds(5)));
            // Only the first four bytes are compared, so any later bytes in the answer do not
            // affect the result.
            Assert.Equal(new byte[] { 0x55, 0x65, 80, 3 }, received.Take(4));
        }

        [Fact]
        public void SetHIDStatus_ByEndpoint_WritesFunctionReportToItsHID()
        {
            driver.SetHIDStatus(TestEnvironment.Render, "Enable_SS_LFX", 1);

            // The call names an endpoint GUID but the report is read from XearHID, so the driver
            // must resolve the endpoint to its HID.
            Assert.True(driver.hidSDK.GetReport(XearHID, 0xED, (byte)CMID_HIDFunctionType.CONLAB_FUNC_SPEAKER_SHIFTER, out byte[] report));
            Assert.Equal(new byte[] { 0xED, 0x05, 0x01 }, report);
        }

        [Fact]
        public void HeadTrackingReset_SendsRecentreToTracker()
        {
            driver.HeadTrackingReset();

            Assert.True(driver.hidSDK.GetReport(HeadTrackingHID, 0x55, 0x6F, out byte[] report));
            Assert.Equal(new byte[] { 0x55, 0x6F, 0xC9 }, report);
        }
    }
}
