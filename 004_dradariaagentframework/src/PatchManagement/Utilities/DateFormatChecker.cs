/*
 * Records whether patch-management date data uses the invariant format. One marker is a DateFormat
 * value under a key in HKLM, the other a dateFormat attribute on the root Applications element of
 * a source XML file. One method writes the registry marker. All three methods log through
 * ThirdPartyMngr and catch their exceptions, and in that case the read methods return false.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Win32;
using dradaria.agent.framework.PatchManagement.Managers;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    class DateFormatChecker
    {
        private const string PatchManagementKey64b = @"SOFTWARE\Wow6432Node\BranoVik Technologies\Patch Management";
        private const string PatchManagementKey32b = @"SOFTWARE\BranoVik Technologies\Patch Management";
        private const string DateFormatKey = "DateFormat";
        private const string InvariantDateFormat = "Invariant";

        public static bool IsInvariantDateFormatInRegistry()
        {
            bool isInvariantInRegistry = false;
            // On a 64-bit OS the Wow6432Node path is used and on a 32-bit OS the plain path; the
            // setter picks the key the same way, so reads and writes meet.
            string regkey = (Environment.Is64BitOperatingSystem) ? PatchManagementKey64b : PatchManagementKey32b;

            try
            {
                using (RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regkey))
                {
                    if (reg != null)
                    {
                        object value = reg.GetValue(DateFormatKey);
                        // Only the exact, case-sensitive text "Invariant" counts; a missing key,
                        // missing value or any other value gives false.
                        isInvariantInRegistry = value != null && value.ToString() == InvariantDateFormat;
                    }
                }

                if (!isInvariantInRegistry)
                {
                    ThirdPartyMngr.Instance.Logger.WarnFormat("Key '{0}' wasn't found in registry. Patch Management data in Registry are stored in local format.", DateFormatKey);
                }
                else
                {
                    ThirdPartyMngr.Instance.Logger.DebugFormat("Registry value of '{0}': {1}", DateFormatKey, InvariantDateFormat);
                }
            }
            catch (Exception ex)
            {
                ThirdPartyMngr.Instance.Logger.ErrorFormat("Could not read Registry key: [{0}] error:{1}", regkey, ex.Message);
            }
            return isInvariantInRegistry;
        }

        public static bool IsInvariantDateFormatInSourceFile(string path)
        {
            try
            {
                XDocument doc = XDocument.Load(path);
                if (doc.Root != null)
                {
                    // The absolute XPath matches only when the document root is Applications with
                    // dateFormat exactly "invariant" in lowercase, unlike the registry's
                    // "Invariant".
                    XElement element = doc.Root.XPathSelectElement("/Applications[@dateFormat='invariant']");
                    return (element != null);
                }
            }
            catch (Exception ex)
            {
                ThirdPartyMngr.Instance.Logger.ErrorFormat("IsInvariantDateFormatInSourceFile: Could not read file: {0}. {1}", path, ex.ToString());
            }
            // Reached on a null root or a load failure; both give false.
            return false;
        }

        public static void SetInvariantDateFormatInRegistry()
        {
            ThirdPartyMngr.Instance.Logger.Debug("Set Invariant date format in registry.");

            string regkey = (Environment.Is64BitOperatingSystem) ? PatchManagementKey64b : PatchManagementKey32b;

            RegistryKey reg = null;
            try
            {
                // Opened writable so SetValue can succeed; when the key is missing it is created,
                // and the finally block disposes whichever handle was obtained.
                reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regkey, true);

                if (reg == null)
                {
                    // create registry
                    reg = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regkey);
                }

                reg.SetValue(DateFormatKey, InvariantDateFormat);
            }
            catch (Exception ex)
            {
                // Write failures are logged with the exception and not rethrown, so callers get no
                // signal that the marker was not stored.
                ThirdPartyMngr.Instance.Logger.Error(string.Format("Could not write '{0}' to Registry key: '{1}'", DateFormatKey, regkey), ex);
            }
            finally
            {
                if (reg != null)
                {
                    reg.Dispose();
                }
            }
        }
    }
}
