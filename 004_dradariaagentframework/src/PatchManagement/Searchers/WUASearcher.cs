/*
 * Runs Windows Update Agent searches for the criteria a subclass supplies and turns the found
 * updates into PatchMetadata keyed by update ID. SearchUpdates calls SearchUpdatesImpl, which
 * enables WUA access through InstallUtil, builds a searcher pointed at the preferred update
 * service, and runs each criterion through AsynchronousSearch. ProcessResults merges those results
 * by update ID, then MergeHistory folds the entries from GetPatchHistory into each patch.
 * AsynchronousSearch blocks by polling flags that the completion callback or the timeout timer set
 * from other threads. Those flags, the timer and the callback object are instance fields, so one
 * instance runs one search at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.PatchManagement.Utilities;
using dradaria.agent.framework.WindowsUpdate;
using WUApiLib;
using Timer = System.Timers.Timer;

namespace dradaria.agent.framework.PatchManagement.Searchers
{
    /// <summary>
    /// WUASearcher component searches WUA - Windows Update Agent.
    /// </summary>
    public abstract class WUASearcher : INUpdateSearcher
    {
        #region Initialization

        // The WUA utility functions.
        protected readonly dradaria.agent.framework.WindowsUpdate.Utilities _ut;

        // Logging component.
        protected IAgentLog _logger;

        // The search criteria.
        private IEnumerable<string> _searchCriteria;
        /// <summary>
        /// Called lazily by the SearchCriteria getter; each returned string is run as a separate
        /// WUA search, one after another.
        /// </summary>
        protected abstract IEnumerable<string> SetSearchCriteria();

        // Timer and retry management
        private readonly Timer _timer;
        /// <summary>
        /// Set by OnSearchCompleted or OnSearchTimer and polled by AsynchronousSearch; it is
        /// cleared again at the start of every search.
        /// </summary>
        private bool _searchOver;
        /// <summary>
        /// Set only by the timer handler; AsynchronousSearch checks it after any stored exception
        /// and before the result.
        /// </summary>
        private bool _timerTimedOut;
        /// <summary>
        /// Kept so the timer handler can call RequestAbort on the search that is still running.
        /// </summary>
        private ISearchJob _searchJob;
        private ISearchResult _searchResult;
        private COMException _searchException;
        /// <summary>
        /// One callback object is reused for every search; before each BeginSearch,
        /// AsynchronousSearch sets its searcher and subscribes OnSearchCompleted.
        /// </summary>
        private readonly SearchCompletedCallback _searchCallback;

        protected string SearchServiceID { get; set; }
        /// <summary>
        /// Copied into each new searcher's Online flag by GetSearcher; the constructor sets it to
        /// true.
        /// </summary>
        protected bool SearchOnline { get; set; }
        /// <summary>
        /// When true, GetPatchHistory returns an empty dictionary without querying WUA, so
        /// MergeHistory derives status from the installed flag alone.
        /// </summary>
        protected bool IgnoreHistory { get; set; }

        protected IEnumerable<string> SearchCriteria
        {
            get
            {
                // A null result from SetSearchCriteria is not kept, so the override runs again on
                // the next read; SearchUpdatesImpl then rejects the null.
                if (_searchCriteria == null)
                {
                    _searchCriteria = SetSearchCriteria();
                }
                return _searchCriteria;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a WUASearcher object.
        /// </summary>
        protected WUASearcher(IAgentLog logger)
        {
            _logger = logger;
            _ut = new dradaria.agent.framework.WindowsUpdate.Utilities(_logger);
            SearchOnline = true;

            // Initialize the search timer (timing out the search at the interval specified in the registry)
            if (DiscoveryConfig.Instance.WUATimeOutInMins < 30)
            {
                DiscoveryConfig.Instance.WUATimeOutInMins = 30;
            }
            // Minutes are converted to milliseconds, e.g. 30 * 60 * 1000 = 1,800,000 ms. With
            // AutoReset off, the timer fires at most once per Start.
            _timer = new Timer(DiscoveryConfig.Instance.WUATimeOutInMins * 60 * 1000) { AutoReset = false };
            _timer.Elapsed += OnSearchTimer;
            _searchCallback = new SearchCompletedCallback();
        }

        #endregion

        #region Search Methods

        /// <summary>
        /// Searches Microsoft Update Service for the full list of updates.
        /// </summary>
        /// <returns>List of UpdateMetadata objects.</returns>
        public SortedList<string, PatchMetadata> SearchUpdates()
        {
            // The search runs before history is read. A failure in SearchUpdatesImpl propagates to
            // the caller, while history failures are only logged inside GetPatchHistory.
            var updates = new SortedList<string, PatchMetadata>();
            // Search updates - Microsoft
            var wuaUpdates = SearchUpdatesImpl();
            // Retrieve update history
            var histories = GetPatchHistory();

            PatchMetadata u;
            foreach (var wuaUpdate in wuaUpdates)
            {
                // Each update is converted on its own. Any failure other than OutOfMemoryException
                // is logged and drops only that update. An OutOfMemoryException abandons the whole
                // result with a CONVERSION_ERROR exception.
                try
                {
                    u = new PatchMetadata(wuaUpdate.Value, true);
                    u.Origin = Metadata.MetadataOrigin.WUA;
                    u.IsThirdParty = false;
                    MergeHistory(u, histories);
                    // Keys cannot collide here, because they come from a SortedList that is
                    // already keyed by update ID.
                    updates.Add(wuaUpdate.Key, u);
                }
                catch (OutOfMemoryException e)
                {
                    _logger.Error(string.Format("WuS: Conversion of IUpdate to PatchMetadata failed for patch: [{0}]. {1}", wuaUpdate.Key, e), e);
                    throw new Exception("CONVERSION_ERROR. IUpdate conversion failed. " + e.Message, e);
                }
                catch (Exception e)
                {
                    _logger.Error(string.Format("WuS: Conversion to PatchMetadata failed for guid: [{0}].", wuaUpdate.Key), e);
                }
            }
            return updates;
        }

        /// <summary>
        /// Get a list of GUID + history entries that can be merged with corresponding PatchMetadata objects.
        /// </summary>
        /// <returns></returns>
        protected Dictionary<string, List<UpdateHistoryRecord>> GetPatchHistory()
        {
            // In some cases the update history is not relevant as we are looking for a specific update download via WUA
            if (IgnoreHistory)
            {
                return new Dictionary<string, List<UpdateHistoryRecord>>();
            }

            _logger.Debug("WUASearcher::GetPatchHistory");
            // History is read through its own session and searcher, built the same way as the one
            // used for the search.
            var searcher = GetSearcher();
            var records = new Dictionary<string, List<UpdateHistoryRecord>>();
            try
            {
                int totHistory = searcher.GetTotalHistoryCount();
                _logger.DebugFormat("GetPatchHistory => history count: {0}", totHistory);

                // QueryHistory runs only for a positive count, and asking for the range from 0 to
                // the total returns every entry in one call.
                if (totHistory > 0)
                {
                    IUpdateHistoryEntryCollection h = searcher.QueryHistory(0, totHistory);

                    foreach (IUpdateHistoryEntry historyEntry in h)
                    {
                        if (!ValidateHistoryRecord(historyEntry))
                        {
                            _logger.Debug("GetPatchHistory => Skipping record with incomplete data.");
                            continue;
                        }
                        _logger.DebugFormat("GetPatchHistory => {0},{1},{2}",
                            historyEntry.UpdateIdentity.UpdateID,
                            historyEntry.ResultCode,
                            historyEntry.Date
                        );

                        var r = new UpdateHistoryRecord { Date =  historyEntry.Date, ResultCode = historyEntry.ResultCode };
                        // Entries are grouped by update ID in the order WUA returns them;
                        // MergeHistory later sorts each group newest first.
                        if (records.ContainsKey(historyEntry.UpdateIdentity.UpdateID))
                        {
                            records[historyEntry.UpdateIdentity.UpdateID].Add(r);
                        }
                        else
                        {
                            var list = new List<UpdateHistoryRecord> { r };
                            records.Add(historyEntry.UpdateIdentity.UpdateID, list);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure returns what was collected so far, possibly nothing, instead of
                // failing the search.
                _logger.Error("Error in WuS::GetPatchHistory", e);
            }
            return records;
        }

        /// <summary>
        /// SearchUpdatesImpl 
        /// <para>Runs every search criterion against WUA and merges the found updates by update ID.</para>
        /// </summary>
        /// <returns>The found updates, keyed by update ID.</returns>
        SortedList<string, IUpdate> SearchUpdatesImpl()
        {
            // Reading SearchCriteria may call SetSearchCriteria for the first time, so a
            // subclass's validation exceptions surface here. An empty sequence is rejected just
            // like null.
            if (SearchCriteria == null || !SearchCriteria.Any())
            {
                throw new ArgumentException("The parameter 'SearchCritera' isn't set.");
            }

            // search updates
            var searcher = GetSearcher();

            // wua updates don't have status information at the moment
            var wuaUpdates = new SortedList<string, IUpdate>();

            try
            {
                // WUA access stays enabled only while the searches run; the finally block disables
                // it again even when a search throws.
                InstallUtil.Instance.UseWUA_EnableWUAAccess();
                _logger.DebugFormat("WuS::SearchUpdates => {0}", "BEGIN WUA Patch Search");

                var results = new List<ISearchResult>();
                foreach (string searchItem in SearchCriteria)
                {
                    _logger.DebugFormat("WuS::SearchUpdates => {0}", searchItem);
                    // Each call blocks until its search completes, fails or times out, so the
                    // criteria run strictly in sequence.
                    var sr = AsynchronousSearch(searcher, searchItem);
                    _logger.DebugFormat("WuS::SearchUpdates Found => {0} Updates", sr.Updates.Count);
                    results.Add(sr);
                }
                wuaUpdates = ProcessResults(results);
                _logger.DebugFormat("WuS::SearchUpdates => END WUA Patch Search. Returning {0} updates", wuaUpdates.Count());
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("WuS: Exception caught:{0}", e.ToString());
                throw;
            }
            finally
            {
                InstallUtil.Instance.UseWUA_DisableWUAAccess();
            }
            return wuaUpdates;
        }

        // Helper for SearchUpdatesImpl
        protected virtual SortedList<string, IUpdate> ProcessResults(IEnumerable<ISearchResult> searchResults)
        {
            var results = new SortedList<string, IUpdate>();
            
            // Results are visited in criteria order, so the first IUpdate found for an ID wins; if
            // criteria A and B both return update X, A's object is kept.
            foreach (var r in searchResults)
            {
                foreach (IUpdate update in r.Updates)
                {
                    if (!results.ContainsKey(update.Identity.UpdateID))
                    {
                        // Only add new updated .. 
                        results.Add(update.Identity.UpdateID, update);
                    }
                }
            }
            return results;
        }


        /// <summary>
        /// Gets an update searcher object that create as per the source settings
        /// <para>
        /// 1. Disable Dual scan, so the searcher will use either MS or WSUS
        /// </para>
        /// </summary>
        /// <returns>IUpdateSearcher object</returns>
        IUpdateSearcher GetSearcher()
        {
            UpdateSessionClass session = new UpdateSessionClass();
            session.UserLocale = 1033; // English

            IUpdateSearcher searcher = session.CreateUpdateSearcher();
            searcher.Online = SearchOnline;
            searcher.IncludePotentiallySupersededUpdates = true;
            // Service selection is applied last. It can leave the searcher at WUA defaults when
            // patch management is off or no known service matches.
            SetPreferredUpdateService(session, searcher);
            return searcher;
        }


        /// <summary>
        /// This method sets the preferred update service
        /// </summary>
        /// <param name="session">WUA session object</param>
        /// <param name="searcher">Searcher Object</param>
        protected void SetPreferredUpdateService(UpdateSessionClass session, IUpdateSearcher searcher)
        {
            // With patch management disabled, the searcher keeps its default service and server
            // selection.
            if (!InstallUtil.IsPatchManagementEnabled())
            {
                _logger.Debug("SetPreferredUpdateService => PM disabled");
                return;
            }
            IUpdateService windowsUpdate = null;
            IUpdateService microsoftUpdate = null;
            IUpdateService wsusUpdate = null;

            IUpdateServiceManager serviceManager = session.CreateUpdateServiceManager();

            foreach (IUpdateService service in serviceManager.Services)
            {
                _logger.TraceFormat("WuS::SetPreferredUpdateService => ServiceID found:{0}", service.ServiceID);
                // Each recognised service ID is remembered and unknown IDs are ignored; a service
                // that is not listed leaves its variable null.
                switch (service.ServiceID)
                {
                    case "9482f4b4-e343-43b6-b170-9a65bc822c77":
                        windowsUpdate = service;
                        break;
                    case "7971f918-a847-4430-9279-4a52d1efe18d":
                        microsoftUpdate = service;
                        break;
                    case "3da21691-e39d-4da6-8a4b-b43877bcb1b7":
                        wsusUpdate = service;
                        break;
                }
            }


            // Use scans when only WSUS are updated.
            // This library is used when only WSUS is enabled via GPO
            if (InstallUtil.Instance.OnlyUseWSUS())
            {
                // Any exception in this block, including one while reading wsusUpdate for the
                // trace, is caught and logged. The searcher then keeps whatever settings it had
                // reached.
                try
                {
                    if (_ut.IsUsingWSUS())
                    {
                        _logger.TraceFormat(@"WuS::SetPreferredUpdateService =>  WSUS is in use");
                        _logger.TraceFormat(@"WuS::SetPreferredUpdateService => wsusUpdate.ServiceUrl {0}", wsusUpdate.ServiceUrl);

                        searcher.ServiceID = "3da21691-e39d-4da6-8a4b-b43877bcb1b7";
                        searcher.ServerSelection = ServerSelection.ssManagedServer;
                    }
                    else
                    {
                        _logger.TraceFormat("WuS::SetPreferredUpdateService => PM is not enabled and there is no WSUS defined; use default settings.");
                    }
                }
                catch (Exception e)
                {
                    _logger.TraceFormat(@"WuS::SetPreferredUpdateService => failed when accessing wsus data. Exception:{0}", e.Message);
                }
            }
            // Default behavior for all agents
            else
            {
                // Outside WSUS-only mode, the Microsoft Update service is preferred, then Windows
                // Update; if neither was found, the searcher is left unchanged.
                if (microsoftUpdate != null)
                {
                    searcher.ServiceID = microsoftUpdate.ServiceID;
                    // The service ID is always taken, but ssOthers is set only when the service
                    // reports a URL; otherwise server selection keeps its default.
                    if (microsoftUpdate.ServiceUrl != null)
                    {
                        _logger.TraceFormat("WuS::SetPreferredUpdateService => microsoftUpdate.ServiceUrl :{0}", microsoftUpdate.ServiceUrl);
                        searcher.ServerSelection = ServerSelection.ssOthers;
                    }
                    else
                    {
                        _logger.TraceFormat("WuS::SetPreferredUpdateService => microsoftUpdate.ServiceUrl was null");
                    }
                }
                else if (windowsUpdate != null)
                {
                    searcher.ServiceID = windowsUpdate.ServiceID;
                    _logger.TraceFormat("WuS::SetPreferredUpdateService =>  windowsUpdate.ServiceUrl {0}", windowsUpdate.ServiceUrl);
                    if (windowsUpdate.ServiceUrl != null)
                    {
                        // ServerSelection.ssWindowsUpdate will cause and R0x8000ffff on laptops 
                        // and servers on m-f 
                        searcher.ServerSelection = ServerSelection.ssOthers;
                    }
                    else
                    {
                        searcher.ServerSelection = ServerSelection.ssWindowsUpdate;
                    }
                }
            }
        }

        // Returns true if the history was could be handled, false otehrwise.
        bool ValidateHistoryRecord(IUpdateHistoryEntry history)
        {
            // UpdateIdentity and UpdateID are checked first, because the log lines for the later
            // checks read UpdateID. A record that fails any check is skipped by GetPatchHistory.
            if (history.UpdateIdentity == null)
            {
                _logger.Debug("ValidateHistoryRecord => Record with incomplete data - 'UpdateIdentity' is null.");
                return false;
            }
            if (history.UpdateIdentity.UpdateID == "00000000-0000-0000-0000-000000000000")
            {
                _logger.Debug("ValidateHistoryRecord => Record with incomplete data - 'UpdateID'.");
                return false;
            }
            try
            {
                // The property read itself is the test: if reading ResultCode throws, the record
                // counts as incomplete. The value is discarded.
                OperationResultCode _ = history.ResultCode;
            }
            catch (Exception) {
                _logger.DebugFormat("ValidateHistoryRecord => Record with incomplete data - 'ResultCode'. UpdateID: {0}", history.UpdateIdentity.UpdateID);
                return false;
            }
            try
            {
                DateTime _ = history.Date;
            }
            catch (Exception) {
                _logger.DebugFormat("ValidateHistoryRecord => Record with incomplete data - 'Date'. UpdateID: {0}", history.UpdateIdentity.UpdateID);
                return false;
            }
            return true;
        }

        /// <summary>
        /// AsychronousSearch.
        /// </summary>
        /// <param name="searcher">The searcher IUpdateSearcher object.</param>
        /// <param name="criteria">The search criteria.</param>
        /// <returns>The WUA search result.</returns>
        ISearchResult AsynchronousSearch(IUpdateSearcher searcher, string criteria)
        {
            _logger.DebugFormat("WuS::AsynchronousSearch => criteria:{0}", criteria);
            // All shared search state is cleared first, so flags or results left over from an
            // earlier search on this instance cannot end the wait loop.
            _searchOver = false;
            _timerTimedOut = false;
            _searchJob = null;
            _searchResult = null;
            _searchException = null;

            _searchCallback.UpdateSearcher = searcher;
            // Subscribed for each search and removed by OnSearchCompleted or OnSearchTimer,
            // whichever runs; a second removal does nothing.
            _searchCallback.SearchCompleted += OnSearchCompleted;

            // Start the timer for this search operation
            _timer.Start();

            try
            {
                // The timer starts before BeginSearch, so a search that completes at once stops it;
                // a failed BeginSearch stops it before throwing.
                _searchJob = searcher.BeginSearch(criteria, _searchCallback, null);
            }
            catch (COMException e)
            {
                _timer.Stop();
                _logger.ErrorFormat("WuS::AsynchronousSearch => {0}", e.ToString());
                throw;
            }

            // Wait for the search to complete or time out
            _logger.Debug("WuS::AsynchronousSearch => waiting");
            // Polls every 500 ms until OnSearchCompleted or OnSearchTimer sets _searchOver.
            while (!_searchOver)
            {
                Thread.Sleep(500);
            }

            // The outcomes are checked in a fixed order: an EndSearch COMException, then timeout,
            // then a missing result. After a timeout no exception is stored, because the
            // completion handler was already unsubscribed.
            if (null != _searchException)
            {
                _logger.ErrorFormat("WuS::AsynchronousSearch => {0}", _searchException.ToString());
                throw _searchException;
            }

            if (_timerTimedOut)
            {
                _logger.WarnFormat("WuS::AsynchronousSearch => Timer timed out. Could not retrieve update information within aloted time.");
                throw new Exception("Aborted search because it was taking too long to finish. SEARCH_TIMEOUT");
            }

            if (null == _searchResult)
            {
                _logger.Error("WuS::AsynchronousSearch => Null search result");
                throw new Exception("Null search result. NULL_RESULT");
            }

            _logger.TraceFormat("WuS::AsynchronousSearch => Found Microsoft patches [{0}]", _searchResult.Updates.Count);

            return _searchResult;
        }

        /// <summary>
        /// Carries either the EndSearch result or the COMException it raised from the WUA callback
        /// to OnSearchCompleted; for a failed search, SearchResult is null.
        /// </summary>
        class SearchCompletedEventArgs : EventArgs
        {
            private readonly ISearchResult _searchResult;
            private readonly COMException _ex;

            public SearchCompletedEventArgs(ISearchResult searchResult, COMException ex)
            {
                _searchResult = searchResult;
                _ex = ex;
            }

            public ISearchResult SearchResult
            {
                get { return _searchResult; }
            }

            public COMException Exception
            {
                get { return _ex; }
            }
        }

        /// <summary>
        /// WUA calls Invoke when an asynchronous search finishes. Invoke ends the job on the
        /// searcher set through UpdateSearcher and raises SearchCompleted with the outcome.
        /// </summary>
        class SearchCompletedCallback : ISearchCompletedCallback
        {
            public event EventHandler<SearchCompletedEventArgs> SearchCompleted;

            private IUpdateSearcher _updateSearcher;

            public SearchCompletedCallback()
            {
                _updateSearcher = null;
            }

            public IUpdateSearcher UpdateSearcher
            {
                set { _updateSearcher = value; }
            }

            #region ISearchCompletedCallback Members

            public void Invoke(ISearchJob job, ISearchCompletedCallbackArgs args)
            {
                ISearchResult searchResult = null;
                COMException exception = null;

                try
                {
                    // Only COMException is captured. Any other exception leaves Invoke before the
                    // event is raised, so the wait can end only when the timer fires.
                    searchResult = _updateSearcher.EndSearch(job);
                }
                catch (COMException e)
                {
                    exception = e;
                }

                // Without a subscriber the outcome is dropped; this happens when a timeout has
                // already unsubscribed OnSearchCompleted.
                if (SearchCompleted != null)
                    SearchCompleted(this, new SearchCompletedEventArgs(searchResult, exception));
            }

            #endregion
        }

        private class UpdateHistoryEntryComparer : IComparer<UpdateHistoryRecord>
        {
            /// <summary>
            /// The negated date comparison sorts newest first, e.g. an entry from day 5 comes
            /// before one from day 1.
            /// </summary>
            public int Compare(UpdateHistoryRecord x, UpdateHistoryRecord y) { return -(x.Date.CompareTo(y.Date)); }
        }

        #endregion

        /**
         * These are timer handling functions
         * 
         * They are used to halt the search operaton, and are used on slow connections for example
         */
        #region Timer handling and search completion callbacks

        /// <summary>
        /// Event handler for handling search complete event.
        /// </summary>
        /// <param name="sender">object raising the event.</param>
        /// <param name="args">event arguments.</param>
        void OnSearchCompleted(object sender, SearchCompletedEventArgs args)
        {
            // Stop timing the search
            _timer.Stop();
            // Stop listening to the search completed callback
            _searchCallback.SearchCompleted -= OnSearchCompleted;
            // Report the search results
            _searchException = args.Exception;
            _searchResult = args.SearchResult;
            // The exception and result are stored before the flag is set, since the waiting thread
            // reads them as soon as it sees _searchOver.
            _searchOver = true;
        }

        /// <summary>
        /// Runs on a timer thread when the timeout elapses. It unsubscribes the completion handler
        /// so a late completion is ignored, asks WUA to abort the job, and marks the search over
        /// and timed out in finally.
        /// </summary>
        private void OnSearchTimer(object sender, ElapsedEventArgs e)
        {
            // Stop listening to the search completed callback
            _timer.Stop();
            _searchCallback.SearchCompleted -= OnSearchCompleted;
            try
            {
                // If RequestAbort throws, the rethrow happens on the timer thread; the finally
                // block still reports the timeout.
                _searchJob.RequestAbort();
            }
            catch (COMException exc)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("WuS::OnSearchTimer => {0}", exc.ToString());
                }
                throw;
            }
            finally
            {
                // Report the result of the timeout
                _timerTimedOut = true;
                _searchOver = true;
            }
        }

        #endregion

        #region helper functions
        /// <summary>
        /// The IDs the given updates supersede, each once.
        /// </summary>
        protected IEnumerable<string> GetSupersededUpdates(IEnumerable<IUpdate> updates)
        {
            // Duplicates are removed with a List.Contains scan, and first-seen order is kept;
            // updates that supersede {a, b} and {b, c} yield a, b, c.
            var supersededGuids = new List<string>();
            foreach (var update in updates)
            {
                if (update.SupersededUpdateIDs != null)
                {
                    foreach (string id in update.SupersededUpdateIDs)
                    {
                        if (!supersededGuids.Contains(id))
                        {
                            supersededGuids.Add(id);
                        }
                    }
                }
            }
            return supersededGuids;
        }

        /// <summary>
        /// Merges patch history with the patch monitoring information obtained from WUA 
        /// </summary>
        /// <param name="patch"></param>
        /// <param name="histories"></param>
        void MergeHistory(PatchMetadata patch, Dictionary<string, List<UpdateHistoryRecord>> histories)
        {
            // The installed flag gives the starting point: an installed patch takes its
            // CreationDate in UTC as the date, and one not installed has no date. WUA history for
            // the patch's Guid then overrides both.
            DateTime? historicalDate = null;
            UpdateStatus status;
            if (patch.IsInstalled)
            {
                // DateTime.Parse throws on a CreationDate it cannot parse; SearchUpdates catches
                // that for the single update and drops the patch.
                historicalDate = DateTime.Parse(patch.CreationDate).ToUniversalTime();
                status = UpdateStatus.Installed;
            }
            else
            {
                status = UpdateStatus.NotInstalled;
            }
            List<UpdateHistoryRecord> historyRecords = null;
            if (histories.ContainsKey(patch.Guid))
            {
                historyRecords = histories[patch.Guid];
            }

            // Use WUA history when the patch is known by WUA.
            // WUA will include WSUS history entries in the patch history.
            if (histories.ContainsKey(patch.Guid))
            {
                if (historyRecords != null && historyRecords.Any())
                {
                    // Sort history entries, so that the first status we find is the last status.
                    historyRecords.Sort(new UpdateHistoryEntryComparer());
                    _logger.DebugFormat("GetUpdateStatus => ID:{0}", patch.Guid );
                    // Date and ResultCode are not correlated to each other, we must decide which one to use.
                    foreach (var record in historyRecords)
                    {
                        _logger.DebugFormat("   =>:{0},{1}", record.Date, record.ResultCode);
                    }
                    // With the list sorted newest first, index 0 is the latest entry and supplies
                    // the historical date.
                    var h = historyRecords[0];
                    historicalDate = h.Date;
                    _logger.DebugFormat("GetUpdateStatus: ID:{0}, h[0].date:{1}, h[0].ResultCode:{2} ", patch.Guid, h.Date, h.ResultCode);
                    // For an installed patch, only orcSucceededWithErrors changes the outcome; any
                    // other latest code, including orcFailed, still gives Installed.
                    if (patch.IsInstalled)
                    {
                        status = (h.ResultCode == OperationResultCode.orcSucceededWithErrors) ? UpdateStatus.InstalledWithError : UpdateStatus.Installed;
                    }
                    else
                    {
                        // For a patch that is not installed, the latest code picks the status.
                        // NotStarted and unlisted codes clear the date, so a latest orcSucceeded
                        // gives NotInstalled with no date.
                        switch (h.ResultCode)
                        {
                            case OperationResultCode.orcAborted:
                                status = UpdateStatus.Aborted;
                                break;
                            case OperationResultCode.orcFailed:
                                status = UpdateStatus.Failed;
                                break;
                            case OperationResultCode.orcNotStarted:
                                status = UpdateStatus.NotInstalled;
                                historicalDate = null;
                                break;
                            case OperationResultCode.orcInProgress:
                                status = UpdateStatus.InProgress;
                                break;
                            default:
                                historicalDate = null;
                                status = UpdateStatus.NotInstalled;
                                break;
                        }
                    }
                }
            }
            // Both fields are always written, so a patch with no history keeps the values derived
            // from its installed flag.
            patch.HistoricalDate = historicalDate;
            patch.HistoricalUpdateStatus = status;
        }
        #endregion
    }
}
