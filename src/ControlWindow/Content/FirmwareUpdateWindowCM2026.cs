using Zalrerel.FirmwareUpdateSDK;

namespace TordaVan.ControlWindow.Content
{
    /// <summary>
    /// Firmware update of the CM2206 device (VID 0x3837, PID 0x6005). No XAML of its own: a
    /// window defined in XAML cannot be the root of another XAML file.
    /// </summary>
    public class FirmwareUpdateWindowCM2026 : FirmwareUpdateWindow
    {
        public FirmwareUpdateWindowCM2026(Window owner)
            : base(owner, CmFirmwareIC.CFI_CM2206, 0x3837, 0x6005)
        {
        }
    }
}
