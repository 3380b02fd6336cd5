/*
 * Thin wrappers over the current user's registry hive. Reads open the subkey read-only and turn
 * the value into text. Writes create the subkey if it is missing and store either a DWORD or a
 * string.
 */
using Microsoft.Win32;

namespace TordaVan.Helpers
{
    /// <summary>
    /// Values under HKEY_CURRENT_USER\subKey. Reads give "" or 0 when the key or value is absent;
    /// writes return 0 on success.
    /// </summary>
    public static class ToolsHelper
    {
        public static string GetRegistryDataString(string subKey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                return key?.GetValue(name)?.ToString() ?? "";
            }
        }

        public static int GetRegistryDataInt(string subKey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                // Any value whose text is not an integer also gives 0, for example "abc" gives 0.
                // A 0 result therefore cannot tell an absent value from a stored zero.
                return int.TryParse(key?.GetValue(name)?.ToString(), out int value) ? value : 0;
            }
        }

        public static int SetRegistryDataInt(string subKey, string name, int value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
            // Always returns 0. A failure shows up instead as an exception from CreateSubKey or
            // SetValue.
            return 0;
        }

        /// <summary>
        /// This overload stores the value as a REG_SZ string, not as a DWORD.
        /// </summary>
        public static int SetRegistryDataInt(string subKey, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
            {
                key.SetValue(name, value, RegistryValueKind.String);
            }
            return 0;
        }
    }
}
