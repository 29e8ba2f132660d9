/*
 * Reads the hotfixes listed in the WMI Win32_QuickFixEngineering class and turns each one into an
 * InstalledUpdateRecord. EnsureInitialization runs the query once and caches two lists, accepted
 * and rejected. GetInstalledUpdates, IsKbInstalled and GetInstallationDate each call it first and
 * then read the cached accepted list. KB numbers from WMI and from callers go through CorrectKb,
 * so a bare "123" and "KB123" compare as equal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;

namespace dradaria.agent.framework.WindowsUpdate.LocalUpdates
{
    public class WmiUpdateReader : IWmiUpdateReader
    {
        private const string NORMALIZED_WMI_DATE_FORMAT = "d/M/yyyy";

        private readonly AgentLog _logger;
        private readonly Utilities _ut;

        /// <summary>
        /// Both lists stay null until a query finishes. They are assigned only at the end of
        /// EnsureInitialization, so a query that throws leaves them null and the next call queries
        /// again.
        /// </summary>
        private List<InstalledUpdateRecord> _installedUpdates;
        private List<InstalledUpdateRecord> _rejectedUpdates;

        public WmiUpdateReader()
        {
            _logger = AgentLog.GetLogger(AgentLog.LoggerType.WindowsUpdate);
            _ut = new Utilities();
        }

        /// <summary>
        /// Returns at once when both lists are already cached, so WMI is queried only once per
        /// instance.
        /// </summary>
        private void EnsureInitialization()
        {
            if (_installedUpdates != null && _rejectedUpdates != null)
                return;

            var accepted = new List<InstalledUpdateRecord>();
            var rejected = new List<InstalledUpdateRecord>();
            var query = new ObjectQuery("select * from Win32_QuickFixEngineering");
            using (var searcher = new ManagementObjectSearcher(query))
            {
                using (var collection = searcher.Get())
                {
                    foreach (ManagementObject m in collection)
                    {
                        // Each property read uses its own guarded getter, so a missing or
                        // non-string property gives a null field instead of skipping the whole
                        // hotfix.
                        var iur = new InstalledUpdateRecord
                        {
                            Kb = CorrectKb(GetHotFixIDSafe(m)),
                            Name = GetDescriptionSafe(m)
                        };
                        // ReleaseType starts as the Description text and is replaced by
                        // FixComments only when that is non-empty.
                        iur.ReleaseType = iur.Name;
                        var fixComments = GetFixCommentsSafe(m);
                        if (!string.IsNullOrEmpty(fixComments))
                        {
                            iur.ReleaseType = fixComments;
                        }
                        iur.InstalledDate = GetInstalledOnSafe(m);
                        iur.Url = GetCaptionSafe(m);

                        iur.AutoCorrectKb();

                        // A record goes to accepted only when both the KB and the name checks pass
                        // after AutoCorrectKb; the rest are held as rejected for the second pass
                        // below.
                        if (iur.IsValidKb() && iur.IsValidName())
                        {
                            accepted.Add(iur);
                        }
                        else
                        {
                            rejected.Add(iur);
                        }
                    }
                }
            }

            // Second pass: any rejected record that still has an InstalledOn value is moved to
            // accepted. Accepted therefore holds records that are valid or have an install date.
            var dumpedRejectedIndex = new List<int>();
            for (var i = 0; i < rejected.Count; i++)
            {
                if (string.IsNullOrEmpty(rejected[i].InstalledDate))
                    continue;

                accepted.Add(rejected[i]);
                dumpedRejectedIndex.Add(i);
            }

            // Removal runs from the highest index down so earlier indices stay correct. For
            // example, with indices 1 and 3, removing 1 first would shift the item at 3 to
            // position 2.
            for (var i = dumpedRejectedIndex.Count - 1; i >= 0; i--)
            {
                rejected.RemoveAt(dumpedRejectedIndex[i]);
            }

            // Both helper calls run only on the accepted list; rejected records keep their raw WMI
            // values.
            _ut.CorrectDateForWmi(ref accepted);
            _ut.AddOrigin(ref accepted, "WMI");
            _installedUpdates = accepted;
            _rejectedUpdates = rejected;
        }

        /// <summary>
        /// Returns the cached list instance itself, not a new list. The debug dump of both lists
        /// runs on every call when withLoggingResult is true.
        /// </summary>
        public List<InstalledUpdateRecord> GetInstalledUpdates(bool withLoggingResult = true)
        {
            try
            {
                EnsureInitialization();
                if (withLoggingResult)
                {
                    PrintUpdates(ref _installedUpdates, "WMI: Found following updates");
                    PrintUpdates(ref _rejectedUpdates, "WMI: Rejected following updates");
                }
                return _installedUpdates;
            }
            catch (Exception ex)
            {
                _logger.WarnFormat("Error in WmiUpdateReader::GetInstalledUpdates. {0}", ex.ToString());
                // If the query failed before the lists were assigned, the field is null, so an
                // empty list is returned instead.
                return _installedUpdates == null ? new List<InstalledUpdateRecord>() : _installedUpdates;
            }
        }

        public bool IsKbInstalled(string kbNumber)
        {
            try
            {
                EnsureInitialization();
                var correctedKb = CorrectKb(kbNumber);
                // This is a whole-value match that ignores case, so "KB12" does not count as
                // installed when only "KB1234" is present.
                return _installedUpdates.Any(p => p.Kb != null && string.Equals(p.Kb, correctedKb, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("Error in WmiUpdateReader::IsKbInstalled. {0}", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns null when the KB is not found, when its InstalledOn is empty, or when parsing
        /// fails. It uses the same case-insensitive whole-value match as IsKbInstalled.
        /// </summary>
        public DateTime? GetInstallationDate(string kbNumber)
        {
            InstalledUpdateRecord filterUpdate = null;
            try
            {
                EnsureInitialization();
                var correctedKb = CorrectKb(kbNumber);
                filterUpdate = _installedUpdates.FirstOrDefault(p => p.Kb != null && string.Equals(p.Kb, correctedKb, StringComparison.OrdinalIgnoreCase));
                if (filterUpdate != null && !string.IsNullOrEmpty(filterUpdate.InstalledDate))
                {
                    // The stored date must be in day/month/year order with no leading zeros
                    // required. Any other layout throws FormatException, which is caught below.
                    return DateTime.ParseExact(filterUpdate.InstalledDate, NORMALIZED_WMI_DATE_FORMAT, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
                // Logs the requested KB and the raw date text that failed to parse; filterUpdate
                // is null only if the error came before the lookup finished.
                _logger.ErrorFormat("FormatException in WmiUpdateReader::InstallationDate. [{0}] {1}",
                    kbNumber, filterUpdate == null ? string.Empty : filterUpdate.InstalledDate);
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("Error in WmiUpdateReader::InstallationDate. {0}", ex.ToString());
            }
            return null;
        }

        private string CorrectKb(string kb)
        {
            // "KB" may appear anywhere and in any case, so "123" becomes "KB123" and "kb123" is
            // left as it is. A hotfix without an id stays without one (and is rejected).
            if (kb == null)
            {
                return null;
            }
            var kbIndex = kb.IndexOf("KB", StringComparison.OrdinalIgnoreCase);
            if (kbIndex == -1)
            {
                return "KB" + kb;
            }

            return kb;
        }

        /// <summary>
        /// This and the four getters below each read one WMI property and return null when the read
        /// or the string cast throws.
        /// </summary>
        private string GetHotFixIDSafe(ManagementObject m)
        {
            try
            {
                return (string)m["HotFixID"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string GetDescriptionSafe(ManagementObject m)
        {
            try
            {
                return (string)m["Description"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string GetFixCommentsSafe(ManagementObject m)
        {
            try
            {
                return (string)m["FixComments"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string GetInstalledOnSafe(ManagementObject m)
        {
            try
            {
                return (string)m["InstalledOn"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string GetCaptionSafe(ManagementObject m)
        {
            try
            {
                return (string)m["Caption"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Does nothing unless debug logging is on. Otherwise it writes a header, one numbered line
        /// per record and an end marker.
        /// </summary>
        private void PrintUpdates(ref List<InstalledUpdateRecord> iurs, string message)
        {
            if (!_logger.IsDebugEnabled)
                return;

            if (_logger.IsDebugEnabled)
                _logger.DebugFormat("WUR::PrintUpdates => ************ {0} ************", message);
            // Numbering starts at 1, so each logged index is the record's list position plus one.
            var i = 1;
            foreach (var iur in iurs)
            {
                _logger.DebugFormat("WUR::PrintUpdates => [{0}] [KB:{1}] [InstalledDate:{2}] [ReleaseType:{3}] [PackageName:{4}] [URL:{5}] [CurrentState:{6}] [Visibility:{7}] [Origin:{8}]",
                    i, iur.Kb, iur.InstalledDate, iur.ReleaseType, iur.Name, iur.Url, iur.CurrentState, iur.Visibility, iur.Origin);
                i++;
            }
            if (_logger.IsDebugEnabled)
                _logger.Debug("WUR::PrintUpdates => ********************* End *******************\n");
        }
    }
}
