/*
 * Identifies the machine from two sources, the Windows MachineGuid registry value and the SMBIOS
 * UUID read through WMI, each also offered passed through ToSha256Hash. GetFingerprint joins both
 * raw values. No state is kept, so every call reads the registry and WMI again.
 */
using Microsoft.Win32;
using System;
using System.Management;

namespace dradaria.agent.framework.util
{
    public static class HardwareFingerprint
    {
        public static string GetMachineGuid()
        {
            // The 64-bit view is asked for so a 32-bit process reads the real key, not the
            // redirected WOW6432Node copy.
            using (var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (var cryptoKey = registryKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    if (cryptoKey != null)
                    {
                        return cryptoKey.GetValue("MachineGuid").ToString();
                    }
                }
            }
            // Reached when the Cryptography key is absent.
            return string.Empty;
        }

        public static string GetMachineGuidHash()
        {
            return GetMachineGuid().ToSha256Hash();
        }

        public static string GetSystemUuid()
        {
            string uuid = string.Empty;
            // Any WMI failure is swallowed, leaving the empty string as result.
            try
            {
                ManagementClass mc = new ManagementClass("Win32_ComputerSystemProduct");
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    // Only the first instance with a non-null UUID is used.
                    if (mo["UUID"] != null)
                    {
                        uuid = mo["UUID"].ToString();
                        break;
                    }
                }
            }
            catch (Exception) { }
            return uuid;
        }

        public static string GetSystemUuidHash()
        {
            return GetSystemUuid().ToSha256Hash();
        }

        public static string GetFingerprint()
        {
            // With both sources empty this yields "-", so the fingerprint is never an empty
            // string.
            return $"{GetMachineGuid()}-{GetSystemUuid()}";
        }

        public static string GetFingerprintHash()
        {
            return GetFingerprint().ToSha256Hash();
        }
    }
}
