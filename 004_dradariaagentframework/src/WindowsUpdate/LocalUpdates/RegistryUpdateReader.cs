/*
 * Collects installed-update records from the local machine's registry. GetInstalledUpdates chooses
 * a Vista-or-later or an XP-or-earlier path. Each path reads several registry locations into
 * separate lists, each tagged with its origin, and folds them into one list with Merge before
 * Utilities adds URLs. In Merge the first list to hold a record keeps its values, and later lists
 * only fill that record's null fields. Component Based Servicing packages are read from the
 * registry and their .mum files and then filtered by state and visibility. Installer UserData
 * patches are read three key levels deep, and other locations are walked recursively.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Win32;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.WindowsUpdate.LocalUpdates
{
    /// <summary>
    /// Utility class to search and process information about update from registry.
    /// </summary>
    public class RegistryUpdateReader
    {
        private readonly AgentLog _logger;
        private readonly Utilities _ut;
         
        public RegistryUpdateReader()
        {
            _logger = AgentLog.GetLogger(AgentLog.LoggerType.WindowsUpdate);
            _ut = new Utilities();
        }

        /// <summary>
        /// Gets local updates from windows registry
        /// </summary>
        /// <returns> List of InstalledUpdateRecord </returns>
        public List<InstalledUpdateRecord> GetInstalledUpdates()
        {
            // The version check alone picks which set of registry locations is read.
            if (!_ut.IsWindowsVistaOrLater())
            {
                return GetInstalledUpdateXpOrEarlier();
            }
            return GetInstalledUpdateVistaOrLater();
        }

        /// <summary>
        /// Executable on Windows Vista or later
        /// </summary>
        /// <returns>  List of InstalledUpdateRecord </returns>
        private List<InstalledUpdateRecord> GetInstalledUpdateVistaOrLater()
        {
            // On 64-bit Windows both locations are read under Wow6432Node, so the one
            // Is64BitWindows check governs both paths.
            var updateRegistryLocation = Utility.Is64BitWindows() ? @"SOFTWARE\Wow6432Node\Microsoft\Updates" : @"SOFTWARE\Microsoft\Updates";
            var softwareInstalledLocation = Utility.Is64BitWindows() ? @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" : @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

           
            // All four sources are read in full before any merging, and each list is already
            // deduplicated within itself.
            var resultCbs = ResultFromLocationCbs();
            var resultUd = ResultFromLocationUd();
            var resultUpdates = ResultFromLocation(updateRegistryLocation);
            var resultSoftware = ResultFromLocation(softwareInstalledLocation);

            var final = new List<InstalledUpdateRecord>();

            // Merge order sets priority: Updates, then Uninstall, then UserData, then CBS. A CBS
            // record that matches an earlier one only fills gaps. If an Updates record has a null
            // URL and its CBS match has one, the URL comes from CBS while the name stays from
            // Updates.
            Merge(ref resultUpdates, ref final);
            Merge(ref resultSoftware, ref final);
            Merge(ref resultUd, ref final);
            Merge(ref resultCbs, ref final);

            // URLs are added only after merging, so this step sees each record once with whatever
            // URL the sources supplied.
            _ut.AddUrl(ref final);
            PrintUpdates(ref final, "Final result after merging and updating url", true);
            return final;
        }

        /// <summary>
        /// Executable on Windows XP and earlier
        /// </summary>
        /// <returns> List of InstalledUpdateRecord </returns>
        private List<InstalledUpdateRecord> GetInstalledUpdateXpOrEarlier()
        {
            // The XP path reads the Hotfix location and UserData but not CBS. It merges the
            // Uninstall results first, so they take priority there.
            var resultXpUpdates = ResultFromLocation(@"SOFTWARE\Microsoft\Updates");
            var resultXpUninstall = ResultFromLocation(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            var resultUpdates = ResultFromLocation(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Hotfix");
            var resultUd = ResultFromLocationUd();
            var final = new List<InstalledUpdateRecord>();

            Merge(ref resultXpUninstall, ref final);
            Merge(ref resultXpUpdates, ref final);
            Merge(ref resultUpdates, ref final);
            Merge(ref resultUd, ref final);

            _ut.AddUrl(ref final);
            PrintUpdates(ref final, "Final result after merging and updating url", true);
            return final;
        }

        /// <summary>
        /// Searches registry at Vista and later specific location. 
        /// </summary>
        /// <returns> List of InstalledUpdateRecord </returns>
        private List<InstalledUpdateRecord> ResultFromLocationCbs()
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("RUR::ResultFromLocationCbs => ******************* START Component Based Servicing ****************");
            }
            var result = new List<InstalledUpdateRecord>();

            // Each package subkey under Component Based Servicing is a candidate. Its name must
            // pass the Package-before-KB test and its InstallClient value must match before it is
            // read further.
            var keyNames = RegistryUtil.GetSubKeyNames(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages");
            
            for (var i = 0; i < keyNames.Length; i++)
            {
                if (IsValidKBPackageLocation(keyNames[i]))
                {
                    var cKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages\" + keyNames[i];
                    if (IsValidKBPackage(cKeyName))
                    {
                        // The record starts with state and visibility from the registry; the .mum
                        // file then supplies name, URL, KB and release type.
                        var iur = CreateUpdateRecordCbs(cKeyName);
                        try
                        {
                            // If the file cannot be loaded, ReadMumFile logs and returns, and the
                            // record keeps only state and visibility. If a needed attribute is
                            // absent, the exception lands in the catch below and the record is
                            // skipped.
                            ReadMumFile(keyNames[i], ref iur);
                            int index;
                            // Records matching one already collected from an earlier package are
                            // dropped.
                            if (!_ut.ContainsInstalledUpdateRecord(ref result, iur, out index))
                            {
                                result.Add(iur);
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.WarnFormat("RUR::ResultFromLocationCbs => error in MUM file, skipping record [{0}]. {1}", keyNames[i], e);
                        }
                    }
                }
            }
            // Every CBS record gets the same origin, the Packages root path.
            _ut.AddOrigin(ref result, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages");
            PrintUpdates(ref result, "Result from Component Based Servicing", true);

            // Records are logged before filtering, so the log shows both the full and the kept
            // sets. A record is kept only when CurrentState is 0x70 or 0x60 and Visibility is 1.
            var filterResult = new List<InstalledUpdateRecord>();
            foreach (var i in result)
            {
                if (i.CurrentState == 0x70 || i.CurrentState == 0x60)
                {
                    if (i.Visibility == 0x1)
                    {
                        filterResult.Add(i);
                    }
                }
            }

            result = filterResult;
            PrintUpdates(ref result, "Filtered result from Component Based Servicing", false);
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("RUR::ResultFromLocationCbs => ******************* END Component Based Servicing ****************\n");
            }
            return result;
        }

        /// <summary>
        /// Opens the specified .mum file and gets the required information and sets it to the InstalledUpdateRecord
        /// </summary>
        /// <param name="r"></param>
        private void ReadMumFile(string filename, ref InstalledUpdateRecord r)
        {
            // The file name is the registry package key name plus ".mum" under the Windows
            // servicing\Packages folder.
            var path = Utility.GetWindowsDirectory() + @"\servicing\Packages\" + filename + @".mum";
            var xmlDoc = new XmlDocument();
            // A null resolver stops the XML loader from fetching external DTDs or entities the
            // file may reference.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(path);
            }
            catch(Exception e)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("RUR::ReadMumFile => Failed to read {0}. {1}", path, e);
                }
                return;
            }
            
            //read data from assembly
            var assemblies = xmlDoc.GetElementsByTagName("assembly");
            // Only the first assembly element is used. If it lacks the description or
            // supportInformation attribute, reading InnerText throws and the caller skips the
            // record.
            if (assemblies.Count >= 1)
            {
                var assembly = (XmlElement) assemblies[0];
                r.Name = assembly.Attributes["description"].InnerText;
                r.Url = assembly.Attributes["supportInformation"].InnerText;
            }
            //read data from package
            var packages = xmlDoc.GetElementsByTagName("package");
            if (packages.Count >= 1)
            {
                var package = (XmlElement)packages[0];
                // The package identifier replaces any KB set earlier, and the release type comes
                // from the same first package element.
                r.Kb = package.Attributes["identifier"].InnerText;
                r.ReleaseType = package.Attributes["releaseType"].InnerText;
            }
        }

        /// <summary>
        /// Each numeric conversion has its own guard, so a bad CurrentState still lets Visibility
        /// be read. A failed field keeps the record's default value, and the record is always
        /// returned.
        /// </summary>
        private InstalledUpdateRecord CreateUpdateRecordCbs(string path)
        {
            var iur = new InstalledUpdateRecord();
            var currentState = RegistryUtil.ReadRegKey64Numeric(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, path, "CurrentState");
            var visibility = RegistryUtil.ReadRegKey64Numeric(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, path, "Visibility");
            try
            {
                iur.CurrentState = Convert.ToInt32(currentState);
            }
            catch (Exception e)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("RUR::CreateUpdateRecordCBS => {0}", e);
                }
            }
            try
            {
                iur.Visibility = Convert.ToInt32(visibility);
            }
            catch (Exception e)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("RUR::CreateUpdateRecordCBS => {0}", e);
                }
            }
            return iur;
        }

        private bool IsValidKBPackage(string path)
        {
            // Only a package whose InstallClient equals "WindowsUpdateAgent", ignoring case,
            // passes; a null value fails the comparison.
            var installClient = RegistryUtil.ReadRegKey64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE,
                path, "InstallClient");
            return string.Equals(installClient, "WindowsUpdateAgent", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsValidKBPackageLocation(string location)
        {
            // Both searches ignore case and use first occurrences. Example: "Package_for_KB123"
            // has Package at 0 and KB at 12, so it passes. "KB123_Package" fails because KB comes
            // first, and a name without KB fails outright.
            var indexOfPackage = location.IndexOf("Package", StringComparison.OrdinalIgnoreCase);
            if (indexOfPackage == -1)
            {
                return false;
            }
            var indexOfKb = location.IndexOf("KB", StringComparison.OrdinalIgnoreCase);
            if (indexOfKb == -1)
            {
                return false;
            }
            if (indexOfPackage >= indexOfKb)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Executable on Windows Vista and later.
        /// Searches location related to Vista and later Windows OS for updates information.
        /// </summary>
        /// <returns></returns>
        private List<InstalledUpdateRecord> ResultFromLocationUd()
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("RUR::ResultFromLocationUd => ********************* START UserData *******************");
            }

            var result = new List<InstalledUpdateRecord>();
            // Walks three levels, each UserData subkey's Products, each product's Patches and each
            // patch key, and builds one record per patch key.
            var keyNames = RegistryUtil.GetSubKeyNames(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData");
            foreach (var key in keyNames)
            {
                var keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\" + key + @"\Products";
                var keyNames1 = RegistryUtil.GetSubKeyNames(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, keyName);
                foreach (var key1 in keyNames1)
                {
                    var cKeyName = keyName + @"\" + key1 + "\\Patches";
                    var keyNames2 = RegistryUtil.GetSubKeyNames(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, cKeyName);
                    foreach (var key2 in keyNames2)
                    {
                        var ccKeyName = cKeyName + @"\" + key2;
                        var iur = CreateUpdateRecordUd(ccKeyName);
                        int index;
                        // A patch key is kept only if its record passes the KB and name checks and
                        // has no match already collected.
                        if (iur.IsValidKb() && iur.IsValidName() && !_ut.ContainsInstalledUpdateRecord(ref result, iur, out index))
                        {
                            result.Add(iur);
                        }
                    }
                }
            }
            // Dates are corrected before origins are added; both steps act on the deduplicated
            // list.
            _ut.CorrectDateForPlainFormat(ref result);
            _ut.AddOrigin(ref result, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData");
            PrintUpdates(ref result, "Result from location SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData", false);
            if(_logger.IsDebugEnabled)
            {
                _logger.Debug("RUR::ResultFromLocationUd => ********************* END UserData *******************\n");
            }
            return result;
        }

        /// <summary>
        /// Creates InstalledUpdateRecord based on given key
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private InstalledUpdateRecord CreateUpdateRecordUd(string path)
        {
            var iur = new InstalledUpdateRecord();
            // The KB starts as the last path segment, so "...\Patches\ABC" gives "ABC";
            // AutoCorrectKb then adjusts it after the name and date are read.
            var splitKey = path.Split(new[] {"\\"}, StringSplitOptions.RemoveEmptyEntries);
            if (splitKey.Length != 0)
            {
                iur.Kb = splitKey[splitKey.Length - 1];
            }

            // The name comes from DisplayName and the installed date from the Installed value of
            // the same patch key.
            iur.Name = RegistryUtil.ReadRegKey64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, path, "DisplayName");
            iur.InstalledDate = RegistryUtil.ReadRegKey64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, path, "Installed");
            iur.AutoCorrectKb();
            return iur;
        }

        /// <summary>
        /// Generic function to get results from the given location and store them in the list of InstalledUpdateRecord.
        /// This list is returned back to the caller.
        /// </summary>
        /// <param name="location"></param>
        private List<InstalledUpdateRecord> ResultFromLocation(string location)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("RUR::ResultFromLocation => ********************* START {0} *******************", location);
            }
            var result = new List<InstalledUpdateRecord>();
            // A missing key, or an error opening it, yields null, and an empty list is returned
            // without walking or logging entries.
            var key = OpenSubKeySafe(location);
            if (key == null)
            {
                if (_logger.IsDebugEnabled)
                {
                    _logger.DebugFormat("RUR::ResultFromLocation => ********************* END {0} *******************\n", location);
                }
                return result;
            }
            // ExtractUpdates closes every subkey it opens and also closes the key it is given.
            ExtractUpdates(key, ref result);
            key.Close();
            // Unlike the UserData reader, origins here are tagged before dates are corrected.
            _ut.AddOrigin(ref result, location);
            _ut.CorrectDateForPlainFormat(ref result);
            PrintUpdates(ref result, "Result from location " + location, false);
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("RUR::ResultFromLocation => ********************* END {0} *******************\n", location);
            }
            return result;
        }

        /// <summary>
        /// Private function to process, ideally, the root registry subkeys and add their valid values to the List of InstalledUpdateRecord. 
        /// The subkeys are traversed recursively.
        /// </summary>
        /// <param name="key"> Root Registry SubKey </param>
        /// <param name="iurs"> List of IstalledUpdateRecord to be updated. </param>
        private void ExtractUpdates(RegistryKey key, ref List<InstalledUpdateRecord> iurs)
        {
            // Children are handled depth-first before the key's own values, so nested records are
            // added before their parent's. An exception while listing or descending closes this
            // key and skips its values and any remaining children.
            try
            {
                var subKeyNames = key.GetSubKeyNames();
                foreach (var keyName in subKeyNames)
                {
                    ExtractUpdates(key.OpenSubKey(keyName), ref iurs);
                }
            }
            catch (Exception e)
            {
                _logger.DebugFormat("RUR::ExtractUpdates => Exception: {0}", e);
                key.Close();
                return;
            }

            // Keys with no values act as containers only and produce no record.
            if (key.GetValueNames().Length == 0)
            {
                key.Close();
                return;
            }

            var iur = CreateUpdateRecord(key);

            int index;
            // A record is added only if its KB and name pass validation and no matching record is
            // already in the list.
            if (iur.IsValidKb() && iur.IsValidName() && !_ut.ContainsInstalledUpdateRecord(ref iurs, iur, out index))
            {
                iurs.Add(iur);
            }

            key.Close();
        }

        private InstalledUpdateRecord CreateUpdateRecord(RegistryKey key)
        {
            var iur = new InstalledUpdateRecord();
            // The KB starts as the last segment of the key's full name and is adjusted by
            // AutoCorrectKb at the end.
            var splitKey = key.Name.Split(new[]{"\\"}, StringSplitOptions.RemoveEmptyEntries);
            if (splitKey.Length != 0)
            {
                iur.Kb = splitKey[splitKey.Length - 1];
                
            }
            var valueKeys = key.GetValueNames();
            
            // Value names arrive in registry order. InstalledDate, PackageName, ReleaseType and
            // HelpLink always overwrite; each fallback fills only while its field is still null.
            // With DisplayName listed before Description, DisplayName becomes the name, unless a
            // PackageName value exists.
            foreach (var valueKey in valueKeys)
            {
                if (string.Equals(valueKey, "InstalledDate", StringComparison.OrdinalIgnoreCase))
                {
                    iur.InstalledDate = GetValueSafe(key, valueKey);
                }
                if (string.Equals(valueKey, "InstallDate", StringComparison.OrdinalIgnoreCase) && iur.InstalledDate == null)
                {
                    iur.InstalledDate = GetValueSafe(key, valueKey);
                }
                if (string.Equals(valueKey, "Installed On", StringComparison.OrdinalIgnoreCase) && iur.InstalledDate == null)
                {
                    iur.InstalledDate = GetValueSafe(key, valueKey);
                }
                if (string.Equals(valueKey, "PackageName", StringComparison.OrdinalIgnoreCase))
                {
                    iur.Name = GetValueSafe(key, valueKey);
                }
                if (string.Equals(valueKey, "Description", StringComparison.OrdinalIgnoreCase) && iur.Name == null)
                {
                    iur.Name = GetValueSafe(key, valueKey);
                }
                if (string.Equals(valueKey, "DisplayName", StringComparison.OrdinalIgnoreCase) && iur.Name == null)
                {
                    iur.Name = GetValueSafe(key, valueKey);
                }
                if (string.Equals(valueKey, "Fix Description", StringComparison.OrdinalIgnoreCase) && iur.Name == null)
                {
                    iur.Name = GetValueSafe(key, valueKey);
                }
                if (string.Equals(valueKey, "Comments", StringComparison.OrdinalIgnoreCase) && iur.Name == null)
                {
                    iur.Name = GetValueSafe(key, valueKey);
                }
                if (string.Equals(valueKey, "ReleaseType", StringComparison.OrdinalIgnoreCase))
                {
                    iur.ReleaseType = GetValueSafe(key, valueKey);
                }
                if (string.Equals(valueKey, "Type", StringComparison.OrdinalIgnoreCase) && iur.ReleaseType == null)
                {
                    iur.ReleaseType = GetValueSafe(key, valueKey);
                }
                if (string.Equals(valueKey, "HelpLink", StringComparison.OrdinalIgnoreCase))
                {
                    iur.Url = GetValueSafe(key, valueKey);
                }
            }
            iur.AutoCorrectKb();
            return iur;
        }


        /// <summary>
        /// Helper function to get registry value and avoid unhandled exception.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private string GetValueSafe(RegistryKey key, string name)
        {
            // A missing value gives null from GetValue. A non-string value, such as a DWORD, fails
            // the cast and is logged, and null is returned, so later fallbacks can still fill the
            // field.
            string val = null;
            try
            {
                val = (string)key.GetValue(name);
            }
            catch (Exception e)
            {
                _logger.DebugFormat("RUR::GetValueSafe => {0}", e);
            }
            return val;
        }


        /// <summary>
        /// Helper function to open a registry subkey and avoid unhandled exception.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private RegistryKey OpenSubKeySafe(string name)
        {
            RegistryKey subkey = null;
            try
            {
                // Opens the key read-only under HKEY_LOCAL_MACHINE; a missing key yields null
                // without an exception.
                subkey = Registry.LocalMachine.OpenSubKey(name);
            }
            catch (Exception e)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("RUR::OpenSubKeySafe => {0}", e);
                }
            }
            return subkey;
        }


        /// <summary>
        /// Merges update records from the source with the update records of the destination
        /// </summary>
        /// <param name="source">Source list</param>
        /// <param name="destination">Destination list</param>
        private void Merge(ref List<InstalledUpdateRecord> source, ref List<InstalledUpdateRecord> destination)
        {
            int index;
            // For a matching record, only null Name, InstalledDate, ReleaseType and Url are
            // filled; KB, origin, state and visibility stay as in the destination. A duplicate
            // within the source matches the copy appended just before it and only fills its gaps.
            foreach (var record in source)
            {
                if (_ut.ContainsInstalledUpdateRecord(ref destination, record, out index))
                {
                    if (destination[index].Name == null)
                    {
                        destination[index].Name = record.Name;
                    }
                    if (destination[index].InstalledDate == null)
                    {
                        destination[index].InstalledDate = record.InstalledDate;
                    }
                    if (destination[index].ReleaseType == null)
                    {
                        destination[index].ReleaseType = record.ReleaseType;
                    }
                    if (destination[index].Url == null)
                    {
                        destination[index].Url = record.Url;
                    }
                }
                else
                {
                    destination.Add(record);
                }
            }
        }

        /// <summary>
        /// Logs the given InstalledUpdateRecord to the log in debug mode
        /// </summary>
        /// <param name="iurs"> List of InstalledUpdateRecord </param>
        /// <param name="msg"> Message to be displayed </param>
        /// <param name="newLine"></param>
        private void PrintUpdates(ref List<InstalledUpdateRecord> iurs, string msg, bool newLine)
        {
            if (!_logger.IsDebugEnabled)
            {
                return;
            }
            _logger.DebugFormat("RUR::PrintUpdate => {0}", msg);
            int count = 1;
            foreach (var iur in iurs)
            {
                // A trailing newline is added only after the last record, and only when newLine is
                // true.
                var newLine1 = count == iurs.Count ? "\n" : "";
                if (!newLine)
                {
                    newLine1 = "";
                }
                _logger.DebugFormat("RUR::PrintUpdates => [{0}] [KB:{1}] [Name:{2}] [InstalledDate:{3}] [ReleaseType:{4}] [URL:{5}] [CurrentState:{6}] [Visibility:{7}] [Origin:{8}]{9}",
                                    count, iur.Kb, iur.Name, iur.InstalledDate, iur.ReleaseType, iur.Url, iur.CurrentState, iur.Visibility, iur.Origin, newLine1);
                count++;
            }
        }
    }
}
