/*
 * Reads, writes, checks and deletes single registry values described by RegistryEntry objects.
 * Each public method opens the hive through GetBaseKey, which picks the registry view and resolves
 * the hive name from a static table built once. It then opens the subkey and acts on the named
 * value. Errors are logged through the injected agent log and returned as null, false or a plain
 * return rather than thrown.
 */
using System;
using System.Collections.Generic;
using dradaria.agent.framework.PatchManagement.Persistence;
using Microsoft.Win32;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    public class RegistryEntryUtils
    {
        private readonly IAgentLog _logger;
        /// <summary>
        /// Keyed by full root-key names such as HKEY_CURRENT_USER; the default comparer is
        /// case-sensitive, so names must match exactly.
        /// </summary>
        private static Dictionary<string, RegistryHive> _hiveList;

        static RegistryEntryUtils()
        {
            InitializeHiveList();
        }

        public RegistryEntryUtils(IAgentLog logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns null when the subkey or value is missing and also on error, so callers cannot
        /// tell these cases apart.
        /// </summary>
        public object GetData(RegistryEntry entry)
        {
            try
            {
                using (var baseKey = GetBaseKey(entry))
                {
                    var subKey = baseKey.OpenSubKey(entry.SubKey);
                    var value = subKey?.GetValue(entry.Value);
                    baseKey.Close();
                    return value;
                }
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("RegistryEntryUtils.GetValue => error getting key value [{0}]. {1}", entry.ToString(), e.ToString());
                return null;
            }
        }

        public void SetData(RegistryEntry entry, object data)
        {
            try
            {
                using (var baseKey = GetBaseKey(entry))
                {
                    // Opens an existing subkey for writing without creating it, so writing under a
                    // missing path only ends in a logged error.
                    var subKey = baseKey.OpenSubKey(entry.SubKey, true);
                    subKey.SetValue(entry.Value, data);
                    baseKey.Close();
                }
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("RegistryEntryUtils.SetData => error setting key value [{0}] [{1}]. {2}", entry.ToString(), data, e.ToString());
            }
        }

        public bool ValueExists(RegistryEntry entry)
        {
            bool result;
            try
            {
                using (var baseKey = GetBaseKey(entry))
                {
                    var subKey = baseKey.OpenSubKey(entry.SubKey);
                    // A value counts as present when the subkey exists and GetValue returns
                    // anything, whatever its data.
                    result = subKey != null && subKey.GetValue(entry.Value) != null;
                    baseKey.Close();
                }
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("RegistryValueExists.ValueExists => error getting key value [{0}]. {1}", entry.ToString(), e.ToString());
                return false;
            }
            return result;
        }

        public void DeleteValue(RegistryEntry entry)
        {
            try
            {
                // Checking first keeps RegistryKey.DeleteValue from throwing on an absent value,
                // so deleting a missing value does nothing.
                if (!ValueExists(entry)) return;
                using (var baseKey = GetBaseKey(entry))
                {
                    var subKey = baseKey.OpenSubKey(entry.SubKey, true);
                    if (subKey != null)
                        subKey.DeleteValue(entry.Value);
                    baseKey.Close();
                }
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("RegistryValueExists.DeleteValue => error deleting value [{0}]. {1}", entry.ToString(), e.ToString());
            }
        }

        private RegistryKey GetBaseKey(RegistryEntry entry)
        {
            // On a 64-bit system the 64-bit view is forced, so a 32-bit process reads the native
            // keys rather than the redirected ones.
            var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            return RegistryKey.OpenBaseKey(GetHive(entry), view);
        }

        private static void InitializeHiveList()
        {
            _hiveList = new Dictionary<string, RegistryHive>
            {
                {Registry.LocalMachine.Name, RegistryHive.LocalMachine},
                {Registry.CurrentUser.Name, RegistryHive.CurrentUser},
                {Registry.CurrentConfig.Name, RegistryHive.CurrentConfig},
                {Registry.ClassesRoot.Name, RegistryHive.ClassesRoot},
                {Registry.Users.Name, RegistryHive.Users},
            };
        }

        private RegistryHive GetHive(RegistryEntry entry)
        {
            RegistryHive hive;
            // For example, "hkey_local_machine" misses this case-sensitive lookup, so it is logged
            // and treated as HKLM.
            if (!_hiveList.TryGetValue(entry.Hive, out hive))
            {
                _logger.ErrorFormat("RegistryEntryUtils.GetHive => unknown registry hive [{0}] for subKey [{1}]. Using HKLM instead.", entry.Hive, entry.SubKey);
                hive = RegistryHive.LocalMachine;              
            }
            return hive;
        }
    }
}
