// Stand-in for the Windows Update Agent COM API: the session and the searcher, downloader, installer and service manager it makes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace WUApiLib
{
    public class UpdateSession
    {
        public uint UserLocale { get; set; }

        public IUpdateSearcher CreateUpdateSearcher() => new UpdateSearcher();

        public IUpdateInstaller CreateUpdateInstaller() => new UpdateInstaller();

        public UpdateDownloader CreateUpdateDownloader() => new UpdateDownloader();

        public IUpdateServiceManager CreateUpdateServiceManager() => new UpdateServiceManager();
    }

    public class UpdateSessionClass : UpdateSession { }

    public class UpdateDownloader
    {
        public UpdateCollection Updates { get; set; }

        public void Download()
        {
            foreach (Update update in Updates)
            {
                update.Set("Downloaded");
            }
        }
    }

    internal class UpdateServiceManager : IUpdateServiceManager
    {
        public IUpdateServiceCollection Services => new Services(Catalog.Load().Root.Elements("Service").Select(s => new Service(s)));
    }

    /// <summary>
    /// Searches the catalog's top-level updates. Criteria: terms IsInstalled=0|1, AutoSelectOnWebSites=0|1 and
    /// UpdateID='id', joined by "and"/"or" (any case), "and" binding first; any other term is invalid criteria.
    /// </summary>
    internal class UpdateSearcher : IUpdateSearcher
    {
        public bool Online { get; set; }
        public bool IncludePotentiallySupersededUpdates { get; set; }
        public string ServiceID { get; set; }
        public ServerSelection ServerSelection { get; set; }

        public ISearchResult Search(string criteria)
        {
            var matches = Matcher(criteria);
            var found = Catalog.Load().Root.Elements("Update").Select(e => new Update(e)).Where(matches).ToList();
            // Unless asked for, updates superseded by another update in the result are left out.
            if (!IncludePotentiallySupersededUpdates)
            {
                var superseded = found.SelectMany(u => u.SupersededUpdateIDs).ToList();
                found.RemoveAll(u => superseded.Contains(u.Identity.UpdateID, StringComparer.OrdinalIgnoreCase));
            }
            return new SearchResult(OperationResultCode.orcSucceeded, Update.Collection(found));
        }

        /// <summary>
        /// Searches on a pool thread, then calls the callback's Invoke; EndSearch gives the result or throws the error.
        /// </summary>
        public ISearchJob BeginSearch(string criteria, object onCompleted, object state)
        {
            var job = new SearchJob();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    job.Result = Search(criteria);
                }
                catch (Exception e)
                {
                    job.Error = e as COMException ?? Catalog.Error(Catalog.E_FAIL, e.Message);
                }
                ((ISearchCompletedCallback)onCompleted).Invoke(job, job);
            });
            return job;
        }

        public ISearchResult EndSearch(ISearchJob searchJob)
        {
            var job = (SearchJob)searchJob;
            if (job.Error != null)
            {
                throw job.Error;
            }
            return job.Aborted ? new SearchResult(OperationResultCode.orcAborted, new UpdateCollection()) : job.Result;
        }

        public int GetTotalHistoryCount() => Catalog.Load().Root.Elements("History").Count();

        /// <summary>
        /// Entries newest first (the catalog lists them oldest first).
        /// </summary>
        public IUpdateHistoryEntryCollection QueryHistory(int startIndex, int count)
            => new HistoryEntries(Catalog.Load().Root.Elements("History").Reverse().Skip(startIndex).Take(count).Select(h => new HistoryEntry(h)));

        static Func<Update, bool> Matcher(string criteria)
        {
            var anyOf = Regex.Split(criteria.Trim(), @"\s+or\s+", RegexOptions.IgnoreCase)
                .Select(part => Regex.Split(part, @"\s+and\s+", RegexOptions.IgnoreCase).Select(Term).ToList()).ToList();
            return u => anyOf.Any(allOf => allOf.All(term => term(u)));
        }

        static Func<Update, bool> Term(string term)
        {
            var m = Regex.Match(term, @"^\s*(\w+)\s*=\s*(?:([01])|'([^']*)')\s*$");
            string name = m.Groups[1].Value.ToLowerInvariant(), flag = m.Groups[2].Value, id = m.Groups[3].Value;
            if (name == "isinstalled" && flag != "")
            {
                return u => u.IsInstalled == (flag == "1");
            }
            if (name == "autoselectonwebsites" && flag != "")
            {
                return u => u.AutoSelectOnWebSites == (flag == "1");
            }
            if (name == "updateid" && m.Groups[3].Success)
            {
                return u => string.Equals(u.Identity.UpdateID, id, StringComparison.OrdinalIgnoreCase);
            }
            throw Catalog.Error(Catalog.WU_E_INVALID_CRITERIA, "Invalid search criteria term '" + term + "'.");
        }
    }

    internal class SearchJob : ISearchJob, ISearchCompletedCallbackArgs
    {
        internal ISearchResult Result;
        internal COMException Error;
        internal bool Aborted;

        public void RequestAbort()
        {
            Aborted = true;
        }
    }

    internal class SearchResult : ISearchResult
    {
        internal SearchResult(OperationResultCode resultCode, UpdateCollection updates)
        {
            ResultCode = resultCode;
            Updates = updates;
        }

        public OperationResultCode ResultCode { get; }
        public UpdateCollection Updates { get; }
    }

    /// <summary>
    /// Each update ends with its catalog InstallResult/HResult; a success marks it installed and, unless it never
    /// reboots, needs a reboot (the catalog's RebootPending). Every attempt is added to the catalog's history.
    /// </summary>
    internal class UpdateInstaller : IUpdateInstaller2
    {
        public bool AllowSourcePrompts { get; set; }
        public bool ForceQuiet { get; set; }
        public UpdateCollection Updates { get; set; }
        public bool RebootRequiredBeforeInstallation => new Node(Catalog.Load().Root).Flag("RebootPending");

        public IInstallationResult Install()
        {
            var results = new List<UpdateResult>();
            foreach (Update update in Updates)
            {
                var code = update.InstallResult;
                bool installed = code == OperationResultCode.orcSucceeded || code == OperationResultCode.orcSucceededWithErrors;
                var result = new UpdateResult(code, update.InstallHResult,
                    installed && update.InstallationBehavior.RebootBehavior != InstallationRebootBehavior.irbNeverReboots);
                if (installed)
                {
                    update.Set("Installed");
                }
                Catalog.Change(root =>
                {
                    root.Add(new XElement("History", new XAttribute("UpdateID", update.Identity.UpdateID),
                        new XAttribute("Date", DateTime.UtcNow), new XAttribute("Result", code.ToString().Substring(3))));
                    if (result.RebootRequired)
                    {
                        root.SetAttributeValue("RebootPending", "1");
                    }
                });
                results.Add(result);
            }
            return new InstallationResult(results);
        }
    }

    internal class UpdateResult : IUpdateInstallationResult
    {
        internal UpdateResult(OperationResultCode resultCode, int hResult, bool rebootRequired)
        {
            ResultCode = resultCode;
            HResult = hResult;
            RebootRequired = rebootRequired;
        }

        public int HResult { get; }
        public OperationResultCode ResultCode { get; }
        public bool RebootRequired { get; }
    }

    internal class InstallationResult : IInstallationResult
    {
        readonly List<UpdateResult> _results;

        internal InstallationResult(List<UpdateResult> results)
        {
            _results = results;
        }

        public bool RebootRequired => _results.Any(r => r.RebootRequired);

        public IUpdateInstallationResult GetUpdateResult(int updateIndex) => _results[updateIndex];
    }
}
