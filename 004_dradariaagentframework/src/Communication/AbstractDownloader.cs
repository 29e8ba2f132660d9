/*
 * Downloads repository resources for the agent: a process-wide singleton tries the probe endpoints
 * held in ApplianceConfig first and falls back to the SIS client when no probe is usable or every
 * probe attempt has failed. GetResource holds one lock for the whole download, calls
 * PrioritizeProbes to reorder probes by configured priority and measured latency, then walks them
 * in order. A probe failure can trigger catalog clean-up (DeleteCatalogFile) or a catalog refresh
 * (OnDownloadFailureRedownloadCatalog). The catalog and thumbprint routines compare local
 * timestamps with those in a cached Repository.xml and set flags in DownloaderConfig.
 * UpdateCatalogGenericFilesNew consumes those flags and downloads GenericFiles.xml through
 * GetResource.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Security.Cryptography.X509Certificates;

using dradaria.agent.framework;
using dradaria.agent.framework.Communication.APC;
using dradaria.agent.framework.Communication.APC.ClientSide;
using dradaria.agent.framework.Communication.DataStructures;
using dradaria.agent.framework.Communication.SIS;
using dradaria.agent.framework.util;
using log4net;
using SISRepository.Xmls;
using dradaria.agent.framework.Communication;
namespace dradaria.agent.framework.Communication
{
    /// <summary>
    /// Summary description for AbstractDownloader.
    /// </summary>
    public class AbstractDownloader : IAbstractDownloader
    {
        /// <summary>
        /// Agent repository path for the generic files XMl file.
        /// </summary>
        public const string GENERIC_FILES_CATALOG_RESOURCE_PATH = "GenericFiles.xml";

        /// <summary>
        /// Built eagerly and reachable only through Instance, since the constructor is private, so
        /// every caller shares the two lock objects below and the same logger.
        /// </summary>
        private static readonly AbstractDownloader instance = new AbstractDownloader();
        
        /// <summary>
        /// Guards PrioritizeProbes. GetResource takes lockGetResource first and then this lock
        /// through PrioritizeProbes, while GetResourceAgent takes only this one.
        /// </summary>
        private object lockProbList = new object();
        /// <summary>
        /// Wraps a log4net logger for this type. The two extra constructor arguments are passed as
        /// null.
        /// </summary>
        private AgentLog logger = new AgentLog(LogManager.GetLogger(typeof(AbstractDownloader)), null, null);
        /// <summary>
        /// Maximum age of the cached Repository.xml before EnsureRepositoryXmlIsUpToDate downloads
        /// it again.
        /// </summary>
        private readonly TimeSpan ONE_DAY = new TimeSpan(1, 0, 0, 0);
        private readonly TimeSpan THIRTY_MINUTES = new TimeSpan(0, 30, 0);
        /// <summary>
        /// Held for the whole of GetResource, including the probe loop and the SIS wait, so
        /// concurrent downloads from any thread run one at a time.
        /// </summary>
        private object lockGetResource = new object();

        ////
        //// Constructors
        ////

        private AbstractDownloader() { }


        ////
        //// Public Methods
        ////

        /// <summary>
        /// Gets the downloader instance.
        /// </summary>
        public static AbstractDownloader Instance
        {
            get {
                // The single shared instance created by the static field initializer.
                return instance;
            }
        }

        /// <summary>
        /// Downloads a generic resource to the generic folder
        /// </summary>
        /// <param name="fileDescription"></param>
        /// <returns></returns>
        public bool GetResourceGeneric(FileDescription fileDescription)
        {
            // The new payload has no Endpoint, so GetResource either picks the current probe after
            // prioritization or goes to SIS. No validate function is passed.
            WorkPayload tag = new WorkPayload();
            return this.GetResource(tag, fileDescription, null, DownloadType.GenericFiles);
        }

        /// <summary>
        /// Gets a the specified file description downloading the file as much as possible from the specified top and then dropping back to lower ones
        /// </summary>
        /// <param name="fileDescription">the file to try to download</param>
        /// <returns>true if successful</returns>
        public bool GetResource(
                                WorkPayload payload,
                                FileDescription fileDescription,
                                DownloadType ArcServeOrGenericFiles,
                                bool noCaching = false,
                                bool downloadDirectlyFromSIS = false
                                )
        {
            // Forwards with a null validate function, so the probe adapter and SIS client get no
            // up-to-date check to consult.
            return GetResource(payload, fileDescription, null, ArcServeOrGenericFiles, noCaching, downloadDirectlyFromSIS);
        }

        /// <summary>
        /// Gets a the specified file description downloading the file as much as possible from the specified top and then dropping back to lower ones
        /// </summary>
        /// <param name="fileDescription">the file to try to download</param>
        /// <param name="validate">validation function used by the probe to confirm if the file exists 
        /// and doesn't need update.
        /// This option is usualy selected to just interogate repository about the file and not download
        /// it everytime. True = if the files doesn't need to be downloaded again. Otherwise the file is downloaded</param>
        /// <returns>true if successful</returns>
        public bool GetResource(
                                WorkPayload payload,
                                FileDescription fileDescription,
                                Func<bool> validate,
                                DownloadType ArcServeOrGenericFiles,
                                bool noCaching = false,
                                bool downloadDirectlyFromSIS = false
                                )
        {
            // Every exception raised inside, including the ArgumentNullException for a missing
            // description, reaches the caller as a RepositoryResourceDownloadException built from
            // the caught message and inner exception.
            try
            {
                this.logger.Debug("GetResource - begin");
                // The lock is taken before the null check, so even invalid calls wait for a
                // running download to finish.
                lock (this.lockGetResource)
                {
                    if (fileDescription == null)
                    {
                        throw new ArgumentNullException("fileDescription");
                    }
                    // The thread name is the key for CriticalThreads.Ping and is passed to the
                    // probe adapter. An unnamed thread falls back to its managed thread id, for
                    // example "12".
                    string threadName = System.Threading.Thread.CurrentThread.Name;
                    if (threadName == null)
                        threadName = System.Threading.Thread.CurrentThread.ManagedThreadId.ToString();
                    if (logger.IsDebugEnabled) { logger.DebugFormat("GetResource(...): Critcalthreads name = {0}", threadName); }

                    if (logger.IsInfoEnabled)
                    {
                        logger.InfoFormat("About to try to download resource: {0}", fileDescription.ResourcePath);
                    }
                    bool downloaded = false;
                    bool useProbe = true;
                    // Probes are skipped only when the payload has no endpoint and the
                    // configuration lists no probe endpoints. A payload that already carries an
                    // endpoint keeps useProbe true at this point.
                    if (payload.Endpoint == null)
                    {
                        if ((ApplianceConfig.Instance.ProbeRepositoryEndpoints == null) || (ApplianceConfig.Instance.ProbeRepositoryEndpoints.Count == 0))
                        {
                            if (logger.IsInfoEnabled) { logger.Info("No available probes found, downloading directly"); }
                            useProbe = false;
                        }
                    }

                    // An explicit request to go straight to SIS overrides any available probe.
                    if (downloadDirectlyFromSIS)
                    {
                        useProbe = false;
                        if (logger != null)
                            logger.Trace("Download Directly from SIS was set. Not downloading via probe. Going directly to SIS.");
                    }
                    // PrioritizeProbes may reorder the endpoints, and CurrentEndpoint is read
                    // after it, so any endpoint the caller put in the payload is replaced here.
                    if (useProbe)
                    {
                        PrioritizeProbes();
                        payload.Endpoint = ApplianceConfig.Instance.ProbeRepositoryEndpoints.CurrentEndpoint;
                    }
                    if (useProbe)
                    { // Use probe to download files
                        if (logger.IsInfoEnabled) { logger.Info("Downloading from probe"); }

                        // True only when fetching GenericFiles.xml itself as a generic file
                        // (case-insensitive path match). That case gets one extra try on the same
                        // probe instead of a catalog delete.
                        bool downloadingGenericFilesCatalog = ArcServeOrGenericFiles == DownloadType.GenericFiles && fileDescription.ResourcePath.Equals(GENERIC_FILES_CATALOG_RESOURCE_PATH, StringComparison.OrdinalIgnoreCase);
                        int tries = 0;
                        int probeTries = 0;
                        // tries counts attempts on the current probe and probeTries counts
                        // switches to another probe. With probeCount N, the failure that occurs
                        // after N switches ends the loop, so N+1 probe attempts are made before
                        // SIS. A catalog download can take two of those attempts per probe.
                        while (true)
                        {
                            tries++;
                            try
                            {
                                // Reports this thread to CriticalThreads before each probe
                                // attempt, so a long series of retries still shows activity.
                                CriticalThreads.Instance.Ping(threadName);
                                bool success = false;

                                // URL downloads pass DownloadResource.Regular explicitly; the
                                // other download types use the overload without that argument.
                                if (ArcServeOrGenericFiles == DownloadType.URL)
                                    success = ProbeRepositoryContractRemotingAdapter.Instance.GetRepositoryResourceDownloadInfo(payload.Endpoint, fileDescription, System.IO.Path.GetFullPath(fileDescription.LocalPath), validate, threadName, DownloadResource.Regular);
                                else
                                    success = ProbeRepositoryContractRemotingAdapter.Instance.GetRepositoryResourceDownloadInfo(payload.Endpoint, fileDescription, System.IO.Path.GetFullPath(fileDescription.LocalPath), validate, threadName);

                                if (success)
                                {
                                    // Marks the probe that delivered the file as current in the
                                    // configuration, so the next call starts from it.
                                    ApplianceConfig.Instance.ProbeRepositoryEndpoints.SetCurrentEndpoint(payload.Endpoint);
                                    downloaded = true;
                                    break;
                                }
                                // On failure the partial local file is removed, with delete errors
                                // ignored, and the probe is asked to drop its copy so a corrupt
                                // cached resource is not served again.
                                try { System.IO.File.Delete(fileDescription.LocalPath); }
                                catch { }
                                ProbeRepositoryContractRemotingAdapter.Instance.DeleteRepositoryResource(payload.Endpoint, fileDescription);
                                // A failed non-catalog resource also makes the probe drop its
                                // catalog, and for generic files it sets the local
                                // DeleteGenericFiles flag.
                                if (!downloadingGenericFilesCatalog)
                                    DeleteCatalogFile(payload, ArcServeOrGenericFiles);
                                else
                                {
                                    // Retry the catalog download once
                                    if (tries < 2)
                                        continue; // retry
                                }
                                // not downloaded, don't try others
                                throw new Exception("Download from Probe Failed");
                            }
                            catch (Exception e) // includes catch throws above                            
                            {
                                // fail on to the next available probe iff there are more than 1 probes
                                if (ApplianceConfig.Instance.ProbeRepositoryEndpoints != null)
                                {
                                    // With only one probe configured there is no alternative, so
                                    // the loop ends after one attempt to refresh that probe's
                                    // catalog, and control falls through to the SIS download.
                                    int probeCount = ApplianceConfig.Instance.ProbeRepositoryEndpoints.Count;
                                    if (probeCount <= 1)
                                    {
                                        useProbe = false;
                                        // only probe left
                                        OnDownloadFailureRedownloadCatalog(payload.Endpoint, fileDescription, ArcServeOrGenericFiles);
                                        break;
                                    }


                                    // The endpoint is advanced before the exhaustion check, so on
                                    // fallback the catalog refresh is sent to the endpoint
                                    // GetNextEndpoint returned, not to the one that last failed.
                                    ProbeRepositoryEndpoint nextEndpoint = ApplianceConfig.Instance.ProbeRepositoryEndpoints.GetNextEndpoint(payload.Endpoint);
                                    payload.Endpoint = nextEndpoint;
                                    if (probeTries == probeCount)
                                    {
                                        // fall back to SIS
                                        useProbe = false;
                                        OnDownloadFailureRedownloadCatalog(payload.Endpoint, fileDescription, ArcServeOrGenericFiles);
                                        break;
                                    }
                                    else
                                    {
                                        // next probe
                                        probeTries++;
                                        // Resetting tries gives the catalog its full two attempts
                                        // on each new probe.
                                        tries = 0;
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    // Reached when there were no probes, when SIS was requested directly, or when
                    // the probe loop gave up.
                    if (!useProbe)
                    {
                        // Using SIS pull
                        if (logger.IsInfoEnabled) { logger.Info("Downloading from SIS"); }
                        CriticalThreads.Instance.Ping(threadName);
                        // wait.Completed is handed to the client as its completion callback, and
                        // Wait blocks until that callback fires or the configured timeout elapses.
                        // The status is then read from the object Download returned.
                        DelegateWait wait = new DelegateWait();
                        DownloadStatusInfo statusInfo = new DownloadStatusInfo();
                        // URL downloads go through ThirdPartySISClient, which alone receives
                        // noCaching. Every other type uses SISClient.
                        if (ArcServeOrGenericFiles != DownloadType.URL)
                            statusInfo = SISClient.Instance.Download(fileDescription, new Notification(wait.Completed), validate);
                        else
                            statusInfo = ThirdPartySISClient.Instance.Download(fileDescription, new Notification(wait.Completed), validate, noCaching);
                        int timeout = ApplianceConfig.Instance.SISDownloadTimeoutMilliseconds;
                        wait.Wait(timeout);
                        // Converted to seconds only for the log messages. For example, 300000 ms
                        // is logged as 300.
                        timeout = timeout / 1000;
                        // Only Completed sets downloaded. Downloading and Queued mean the wait
                        // timed out, and those, Failed and Unknown all throw, so the caller sees a
                        // RepositoryResourceDownloadException. A status not listed here leaves
                        // downloaded false.
                        switch (statusInfo.DownloadStatus)
                        {
                            case DownloadStatus.Completed:
                                if (logger.IsInfoEnabled) { logger.Info("Download from SIS succeeded."); }
                                downloaded = true;
                                break;

                            case DownloadStatus.Downloading:
                                if (logger.IsInfoEnabled) { logger.InfoFormat("Download timed out ({0} seconds), still downloading", timeout.ToString()); }
                                throw new Exception("Download timed out, still downloading");

                            case DownloadStatus.Failed:
                                if (logger.IsInfoEnabled) { logger.Info("Download failed"); }
                                throw new Exception("Download failed");

                            case DownloadStatus.Queued:
                                if (logger.IsInfoEnabled) { logger.InfoFormat("Download timed out ({0} seconds), still queued", timeout.ToString()); }
                                throw new Exception("Download timed out, still queued");

                            case DownloadStatus.Unknown:
                                if (logger.IsInfoEnabled) { logger.Info("Download status is unknown"); }
                                throw new Exception("Download status is unknown");
                        }
                    }

                    // True after a successful probe or SIS download.
                    return downloaded;
                }
            }
            catch (Exception ex)
            {
                // All exceptions should result in resource download failures
                RepositoryResourceDownloadException exp = new RepositoryResourceDownloadException(ex.Message, ex.InnerException);
                throw exp;
            }
            finally
            {
                // Logged on every exit, including after the wrapped exception is thrown.
                logger.Debug("GetResource - end");
            }
        }

        private bool DoesProbeSupportD2D(ProbeRepositoryEndpoint probe)
        {
            bool supported = true;
            if (probe != null)
            {
                // The version comes from configuration keyed by host, not from asking the probe.
                Version version = ProbeVersionList.GetVersionFromConfig(probe.Host);
                if (version != null)
                {
                    // <= 8.2.0.0 doesn't support D2D
                    Version versionToCompareWith = new Version("8.2.0.0");
                    if (version >= versionToCompareWith)
                    {
                        logger.DebugFormat("Probe: {0} with version >= 8.2", probe.Host);
                    }
                    else
                    {
                        logger.DebugFormat("Probe: {0} with version < 8.2; No D2D.", probe.Host);
                        supported = false;
                    }
                }
                else
                {
                    if (logger.IsInfoEnabled)
                        logger.InfoFormat("Probe version was null for {0}.", probe.Host);
                }
            }
            return supported;
        }

        /// <summary>
        /// Fetches an agent resource from probes only, with no SIS fallback. It prioritizes, then
        /// tries each probe in the returned order, skipping any that fails TestProbe. The first
        /// successful download returns Downloaded. It runs outside lockGetResource.
        /// </summary>
        public AgentResourceStatus GetResourceAgent(FileDescription fd, string downloadPath)
        {
            ProbeRepositoryContractRemotingAdapter probeRepositoryContractRemotingAdapter = ProbeRepositoryContractRemotingAdapter.Instance;
            ApplianceConfig applianceConfig = ApplianceConfig.Instance;
            // PrioritizeProbes returns null when the configuration has no endpoint list, which is
            // treated the same as an empty list.
            ProbeRepositoryEndpoint[] probes = this.PrioritizeProbes();
            if ((probes == null) || probes.Length == 0)
            {
                return AgentResourceStatus.NoProbe;
            }

            // Records whether any probe answered TestProbe. That decides between NoProbe and
            // NoAgent when nothing was downloaded.
            bool probeAccessible = false;
            foreach (ProbeRepositoryEndpoint probe in probes)
            {
                TimeSpan latency;
                if (probeRepositoryContractRemotingAdapter.TestProbe(probe, out latency))
                {
                    probeAccessible = true;
                    string threadName = System.Threading.Thread.CurrentThread.Name;
                    if (threadName == null)
                        threadName = System.Threading.Thread.CurrentThread.ManagedThreadId.ToString();
                    try
                    {
                        // A null validate function and DownloadResource.Agent select the agent
                        // download. A false result or an exception both move on to the next
                        // reachable probe.
                        if (probeRepositoryContractRemotingAdapter.GetRepositoryResourceDownloadInfo(probe, fd, downloadPath, null, threadName, DownloadResource.Agent))
                        {
                            return AgentResourceStatus.Downloaded;
                        }
                        else
                        {
                            //continue in order to try next probe
                        }
                    }
                    catch(Exception)
                    {
                        //continue in order to try next probe
                    }
                }
            }
            // NoProbe means no probe was configured or none answered. NoAgent means at least one
            // answered but none delivered the resource.
            if (!probeAccessible)
            {
                return AgentResourceStatus.NoProbe;
            }
            else
            {
                return AgentResourceStatus.NoAgent;
            }
        }


        /// <summary>
        /// Asks the payload's probe to delete its catalog after another resource failed to
        /// download. GenericFiles downloads target GenericFiles.xml, and every other download type
        /// targets "AV1Protection.xml".
        /// </summary>
        private void DeleteCatalogFile(WorkPayload payload, DownloadType ArcServeOrGenericFiles)
        {

            if (logger.IsInfoEnabled) { logger.Info("Download failed for non catalog file - will ask probe to delete catalog."); }
            FileDescription catalogFileDescription;
            if (ArcServeOrGenericFiles == DownloadType.GenericFiles)
            {
                catalogFileDescription = new FileDescription(AbstractDownloader.GENERIC_FILES_CATALOG_RESOURCE_PATH);
            }
            else
            {
                catalogFileDescription = new FileDescription("AV1Protection.xml");
            }
            // With size and checksum verification off, the probe matches the catalog by path only.
            catalogFileDescription.VerifySizeAndChecksum = false; // for the delete request, we only want to match by path not the whole file description
            if (logger.IsInfoEnabled)
            {
                logger.Info("Calling probe to delete catalog:" + catalogFileDescription.LocalPath);
            }
            ProbeRepositoryContractRemotingAdapter.Instance.DeleteRepositoryResource(payload.Endpoint, catalogFileDescription);

            if (logger.IsInfoEnabled) { logger.Info("Delete catalog call returned - set config delete catalog attribute to true."); }
            // Only generic files set the local flag. UpdateCatalogGenericFilesNew reads it,
            // deletes the local GenericFiles.xml and clears it.
            if (ArcServeOrGenericFiles == DownloadType.GenericFiles)
            {
                DownloaderConfig.Instance.DeleteGenericFiles = true;
            }

        }



        /// <summary>
        /// One last attempt to recover state from a corrupted catalog.
        /// Start: Probe fails to download a resource and one or more fallbacks are available
        /// End: Probe has a uncorrupted catalog - no issues.
        /// Only redownloads GenericFiles.xml catalog and not any others e.g. AV2.
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="fd"></param>
        private void OnDownloadFailureRedownloadCatalog(ProbeRepositoryEndpoint endpoint, FileDescription fd, DownloadType type)
        {
            // Called when the probe loop gives up. It asks the given probe to fetch
            // GenericFiles.xml again, but only when the failed resource is a package.
            logger.Debug("OnDownloadFailureRedownloadCatalog - begin");
            try
            {
                // The suffix checks are case-sensitive apart from the two EXE variants, so for
                // example "setup.Zip" or "a.UTP" do not trigger a refresh.
                bool isZipFileOrUtpOrExe = fd.ResourcePath.EndsWith(".zip") || fd.ResourcePath.EndsWith(".utp") || fd.ResourcePath.EndsWith(".exe") || fd.ResourcePath.EndsWith(".EXE");
                if (isZipFileOrUtpOrExe)
                {
                    FileDescription catalogFile = new FileDescription(GENERIC_FILES_CATALOG_RESOURCE_PATH);
                    catalogFile.VerifySizeAndChecksum = false;
                    // Uses the overload without a thread name. The result is ignored, and any
                    // exception is logged as a warning and swallowed, so the caller always
                    // continues to SIS.
                    ProbeRepositoryContractRemotingAdapter.Instance.GetRepositoryResourceDownloadInfo(endpoint, catalogFile, System.IO.Path.GetFullPath(catalogFile.LocalPath), null);
                }
            }  // Best effort, so exceptions are ignored
            catch (Exception ex) { if (logger.IsWarnEnabled) { logger.Warn("OnDownloadFailureRedownloadCatalog (Ignoring eror, it is best effort)-" + ex.Message); } }
            logger.Debug("OnDownloadFailureRedownloadCatalog - end");
        }


        /// <summary>
        /// Reorders the configured probe endpoints and returns them as an array, or null when the
        /// configuration has none. Reordering needs more than one probe and runs when six hours
        /// have passed since the last run or CheckProbesChanged reports a changed set or priority.
        /// </summary>
        private ProbeRepositoryEndpoint[] PrioritizeProbes()
        {
            logger.Debug("PrioritizeProbes - begin");
            ProbeRepositoryEndpoint[] returnValue = null;
            lock (this.lockProbList)
            {
                var threadName = System.Threading.Thread.CurrentThread.Name;
                if ((ApplianceConfig.Instance.ProbeRepositoryEndpoints != null) && (ApplianceConfig.Instance.ProbeRepositoryEndpoints.Count > 1))
                {
                    // A missing timestamp becomes 1 Jan year 1, which makes the six-hour test
                    // below true on the first call.
                    if (DownloaderConfig.Instance.EndpointPrioritizeDateTime == null)
                        DownloaderConfig.Instance.EndpointPrioritizeDateTime = new DateTime(1, 1, 1);

                    DateTime prioritizeDateTime = DownloaderConfig.Instance.EndpointPrioritizeDateTime.Value;
                    bool forcePrioritization =false;
                    List<ProbeRepositoryEndpoint> lstProbeRepositoryEndpoints = new List<ProbeRepositoryEndpoint>();
                    lstProbeRepositoryEndpoints.AddRange(ApplianceConfig.Instance.ProbeRepositoryEndpoints.ToArray());
                    // Compares the current hosts and their configured priorities with the
                    // ProbesHistory string saved by the last prioritization.
                    forcePrioritization = CheckProbesChanged(lstProbeRepositoryEndpoints);
                    if (this.logger.IsDebugEnabled)
                    {
                        this.logger.DebugFormat("Running Probe reprioritization is [{0}] ", forcePrioritization);
                    }
                    // Example: after a run at 08:00, a call at 13:59 skips reordering and a call
                    // at 14:00 reorders, unless probes changed in between.
                    if (prioritizeDateTime.Add(new TimeSpan(6, 0, 0)) <= DateTime.Now || forcePrioritization)

                    {
                        // The new timestamp is stored before any probe is tested, so a slow or
                        // failing run still counts as a run for the next six hours.
                        DownloaderConfig.Instance.EndpointPrioritizeDateTime = DateTime.Now;

                        if (logger.IsInfoEnabled) { logger.Info("Prioritizing probe endpoints"); }
                        List<ProbeRepositoryEndpoint> usableProbeList = new List<ProbeRepositoryEndpoint>();
                        usableProbeList.AddRange(ApplianceConfig.Instance.ProbeRepositoryEndpoints.ToArray());
                        // Saves the host and priority pairs as they are now. The next call's
                        // CheckProbesChanged compares against them. The stored value is null if
                        // SaveProbesHistory failed, which forces the next run.
                        DownloaderConfig.Instance.ProbesHistory = SaveProbesHistory(usableProbeList);

                        //
                        // Generate a map of probe statuses
                        //
                        ProbeStatus<string, bool, TimeSpan, int> probeStatus = null;
                        List<ProbeStatus<string, bool, TimeSpan, int>> ProbesStatusList = new List<ProbeStatus<string, bool, TimeSpan, int>>();
                        foreach (ProbeRepositoryEndpoint endpoint in usableProbeList)
                        {
                            // A null priority means the host has no priority entry in
                            // configuration.
                            int? probepriority = ProbeVersionList.GetPriorityFromConfig(endpoint.Host);
                            probeStatus = null;
                            // Each TestProbe may take a while, so the thread is reported to
                            // CriticalThreads before every probe.
                            CriticalThreads.Instance.Ping(threadName);
                            TimeSpan latency;
                            // Each probe is tested once here, in list order. The result gives
                            // reachability and the measured latency used for ordering within a
                            // priority level.
                            bool valid = ProbeRepositoryContractRemotingAdapter.Instance.TestProbe(endpoint, out latency);
                            if (probepriority != null)
                            {
                                if (logger.IsDebugEnabled)
                                    logger.DebugFormat("Adding probe [{0}] with ping Succeeded is [{1}] timespan [{2}] and priority[{3}] to the probestatusList", endpoint.Host, valid, latency, probepriority);
                                probeStatus = new ProbeStatus<string, bool, TimeSpan, int>(endpoint.Host, valid, latency, probepriority.Value);
                            }
                            else
                            {
                                if (logger.IsErrorEnabled)
                                    logger.ErrorFormat("probe [{0}] with ping Succeeded is [{1}] timespan [{2}] DOESN'T HAVE a priority Setting Priority ", endpoint.Host, valid, latency);
                                // Ranked after every probe that has one
                                probeStatus = new ProbeStatus<string, bool, TimeSpan, int>(endpoint.Host, valid, latency, int.MaxValue);
                            }
                            // ProbesStatusList and usableProbeList are kept in step by host, so
                            // each status entry can be mapped back to its endpoint with Find.
                            ProbesStatusList.Add(probeStatus);
                        }

                        //
                        // Prioritizing probes happens as follows
                        // 1) get a list of invalid probes and create a list of boths sorted by priority number and elapsed time
                        // 2) for each probe repeat until list is exhausted - when loop sees a priority change at prev=>next loop element compare, all elements processed so far belong to the current priority layer.
                        //    a) get the worst ping response within the current priority range
                        //    b) add that probe to the prioritized probe list
                        //    c) remove that probe from the current loaded probes and repeat
                        //

                        List<ProbeRepositoryEndpoint> prioritizedProbeList = new List<ProbeRepositoryEndpoint>();

                        //
                        // Step 1
                        //
                        ProbesStatusList.Sort((ProbeStatus<string, bool, TimeSpan, int> ps1, ProbeStatus<string, bool, TimeSpan, int> ps2) => { return ps1.Priority.CompareTo(ps2.Priority); });
                        // Ascending by priority number. List.Sort is not stable, so probes with
                        // equal priority keep no particular order here; step 2 orders them by
                        // latency.
                        if (logger.IsDebugEnabled)
                            logger.DebugFormat("--------Printing Probe Sorted by priority");
                        for (int i = 0; i < ProbesStatusList.Count; i++) {
                            if (logger.IsDebugEnabled)
                                logger.DebugFormat("[{0},{1},{2},{3}]" , ProbesStatusList[i].Host, ProbesStatusList[i].ElapsedTime, ProbesStatusList[i].Isvalid , ProbesStatusList[i].Priority ); }
                        if (logger.IsDebugEnabled)
                            logger.DebugFormat("--------Printing Probe Sorted by priority End" );
                        
                        ProbeRepositoryEndpoint referenceProbe = null;
                        // Walks backwards so RemoveAt does not shift unvisited entries.
                        // Unreachable probes go into prioritizedProbeList first, from the highest
                        // priority number down, before any reachable probe.
                        for (int i = ProbesStatusList.Count - 1; i > -1; i--)
                        {

                            if (logger.IsDebugEnabled)
                                logger.DebugFormat("Checking if probe returned [{0}] ping successful is [{1}]", ProbesStatusList[i].Host, ProbesStatusList[i].Isvalid);

                            if (!ProbesStatusList[i].Isvalid)
                            {
                               // Host equality is the only link between a status entry and its
                               // endpoint.
                               referenceProbe = usableProbeList.Find(r => r.Host == ProbesStatusList[i].Host);
                               if (logger.IsDebugEnabled)
                                    logger.DebugFormat("Moving probe [{0}] to bottom of list because ping valid is [{1}]", ProbesStatusList[i].Host, ProbesStatusList[i].Isvalid);
                                prioritizedProbeList.Add(referenceProbe);
                                ProbesStatusList.RemoveAt(i);
                                usableProbeList.Remove(referenceProbe);
                            }
                        }

                        //
                        // Step 2
                        //
                        while (usableProbeList.Count > 0)
                        {
                            // Each pass takes the entries sharing the largest remaining priority
                            // number, at the end of the sorted list, and moves out the one with
                            // the longest latency.
                            int maxIndex = 0;
                            int maxPriority = 0;
                            if (logger.IsDebugEnabled)
                                logger.DebugFormat("probe count is [{0}]", usableProbeList.Count);
                            bool firstP = true;
                            TimeSpan latency = new TimeSpan();

                            // Example: priorities [1, 2, 2] with latencies [10, 80, 50] ms. The
                            // scan sees index 2 (50 ms) and index 1 (80 ms), then stops at index 0
                            // because 1 < 2. Index 1 goes first, then index 2, then index 0.
                            for (int i = ProbesStatusList.Count - 1; i > -1; i--)
                            {
                                if (firstP) { maxPriority = ProbesStatusList[i].Priority; firstP = false;
                                    if (logger.IsDebugEnabled)
                                        logger.DebugFormat("Sorting on Current Priority Level [{0}]", maxPriority);
                                }
                                //we got a probe from the next priority level so we are going break out and store this list
                                if (ProbesStatusList[i].Priority < maxPriority)
                                {
                                    if (logger.IsDebugEnabled)
                                        logger.DebugFormat("Sorting on Current Priority Level [{0}] End Next probe priority is", ProbesStatusList[i].Priority);
                                    break;
                                }
                                // Only a latency strictly greater than the largest seen so far
                                // replaces the choice, so of two equal latencies the one nearer
                                // the end of the list wins.
                                if (ProbesStatusList[i].ElapsedTime > latency)
                                {
                                    latency = ProbesStatusList[i].ElapsedTime;
                                    maxIndex = i;
                                }
                            }
                            if (logger.IsDebugEnabled)
                                logger.DebugFormat("adding probe [{0}] with priority [{1}] to the orderedlist", ProbesStatusList[maxIndex].Host, ProbesStatusList[maxIndex].Priority);
                            ProbeRepositoryEndpoint endpoint = usableProbeList.Find(r => r.Host == ProbesStatusList[maxIndex].Host);
                            prioritizedProbeList.Add(endpoint);
                            ProbesStatusList.RemoveAt(maxIndex);
                            // Removing from both lists keeps them matched for the next pass. The
                            // loop ends when every reachable probe has been placed.
                            usableProbeList.Remove(endpoint);
                        }

                        if (logger.IsDebugEnabled)
                        {
                            logger.DebugFormat("--------Printing Probe Sorted by priority and Time Delay");
                            for (int i = 0; i < prioritizedProbeList.Count; i++)
                                logger.DebugFormat("[{0}]", prioritizedProbeList[i].Host);
                            logger.DebugFormat("--------Printing Probe Sorted by priority  and Time Delay End");
                        }

                        
                        //
                        // Pass 2: Sort and update probes in config by priority list (highest to lowest)
                        //
                        foreach (ProbeRepositoryEndpoint endpoint in prioritizedProbeList)
                        {
                            ApplianceConfig.Instance.ProbeRepositoryEndpoints.SetCurrentEndpoint(endpoint);
                        }
                        // Persists the new endpoint order together with the rest of the appliance
                        // configuration.
                        ApplianceConfig.Instance.Save();
                    }
                    else
                    {
                        // No need to prioritize again - business as usual
                        if (logger.IsInfoEnabled) { logger.Info("Probe endpoint prioritization data is current - skipping reprioritization"); }
                    }
                }
                else
                {
                    if (logger.IsInfoEnabled) { logger.Info("Probe endpoint prioritization unnecessary, no probes available"); }
                }
                // The array is returned whether or not reordering ran, so callers always get the
                // configuration's current order.
                if (ApplianceConfig.Instance.ProbeRepositoryEndpoints != null)
                    returnValue = ApplianceConfig.Instance.ProbeRepositoryEndpoints.ToArray();
            }
            logger.Debug("PrioritizeProbes - end");
            return returnValue;
        }

        /// <summary>
        /// Makes sure the local GenericFiles.xml is present and not older than the versions
        /// recorded in Repository.xml and ApplianceConfig, downloading it when needed. It records
        /// the outcome in DownloaderConfig and throws when the download does not leave a valid,
        /// current catalog.
        /// </summary>
        public bool UpdateCatalogGenericFilesNew(out bool IsNewFileDownloaded)
        {            
            // A fresh payload without an endpoint lets GetResource choose a probe or SIS.
            WorkPayload tag = new WorkPayload();
            bool success = false;
            bool fileNeedsDownload = false;
            IsNewFileDownloaded = false;
            if (logger != null && logger.IsDebugEnabled) { logger.Debug("Entering UpdateCatalogGenericFiles"); }
            FileDescription genericFilesCatalog = new FileDescription(GENERIC_FILES_CATALOG_RESOURCE_PATH);
            // Size and checksum are not checked for the catalog; currency is judged by its
            // timestamp instead.
            genericFilesCatalog.VerifySizeAndChecksum = false;

            // May set DeleteGenericFiles when Repository.xml lists a newer GenericFiles timestamp
            // than the local copy.
            DeduceIfGenericFilesXMLShouldBeRedownloaded();
            

            // The flag can come from the step above or from a failed probe download in
            // DeleteCatalogFile. Agent deployments keep the catalog in the temp folder and the
            // others keep it in the repository folder.
            if (DownloaderConfig.Instance.DeleteGenericFiles == true)
            {
                try
                {
                    string delFilePath = System.IO.Path.Combine(
                       ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.agent ?
                       Utility.GetTempFolder() : Utility.GetRepositoryFolder(),
                       GENERIC_FILES_CATALOG_RESOURCE_PATH);
                    FileIOHelper.Delete(delFilePath);
                    // The flag is cleared only after a successful delete. If Delete throws, the
                    // error is swallowed and the flag stays set for the next call.
                    DownloaderConfig.Instance.DeleteGenericFiles = false;
                }
                catch
                {

                }

            }

            // A deleted or stale catalog fails one of these checks, so either condition leads to a
            // download.
            if (!genericFilesCatalog.IsValid || !VerifyCatalogGenericFiles())
            {
                fileNeedsDownload = true;
            }
            if (fileNeedsDownload)
            {
                // need to download catalog file
                if (logger != null && logger.IsInfoEnabled) { logger.Info("Downloading the GenericFiles catalog file."); }
                try
                {
                    // VerifyCatalogGenericFiles is passed as the validate function, so the probe
                    // or SIS client can confirm an up-to-date copy. An exception from GetResource
                    // still runs the finally block and then propagates to the caller.
                    success = Instance.GetResource(tag, genericFilesCatalog, VerifyCatalogGenericFiles, DownloadType.GenericFiles);
                }
                finally
                {
                    if (fileNeedsDownload == true)
                    {
                        // The file is re-checked after the download, because a true result alone
                        // does not prove the local copy is current.
                        if (!success || !genericFilesCatalog.IsValid || !VerifyCatalogGenericFiles())
                        {
                            DownloaderConfig.Instance.IsGenericFilesCatalogDownloadFailed = true;
                        }
                        else
                        {

                            DownloaderConfig.Instance.IsGenericFilesCatalogDownloadFailed = false;
                            success = true;
                            if(fileNeedsDownload == true)
                            {
                                IsNewFileDownloaded = true;
                            }
                        }




                        // The failure flag is saved even when GetResource threw.
                        DownloaderConfig.Instance.Save();
                        if (logger != null && logger.IsInfoEnabled)
                        {
                            logger.Info("IsGenericFilesCatalogDownloadFailed: " + DownloaderConfig.Instance.IsGenericFilesCatalogDownloadFailed);
                        }
                    }
                }
                // Raised after the state has been saved, so callers see the failure while the
                // config already records it.
                if (fileNeedsDownload == true && (!success || !genericFilesCatalog.IsValid || !VerifyCatalogGenericFiles()))
                {
                    throw new Exception("Failed to download GenericFiles catalog");
                }

            }
            else
            {
                // catalog is not out of date and is valid
                success = true;
                // An up-to-date catalog also clears any earlier failure flag.
                DownloaderConfig.Instance.IsGenericFilesCatalogDownloadFailed = false;
                DownloaderConfig.Instance.Save();
                if (logger != null && logger.IsInfoEnabled) { logger.Info("Main catalog file already exists and is up to date - no need to download it."); }
            }
            if (logger != null && logger.IsDebugEnabled) { logger.Debug("Exiting UpdateCatalogGenericFiles"); }
            return success;
        }

        // We have to retain the existing API for backwards compatibility
        public void UpdateCatalogGenericFiles()
        {
            // Runs the full update and throws the same way, but discards the return value and the
            // flag for a new download.
            bool IsNewFileDownloaded = false;
            this.UpdateCatalogGenericFilesNew(out IsNewFileDownloaded);
        }

        /// <summary>
        /// Verifies that the local GenericFiles.xml is at the latest version.
        /// </summary>
        /// <returns>Returns true if the local GenericFiles.xml is up to date.</returns>
        private bool VerifyCatalogGenericFiles()
        {
            // Up to date means the catalog's TimeStamp is at least
            // ApplianceConfig.GenericFilesTimestamp. For example, 100 against 100 is current and
            // 99 against 100 is not. Any exception while loading, such as a missing file, returns
            // false, so the caller downloads.
            if (logger.IsInfoEnabled){logger.Info("VerifyCatalogGenericFiles - begin");}
            try
            {
                // Reads from the same folder, chosen by deploy type, that
                // UpdateCatalogGenericFilesNew deletes from.
                GenericFilesXml genericFilesXml = new GenericFilesXml(
                     ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.agent ?
                     Utility.GetTempFolder() : Utility.GetRepositoryFolder());


                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat("ApplianceConfig.Instance.GenericFilesTimestamp = {0}", ApplianceConfig.Instance.GenericFilesTimestamp);
                }

                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat("genericFilesXml.TimeStamp = {0}", genericFilesXml.TimeStamp);
                }


                var isUpToDate = genericFilesXml.TimeStamp >= ApplianceConfig.Instance.GenericFilesTimestamp;// version agent has latest

                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("VerifyCatalogGenericFiles GenericFiles is up-to-date: [ {0} ]", isUpToDate);
                }

                if (isUpToDate == false)
                {
                    logger.TraceFormat("VerifyCatalogGenericFiles GenericFiles is up-to-date: [ {0} ]", isUpToDate);
                }

                return isUpToDate;
            } catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                    logger.Error("Exception caught verifying catalog in VerifyCatalogGenericFiles(). Returning false.  Exception: ", e);
                return false;
            } finally
            {
                if (logger.IsDebugEnabled){ logger.Debug("VerifyCatalogGenericFiles - end");}
            }
        }

        /// <summary>
        /// Keeps a local Repository.xml in the temp folder no older than a day and returns whether
        /// that file exists. Non-agent deployments return false at once, so the timestamp checks
        /// that depend on it do nothing there.
        /// </summary>
        private bool EnsureRepositoryXmlIsUpToDate()
        {
            this.logger.Debug("EnsureRepositoryXmlIsUpToDate - begin");

            try
            {
                //
                // CRITICAL: Since repository xml is used to determine if various things are up to date, we should ensure it is up to date when making queries on it.
                //
                if (ApplianceConfig.Instance.DeployType != ApplianceConfig.AgentDeployType.agent)
                    return false;

                // Used both as the local file name under the temp folder and as the suffix of the
                // SIS URL.
                const string repositoryXMLFileName = "/Repository.xml";
                string repositoryLocalPath = Utility.GetTempFolder() + repositoryXMLFileName;

                DateTime? repositoryXMLLastDownloadDate = null;
                if (ApplianceConfig.Instance.RepositoryTimestamp > 0)
                {
                    repositoryXMLLastDownloadDate = new DateTime(ApplianceConfig.Instance.RepositoryTimestamp);
                }


                // A download happens when no timestamp is stored, when the last download is more
                // than a day old, or when the file is missing. A negative stored value skips both
                // age checks, leaving only the file check.
                if (ApplianceConfig.Instance.RepositoryTimestamp == 0 ||
                    (repositoryXMLLastDownloadDate.HasValue && repositoryXMLLastDownloadDate < DateTime.Now - ONE_DAY) // Check if the file is at least a day old 
                    || (!System.IO.File.Exists(repositoryLocalPath)))                                          // and/or is never been downloaded before.
                {
                    if (this.logger.IsDebugEnabled)
                    {
                        this.logger.Debug("Repository.xml file is outdated or missing. Refreshing content.");
                    }


                    var repositoryURL = ApplianceConfig.Instance.SISServerURL + repositoryXMLFileName;
                    // build the FileDescription
                    FileDescription repositoryFile = new FileDescription(repositoryURL);
                    // The download goes to the full SIS URL, bypassing the repository path, with
                    // verification off because no size or checksum is known.
                    repositoryFile.DownloadUri = repositoryURL;
                    repositoryFile.VerifySizeAndChecksum = false;


                    WorkPayload wp = new WorkPayload();

                    if (this.logger.IsInfoEnabled)
                    {
                        this.logger.InfoFormat("EnsureRepositoryXmlIsUpToDate: File Download start time: {0}.", DateTime.Now);
                    }

                    // The URL type sends a probe download with DownloadResource.Regular and a SIS
                    // fallback through ThirdPartySISClient. An exception from it is caught below
                    // and yields false.
                    bool success = Instance.GetResource(wp, repositoryFile, DownloadType.URL);

                    if (success == true)
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.DebugFormat("Downloaded [ {0} ] file successfully.", repositoryURL);
                        }
                        // The timestamp is updated only after a successful download, and only on
                        // the in-memory configuration object.
                        ApplianceConfig.Instance.RepositoryTimestamp = DateTime.Now.Ticks; // keep timestamp of the local version of this file.
                    }
                    else
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.ErrorFormat("Failed to download [ {0} ] file.", repositoryURL);                            
                        }
                        return false;
                    }
                }
                else
                {
                    if (this.logger.IsDebugEnabled)
                    {
                        this.logger.Debug("Repository.xml is current - no download needed");
                    }
                }

                var fileExists = System.IO.File.Exists(repositoryLocalPath);

                if (this.logger.IsDebugEnabled)
                {
                    this.logger.DebugFormat("Repository.xml exists: {0}", fileExists);
                }

                // Even after a successful download the result depends on the file being at
                // repositoryLocalPath.
                return fileExists;

            }
            catch (Exception ex)
            {
                if (this.logger.IsErrorEnabled)
                {
                    this.logger.ErrorFormat("Exception in EnsureRepositoryXmlIsUpToDate: {0}", ex);
                }
                return false;
            }
            finally
            {
                this.logger.Debug("EnsureRepositoryXmlIsUpToDate - end");
            }

        }

        /// <summary>
        /// Sets DownloaderConfig.DeleteGenericFiles when Repository.xml lists a newer GenericFiles
        /// timestamp than the local GenericFiles.xml. It never clears the flag, and any exception
        /// is only logged.
        /// </summary>
        private void DeduceIfGenericFilesXMLShouldBeRedownloaded()
        {

            
            this.logger.Debug("ValidateHowRecentGenericFiles - begin");

            try
            {

                //
                // Step 1: Ensure we have (download if needed) the latest version of Repository.xml file
                // 

                if (!this.EnsureRepositoryXmlIsUpToDate())
                {
                    this.logger.Debug("Repository.xml not available - cannot validate GenericFiles timestamp"); 
                    // Without Repository.xml the flag is left as it was.
                    return;
                }


                //
                // Step 2: Get the GenericFiles timestamp from Repository.xml file        
                //

                const string repositoryXMLFileName = "/Repository.xml";
                const string genericFilesItemType = "GenericFiles";
                string repositoryLocalPath = Utility.GetTempFolder() + repositoryXMLFileName;

                // Returns 0 when the item or attribute is missing or the file cannot be parsed.
                int genericFilesTimeStampFromRepositoryFile = ParseRepositoryXMLTimestamp(repositoryLocalPath, genericFilesItemType);

                string genericFilesLocalPath = System.IO.Path.Combine(Utility.GetTempFolder(), GENERIC_FILES_CATALOG_RESOURCE_PATH);

                // Only the temp folder is checked, which matches EnsureRepositoryXmlIsUpToDate
                // returning false outside agent deployments.
                if (genericFilesTimeStampFromRepositoryFile > 0 && System.IO.File.Exists(genericFilesLocalPath))
                {
                    var generigFilecatalogFile = new GenericFilesXml(Utility.GetTempFolder());


                    // Example: Repository.xml says 42 and the local catalog says 41, so the flag
                    // is set. A local value of 42 or more leaves it alone.
                    if (generigFilecatalogFile.TimeStamp < genericFilesTimeStampFromRepositoryFile)
                    {
                        if (logger.IsInfoEnabled)
                        {
                            logger.Info("Generic files is outdated. New file will be downloaded.");
                            logger.InfoFormat("GenericFiles time stamp in Repository.xml: {0}", genericFilesTimeStampFromRepositoryFile);
                            logger.InfoFormat("GenericFiles time stamp (on local device): {0}", generigFilecatalogFile.TimeStamp);
                            logger.Info("Setting [ DeleteGenericFiles ] to true.");
                        }

                        DownloaderConfig.Instance.DeleteGenericFiles = true;
                        logger.TraceFormat("Setting [ DeleteGenericFiles ] to true.");
                    }
                }
                else
                {
                    // Also reached when the timestamp was not found (0) or no local catalog
                    // exists; the flag is untouched in those cases too.
                    if (logger.IsInfoEnabled)
                    {                                
                        logger.Info("As per Repository.xml the GenericFiles.xml is up-to-date. No need to refresh the content.");
                    }
                }
                
            }
            catch (Exception ex)
            {
                
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("Exception caught verifying catalog in ValidateHowRecentGenericFiles(). Returning false. Exception: {0}", ex);
                }
            }
            finally
            {
                this.logger.Debug("ValidateHowRecentGenericFiles - end");
            }
        }

        /// <summary>
        /// This method will delete  the already existing AcceptedThumbprints.xml and fetch the new xml from the probe.
        /// </summary>
        public void UpdateThumbprintsXml()
        {
            // Keeps AcceptedThumbprints.xml in the temp folder current. It downloads the file
            // straight from the SIS server URL through FileDownloader, outside GetResource and its
            // probes and lock.
            logger.InfoFormat("UpdateThumbprintsXml(): Check Thumbprints xml");
            string thumbprintsXml = System.IO.Path.Combine(Utility.GetTempFolder(), "AcceptedThumbprints.xml");
            if (!System.IO.File.Exists(thumbprintsXml))
            {
                if (logger.IsDebugEnabled)
                    logger.Debug("UpdateThumbprintsXml(): xml not present, attempting to download it");

                // An exception from this first download is not caught here and reaches the caller.
                FileDownloader.DownloadFromServer(ApplianceConfig.Instance.SISServerURL + "/Misc/AcceptedThumbprints.xml",
                                                     thumbprintsXml);
            }
            else
            {
                // True only when Repository.xml lists a newer thumbprints timestamp than the local
                // file.
                var deleteThumbprintsXml = ShouldThumbprintsXmlBeRedownloaded();
                if (deleteThumbprintsXml)
                {
                    try
                    {
                        // The old file is deleted before the new one is fetched. If the download
                        // then fails, no file remains and the next call takes the missing-file
                        // branch.
                        FileIOHelper.Delete(thumbprintsXml);
                        deleteThumbprintsXml = false;
                        FileDownloader.DownloadFromServer(ApplianceConfig.Instance.SISServerURL + "/Misc/AcceptedThumbprints.xml",
                                                                                      thumbprintsXml);
                        if (System.IO.File.Exists(thumbprintsXml))
                        {
                            if (logger.IsDebugEnabled)
                                logger.Debug("UpdateThumbprintsXml() - redownloaded the AcceptedThumbprints.xml file");
                        }
                    }
                    catch (Exception ex)
                    {
                        if (logger.IsErrorEnabled)
                            logger.ErrorFormat("Exception caught in UpdateThumbprintsXml(). Returning false. Exception: {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// This method will fetch the Time Stamp.
        /// </summary>
        /// <param name="thumbprintsPath"></param>
        /// <returns>Time Stamp in string</returns>
        public string GetThumbprintsTimestamp(string thumbprintsPath)
        {
            // Returns the TimeStamp attribute of the AcceptedThumbprints root element as text, or
            // null when the file cannot be loaded.
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while loading.
            doc.XmlResolver = null;
            try
            {
                doc.Load(thumbprintsPath);
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                    logger.ErrorFormat("TamperProof.GetThumbprintsTimestamp Error: {0}", e);
                return null;
            }
            XmlNode node = doc.SelectSingleNode("/AcceptedThumbprints");
            // A missing root element or attribute throws here. ShouldThumbprintsXmlBeRedownloaded
            // catches that and returns false.
            return node.Attributes["TimeStamp"].InnerText;
        }

        /// <summary>
        /// Returns true only when Repository.xml is available, lists a positive AcceptedThumbprints
        /// timestamp, the local file exists, and its TimeStamp parses as an int lower than that
        /// value. Every other case, including exceptions, returns false, so the local file is kept.
        /// </summary>
        public bool ShouldThumbprintsXmlBeRedownloaded()
        {
            bool deleteThumbprintsXml = false;
            
            this.logger.Debug("ValidateHowRecentThumbprints - begin");

            try
            {
                const string repositoryXMLFileName = "/Repository.xml";
                string repositoryLocalPath = Utility.GetTempFolder() + repositoryXMLFileName;

                // This ensures we have the latest version of the file or downloads a fresh copy if local version is old or missing.
                if (!this.EnsureRepositoryXmlIsUpToDate())
                {
                    this.logger.Debug("Repository.xml not available - cannot validate thumbprints timestamp");
                    return false; // should return false in case of failure
                }

                const string thumbprintsFileName = "AcceptedThumbprints";               
                // The item type is matched case-insensitively, so "acceptedthumbprints" in
                // Repository.xml would also match.
                int thumbprintTimeStampFromRepositoryFile = ParseRepositoryXMLTimestamp(repositoryLocalPath, thumbprintsFileName);

                string acceptedThumbprintsLocalPath = System.IO.Path.Combine(Utility.GetTempFolder(), "AcceptedThumbprints.xml");

                if (thumbprintTimeStampFromRepositoryFile > 0)
                {
                    if (System.IO.File.Exists(acceptedThumbprintsLocalPath))
                    {
                        int thumprintsTimestamp;
                        // A null or non-numeric local timestamp fails TryParse and leaves the
                        // result false, so an unreadable local timestamp never triggers a
                        // re-download.
                        if (int.TryParse(GetThumbprintsTimestamp(acceptedThumbprintsLocalPath) , out thumprintsTimestamp))
                        {
                            // Example: Repository.xml says 20 and the local file says 19, so the
                            // result is true. A local value of 20 keeps the file.
                            if (thumprintsTimestamp < thumbprintTimeStampFromRepositoryFile)
                            {
                                if (logger.IsInfoEnabled)
                                {
                                    logger.Info("The thumbprints are outdated. New file will be downloaded.");
                                    logger.InfoFormat("Thumbprints timestamp in Repository.xml: {0}", thumbprintTimeStampFromRepositoryFile);
                                    logger.InfoFormat("Thumbprints timestamp (on local device): {0}", thumprintsTimestamp);
                                    logger.Info("Setting [ deleteThumbprintsXml ] to true.");
                                }

                                deleteThumbprintsXml = true;
                                logger.TraceFormat("Setting [ deleteThumbprintsXml ] to true.");
                            }
                            else
                            {
                                if (logger.IsInfoEnabled)
                                {                                    
                                    logger.Info("As per Repository.xml the.xml is up-to-date. No need to refresh the content.");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("Exception caught in ValidateHowRecentThumbprints(). Returning false. Exception: {0}", ex);
                }
            }
            finally
            {
                this.logger.Debug("ValidateHowRecentThumbprints - end");
            }

            return deleteThumbprintsXml;
        }

        /// <summary>
        /// Returns the int timestamp of the first /repository/item whose type attribute matches
        /// repositoryXMLType ignoring case, or 0 when the file is missing, the type is null or
        /// empty, nothing matches, or loading or parsing fails.
        /// </summary>
        private int ParseRepositoryXMLTimestamp(string file, string repositoryXMLType)
        {
            try
            {
                if (!System.IO.File.Exists(file))
                {
                    if (logger.IsErrorEnabled)
                        logger.ErrorFormat("Could not find [ {0} ] file. Not searching for Generic Files time stamp.", file);
                    return 0;
                }

                if (string.IsNullOrEmpty(repositoryXMLType))
                {
                    if (logger.IsErrorEnabled)
                        logger.ErrorFormat("Not searching [ {0} ] file. Because repositoryXMLType parameter was null.", file);
                    return 0;
                }

                var doc = new XmlDocument();
                // No resolver, so external references in Repository.xml are not fetched during
                // Load.
                doc.XmlResolver = null;
                doc.Load(file);
                string xpath = @"/repository/item";
                var itemNodes = doc.SelectNodes(xpath);
                foreach (XmlNode node in itemNodes)
                {
                    // Items without attributes, or without either type or timestamp, are skipped.
                    if (node.Attributes.Count > 0)
                    {
                        var attributes = node.Attributes;
                        var repositoryTypeAttribute = attributes.GetNamedItem("type");
                        var timestampAttribute = attributes.GetNamedItem("timestamp");

                        if (repositoryTypeAttribute != null && timestampAttribute != null
                            && repositoryTypeAttribute.InnerText.ToLower().Equals(repositoryXMLType.ToLower()))
                        {
                            // Example: <item type="GenericFiles" timestamp="42"/> searched with
                            // "genericfiles" returns 42. A non-numeric value makes int.Parse
                            // throw, which the catch turns into 0.
                            return (int.Parse(timestampAttribute.InnerText));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                    logger.Error("Error occurred extracting " + repositoryXMLType + " timestamp from " + file, e);
            }

            // Logged after a caught exception as well as when nothing matched.
            if (logger.IsErrorEnabled)
                logger.Error("Could not find [" + repositoryXMLType + "] timestamp.");
            return 0;
        }
        #region only used by Discovery

        /// <summary>
        /// Gets a generic file, throwing an excpeiton if another error
        /// </summary>
        /// <param name="fd">the file to try to download</param>
        /// <param name="retries">number of retries to go</param>
        public void GetGenericFile(FileDescription fd, int retries)
        {
            // Boxed as object so the ref overload can take it. retries is the number of extra
            // attempts after the first.
            Object tag = new WorkPayload();
            GetGenericFile(fd, ref tag, retries);
        }

        /// <summary>
        /// Gets a generic file
        /// </summary>
        /// <param name="fd">the file to try to download</param>
        public void GetGenericFile(FileDescription fd)
        {
            // One retry, so at most two download attempts.
            GetGenericFile(fd, 1);
        }


        #endregion

        #region private methods

        /// <summary>
        /// Gets a generic file
        /// </summary>
        /// <param name="fd">the file to try to download</param>
        /// <param name="tag">the work payload in lieu of a proper payload</param>
        /// <param name="retries">number of retries to go</param>
        private void GetGenericFile(FileDescription fd, ref Object tag, int retries)
        {
            if (logger != null && logger.IsDebugEnabled) { logger.Debug("Entering GetGenericFile"); }
            try
            {
                // The tag must be a WorkPayload; anything else is rejected before any download.
                WorkPayload payload = tag as WorkPayload;
                if (payload == null)
                {
                    throw new ArgumentException("Invalid argument", "tag");
                }

                // A description that already reports itself valid is left alone, including on each
                // recursive retry.
                if (!fd.IsValid)
                {

                    if (this.logger != null && this.logger.IsDebugEnabled) { logger.DebugFormat("Downloading Generic File: ({0})", fd.ResourcePath); }
                    // Only a false result is retried. An exception from GetResource is not caught
                    // here and propagates at once.
                    if (!Instance.GetResource(payload, fd, DownloadType.GenericFiles))
                    {
                        // Example with retries 1: the first failure recurses with 0, and a second
                        // failure throws. So retries + 1 attempts are made in all.
                        if (retries == 0)
                        {
                            throw new Exception(string.Format("Failed to download Generic File: ({0})", fd.ResourcePath));
                        }
                        retries--;
                        GetGenericFile(fd, ref tag, retries);
                    }
                }
            }
            finally
            {
                if (this.logger != null && this.logger.IsDebugEnabled) { this.logger.Debug("Exiting GetGenericFile"); }
            }
        }
        #endregion
        /// <summary>
        /// Builds a comma-separated history of host and priority pairs joined by "P", for example
        /// "aP1,bP3" for hosts a and b with priorities 1 and 3. CheckProbesChanged later parses it.
        /// </summary>
        public string SaveProbesHistory(List<ProbeRepositoryEndpoint> probes)
        {
            StringBuilder probehistory = new StringBuilder();
            try
            {
                
                for (int j = 0; j < probes.Count; j++)
                {
                    int? nullable = ProbeVersionList.GetPriorityFromConfig(probes[j].Host);
                    // A host without a configured priority is left out, but its comma is still
                    // written, so b without a priority gives "aP1,". An empty list gives "".
                    if (nullable.HasValue)
                    {
                        int probeprioritypriorruntimeData = nullable.Value;
                        probehistory.Append(probes[j].Host + "P" + probeprioritypriorruntimeData);
                    }
                    else
                    {
                        this.logger.ErrorFormat("Exception during SaveProbesHistory prisoirty for probe [{0}] doesn't exits", probes[j].Host);
                    }
                    if (j != probes.Count - 1)
                    {
                        probehistory.Append(",");
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.ErrorFormat("Exception during SaveProbesHistory", ex);
                // Returning null makes the next CheckProbesChanged force a reprioritization.
                return null;
            }
            this.logger.DebugFormat("Probes saved as ProbeHistory [{0}]", probehistory);
            return probehistory.ToString();
        }



        /// <summary>
        /// Returns true when prioritization has to run: no saved history, a different probe count,
        /// a current host absent from the history, a changed priority, or any exception. It returns
        /// false only when every current host matches a history entry with the same priority.
        /// </summary>
        public bool CheckProbesChanged(List<ProbeRepositoryEndpoint> probes)
        {
            bool forceprioritization = false;//assuming it hasnt changes since last prioritized
            try
            {
                if (DownloaderConfig.Instance.ProbesHistory != null)
                {

                    string probehisstring = DownloaderConfig.Instance.ProbesHistory;
                    // Entries are split on commas. A trailing comma from a host without priority
                    // becomes an empty entry and still counts toward the total.
                    string[] strHost = probehisstring.Split(',');
                    List<string> historicalProbes = new List<string>(strHost);
                    string[] historicalProbe = null;
                    //1) Check if number of Probes in ProbeHisory == Number of probes in probe.Repository
                    this.logger.DebugFormat("probeshistory.count == [{0}]", historicalProbes.Count);
                    this.logger.DebugFormat("probes.count == [{0}]", probes.Count);
                    // Example: history "aP1,bP3" with three configured probes forces a run without
                    // comparing hosts.
                    if (historicalProbes.Count != probes.Count)
                    {
                        this.logger.DebugFormat("Number of Historical and current probes don't match ");
                        forceprioritization = true;
                    }
                    else
                    {
                        foreach (ProbeRepositoryEndpoint endpoint in probes)
                        {
                            ProbeRepositoryEndpoint matchingProbe = null;
                            // .Value throws for a host with no configured priority. The catch
                            // below turns that into a forced run.
                            int curprobepriority = ProbeVersionList.GetPriorityFromConfig(endpoint.Host).Value;
                            int? hisprobepriority = null;
                            this.logger.DebugFormat("Checking if Probe [{0}] Priority [{1}] has changed ", endpoint.Host, curprobepriority);

                            for (int i = 0; i < historicalProbes.Count; i++)
                            {
                                matchingProbe = null;
                                historicalProbe = historicalProbes[i].Split(new char[]
                                {
                                    'P'
                                });
                                // Only the text before the first 'P' is compared with the host,
                                // and the comparison is case-sensitive.
                                matchingProbe = historicalProbe[0] == endpoint.Host ? endpoint : null;
                                if (matchingProbe != null)
                                {
                                    // A non-numeric priority after the 'P' throws, which also
                                    // forces a run.
                                    hisprobepriority = int.Parse(historicalProbe[1]);
                                    this.logger.DebugFormat("Historical Probe [{0}] Priority [{1}]  since last prioritization", historicalProbe[0], historicalProbe[1]);
                                    this.logger.DebugFormat("Current    Probe [{0}] Priority [{1}]  since last prioritization", matchingProbe.Host, curprobepriority);
                                    // A matched entry is removed so the same history entry cannot
                                    // match another endpoint.
                                    historicalProbes.RemoveAt(i);
                                    break;
                                }
                            }
                            if (matchingProbe != null)
                            {
                                // Single step validation
                                int? curGpriority = hisprobepriority;
                                // hisprobepriority is set whenever a match was found, so this
                                // check is always true when reached.
                                if (curGpriority != null)
                                {
                                    // Example: history "aP1,bP3" with current priorities a = 1 and
                                    // b = 2 stops at b and returns true.
                                    if (curGpriority.Value == curprobepriority )
                                    {
                                        this.logger.DebugFormat("Probe [{0}] Priority [{1}] Hasn't been change since last prioritization", matchingProbe.Host, curprobepriority);
                                    }
                                    else
                                    {
                                        this.logger.DebugFormat("Priority don't match", matchingProbe.Host, curprobepriority);
                                        this.logger.DebugFormat("Running Probe prioritization");
                                        forceprioritization = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    this.logger.ErrorFormat("Probe [{0}] Priority doesnt exist in historical Data!!!!", matchingProbe.Host);
                                    this.logger.DebugFormat("Running Probe prioritization");
                                    forceprioritization = true;
                                    break;
                                }
                            }
                            else
                            {
                                // No history entry carries this host. With equal counts, that
                                // means a probe was replaced by a new one.
                                this.logger.DebugFormat("Probe [{0}] has been added recently", endpoint.Host);
                                forceprioritization = true;
                                break;//a probe has been added since the last prioritization
                            }
                        }

                    }
                }
                else
                {
                    this.logger.WarnFormat("DownloaderConfig.Instance.ProbesHistory is null first run or config change ,prioritzaing the probe and saving probe history ");
                    forceprioritization = true;

                }

            }
            catch (Exception e)
            {
                this.logger.ErrorFormat("Exception During CheckProbesChanged [{0}] ", e);
                // Any failure while comparing is treated as a change, so reordering is never
                // skipped because of a bad history.
                forceprioritization = true;
            }
            return forceprioritization;
        }
    }
}
