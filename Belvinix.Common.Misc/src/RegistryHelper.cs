/*
 * Writes the DbgJITDebugLaunchSetting DWORD under the machine-wide .NETFramework registry key,
 * ignoring any failure such as missing write access.
 */
using Microsoft.Win32;

namespace Belvinix.Common.Misc
{
    public static class RegistryHelper
    {
        public static void DbgJITDebugLaunchSetting(uint value)
        {
            try
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\.NETFramework", "DbgJITDebugLaunchSetting",
                    value, RegistryValueKind.DWord);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Always writes the value 1.
        /// </summary>
        public static void SwitchDbgJITDebugLaunchSetting()
        {
            DbgJITDebugLaunchSetting(1);
        }
    }
}
