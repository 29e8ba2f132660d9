/*
 * Builds the caller's update list into a combined picture of installed updates by adding what the
 * local registry and WMI report. GetInstalledUpdates drives a fixed pipeline: it folds registry
 * records into the WMI records, sorts them newest day first, logs and checks them, converts them
 * to UpdateInfo, then appends to the caller's list only entries not already there. After that it
 * shifts dates of installed or failed entries to local time and gives clashing titles their KB
 * list as a suffix. The caller's list is changed in place. Date conversion runs after the merge so
 * it reaches both the caller's entries and the appended ones, and the title pass runs last so it
 * sees the complete list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace dradaria.agent.framework.WindowsUpdate.LocalUpdates
{

    /// <summary>
    /// This class gets local information about the updates on the machine. It Utilizes the RegistryUpdateReader
    /// class to get results from windows registry and WmiUpdateReader to get results from WMI.
    /// Also contains utility functions to pass the results back to the WindowsUpdate in the form
    /// of UpdateInfo lists.
    /// </summary>
    public class LocalUpdate : ILocalUpdate
    {
        private readonly AgentLog _logger;
        private readonly Utilities _ut;
        /// <summary>
        /// Both readers are built once per instance; each GetInstalledUpdates call queries them
        /// afresh.
        /// </summary>
        private readonly RegistryUpdateReader _rur;
        private readonly WmiUpdateReader _wur;

        public LocalUpdate()
        {
            _logger = AgentLog.GetLogger(AgentLog.LoggerType.WindowsUpdate);
            _ut = new Utilities();
            _rur = new RegistryUpdateReader();
            _wur = new WmiUpdateReader();
        }

        /// <summary>
        /// This method merges results from registry and WMI searches and inserts them into uisWua list.
        /// It also converts date to local time zone and ensures uniqueness of titles.
        /// </summary>
        /// <param name="uisWua"></param>
        public void GetInstalledUpdates(ref List<UpdateInfo> uisWua)
        {
            // Registry and WMI are read separately, so the two lists can describe the same update
            // twice until they are folded together below.
            List<InstalledUpdateRecord> installedUpdateRecord = _rur.GetInstalledUpdates();
            List<InstalledUpdateRecord> wmiUpdateRecord = _wur.GetInstalledUpdates(true);
            List<InstalledUpdateRecord> finalRecord = new List<InstalledUpdateRecord>();
          
            int index;
            foreach (var record in installedUpdateRecord)
            {
                // A registry record matching a WMI record is dropped in favour of the WMI one,
                // which takes the registry name; unmatched registry records go in first. Example:
                // registry A,B and WMI B',C give A then B' (named as B) and C.
                if (_ut.ContainsInstalledUpdateRecord(ref wmiUpdateRecord, record, out index))
                    wmiUpdateRecord[index].Name = record.Name; // update WMI record keeping registry Title (name)
                else
                    finalRecord.Add(record);
            }
            // WMI records, including those renamed above, follow the unmatched registry records
            // before the sort.
            finalRecord.AddRange(wmiUpdateRecord);
            // The comparer orders by installed day, newest first; records whose date will not
            // parse compare equal to everything.
            finalRecord.Sort(new InstalledUpdateRecordComparer());
            PrintUpdates(ref finalRecord);
            // VerifyResult only logs warnings, so records with missing fields still flow on into
            // the conversion.
            VerifyResult(ref finalRecord);
            List<UpdateInfo> uisLocal = ConvertToUpdateInfo(ref finalRecord);
            // Appends to uisWua only local entries it does not already hold, so existing entries
            // keep their values.
            MergeWithWua(ref uisWua, ref uisLocal);
            // Runs on the merged list, so entries that were in uisWua on entry are converted as
            // well.
            ConvertInstallDateResult(ref uisWua);
            PrintUpdateInfos(ref uisWua);
            // Runs last so duplicates are judged across the caller's entries and the appended
            // local ones together.
            EnsureTitleUniqueness(ref uisWua);
            
        }

        /// <summary>
        /// Merges the local search results with the WUA search results
        /// </summary>
        /// <param name="uisWua"></param>
        /// <param name="uisLocal"></param>
        private void MergeWithWua(ref List<UpdateInfo> uisWua, ref List<UpdateInfo> uisLocal)
        {
            // Holds indexes into uisLocal whose KB lookup threw; they get a second,
            // description-based pass.
            var failedKbs = new List<int>();
            _logger.Debug("LU::MergeWithWUA => ******************* START ******************");
            _logger.Debug("LU::MergeWithWUA => Merging with WUA updates by KB");
            // newId only numbers the log lines of entries actually added.
            int newId = 1;
            int index;
            for (index = 0; index < uisLocal.Count; index++)
            {
                try
                {
                    // uisWua grows inside this loop, so a later local entry with the same KB as
                    // one just added is also treated as already present.
                    if (!_ut.ContainsUpdateInfoRecordWithKb(ref uisWua, uisLocal[index]))
                    {
                        _logger.DebugFormat("LU::MergeWithWUA => [{0}] Added [KB:{1}] [Title:{2}]",
                                            newId, uisLocal[index].KbArticleIDs == null ? "<NULL>" : uisLocal[index].KbArticleIDs[0], uisLocal[index].Title);
                        uisWua.Add(uisLocal[index]);
                        newId++;
                    }
                }
                catch(ArgumentException)
                {
                    failedKbs.Add(index);
                }
                catch(Exception ex)
                {
                    _logger.Error("Unexpected error in MergeWithWua", ex);
                    failedKbs.Add(index);
                }
            }
            _logger.Debug("LU::MergeWithWUA => Merging locally found updates and WUA updates by Description");
            int foundIndex;
            // The second pass runs after the whole KB pass, so description matching also sees
            // every entry added by KB.
            foreach (var failedKbIndex in failedKbs)
            {
                _logger.DebugFormat("LU::MergeWithWUA => Looking for [KB:{0}] [Title:{1}] [Description:{2}]", uisLocal[failedKbIndex].KbArticleIDs[0], 
                                    uisLocal[failedKbIndex].Title, uisLocal[failedKbIndex].Description);
                // Only entries with no description match in uisWua are appended; the found index
                // is not used further.
                if (!_ut.ContainsUpdateInfoRecordWithDescription(ref uisWua, uisLocal[failedKbIndex], out foundIndex))
                {
                    _logger.DebugFormat("LU::MergeWithWUA => [{0}] Added [KB:{1}] [Description:{2}]", 
                        newId, uisLocal[failedKbIndex].KbArticleIDs[0], uisLocal[failedKbIndex].Description);
                    uisWua.Add(uisLocal[failedKbIndex]);
                    newId++;
                }
            }
            _logger.Debug("LU::MergeWithWUA => ******************* END ******************\n");
        }

        /// <summary>
        /// Converts InstalledUpdateRecord to list of UpdateInfo and populates them with local data.
        /// </summary>
        /// <param name="iurs"> InstalledUpdateRecord list containing local search results </param>
        /// <returns>List of UpdateInfo contain local search results. </returns>
        private List<UpdateInfo> ConvertToUpdateInfo(ref List<InstalledUpdateRecord> iurs)
        {
            // Maps each record one to one. Title and Description both take the record's name, and
            // the KB and URL become one-element arrays.
            var uis = new List<UpdateInfo>();
            foreach (var iur in iurs)
            {
                var ui = new UpdateInfo
                {
                    Title = iur.Name,
                    Description = iur.Name,
                    KbArticleIDs = new[] { iur.Kb },
                    Status = UpdateStatus.Installed,
                    MoreInfoUrLs = new[] { iur.Url },
                    CategoryString = iur.ReleaseType,
                    IsInstalled = true,
                    Date = _ut.DateFromString(iur.InstalledDate),
                    SearchSource = string.Equals(iur.Origin, "WMI", StringComparison.OrdinalIgnoreCase) ? SearchSource.Wmi : SearchSource.Registry
                };
                uis.Add(ui);
            }
            return uis;
        }

        /// <summary>
        /// Verifies the InstalledUpdateRecords in the list for missing data.
        /// </summary>
        /// <param name="iurs"> InstalledUpdateRecord list being tested for missing information </param>
        private void VerifyResult(ref List<InstalledUpdateRecord> iurs)
        {
            // Checks KB, name and installed date in that order, and each missing field overwrites
            // message. A record missing both KB and date is logged as "No installed date".
            for(int i = 0; i < iurs.Count; i++)
            {
                // Despite its name, noLog set to true is what triggers the warning below.
                bool noLog = false;
                string message = "";
                if (iurs[i].Kb == null)
                {
                    noLog = true;
                    message = "No KB";
                }
                if (iurs[i].Name == null)
                {
                    noLog = true;
                    message = "No Name";
                }
                if (iurs[i].InstalledDate == null)
                {
                    noLog = true;
                    message = "No installed date";
                }
                if (noLog && _logger.IsWarnEnabled)
                {
                    _logger.WarnFormat("LU::VerifyResult => {0} [KB:{1}] [InstalledDate:{2}] [ReleaseType:{3}] [PackageName:{4}] [URL:{5}] [CurrentState:{6}] [Visibility:{7}] [Origin:{8}]", message, iurs[i].Kb,
                                          iurs[i].InstalledDate, iurs[i].ReleaseType, iurs[i].Name, iurs[i].Url, iurs[i].CurrentState, iurs[i].Visibility, iurs[i].Origin);
                }
            }
        }

        /// <summary>
        /// Private function to ensure UpdateInfo list contains unique titles.
        /// </summary>
        /// <param name="updates">List of UpdateInfo</param>
        private void EnsureTitleUniqueness(ref List<UpdateInfo> updates)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("LU::EnsureTitleUniqueness => ************************************* START ******************************");
            }
            // Every clashing index is collected before any title changes. Renaming as it went
            // would leave the last member of a pair looking unique and unrenamed.
            var titlesToBeEdited = new List<int>();
            var total = updates.Count;
            for (var i = 0; i < total; i++)
            {
                if (EnsureTitleUniquenessHelper(ref updates, i))
                {
                    titlesToBeEdited.Add(i);
                }
            }

            foreach(var index in titlesToBeEdited)
            {
                var title = updates[index].Title;
                // Builds a suffix from all KB IDs separated by spaces. Example: title "Update"
                // with KBs 123 and 456 becomes "Update (123 456)".
                string kbs = "(";
                foreach (var kb in updates[index].KbArticleIDs) kbs += kb + " ";
                kbs = kbs.Trim();
                kbs += ")";
                title = title + " " + kbs;
                var oldValues = updates[index];
                if (_logger.IsDebugEnabled)
                {
                    _logger.DebugFormat("LU::EnsureTitleUniqueness => Renaming title: {0} to: {1}", oldValues.Title, title);
                }
                oldValues.Title = title;
                // Writing the item back makes the new title stick whether UpdateInfo is a class or
                // a struct.
                updates[index] = oldValues;
            }
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("LU::EnsureTitleUniqueness => ************************************* END ******************************");
            }
        }

        /// <summary>
        /// True if this title already exist in UpdateInfo list
        /// </summary>
        /// <param name="updates"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool EnsureTitleUniquenessHelper(ref List<UpdateInfo> updates, int index)
        {
            // Compares one entry against all others, so the caller's loop does quadratic work. Two
            // null titles also count as equal here.
            UpdateInfo ui = updates[index];
            var total = updates.Count;
            for (var i = 0; i < total; i++)
            {
                // The comparison ignores case, so "Update" and "UPDATE" are treated as a clash and
                // both get renamed.
                if (i != index && (string.Equals(ui.Title, updates[i].Title, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prints the given InstalledUpdateRecord to the log in debug mode.
        /// </summary>
        /// <param name="updates"></param>
        private void PrintUpdates(ref List<InstalledUpdateRecord> updates)
        {
            // The whole listing is skipped unless debug logging is on.
            if (!_logger.IsDebugEnabled)
            {
                return;
            }
            _logger.Debug("LU::PrintUpdates => ****************** Merging Registry and WMI results ******************");
            int count = 1;
            foreach (var r in updates)
            {
                _logger.DebugFormat("LU::PrintUpdates => [{0}] [KB:{1}] [InstalledDate:{2}] [Name:{3}]  [ReleaseType:{4}] [CurrentState:{5}] [Visibility:{6}] [Origin:{7}]",
                                    count, r.Kb, r.InstalledDate, r.Name, r.ReleaseType, r.CurrentState, r.Visibility, r.Origin);
                count++;
            }
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("LU::PrintUpdates => ****************** END ******************\n");
            }
        }

        /// <summary>
        /// Logs each final entry with its source and tallies how many came from WUA, WMI and the
        /// registry.
        /// </summary>
        private void PrintUpdateInfos(ref List<UpdateInfo> updates)
        {
            if (!_logger.IsDebugEnabled)
            {
                return;
            }
            _logger.Debug("LU::PrintUpdateInfos => ****************** Final Result ******************");
            int count = 1;
            int foundFromWua = 0;
            int foundFromWmi = 0;
            int foundFromRegistry = 0;
            foreach (var update in updates)
            {
                _logger.DebugFormat("LU::PrintUpdateInfos => [{0}] [{1}] [KB:{2}] [Date UTC:{3}] [Date local: {4}] [Title:{5}] [IsInstalled:{6}]",
                                    count, _ut.ConvertSearchSourceToString(update.SearchSource), 
                                    update.KbArticleIDs != null && update.KbArticleIDs.Length >= 1 ? update.KbArticleIDs[0] : "",
                                    update.DateUtcString, update.Date, update.Title, update.IsInstalled ? "True" : "False");
                count++;
                if (update.SearchSource == SearchSource.Registry)
                {
                    foundFromRegistry++;
                }
                if(update.SearchSource == SearchSource.Wmi)
                {
                    foundFromWmi++;
                }
                if (update.SearchSource == SearchSource.Wua)
                {
                    foundFromWua++;
                }
            }
            // The tally is written at trace level, yet the method has already returned unless
            // debug is on. The counts appear only when both levels are enabled.
            _logger.TraceFormat("LU::PrintUpdatesInfos => Wua found {0}, Wmi found {1}, Registry found {2}",
                foundFromWua, foundFromWmi, foundFromRegistry);
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("LU::PrintUpdatesInfos => ****************** END ******************\n");
            }
        }

        /// <summary>
        /// Converts the UTC time to the local time for UpdateInfo list title installation date
        /// </summary>
        private void ConvertInstallDateResult(ref List<UpdateInfo> uisWua)
        {
            // count advances for every entry, converted or not, so each log number is the list
            // position plus one.
            int count = 1;
            _logger.DebugFormat("LU::ConvertInstallDateResult =>****************** START ******************\n"); 
            for (int i = 0; i < uisWua.Count; i++)
            {
                var ui = uisWua[i];
                _logger.DebugFormat("LU::ConvertInstallDateResult => checking installation [{0}] installed Status [{1}]  ", uisWua[i].IsInstalled, uisWua[i].Status);
                // Only installed entries and those with status Failed have their dates shifted;
                // others pass through with their dates untouched.
                if (uisWua[i].IsInstalled || uisWua[i].Status == UpdateStatus.Failed)
                {
                    _logger.DebugFormat("LU::ConvertInstallDateResult => [{0}] [IsInstalled:{1}] Date [{2}]  Title [{3}]",
                        count, uisWua[i].IsInstalled ? "True" : "False", uisWua[i].Date, uisWua[i].Title);
                    try
                    {
                        if (uisWua[i].Date != null)
                        {
                            // The date is passed to ToLocalTime with its kind kept. An Unspecified
                            // kind is treated as UTC, so a value already local stays unchanged only
                            // if its kind is Local. Any failure leaves the date as it was.
                            ui.Date = uisWua[i].Date.Value.ToLocalTime();
                            // The copy holding the new date is written back into the list at the
                            // same index.
                            uisWua[i] = ui;
                            _logger.DebugFormat("LU::ConvertInstallDateResult => Title [{0}] Normalized date to local before submit to DMS Date [{1}]", uisWua[i].Title, uisWua[i].Date);
                        }
                        else 
                        {
                            _logger.DebugFormat("LU::Cannot convert date with NULL.");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.DebugFormat("Exception converting to DateTime [{0}]", ex);
                    }
                }
                else
                {
                    _logger.DebugFormat("LU::ConvertInstallDateResult => [{0}] [IsInstalled:{1}] Date [{2}]  Title [{3}]",
                        count, uisWua[i].IsInstalled ? "True" : "False", uisWua[i].Date, uisWua[i].Title);
                }
                count++;
            }
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("LU::ConvertInstallDateResult => ****************** END ******************\n");
            }
        }

        /// <summary>
        /// Orders InstalledUpdateRecords by installed day, newest first, for the sort in
        /// GetInstalledUpdates.
        /// </summary>
        private class InstalledUpdateRecordComparer : IComparer<InstalledUpdateRecord>
        {
            /// <summary>
            /// Each comparer instance holds its own Utilities, used to parse both dates on every
            /// comparison.
            /// </summary>
            private readonly Utilities _ut = new Utilities();

            public int Compare(InstalledUpdateRecord x, InstalledUpdateRecord y)
            {
                DateTime? dt1 = _ut.DateFromString(x.InstalledDate);
                DateTime? dt2 = _ut.DateFromString(y.InstalledDate);

                // When either date is missing or fails to parse, the pair is reported equal and
                // the sort is free to leave it in any order.
                if (!dt1.HasValue || !dt2.HasValue)
                {
                    return 0;
                }
                // Only the calendar day is compared and the result is negated. A later day against
                // an earlier one makes CompareTo positive, the negation makes it negative, so the
                // later record sorts first.
                return -(dt1.Value.Date).CompareTo(dt2.Value.Date);
            }
        }
    }
}
