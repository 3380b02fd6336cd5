/*
 * Registers two system-wide hotkeys, Ctrl+Alt+[ and Ctrl+Alt+], on a window handle and hooks that
 * window's message loop so WM_HOTKEY messages reach HwndHook. The hook matches the hotkey id
 * carried in wParam and dispatches to one of two handlers: one flips the driver's
 * HeadTracking_Enable property between 0 and 1, and the other asks the driver to reset head
 * tracking. UnregisterHotKey, called with the same handle, releases both ids and detaches the
 * hook.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

using TordaVan.Driver;
namespace TordaVan.Keyboard
{
    class RegisterHotKeyHelper
    {
        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(
             IntPtr hWnd,
             int id,
             uint fsModifiers,
             uint vk);

        //Defining the Hot key

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(
             IntPtr hWnd,
             int id);

        /// <summary>
        /// Win32 modifier flags occupy separate bits, so adding them equals OR-ing them: MOD_ALT +
        /// MOD_CONTROL is 0x0003.
        /// </summary>
        private const uint MOD_ALT = 0x0001;
        private const uint MOD_CONTROL = 0x0002;
        private const uint MOD_SHIFT = 0x0004;
        private const uint MOD_WIN = 0x0008;


        /// <summary>
        /// Each id links a registration to the wParam of its WM_HOTKEY message, so the two ids must
        /// differ and must match between registration, unregistration and the hook.
        /// </summary>
        private const int HOTKEY_ID_3DAudio_Enable = 1;
        private const int HOTKEY_ID_3DAudio_AutoReset = 2;

        //Assign a hotkey
        private const uint VK_OEM_4 = 0xDB;        //[
        private const uint VK_OEM_6 = 0xDD;        //]

        public void RegisterHotKey(IntPtr hWnd)
        {
            //Set the hotkeys : Ctrl+Alt+[ and Ctrl+Alt+]
            RegisterHotKey(hWnd, HOTKEY_ID_3DAudio_Enable, MOD_ALT + MOD_CONTROL, VK_OEM_4);
            RegisterHotKey(hWnd, HOTKEY_ID_3DAudio_AutoReset, MOD_ALT + MOD_CONTROL, VK_OEM_6);
            // FromHwnd returns null when the handle has no WPF HwndSource; the hotkeys are then
            // still registered, but no hook is attached to handle them.
            HwndSource source = HwndSource.FromHwnd(hWnd);
            if (source != null)
            {
                // Each call adds another hook; UnregisterHotKey removes it again.
                source.AddHook(HwndHook);
            }
        }
        /// <summary>
        /// Releases the hotkeys and detaches the message hook added in RegisterHotKey.
        /// </summary>
        public void UnregisterHotKey(IntPtr hWnd)
        {
            //Release the hotkeys
            UnregisterHotKey(hWnd, HOTKEY_ID_3DAudio_Enable);
            UnregisterHotKey(hWnd, HOTKEY_ID_3DAudio_AutoReset);
            HwndSource.FromHwnd(hWnd)?.RemoveHook(HwndHook);
        }

        //Special Constant for when a hotkey is activated
        private const int WM_HOTKEY_MSG_ID = 0x0312;
        //Intercepting with the Hook object
        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            // For WM_HOTKEY, wParam carries the id passed at registration, so comparing it selects
            // the handler. The two ids differ, so at most one branch runs per message, and handled
            // tells WPF the message was consumed.
            if (msg == WM_HOTKEY_MSG_ID && wParam.ToInt32() == HOTKEY_ID_3DAudio_Enable)
            {
                Console.WriteLine("HOTKEY_ID_3DAudio_Enable Pressed.");
                ThreeDAudioEnableHandling();
                handled = true;
            }
            if (msg == WM_HOTKEY_MSG_ID && wParam.ToInt32() == HOTKEY_ID_3DAudio_AutoReset)
            {
                Console.WriteLine("HOTKEY_ID_3DAudio_AutoReset Pressed.");
                ThreeDAudioAutoResetHandling();
                handled = true;
            }

            return IntPtr.Zero;
        }

        //Handling Event
        private void ThreeDAudioEnableHandling()
        {
            int nowVal = 0;
            int targetVal = 0;
            Cmedia.XearSDK.CmErr cmErr;
            Cmedia.XearSDK.GetProperty(
                    DriverInstance.getInstance().headtrackingDevice.Item1, "HeadTracking_Enable",
                        out nowVal, out cmErr);
            // A current value of 1 becomes 0, and any other value becomes 1. The read and the
            // write both target the first item of the driver's headtrackingDevice tuple.
            targetVal = (nowVal == 1) ? 0 : 1;
            Cmedia.XearSDK.SetProperty(
                    DriverInstance.getInstance().headtrackingDevice.Item1, "HeadTracking_Enable",
                        targetVal, out cmErr);
        }

        private void ThreeDAudioAutoResetHandling()
        {
            DriverInstance.getInstance().HeadTrackingReset();
        }
    }
}
