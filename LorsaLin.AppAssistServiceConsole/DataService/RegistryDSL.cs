/*
 * Reads and writes string values under HKEY_LOCAL_MACHINE\SOFTWARE\<subKey> in the 32-bit registry
 * view, so Read and Write always address the same location whatever the bitness of the process.
 */
using Microsoft.Win32;

namespace LorsaLin.AppAssistServiceConsole
{
    internal sealed class RegistryDSL
    {
        public static void Write(string subKey, string name, string value)
        {
            var softwareKey = $@"SOFTWARE\{subKey}";
            using RegistryKey baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // Opened writable so SetValue can succeed. When the subkey is absent it is created
            // below, and the handle is closed in finally either way.
            RegistryKey rk = baseRegistryKey.OpenSubKey(softwareKey, true);
            try
            {
                if (rk == null)
                    rk = baseRegistryKey.CreateSubKey(softwareKey);
                rk.SetValue(name, value, RegistryValueKind.String);
            }
            finally
            {
                if (rk != null)
                    rk.Close();
            }
        }

        public static string Read(string subKey, string name)
        {
            var softwareKey = $@"SOFTWARE\{subKey}";
            using RegistryKey baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using RegistryKey rk = baseRegistryKey.OpenSubKey(softwareKey);
            if (rk == null)
            {
                return null;
            }
            // A missing subkey yields null and a missing value yields an empty string, so callers
            // test the result with IsNullOrWhiteSpace, as DeviceIdentificationDSL does.
            return rk.GetValue(name, string.Empty)?.ToString();
        }
    }
}
