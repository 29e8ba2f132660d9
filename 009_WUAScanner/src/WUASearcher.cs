/*
 * Runs an asynchronous Windows Update Agent search under a timeout and converts each found update
 * into PatchMetadata, marked as superseded or not and given a status and date from install
 * history. SearchUpdates drives the flow: SearchUpdatesImpl gets a searcher from GetSearcher,
 * which applies SetPreferredUpdateService, then AsynchronousSearch starts BeginSearch and polls
 * flags set by either the COM callback (OnSearchCompleted) or the timer (OnSearchTimer). History
 * is read through a second searcher, grouped by update ID, and MergeHistory uses the newest record
 * per patch. The timer and callback object are created once in the constructor and reused by each
 * search, so the search fields are reset at its start.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using WUApiLib;
using dradaria.agent.framework.PatchManagement.Searchers.WUAScannerWrapper;
using dradaria.agent.framework;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.WindowsUpdate;

namespace WUAScanner
{
  public class WUASearcher
  {
    protected readonly Utilities _ut;
    protected IAgentLog _logger;

    /// <summary>
    /// Carries the outcome of EndSearch to the waiting thread: the search result, or the
    /// COMException that EndSearch threw, in which case the result is null.
    /// </summary>
    private class SearchCompletedEventArgs : EventArgs
    {
      private readonly ISearchResult _searchResult;
      private readonly COMException _ex;
      public SearchCompletedEventArgs(ISearchResult searchResult, COMException ex)
      {
        _searchResult = searchResult;
        _ex = ex;
      }
      public ISearchResult SearchResult { get { return _searchResult; } }
      public COMException Exception { get { return _ex; } }
    }

    /// <summary>
    /// Callback object handed to BeginSearch; UpdateSearcher must be set before the search starts
    /// because Invoke calls EndSearch on it.
    /// </summary>
    private class SearchCompletedCallback : ISearchCompletedCallback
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

      public void Invoke(ISearchJob job, ISearchCompletedCallbackArgs args)
      {
        ISearchResult searchResult = null;
        COMException ex = null;
        try
        {
          // A COMException from EndSearch is captured rather than thrown so it reaches the waiting
          // thread through the event; other exception types are not caught here.
          searchResult = _updateSearcher.EndSearch(job);
        }
        catch (COMException comex)
        {
          ex = comex;
        }
        // With no subscriber, as after the timer has removed the handler, the outcome is dropped.
        if (SearchCompleted != null) SearchCompleted(this, new SearchCompletedEventArgs(searchResult, ex));
      }
    }

    protected WUAScannerParameters _parameters;
    private readonly System.Timers.Timer _timer;
    /// <summary>
    /// Set by the callback or timer thread and polled by AsynchronousSearch; _timerTimedOut tells
    /// those two endings apart.
    /// </summary>
    private bool _searchOver;
    private bool _timerTimedOut;
    private ISearchJob _searchJob;
    private ISearchResult _searchResult;
    private COMException _searchException;
    private readonly SearchCompletedCallback _searchCallback;

    public WUASearcher(IAgentLog logger, WUAScannerParameters parameters)
    {
      _logger = logger;
      _parameters = parameters;
      _ut = new Utilities(_logger);
      // The timeout is converted from minutes to milliseconds, e.g. 5 minutes gives 300000 ms;
      // AutoReset false makes it fire at most once per Start.
      _timer = new System.Timers.Timer(parameters.SearchTimeoutInMinutes * 60 * 1000) { AutoReset = false };
      _timer.Elapsed += OnSearchTimer;
      _searchCallback = new SearchCompletedCallback();
    }

    public WUAScannerResult SearchUpdates()
    {
      var scanResult = new WUAScannerResult { Date = DateTime.Now.ToUniversalTime() };
      var allPatches = new List<PatchMetadata>();
      scanResult.Metadata = allPatches;
      // ToList materializes the found updates once, so the conversion loop, the superseded scan
      // and the file-info pass walk the same list.
      var wuaApiUpdateCollection = SearchUpdatesImpl().ToList();
      var patchHistory = GetPatchHistory();
      // An update counts as superseded only when another update in this same search result lists
      // its ID in SupersededUpdateIDs.
      var supersededUpdates = GetSupersededUpdates(wuaApiUpdateCollection).ToList();
      foreach (var update in wuaApiUpdateCollection)
      {
        try
        {
          var patchMetadata = new PatchMetadata(update, false) { Origin = Metadata.MetadataOrigin.WUA, IsThirdParty = false };
          patchMetadata.IsSuperseded = supersededUpdates.Contains(patchMetadata.Guid);
          MergeHistory(patchMetadata, patchHistory);
          allPatches.Add(patchMetadata);
        }
        catch (Exception ex)
        {
          _logger.Error(string.Format("WuS: Conversion to PatchMetadata failed for patch: [{0}].", GetUpdateIdentity(update)), ex);
          // One failed conversion aborts the whole scan; the exception reaches Program, which
          // writes an error result with no patches.
          throw;
        }
      }

      // File info is attached in a second pass; on OutOfMemoryException the pass stops, the
      // remaining updates keep no file info, and the metadata already built is still returned with
      // OomException set.
      if (_parameters.IncludeFileInfo)
      {
        foreach (var update in wuaApiUpdateCollection)
        {
          // Relies on each PatchMetadata Guid matching the update's Identity.UpdateID; First
          // throws if no patch matches.
          var patchData = allPatches.First(x => x.Guid == update.Identity.UpdateID);
          try
          {
            patchData.IndexedFileInfo = PatchMetadata.GetFileInfo(update);
          }
          catch (OutOfMemoryException ex)
          {
            _logger.Error(string.Format("WuS: Conversion of IUpdate to PatchMetadata failed for patch: [{0}].", GetUpdateIdentity(update)), ex);
            scanResult.OomException = "CONVERSION_ERROR. " + ex.ToString();
            break;
          }
        }
      }

      return scanResult;
    }

    protected Dictionary<string, List<UpdateHistoryRecord>> GetPatchHistory()
    {
      // With IgnoreHistory the dictionary is empty, so MergeHistory derives status only from
      // IsInstalled.
      if (_parameters.IgnoreHistory) return new Dictionary<string, List<UpdateHistoryRecord>>();
      _logger.Debug("WUASearcher::GetPatchHistory");
      var searcher = GetSearcher();
      var ret = new Dictionary<string, List<UpdateHistoryRecord>>();
      try
      {
        var count = searcher.GetTotalHistoryCount();
        _logger.DebugFormat("GetPatchHistory => history count: {0}", count);
        // QueryHistory is called with the full count, so every entry from index 0 is read in one
        // call.
        if (count <= 0) return ret;
        var history = searcher.QueryHistory(0, count);
        foreach (IUpdateHistoryEntry entry in history)
        {
          if (!ValidateHistoryRecord(entry))
          {
            _logger.Debug("GetPatchHistory => Skipping record with incomplete data.");
            continue;
          }
          _logger.DebugFormat("GetPatchHistory => {0},{1},{2}", entry.UpdateIdentity.UpdateID, entry.ResultCode, entry.Date);
          var obj = new UpdateHistoryRecord { Date = entry.Date, ResultCode = entry.ResultCode };
          // Records are grouped per update ID in query order; MergeHistory sorts each list later.
          if (ret.ContainsKey(entry.UpdateIdentity.UpdateID))
          {
            ret[entry.UpdateIdentity.UpdateID].Add(obj);
          }
          else
          {
            var newListOfHistories = new List<UpdateHistoryRecord> { obj };
            ret.Add(entry.UpdateIdentity.UpdateID, newListOfHistories);
          }
        }
      }
      catch (Exception ex)
      {
        // Any error ends the read and returns whatever was grouped so far, so history problems
        // never fail the scan.
        _logger.Error("Error in WuS::GetPatchHistory", ex);
      }
      return ret;
    }

    private IEnumerable<IUpdate> SearchUpdatesImpl()
    {
      // An empty criteria string fails before any update session is created.
      if (String.IsNullOrEmpty(_parameters.SearchCriteria)) throw new ArgumentException("The parameter 'SearchCritera' isn't set.");

      var searcher = GetSearcher();
      try
      {
        _logger.DebugFormat("WuS::SearchUpdates => {0}", _parameters.SearchCriteria);
        var searchresults = AsynchronousSearch(searcher, _parameters.SearchCriteria);
        _logger.DebugFormat("WuS::SearchUpdates Found => {0} Updates", searchresults.Updates.Count);

        var list = new List<IUpdate>();
        foreach (IUpdate update in searchresults.Updates)
        {
          list.Add(update);
        }
        _logger.DebugFormat("WuS::SearchUpdates => END WUA Patch Search. Returning {0} updates", list.Count());
        return list;
      }
      catch (Exception ex)
      {
        _logger.ErrorFormat("WuS: Exception caught:{0}", ex.ToString());
        throw;
      }
    }

    private IUpdateSearcher GetSearcher()
    {
      const uint locale = 1033; //en_US
      var session = new UpdateSessionClass { UserLocale = locale };
      var searcher = session.CreateUpdateSearcher();
      searcher.Online = true;
      searcher.IncludePotentiallySupersededUpdates = _parameters.IncludePotentiallySupersededUpdates;
      SetPreferredUpdateService(session, searcher);
      return searcher;
    }

    protected void SetPreferredUpdateService(UpdateSessionClass session, IUpdateSearcher searcher)
    {
      // With IsPmDisabled the searcher keeps the settings GetSearcher gave it.
      if (_parameters.IsPmDisabled)
      {
        _logger.Debug("SetPreferredUpdateService => PM disabled");
        return;
      }

      IUpdateService wuaUpdate = null;
      IUpdateService msUpdate = null;
      IUpdateService wsusUpdate = null;

      IUpdateServiceManager serviceManager;

      serviceManager = session.CreateUpdateServiceManager();

      //Get Update Service objects from ServiceManager
      foreach (IUpdateService updateService in serviceManager.Services)
      {
        _logger.TraceFormat("WuS::SetPreferredUpdateService => ServiceID found:{0}", updateService.ServiceID);
        // Only the three service IDs below are kept; any other registered service is ignored, and
        // a later service with the same ID replaces an earlier one.
        switch (updateService.ServiceID)
        {
          case "9482f4b4-e343-43b6-b170-9a65bc822c77": wuaUpdate = updateService; break;
          case "7971f918-a847-4430-9279-4a52d1efe18d": msUpdate = updateService; break;
          case "3da21691-e39d-4da6-8a4b-b43877bcb1b7": wsusUpdate = updateService; break;
        }
      }

      // With OnlyUseWsus the searcher is pointed at the managed server only when IsUsingWSUS
      // reports true; otherwise and on any exception the defaults stay.
      if (_parameters.OnlyUseWsus)
      {
        try
        {
          if (_ut.IsUsingWSUS())
          {
            _logger.TraceFormat("WuS::SetPreferredUpdateService =>  WSUS is in use");
            // wsusUpdate is null when its service ID was not registered; the resulting exception is
            // logged by the catch below and the search keeps default settings.
            _logger.TraceFormat("WuS::SetPreferredUpdateService => wsusUpdate.ServiceUrl :{0}", wsusUpdate.ServiceUrl);
            searcher.ServiceID = "3da21691-e39d-4da6-8a4b-b43877bcb1b7";
            searcher.ServerSelection = ServerSelection.ssManagedServer;
          }
          else
          {
            _logger.TraceFormat("WuS::SetPreferredUpdateService => PM is not enabled and there is no WSUS defined; use default settings.");
          }
        }
        catch (Exception ex)
        {
          _logger.TraceFormat("WuS::SetPreferredUpdateService => failed when accessing wsus data. Exception:{0}", ex.Message);
        }
      }
      else
      {
        // Preference order is msUpdate, then wuaUpdate; if msUpdate has no ServiceUrl its
        // ServiceID is still set but ServerSelection is left unchanged.
        if (msUpdate != null)
        {
          searcher.ServiceID = msUpdate.ServiceID;
          if (msUpdate.ServiceUrl != null)
          {
            _logger.TraceFormat("WuS::SetPreferredUpdateService => microsoftUpdate.ServiceUrl :{0}", msUpdate.ServiceUrl);

            searcher.ServerSelection = ServerSelection.ssOthers;
          }
          else
          {
            _logger.TraceFormat("WuS::SetPreferredUpdateService => microsoftUpdate.ServiceUrl was null");
          }
        }
        else if (wuaUpdate != null)
        {
          searcher.ServiceID = wuaUpdate.ServiceID;
          _logger.TraceFormat("WuS::SetPreferredUpdateService =>  windowsUpdate.ServiceUrl {0}", wuaUpdate.ServiceUrl);
          // For wuaUpdate the selection depends on ServiceUrl: a URL gives ssOthers, none gives
          // ssWindowsUpdate.
          searcher.ServerSelection = wuaUpdate.ServiceUrl != null ? ServerSelection.ssOthers : ServerSelection.ssWindowsUpdate;
        }
      }
    }

    private bool ValidateHistoryRecord(IUpdateHistoryEntry history)
    {
      if (history.UpdateIdentity == null)
      {
        _logger.Debug("ValidateHistoryRecord => Record with incomplete data - 'UpdateIdentity' is null.");
        return false;
      }

      if (history.UpdateIdentity.UpdateID ==
          "00000000-0000-0000-0000-000000000000")
      {
        _logger.Debug("ValidateHistoryRecord => Record with incomplete data - 'UpdateID'.");
        return false;
      }

      // The property read is the test: reading ResultCode or Date can throw for an incomplete
      // entry, and rejecting the record here keeps one bad entry from ending the whole history
      // loop through GetPatchHistory's catch.
      try
      {
        var ignored = history.ResultCode;
      }
      catch (Exception)
      {
        _logger.DebugFormat("ValidateHistoryRecord => Record with incomplete data - 'ResultCode'. UpdateID: {0}", history.UpdateIdentity.UpdateID);
        return false;
      }

      try
      {
        var ignored = history.Date;
      }
      catch (Exception)
      {
        _logger.DebugFormat("ValidateHistoryRecord => Record with incomplete data - 'Date'. UpdateID: {0}", history.UpdateIdentity.UpdateID);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Identity text for log messages: the update ID, else the title, else an empty string for a
    /// null update.
    /// </summary>
    private string GetUpdateIdentity(IUpdate update)
    {
      if (update != null && update.Identity != null)
      {
        return update.Identity.UpdateID;
      }
      return update != null ? update.Title : string.Empty;
    }

    /// <summary>
    /// Builds the deduplicated union of every SupersededUpdateIDs list; updates whose list is null
    /// add nothing.
    /// </summary>
    private IEnumerable<string> GetSupersededUpdates(IEnumerable<IUpdate> updates)
    {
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

    private class UpdateHistoryEntryComparer : IComparer<UpdateHistoryRecord>
    {
      public int Compare(UpdateHistoryRecord x, UpdateHistoryRecord y)
      {
        // The negated comparison sorts newest first, e.g. records dated March 1 and January 1 sort
        // as March 1, January 1, so index 0 is the latest.
        return -1 * x.Date.CompareTo(y.Date);
      }
    }

    private ISearchResult AsynchronousSearch(IUpdateSearcher searcher, string criteria)
    {
      _logger.DebugFormat("WuS::AsynchronousSearch => criteria:{0}", criteria);

      // These fields outlive each call, so a value left by an earlier search would otherwise end
      // the polling loop at once.
      _searchOver = false;
      _timerTimedOut = false;
      _searchJob = null;
      _searchResult = null;
      _searchException = null;

      _searchCallback.UpdateSearcher = searcher;
      // The handler is attached per search and removed by whichever of OnSearchCompleted or
      // OnSearchTimer runs first.
      _searchCallback.SearchCompleted += OnSearchCompleted;

      // The timer starts before BeginSearch, so a callback that arrives at once stops it; a failed
      // BeginSearch stops it before throwing.
      _timer.Start();
      try
      {
        _searchJob = searcher.BeginSearch(criteria, _searchCallback, null);
      }
      catch (COMException ex)
      {
        _timer.Stop();
        _logger.ErrorFormat("WuS::AsynchronousSearch => {0}", ex.ToString());
        throw;
      }

      _logger.Debug("WuS::AsynchronousSearch => waiting");

      // Blocks, checking every 500 ms, until the callback or the timer sets _searchOver.
      while (!_searchOver)
      {
        System.Threading.Thread.Sleep(500);
      }

      // Checks run in this order: a captured EndSearch error, then a timeout, then a missing
      // result; after a timeout the handler is gone, so no error is captured and the timeout
      // exception is thrown.
      if (_searchException != null)
      {
        _logger.ErrorFormat("WuS::AsynchronousSearch => {0}", _searchException.ToString());
        throw _searchException;
      }

      if (_timerTimedOut)
      {
        _logger.WarnFormat("WuS::AsynchronousSearch => Timer timed out. Could not retrieve update information within aloted time.");
        // The SEARCH_TIMEOUT marker in the message reaches Program, which puts the message in the
        // result's Error.
        throw new Exception(@"Aborted search because it was taking too long to finish. SEARCH_TIMEOUT");
      }

      if (_searchResult == null)
      {
        _logger.Error("WuS::AsynchronousSearch => Null search result");
        throw new Exception(@"Null search result. NULL_RESULT");
      }

      _logger.TraceFormat("WuS::AsynchronousSearch => Found Microsoft patches [{0}]",
          _searchResult.Updates.Count);
      return _searchResult;
    }

    private void OnSearchCompleted(object sender, SearchCompletedEventArgs args)
    {
      // Stopping the timer first keeps a late Elapsed event from marking a completed search as
      // timed out.
      _timer.Stop();
      _searchCallback.SearchCompleted -= OnSearchCompleted;
      _searchException = args.Exception;
      _searchResult = args.SearchResult;
      _searchOver = true;
    }

    private void OnSearchTimer(object sender, ElapsedEventArgs e)
    {
      _timer.Stop();
      _searchCallback.SearchCompleted -= OnSearchCompleted;

      try
      {
        // RequestAbort asks the agent to cancel the job; any later callback is ignored because the
        // handler was removed above.
        _searchJob.RequestAbort();
      }
      catch (COMException ex)
      {
        if (_logger.IsErrorEnabled)
        {
          _logger.ErrorFormat("WuS::OnSearchTimer => {0}", ex.ToString());
        }
        throw;
      }
      finally
      {
        // If the abort fails, the wait is still ended as a timeout before the error reaches the
        // timer thread.
        _timerTimedOut = true;
        _searchOver = true;
      }
    }

    private void MergeHistory(PatchMetadata patch, Dictionary<string, List<UpdateHistoryRecord>> histories)
    {
      DateTime? dt = null;
      UpdateStatus st;

      // An installed patch starts with its CreationDate in UTC as the date; DateTime.Parse throws
      // on unparseable text, and SearchUpdates rethrows that.
      if (patch.IsInstalled)
      {
        dt = DateTime.Parse(patch.CreationDate).ToUniversalTime();
        st = UpdateStatus.Installed;

      }
      else
      {
        st = UpdateStatus.NotInstalled;
      }

      List<UpdateHistoryRecord> histObj = null;
      if (histories.ContainsKey(patch.Guid)) histObj = histories[patch.Guid];

      // When history exists, the newest record's date and result code replace the defaults.
      if (histObj != null && histObj.Any())
      {
        histObj.Sort(new UpdateHistoryEntryComparer());
        _logger.DebugFormat("GetUpdateStatus => ID:{0}", patch.Guid);

        foreach (var x in histObj)
        {
          _logger.DebugFormat("   =>:{0},{1}", x.Date, x.ResultCode);
        }

        var history = histObj[0];
        dt = history.Date;
        _logger.DebugFormat("GetUpdateStatus: ID:{0}, h[0].date:{1}, h[0].ResultCode:{2} ",
            patch.Guid, history.Date, history.ResultCode);
        if (patch.IsInstalled)
        {
          // For an installed patch only orcSucceededWithErrors changes the status; any other code,
          // even orcFailed, gives Installed with that record's date.
          st = history.ResultCode == OperationResultCode.orcSucceededWithErrors ? UpdateStatus.InstalledWithError : UpdateStatus.Installed;
        }
        else
        {
          // For a patch that is not installed, orcNotStarted and every unlisted code, such as
          // orcSucceeded, give NotInstalled and clear the date; the listed failure states keep the
          // record's date.
          switch (history.ResultCode)
          {
            case OperationResultCode.orcAborted:
              st = UpdateStatus.Aborted;
              break;

            case OperationResultCode.orcFailed:
              st = UpdateStatus.Failed;
              break;

            case OperationResultCode.orcNotStarted:
              st = UpdateStatus.NotInstalled;
              dt = null;
              break;

            case OperationResultCode.orcInProgress:
              st = UpdateStatus.InProgress;
              break;

            default:
              dt = null;
              st = UpdateStatus.NotInstalled;
              break;
          }
        }
      }
      patch.HistoricalDate = dt;
      patch.HistoricalUpdateStatus = st;
    }
  }
}
