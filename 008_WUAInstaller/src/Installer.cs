/*
 * Installs a batch of approved patches through the update agent's COM API and writes each patch's
 * outcome back onto its Metric. The constructor opens one session with a fixed locale and points
 * its searcher either at the managed server or at a registered online service. Execute clears old
 * errors and, when no managed server is used, checks that local archive files exist. It then
 * searches for every approval ID in one OR query and filters the hits into an install collection,
 * seeding the agent's cache from local archives or downloading directly. One install call covers
 * the whole collection, and its results are matched back to approvals by update ID; most failures
 * for one approval set its Error without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using dradaria.agent.framework;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.PatchManagement.Utilities;
using PatchErrorCode;
using System.IO;
using System.Collections;

namespace WUAInstaller
{
    /// <summary>
    /// Installs approved patches through one update-agent session. Each approval's Error,
    /// RecacheFiles, RebootRequired and IsLanguagePack are written in place, and CurrentState
    /// Complete for each one installed, so callers read the results from the same Metric objects
    /// they passed in.
    /// </summary>
    class Installer
    {
        private readonly IAgentLog _logger;
        private readonly WuaErrorCodes _wuaErrorCodes;
        /// <summary>
        /// Fixed at construction. When true, SetupWUASession selects the managed server, and the
        /// local file check, cache seeding and language-pack skip are all turned off.
        /// </summary>
        private readonly Boolean _isWsusUsed;
        /// <summary>
        /// When false, an update the agent still has not downloaded after cache seeding is left out
        /// of the install instead of being fetched directly.
        /// </summary>
        private readonly Boolean _isAllowedToGoDirect;
        /// <summary>
        /// When true, GetWUAData also accepts a search that finished with partial errors.
        /// </summary>
        private readonly Boolean _ignoreSucceededWithErrorsResultCode;

        /// <summary> WUA Session </summary>
        private readonly WUApiLib.UpdateSession _updateSession;

        /// <summary> WUA searcher </summary>
        private readonly WUApiLib.IUpdateSearcher _updateSearcher;

        /// <summary>
        /// The searcher is configured here, once, so the flags passed in decide the service choice
        /// for the life of this object.
        /// </summary>
        public Installer(IAgentLog logger, Boolean isWsusUsed, Boolean isAllowedToGoDirect, Boolean ignoreSucceededWithErrorsResultCode)
        {
            _logger = logger;
            _isWsusUsed = isWsusUsed;
            _isAllowedToGoDirect = isAllowedToGoDirect;
            _ignoreSucceededWithErrorsResultCode = ignoreSucceededWithErrorsResultCode;

            // The locale is set on the session before the searcher, and later the installer and
            // downloader, are created from it.
            _updateSession = new WUApiLib.UpdateSession() { UserLocale = 1033 };
            _updateSearcher = _updateSession.CreateUpdateSearcher();
            // SetupWUASession reads the flags assigned above, so it must run after them and after
            // the searcher exists.
            SetupWUASession();
            _wuaErrorCodes = new WuaErrorCodes();
        }

        /// <summary>
        /// Entry method. The updates that needs to be installed are passed on as input. 
        /// </summary>
        /// <param name="approvals"></param>
        public void Execute(IEnumerable<Metric> approvals)
        {
            // Clearing first means any Error present after the run was written by this run,
            // because the later steps set Error only on failure.
            this.CleanErrors(approvals);

            if (!this._isWsusUsed) // If WSUS is used, no local cache is used, so no need to check for local files
            {
                // This only marks approvals whose archives are missing; they still take part in
                // the search and preparation below.
                this.CheckDownloadedFiles(approvals);
            }
            // This is null when there are no approvals, when the search throws, or when the result
            // code or update count fails the ignore-flag rule; PrepareUpdateCollection then
            // returns an empty collection.
            WUApiLib.ISearchResult searchResult = GetWUAData(approvals);
            WUApiLib.UpdateCollection updates = this.PrepareUpdateCollection(approvals, searchResult);

            // This is also reached when every approval was skipped or failed during preparation;
            // those approvals keep their own Error, and no install runs.
            if (updates == null || updates.Count == 0)
            {
                _logger.Error("Execute => Empty result");
                return;
            }
            WUApiLib.IInstallationResult installationResult = this.InstallUpdates(updates);
            this.ProcessInstallResult(approvals, updates, installationResult);
        }

        /// <summary>
        /// Installs updates and returns result
        /// </summary>
        /// <param name="updates"></param>
        /// <returns></returns>
        private WUApiLib.IInstallationResult InstallUpdates(WUApiLib.UpdateCollection updates)
        {
            // The cast to the second installer interface exposes ForceQuiet; with source prompts
            // also off, the install runs without prompting.
            WUApiLib.IUpdateInstaller2 updateInstaller = (WUApiLib.IUpdateInstaller2)_updateSession.CreateUpdateInstaller();
            updateInstaller.AllowSourcePrompts = false;
            updateInstaller.ForceQuiet = true;
            updateInstaller.Updates = updates;

            _logger.TraceFormat("InstallUpdates => Starting installation with [{0}] patches", updateInstaller.Updates.Count);

            // A pending reboot is only logged; installation still goes ahead.
            if (updateInstaller.RebootRequiredBeforeInstallation)
            {
                _logger.Warn("InstallUpdates => System reboot is needed before install.");
            }

            // The install is synchronous and covers the whole collection. Its per-update results
            // are indexed in the same order as the updates, and ProcessInstallResult relies on
            // that order.
            return updateInstaller.Install();
        }

        private void ProcessInstallResult(IEnumerable<Metric> approvals, WUApiLib.UpdateCollection updates, WUApiLib.IInstallationResult installationResult)
        {
            // Only the null case is checked; an empty collection never gets here, because Execute
            // returns before installing.
            if (installationResult == null)
            {
                _logger.Debug("ProcessInstallResult => installation result is NULL");
                return;
            }

            // Declared outside the loop so the catch can reach the approval matched in the try.
            Metric metric = null;

            for (int i = 0; i < updates.Count; i++)
            {
                try
                {
                    WUApiLib.IUpdate update = updates[i];
                    string guid = update.Identity.UpdateID;

                    // First throws when no approval has this ID, and the catch then logs the
                    // exception.
                    metric = approvals.First(x => x.Guid.Equals(guid));

                    int lastHresult = installationResult.GetUpdateResult(i).HResult;
                    WUApiLib.OperationResultCode result = installationResult.GetUpdateResult(i).ResultCode;
                    bool updateNeedsReboot = installationResult.GetUpdateResult(i).RebootRequired;

                    // A failed or aborted code sets a short Error, for example orcFailed becomes
                    // "Failed". A nonzero HResult below replaces that text with the translated
                    // message.
                    if (result == WUApiLib.OperationResultCode.orcFailed || result == WUApiLib.OperationResultCode.orcAborted)
                    {
                        metric.Error = result.ToString().Replace("orc", "");
                    }

                    // Success here is judged by the HResult alone; only this branch sets
                    // CurrentState and the per-update reboot flag.
                    if (lastHresult == 0) // success
                    {
                        _logger.TraceFormat("ProcessInstallResult => [{0}] {1} is Installed. Reboot required: [{2}] ", guid, update.Title, updateNeedsReboot);

                        metric.RebootRequired = updateNeedsReboot;
                        // The one mark of an installed approval: one the search did not find, or
                        // that was skipped, keeps the state it came with.
                        metric.CurrentState = Metric.State.Complete;
                    }
                    else
                    {
                        string errorSummary, errorDetail;
                        // The summary produced here from the numeric HResult is the key that
                        // ErrorRequiresRecache looks up.
                        this._wuaErrorCodes.TranslateError(lastHresult, out errorSummary, out errorDetail);
                        this._logger.ErrorFormat("({0}) Failed to install. {1}. {2}", i + 1, updates[i].Title, errorSummary + " " + errorDetail);

                        // RecacheFiles is set from the translated summary, so it is true only for
                        // codes in ErrorRequiresRecache's fixed table.
                        metric.RecacheFiles = this.ErrorRequiresRecache(errorSummary);
                        metric.Error = "Failed to install. " + errorSummary + " " + errorDetail;
                    }
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormat("ProcessInstallResult => Failed to install. Exception: {0}", ex.ToString());

                    // Stays null only when the exception came before the first match in the loop.
                    if (metric != null)
                        metric.Error = "Failed to install. Exception: " + ex.Message;
                }
            }

            // The overall reboot flag marks every approval passed in, including ones that were
            // skipped or not found. It overrides any false value set per update above.
            if (installationResult.RebootRequired)
            {
                _logger.Trace("ProcessInstallResult => reboot required");
                foreach (Metric metric1 in approvals)
                {
                    metric1.RebootRequired = true;
                }
            }
        }

        /// <summary>
        /// Marks approvals whose local archives are missing; it removes nothing from the batch.
        /// </summary>
        private void CheckDownloadedFiles(IEnumerable<Metric> approvals)
        {
            foreach (Metric approval in approvals)
            {
                // An approval with a null or empty file list is only warned about here;
                // IsApplicableUpdate later rejects the null case.
                if (approval.IndexedFileInfo == null || !approval.IndexedFileInfo.Any())
                {
                    _logger.WarnFormat("Execute: empty IndexedFileInfo for [{0}], {1}", approval.Guid, approval.Title);
                    continue;
                }

                foreach (var info in approval.IndexedFileInfo)
                {
                    _logger.Debug($"Execute: info.Filename [{info.Filename}] info.Index [{info.Index}] info.IsArchived [{info.IsArchived}] info.ArchivePath [{info.ArchivePath}] ");

                    // Entries with no download URL are not checked for an archive.
                    if (string.IsNullOrEmpty(info.DownloadUrl))
                    {
                        continue;
                    }

                    // The first entry with an empty or missing archive path sets Error and stops
                    // checking that approval's remaining files. An approval whose archives all
                    // exist is left untouched.
                    if (string.IsNullOrEmpty(info.ArchivePath) || !File.Exists(info.ArchivePath))
                    {
                        approval.Error = "Patch is missing install files";
                        _logger.ErrorFormat("InstallUtil.PrepareUpdateCollection => Skipping patch [{0}], {1} as it is missing archived files", approval.Guid, approval.Title);

                        break; // stop checking files
                    }
                }
            }
        }

        /// <summary>
        /// Do the wua query to find the updates that match the input approvals list. The result is used to install the patches from the Internet. 
        /// </summary>
        /// <param name="approvals">The input contains the update ids that are used to query the WUA database</param>
        /// <returns></returns>
        private WUApiLib.ISearchResult GetWUAData(IEnumerable<Metric> approvals)
        {
            // Empty input returns before any query, so CreateSearchCriteria never builds an empty
            // criteria string.
            if (!approvals.Any())
            {
                _logger.Debug("GetWUAData: No updates to query, returning");
                return null;
            }

            WUApiLib.ISearchResult searchResult = null;
            try
            {
                string criteria = CreateSearchCriteria(approvals);

                _logger.TraceFormat("GetWUAData => query[{0}]", criteria);

                // The search runs synchronously with the service and options chosen in
                // SetupWUASession.
                searchResult = _updateSearcher.Search(criteria);

                if (searchResult != null)
                {
                    _logger.InfoFormat("GetWUAData => WUA search finished successfully ResultCode:{0} , Count:{1}", searchResult.ResultCode, searchResult.Updates.Count);
                    foreach (WUApiLib.IUpdate resultUpdate in searchResult.Updates)
                    {
                        _logger.TraceFormat("     Patch [{0}] query result [IsInstalled:{1} IsMandatory:{2} IsDownloaded:{3}]",
                            resultUpdate.Identity.UpdateID,
                            resultUpdate.IsInstalled,
                            resultUpdate.IsMandatory,
                            resultUpdate.IsDownloaded);
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // ErrorHandler turns the COM error into readable text. Both catches return null,
                // so Execute ends at its empty-result log.
                _logger.ErrorFormat("GetWUAData => COMException in WUA search: {0}", ComErrorToString(ex));
                return null;
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("GetWUAData => Exception in WUA search: {0}", ex);
                return null;
            }

            if (!_ignoreSucceededWithErrorsResultCode)
            {
                _logger.InfoFormat("As per ApplianceConfig=>PatchIgnoreSucceededWithErrorsResultCode value is false.");
                // An accepted result needs at least one update. With the flag off, only
                // orcSucceeded passes; with it on, orcSucceededWithErrors passes too. For example,
                // a partial search returning 3 updates is used only when the flag is true.
                if (searchResult != null && (searchResult.ResultCode == WUApiLib.OperationResultCode.orcSucceeded) && searchResult.Updates.Count >= 1)
                {
                    return searchResult;
                }
            }
            else
            {
                if (searchResult != null && (searchResult.ResultCode == WUApiLib.OperationResultCode.orcSucceeded || searchResult.ResultCode == WUApiLib.OperationResultCode.orcSucceededWithErrors) && searchResult.Updates.Count >= 1)
                {
                    return searchResult;
                }
            }
            // A non-null result rejected by the checks above returns null without a log line of
            // its own.
            if (searchResult == null)
            {
                _logger.ErrorFormat("GetWUAData => {0}", "NULL result");
            }

            return null;
        }

        /// <summary>
        /// Create an sql like query based on UID
        /// </summary>
        /// <param name="approvals"></param>
        /// <returns>sql-like query</returns>
        private string CreateSearchCriteria(IEnumerable<Metric> approvals)
        {
            // The first ID is written without a prefix and every later one with " OR ", so IDs a
            // and b give UpdateID='a' OR UpdateID='b'.
            string queryTemplate = "UpdateID='{0}'";
            StringBuilder sb = new StringBuilder();

            bool firstIteration = true;
            foreach (Metric p in approvals)
            {
                sb.AppendFormat(queryTemplate, p.Guid);
                if (firstIteration)
                {
                    queryTemplate = " OR UpdateID='{0}'";
                    firstIteration = false;
                }
            }

            return sb.ToString();
        }

        private void SetupWUASession()
        {
            // The constructor calls this only after both are assigned, so this guard matters only
            // for other callers.
            if (_updateSession == null || _updateSearcher == null)
            {
                _logger.ErrorFormat("Null Session/Searcher");
                return;
            }

            // Setup server based on _isWsusUsed
            if (_isWsusUsed)
            {
                // The managed-server branch sets only the service ID and the server selection, and
                // skips the online and superseded options of the other branch.
                _updateSearcher.ServiceID = "3da21691-e39d-4da6-8a4b-b43877bcb1b7";
                _updateSearcher.ServerSelection = WUApiLib.ServerSelection.ssManagedServer;
            }
            else
            {
                // Online sends the query to the service instead of the agent's cached metadata.
                // Including superseded updates lets an approved patch that has since been replaced
                // still be found.
                _updateSearcher.Online = true;
                _updateSearcher.IncludePotentiallySupersededUpdates = true;

                WUApiLib.IUpdateServiceManager updateServiceManager = _updateSession.CreateUpdateServiceManager();
                bool hasMicrosoftUpdate = false;
                bool hasWindowsUpdate = false;
                // The loop only records which of the two services are registered; the choice is
                // made after it.
                foreach (WUApiLib.IUpdateService service in updateServiceManager.Services)
                {
                    switch (service.ServiceID)
                    {
                        case "9482f4b4-e343-43b6-b170-9a65bc822c77":
                            hasWindowsUpdate = true;
                            break;
                        case "7971f918-a847-4430-9279-4a52d1efe18d":
                            // use MS Update Service if it is registered
                            hasMicrosoftUpdate = true;
                            break;
                    }
                }

                // When both services are registered, this first branch wins.
                if (hasMicrosoftUpdate)
                {
                    //use MS Update Service if it is registered
                    _updateSearcher.ServiceID = "7971f918-a847-4430-9279-4a52d1efe18d";
                    _updateSearcher.ServerSelection = WUApiLib.ServerSelection.ssOthers;
                }
                else if (hasWindowsUpdate)
                {
                    //use Windows Update Service
                    _updateSearcher.ServiceID = "9482f4b4-e343-43b6-b170-9a65bc822c77";
                    _updateSearcher.ServerSelection = WUApiLib.ServerSelection.ssWindowsUpdate;
                }
                else
                {
                    // With neither service registered, the searcher keeps its default service and
                    // selection, and the search still runs.
                    _logger.Error("SetupWUASession => Null microsoft and windows update service");
                }
            }
        }

        private string ComErrorToString(System.Runtime.InteropServices.COMException cex)
        {
            // ErrorHandler builds the text that is logged or stored in approval errors.
            return ErrorHandler.ErrorLookup(cex);
        }

        /// <summary>
        /// Used only for the trace line in IsApplicableUpdate; any other reboot behavior yields an
        /// empty string.
        /// </summary>
        private string BehaviorToString(WUApiLib.IInstallationBehavior behavior)
        {
            string r = string.Empty;

            switch (behavior.RebootBehavior)
            {
                case WUApiLib.InstallationRebootBehavior.irbAlwaysRequiresReboot:
                    r = "Always required";
                    break;
                case WUApiLib.InstallationRebootBehavior.irbCanRequestReboot:
                    r = "Can request";
                    break;
                case WUApiLib.InstallationRebootBehavior.irbNeverReboots:
                    r = "Never";
                    break;
                default:
                    break;
            }

            return r;
        }

        private bool IsLanguagePack(WUApiLib.IUpdate2 update)
        {
            WUApiLib.ICategoryCollection col = update.Categories;
            // True when any of the update's categories has this fixed ID, compared ordinally, so
            // the case must match exactly.
            return col.Cast<WUApiLib.ICategory>().Any(c => string.CompareOrdinal(c.CategoryID, "6d76a2a5-81fe-4829-b268-6eb307e40ef3") == 0);
        }

        /// <summary>
        /// Check is there any results in search result. If yes, then cache the files into wua's local.
        /// </summary>
        /// <param name="approvals">patch info. used to log error messages and check the indexedFiles field.</param>
        /// <param name="searchResult">query result from wua. </param>
        /// <returns>updates that needs to install</returns>
        private WUApiLib.UpdateCollection PrepareUpdateCollection(IEnumerable<Metric> approvals, WUApiLib.ISearchResult searchResult)
        {
            // Every normal return gives a non-null collection, possibly empty, and Execute stops
            // on the empty case.
            WUApiLib.UpdateCollection result = new WUApiLib.UpdateCollection();

            if (searchResult == null || searchResult.Updates == null)
            {
                _logger.Warn("PrepareUpdateCollection => searchResult is null");
                return result;
            }
            // Each hit is cast to the second update interface, which provides CopyToCache.
            List<WUApiLib.IUpdate2> availableUpdates = searchResult.Updates.Cast<WUApiLib.IUpdate2>().ToList();

            // Get approvals that can be installed.
            foreach (Metric approval in approvals)
            {
                try
                {
                    // An approval the search missed is only logged, and keeps whatever Error and
                    // state it already had.
                    WUApiLib.IUpdate2 update = availableUpdates.FirstOrDefault(x => x.Identity.UpdateID.Equals(approval.Guid));
                    if (update == null)
                    {
                        _logger.WarnFormat("PrepareUpdateCollection => update not found: [{0}] {1}", approval.Guid, approval.Title);
                        continue;
                    }

                    // Check it is a language pack
                    if (!_isWsusUsed && this.IsLanguagePack(update))
                    {
                        // When no managed server is used, this flag is the only record that the
                        // approval was skipped as a language pack.
                        approval.IsLanguagePack = true;
                        _logger.TraceFormat("PrepareUpdateCollection => skipping update, language pack patch [{0}].", approval.Guid);
                        continue;
                    }

                    // Check the applicability of patch in the local system. 
                    if (!IsApplicableUpdate(approval, update))
                    {
                        continue;
                    }

                    if (!_isWsusUsed)
                    {
                        // Driver approvals copy all their archives onto the update itself, while
                        // every other type copies one archive per bundled update; GetPatchType
                        // treats unknown types as software.
                        if (GetPatchType(approval) == "utDriver")
                        {
                            AddInstallerFilesForTypeDriver(approval, update);
                        }
                        else
                        {
                            AddInstallerFilesForTypeSoftware(approval, update);
                        }
                    }

                    // This is still false if cache seeding did not take or was not attempted under
                    // a managed server; direct download is then the only fallback.
                    if (!update.IsDownloaded)
                    {
                        if (this._isAllowedToGoDirect)
                        {
                            this.DirectDownload(update);
                        }
                        else
                        {
                            _logger.WarnFormat("PrepareUpdateCollection => Not allowed to go direct.");

                            _logger.Warn($"PrepareUpdateCollection => Windows Update Agent rejected the cached content.  Removing following files from the probe patch cache may fix the issue:");
                            _logger.TraceFormat("    file to be removed: {0}", approval.Guid + ".*");
                        }
                    }
                    // IsDownloaded is read again after the attempts above. Only downloaded updates
                    // enter the install, and the EULA is accepted first because the agent will not
                    // install an update whose EULA is not accepted.
                    if (update.IsDownloaded)
                    {
                        if (!update.EulaAccepted)
                        {
                            update.AcceptEula();
                        }
                        result.Add(update);
                        _logger.TraceFormat("Copied install files to wua's cache: [{0}]", approval.Guid);
                    }
                    else
                    {
                        // This replaces any Error set earlier in preparation, such as a failed
                        // driver copy.
                        approval.Error = "Failed to copy install files to wua's cache";
                        _logger.ErrorFormat("PrepareUpdateCollection => [{0}] {1}", approval.Guid, approval.Error);
                    }
                }
                catch (OutOfMemoryException)
                {
                    // Out-of-memory is rethrown and aborts the whole batch; any other exception
                    // fails only the current approval.
                    throw;
                }
                catch (System.Runtime.InteropServices.COMException cex)
                {
                    var errorMessage = ComErrorToString(cex);
                    approval.Error = "Failed to copy files to wua cache. COMException: " + errorMessage;
                    _logger.ErrorFormat("PrepareUpdateCollection => CopyToCache failed for patch [{0}]. {1}", approval.Guid, cex.ToString());
                }
                catch (Exception ex)
                {
                    approval.Error = "Failed to copy files to wua cache. Exception: " + ex.Message;
                    _logger.ErrorFormat("PrepareUpdateCollection => CopyToCache failed for patch [{0}]. {1}", approval.Guid, ex.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// copy install files to cache, so that wua can install the patch from the cache.
        /// </summary>
        /// <param name="approval">patch info</param>
        /// <param name="update">query result from wua</param>
        private void AddInstallerFilesForTypeSoftware(Metric approval, WUApiLib.IUpdate2 update)
        {
            // Sorting by Index pairs the j-th archive with the j-th bundled update, so file
            // indexes must follow the bundle's order. The sort reorders the approval's own list,
            // and IsApplicableUpdate has already rejected a null list.
            approval.IndexedFileInfo.Sort(new IndexedFileInfo.ComparerByIndex());
            WUApiLib.UpdateCollection bundledUpdates = update.BundledUpdates;

            // The counts must match exactly; for example, 2 archives for 3 bundled updates copies
            // nothing. No Error is set here, so the later IsDownloaded check decides the outcome.
            if (approval.IndexedFileInfo.Count != bundledUpdates.Count)
            {
                this._logger.ErrorFormat("AddInstallerFilesForTypeSoftware => [{0}]: patch needs {1} files but only {2} available",
                                         approval.Guid, bundledUpdates.Count, approval.IndexedFileInfo.Count);
                return;
            }

            for (int j = 0; j < bundledUpdates.Count; j++)
            {
                WUApiLib.IUpdateDownloadContentCollection downloadContents = bundledUpdates[j].DownloadContents;
                // A bundled update with no download content still uses up its index j, so its
                // archive entry is passed over.
                if (downloadContents.Count > 0)
                {
                    try
                    {
                        WUApiLib.IUpdate2 bundledUpdatesJob = (WUApiLib.IUpdate2)bundledUpdates[j];
                        // Each call hands the agent exactly one archive path, for bundled update j
                        // only.
                        WUApiLib.StringCollection stringCollection = new WUApiLib.StringCollection {approval.IndexedFileInfo[j].ArchivePath};
                        bundledUpdatesJob.CopyToCache(stringCollection);

                        this._logger.TraceFormat("AddInstallerFilesForTypeSoftware => Index[{0}] ArchivePath[{1}]",
                                                 approval.IndexedFileInfo[j].Index, approval.IndexedFileInfo[j].ArchivePath);
                    }
                    catch (OutOfMemoryException ex)
                    {
                        _logger.WarnFormat("AddInstallerFilesForTypeSoftware => OOM - skipping installation. {0}", ex.ToString());
                        throw;
                    }
                    catch (Exception ex2)
                    {
                        this._logger.WarnFormat("AddInstallerFilesForTypeSoftware => CopyToCache failed. Index[{0}] ArchivePath[{1}] ErrorMessage[{2}]",
                                                approval.IndexedFileInfo[j].Index, approval.IndexedFileInfo[j].ArchivePath, ex2.Message);

                        string error;
                        string errorDetail;
                        // Here the error is translated from the exception message, not from a
                        // numeric HResult as in ProcessInstallResult.
                        this._wuaErrorCodes.TranslateError(ex2.Message, out error, out errorDetail);

                        approval.RecacheFiles = this.ErrorRequiresRecache(error);
                        // Returning leaves earlier bundled updates cached and later ones not, and
                        // sets no Error; the IsDownloaded check decides what happens next.
                        return; // skip all other files for this patch
                    }

                }
                else
                {
                    this._logger.TraceFormat("AddInstallerFilesForTypeSoftware => Index[{0}] No download content", approval.IndexedFileInfo[j].Index);
                }
            }
        }


        private void AddInstallerFilesForTypeDriver(Metric approval, WUApiLib.IUpdate2 update)
        {
            // The sort puts archives in Index order before they are handed over together.
            approval.IndexedFileInfo.Sort(new IndexedFileInfo.ComparerByIndex());

            WUApiLib.IUpdateDownloadContentCollection downloadContents = update.DownloadContents;

            // A count mismatch copies nothing and sets no Error, so the approval fails later only
            // if the update is still not downloaded.
            if (approval.IndexedFileInfo.Count != downloadContents.Count)
            {
                _logger.ErrorFormat("AddInstallerFilesForTypeDriver => [{0}]: patch needs {1} files but only {2} available",
                    approval.Guid, downloadContents.Count, approval.IndexedFileInfo.Count);
                return;
            }

            var files = new WUApiLib.StringCollection();
            foreach (var indexedFileInfo in approval.IndexedFileInfo)
            {
                this._logger.TraceFormat("AddInstallerFilesForTypeDriver => Index[{0}] ArchivePath[{1}]",
                    indexedFileInfo.Index, indexedFileInfo.ArchivePath);
                files.Add(indexedFileInfo.ArchivePath);
            }

            try
            {
                // One call hands every archive to the update itself rather than to its bundled
                // updates.
                update.CopyToCache(files);
                this._logger.TraceFormat("AddInstallerFilesForTypeDriver => [{0}]: added files to cache", approval.Guid);
            }
            catch (OutOfMemoryException ex)
            {
                _logger.WarnFormat("AddInstallerFilesForTypeDriver => OOM - skipping installation. {0}", ex.ToString());
                throw;
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("AddInstallerFilesForTypeDriver => CopyToCache failed. [{0}]. {1}", approval.Guid, ex.ToString());
                // Unlike the software path, a failure here sets Error directly; the not-downloaded
                // message may replace it later.
                approval.Error = "Failed to copy files to wua cache. Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Downloads the single update synchronously through a downloader created from the shared
        /// session; any exception goes to the per-approval catch in PrepareUpdateCollection.
        /// </summary>
        private void DirectDownload(WUApiLib.IUpdate2 update)
        {
            WUApiLib.UpdateCollection updatesToDownload = new WUApiLib.UpdateCollection {update};

            WUApiLib.UpdateDownloader d = this._updateSession.CreateUpdateDownloader();
            d.Updates = updatesToDownload;
            d.Download();

            this._logger.DebugFormat("DirectDownload => downloaded patch [{0}]", update.Identity.UpdateID);
        }

        private Boolean IsApplicableUpdate(Metric approval, WUApiLib.IUpdate2 update)
        {
            // Rejecting a null file list here protects the copy methods, which sort and count the
            // list.
            if (approval.IndexedFileInfo == null)
            {
                _logger.ErrorFormat("IsApplicableUpdate => IndexedFileInfo is null. [{0}]", approval.Guid);
                return false;
            }

            WUApiLib.IInstallationBehavior behavior = update.InstallationBehavior;
            this._logger.Trace($"IsApplicableUpdate => [{approval.Guid}]: Reboot[{this.BehaviorToString(behavior)}] UserInput[{behavior.CanRequestUserInput}] FileCount[{approval.IndexedFileInfo.Count}]");

            // check that installation doesnt need user input
            if (behavior.CanRequestUserInput)
            {
                approval.Error = "Install needs user input";
                _logger.ErrorFormat("IsApplicableUpdate => install needs user input [{0}].", approval.Guid);
                return false;
            }
            return true;
        }

        private String GetPatchType(Metric approval)
        {
            // Any type other than these two strings, including null, is logged and treated as
            // software.
            switch (approval.Type)
            {
                case "utDriver":
                    return "utDriver";
                case "utSoftware":
                    return "utSoftware";
                default:
                    break;
            }

            _logger.ErrorFormat("Unsupported patch type: " + approval.Type);

            return "utSoftware";
        }

        /// <summary>
        /// Check is this patch need recache temporary directory when it get error code "hexHresult".
        /// </summary>
        /// <param name="hexHresult">Error code of this patch.</param>
        /// <returns>True: means that need to recache the temporary directory when installing this patch. False: do not need. </returns>
        private Boolean ErrorRequiresRecache(String hexHresult)
        {
            // An empty summary, which ProcessInstallResult can pass when translation gives
            // nothing, never requires a recache.
            if (String.IsNullOrEmpty(hexHresult))
                return false;
            // Here maintains a list in order to verify that the error code for installing the patch is a value that requires recaching the temporary directory.
            Hashtable hashtable = new Hashtable();
            hashtable["0xF0803"] = "CBS_E_INVALID_PARAMETER invalid method argument";
            hashtable["0xF0804"] = "CBS_E_OPEN_FAILED the update could not be found or could not be opened";
            hashtable["0xF0808"] = "CBS_E_IMAGE_NOT_ACCESSIBLE the image location specified could not be accessed";
            hashtable["0xF081F"] = "CBS_E_SOURCE_MISSING source for package or file not found, ResolveSource() unsuccessful";
            hashtable["0x80240031"] = "WU_E_INVALID_FILE The file is in the wrong format.";
            hashtable["0x80240034"] = "WU_E_DOWNLOAD_FAILED Update failed to download.";
            hashtable["0x80246002"] = "WU_E_DM_INCORRECTFILEHASH A download manager operation could not be completed because the file digest was not recognized";
            hashtable["0x80246003"] = "WU_E_DM_UNKNOWNALGORITHM A download manager operation could not be completed because the file metadata requested an unrecognized hash algorithm.";
            hashtable["0x80246005"] = "WU_E_DM_NONETWORK A download manager operation could not be completed because the network connection was unavailable.";
            hashtable["0x80246007"] = "WU_E_DM_NOTDOWNLOADED The update has not been downloaded.";
            hashtable["0x8024600A"] = "WU_E_DM_DOWNLOADLOCATIONCHANGED A download must be restarted because the location of the source of the download has changed.";
            hashtable["0x8024600B"] = "WU_E_DM_CONTENTCHANGED A download must be restarted because the update content changed in a new revision.";

            try
            {
                // The lookup is an exact, case-sensitive string match against the hex keys, so
                // "0x80240034" matches but a lower-case or differently padded form does not.
                // Contains throws only on a null key, which the check above rules out.
                if (hashtable.Contains(hexHresult))
                {
                    String errorMessage = (String)hashtable[hexHresult];
                    _logger.ErrorFormat("     Error return requires a new update file - setting RecacheFile to true.");
                    _logger.ErrorFormat("     Error Code: [{0}]", hexHresult);
                    _logger.ErrorFormat("     Error Message: [{0}]", errorMessage);
                    return true;
                }
            }
            catch
            { }
            return false;
        }

        private void CleanErrors(IEnumerable<Metric> approvals)
        {
            foreach (Metric actualApproval in approvals)
            {
                // Only Error is reset; RecacheFiles, RebootRequired, IsLanguagePack and
                // CurrentState keep the values they were passed in with.
                actualApproval.Error = null;
            }
        }
    }
}
