/*
 * Describes one registry value as a hive name, a subkey path and a value name, with slots for its
 * data and presence. The hive strings are full root-key names, which RegistryEntryUtils maps back
 * to a hive.
 */
using Microsoft.Win32;

namespace dradaria.agent.framework.PatchManagement.Persistence
{
    public class RegistryEntry
    {
        // subKey: full path from 'Software\...' to the desired target key.
        public string Hive { get; set; }
        public string SubKey { get; set; }
        public string Value { get; set; }
        public object Data { get; set; }
        public bool Exists { get; set; }

        /// <summary>
        /// Each constant is a root key's full name, such as HKEY_LOCAL_MACHINE, which is the form
        /// the hive lookup expects.
        /// </summary>
        public static readonly string LocalMachineHive = Registry.LocalMachine.Name;
        public static readonly string CurrentUserHive = Registry.CurrentUser.Name;
        public static readonly string UsersHive = Registry.Users.Name;
        public static readonly string CurrentConfigHive = Registry.CurrentConfig.Name;
        
        public RegistryEntry()
        {
        }

        public RegistryEntry(string hive, string subKey, string value)
        {
            Hive = hive;  
            SubKey = subKey;
            Value = value;
        }

        /// <summary>
        /// For example, hive HKEY_LOCAL_MACHINE, subkey Software\X and value Name give
        /// HKEY_LOCAL_MACHINE\Software\X\Name, the form used in log messages.
        /// </summary>
        public override string ToString()
        {
            return $"{Hive}\\{SubKey}\\{Value}";
        }
    }
}
