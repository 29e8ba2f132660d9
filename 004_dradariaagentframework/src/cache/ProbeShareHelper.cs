/*
 * Keeps a versioned local copy of agent asset images and maintains cached agent installer data.
 * When the appliance config enables the probe cache, AgentAssetImageCache starts a timer whose
 * callback runs Run. Run makes sure the manifest and catalog exist under the repository folder,
 * downloading them if absent. It then parses the manifest and downloads each missing listed file,
 * and afterwards switches the timer to a five-hour period. NAPreInstallerChanges reads and writes
 * the installer path and SHA1 checksum held by the ProbeRepositoryConfig singleton, checks an
 * installer file against that checksum, and rebuilds the probe share link when the two differ.
 */
using System.IO;
using System.Threading;

using dradaria.agent.framework.Communication.APC;
using dradaria.agent.framework.util;

using log4net;

namespace dradaria.agent.framework.cache
{
    /// <summary>
    /// One manifest row: a path relative to the version folder and two hash fields; Run uses only
    /// fileName.
    /// </summary>
    public class AssetLine
    {
        public string fileName;
        public string cleanHash;
        public string actualhash;
    }
    /// <summary>
    ///  Sync agent asset images.
    /// </summary>
    public class AgentAssetImageCache
    {
        private readonly AgentLog _logger;
        
        /// <summary>
        /// Empty by default; it names the server folder twice and the local subfolder, so it must
        /// be set before Run to pick the image set.
        /// </summary>
        public string _version = string.Empty;
        /// <summary>
        /// Assigned only when the probe cache is enabled; Run reuses it when it reschedules.
        /// </summary>
        TimerCallback _timerDelegate = null;
        private Timer _timer;
        /// <summary>
        /// Timer periods in milliseconds: 60000 is one minute, 300000 five minutes, 18000000 five
        /// hours.
        /// </summary>
        private long MINUTE = 60000;
        private long FIVE_MINUTE = 300000;
        private long FIVE_HOURS = 18000000;

        public AgentAssetImageCache()
        {
            // The logger is obtained under QuavoTiaCache's type, so entries appear under that
            // logger name.
            _logger = new AgentLog(
                LogManager.GetLogger(typeof(QuavoTiaCache)),
                null,
                null
            );
            if (ApplianceConfig.Instance.GetUseProbeCache())
            {
                _timerDelegate = new TimerCallback(TimerCallBack);
                // First tick after one minute, then every five minutes until Run completes its
                // pass and swaps in the five-hour timer.
                _timer = new Timer(_timerDelegate,
                                new object(),
                                MINUTE,
                                FIVE_MINUTE);
            }
            else
            {
                _logger.Trace(string.Format("AgentAssetImageCache: probe cache disabled"));
            }
            
        }
        /// <summary>
        /// Catches everything, because an exception escaping a thread-pool timer callback would end
        /// the process.
        /// </summary>
        private void TimerCallBack(object state)
        {
            _logger.Trace(string.Format("AgentAssetImageCache:Timer fired - Downloading Agent Asset Image."));
            try
            {
                Run();

            }
            catch (System.Exception ex)
            {
                _logger.ErrorFormat("AgentAssetImageCache.TimerCallBack:exception caught: {0}", ex.Message);
            }
        }

        public void Run()
        {
            _logger.Info(string.Format("AgentAssetImageCache:Run"));
            try
            {
                string assetManifestFileName = "agentAssetImageMap.txt";
                string assetManifestCatalogName = "agentAssetImageMap.cat";
                // The link ends with '/', so the Path.Combine calls below append file names with
                // no extra separator.
                string remonteSyncFileLink = ServerConfig.Instance.Protocol + "://" + ServerConfig.Instance.ServerIP + ":" + ServerConfig.Instance.Port + "/download/" + _version + "/winnt/N-central/Images/" + _version + "/";

                string localPath = System.IO.Path.Combine(Utility.GetRepositoryFolder(), "quavotia", _version);
                _logger.InfoFormat("AgentAssetImageCache:Run LocalPath: {0} ", localPath);
                string localFileName = System.IO.Path.Combine(localPath, assetManifestFileName);
                string localFileCatalogName = System.IO.Path.Combine(localPath, assetManifestCatalogName);

                // Manifest files are fetched only when absent, so an existing local copy is reused
                // and never refreshed for this version.
                if (!System.IO.File.Exists(localFileName))
                {
                    Download(System.IO.Path.Combine(remonteSyncFileLink, assetManifestFileName), localFileName);
                }
                if (!System.IO.File.Exists(localFileCatalogName))
                {
                    Download(System.IO.Path.Combine(remonteSyncFileLink, assetManifestCatalogName), localFileCatalogName);
                }

                // Download results are ignored above; only existence counts. Failing this stops
                // the timer, and this instance makes no further attempts.
                if (!System.IO.File.Exists(localFileName) || !System.IO.File.Exists(localFileCatalogName))
                {
                    _logger.Error(string.Format("Failed to download asset map files"));
                    StopTimer();
                    return;
                }

                System.IO.StreamReader inputFromServer = new System.IO.StreamReader(localFileName);

                System.Collections.Generic.Dictionary<string, AssetLine> assetList = ReadAssetListFile(inputFromServer);

                // Each entry is checked, given a folder, then downloaded only if the file is
                // missing; existing files are kept without comparing hashes.
                foreach (System.Collections.Generic.KeyValuePair<string, AssetLine> entry in assetList)
                {
                    // Blocks names that resolve outside the version folder, for example
                    // "..\x.dll", which resolves one level above localPath.
                    if (!IsInsideFolder(localPath, System.IO.Path.Combine(localPath, entry.Value.fileName)))
                    {
                        _logger.ErrorFormat("AgentAssetImageCache.Run: skipping asset outside of cache folder: {0}", entry.Value.fileName);
                        continue;
                    }
                    // For a bare file name GetDirectoryName gives an empty string, so this
                    // combines to localPath itself, which already exists.
                    if (!System.IO.Directory.Exists(System.IO.Path.Combine(localPath, System.IO.Path.GetDirectoryName(entry.Value.fileName))))
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(localPath, System.IO.Path.GetDirectoryName(entry.Value.fileName)));
                    }
                    if (!System.IO.File.Exists(System.IO.Path.Combine(localPath, entry.Value.fileName)))
                    {
                        // The first failed download ends the pass with the five-minute timer still
                        // running. The next tick retries, skipping files already present.
                        if (!Download(System.IO.Path.Combine(remonteSyncFileLink, entry.Value.fileName), System.IO.Path.Combine(localPath, entry.Value.fileName)))
                        {
                            return;
                        }
                    }
                }
                _logger.InfoFormat("AgentAssetImageCache: resetting to 5 hour checks");
                // Null after StopTimer; otherwise the old timer is disposed so that only one
                // schedule stays active.
                if (null != _timer)
                {
                    _timer.Dispose();
                }
                _timer = new Timer(_timerDelegate,
                               new object(),
                               FIVE_HOURS,
                               FIVE_HOURS);
            }
            catch (System.Exception ex)
            {
                _logger.ErrorFormat("AgentAssetImageCache.Run: exception caught: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and requires the candidate to start with the base
        /// folder plus a trailing separator. The added separator means a sibling such as
        /// "quavotia\1.0x" is not treated as inside "quavotia\1.0". The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string candidate)
        {
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(candidate);
            // Example: "C:\r\q\1.0\..\a.txt" resolves to "C:\r\q\a.txt", which lacks the prefix
            // "C:\r\q\1.0\", so the check fails. Exceptions from GetFullPath go to Run's catch.
            return fullPath.StartsWith(basePath, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Disposes and clears _timer, so no further ticks are scheduled; callers test for null
        /// before touching _timer again.
        /// </summary>
        private void StopTimer()
        {
            if (null != _timer)
            {
                if (_logger.IsInfoEnabled)
                {
                    _logger.Info(
                        "AgentAssetImageCache:stopping timer."
                    );
                }
                _timer.Dispose();
                _timer = null;
            }
        }
        /// <summary>
        /// Reads colon-separated lines "name:cleanHash:actualHash" into a dictionary keyed by name;
        /// extra tokens are ignored. On any error it returns an empty dictionary, never a partial
        /// one.
        /// </summary>
        System.Collections.Generic.Dictionary<string, AssetLine> ReadAssetListFile(System.IO.StreamReader inputStreamReader)
        {
            System.Collections.Generic.Dictionary<string, AssetLine> assetList = new System.Collections.Generic.Dictionary<string, AssetLine>();
            try
            {
                while (!inputStreamReader.EndOfStream)
                {
                    string line = inputStreamReader.ReadLine();
                    try
                    {
                        if (line == null)
                            continue;
                        string[] tokens = line.Split(new char[] { ':' });
                        // Lines whose first token is "meta", in any case, never become entries,
                        // whatever follows.
                        if (string.Compare("meta", tokens[0], true) == 0)
                        {
                            // A "meta" line with no second token throws here, and that empties the
                            // whole result.
                            if (tokens[1].ToLower() == "assetlistverison")
                                continue;
                        }
                        else
                        {
                            // Fewer than three tokens, including a blank line, throws and clears
                            // the list; "img\a.png:h1:h2" yields fileName "img\a.png".
                            AssetLine assetLine = new AssetLine() { fileName = tokens[0], cleanHash = tokens[1], actualhash = tokens[2] };
                            // A repeated name replaces the earlier row, so the last occurrence
                            // wins.
                            if (assetList.ContainsKey(assetLine.fileName))
                            {
                                assetList.Remove(assetLine.fileName);
                            }
                            assetList.Add(assetLine.fileName, assetLine);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        _logger.InfoFormat("AgentAssetImageCache.ReadAssetListFile: exception caught procssing line:{0}", ex.Message);
                        _logger.InfoFormat("AgentAssetImageCache.ReadAssetListFile: error line:[{0}]", line);
                        // One bad line discards everything read so far; Run then downloads nothing
                        // but still moves to five-hour checks.
                        assetList.Clear();
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.ErrorFormat("AgentAssetImageCache.ReadAssetListFile: exception caught: {0}", ex.Message);
                assetList.Clear();
            }

            return assetList;
        }

        /// <summary>
        /// Returns false on any exception after logging the URL and target, and true otherwise. Run
        /// acts on the result only for listed assets.
        /// </summary>
        bool Download(string url, string localPath)
        {
            try
            {

                if (_logger.IsInfoEnabled)
                {
                    _logger.InfoFormat("AgentAssetImageCache:Downloading {0} To localPath: {1}", url, localPath);
                }
                FileDownloader.DownloadFromServer(url, localPath);
            }
            catch (System.Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("AgentAssetImageCache.Download: Failed to download. downloadUri: {0} localPath: {1}", url, localPath);
                    _logger.ErrorFormat("AgentAssetImageCache.Download: exception caught: {0}", ex.Message);
                }
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Set cached QuavoTia probe repository information
    /// </summary>
    internal class NAPreInstallerChanges
    {
        private readonly AgentLog _logger;
        internal NAPreInstallerChanges(AgentLog logger)
        {
            _logger = logger;
        }


        /// <summary>
        /// Update cached agent data by using version available.
        /// This will change the cached data without actually verifying it by downloading it.
        /// </summary>
        /// <param name="version">New version of the agent</param>
        internal void UpdateCachedAgentData(string version)
        {
            try
            {
                if (_logger.IsInfoEnabled)
                {
                    _logger.InfoFormat("UpdateCachedAgentData:Passed in Version:{0}", version);
                }

                // Null or empty leaves the stored path and checksum untouched.
                if (string.IsNullOrEmpty(version))
                {
                    if (_logger.IsWarnEnabled)
                    {
                        _logger.Warn("UpdateCachedAgentData:Version is Null or Empty; returning.");
                    }
                    return;
                }


                string newCachedAgentPath = Utility.GetCachedAgentInstallerPath(version);


                if (_logger.IsWarnEnabled)
                {
                    _logger.InfoFormat("Old ProbeRepositoryConfig.Instance.LatestAgentInstallerPath:{0}",
                        ProbeRepositoryConfig.Instance.LatestAgentInstallerPath);
                }
                if (_logger.IsWarnEnabled)
                {
                    _logger.InfoFormat("New LatestAgentInstallerPath:{0}", newCachedAgentPath);
                }

                // Checksum work happens only when the derived path differs; for the same path
                // nothing is recomputed, even if the file changed.
                if (ProbeRepositoryConfig.Instance.LatestAgentInstallerPath != newCachedAgentPath)
                {
                    ProbeRepositoryConfig.Instance.LatestAgentInstallerPath = newCachedAgentPath;

                    if (_logger.IsWarnEnabled)
                    {
                        _logger.InfoFormat(
                            "ProbeRepositoryConfig.Instance.LatestAgentInstallerPath updated to new value. Updating checksum.");
                    }

                    if (File.Exists(newCachedAgentPath))
                    {
                        string checkSum = SHA1Helper.ComputeFileChecksum(newCachedAgentPath, null);

                        // An empty checksum keeps the previously stored one alongside the new
                        // path.
                        if (!string.IsNullOrEmpty(checkSum))
                        {
                            if (_logger.IsWarnEnabled)
                            {
                                _logger.InfoFormat("Old ProbeRepositoryConfig.Instance.LatestAgentSHA1CheckSum:{0}",
                                    ProbeRepositoryConfig.Instance.LatestAgentSHA1CheckSum);
                            }
                            if (_logger.IsWarnEnabled)
                            {
                                _logger.InfoFormat("New LatestAgentSHA1CheckSum:{0}", checkSum);
                            }

                            if (ProbeRepositoryConfig.Instance.LatestAgentSHA1CheckSum != checkSum)
                            {
                                ProbeRepositoryConfig.Instance.LatestAgentSHA1CheckSum = checkSum;
                                if (_logger.IsWarnEnabled)
                                {
                                    _logger.InfoFormat(
                                        "ProbeRepositoryConfig.Instance.LatestAgentSHA1CheckSum updated to new value.");
                                }
                            }
                        }
                        else if (_logger.IsWarnEnabled)
                        {
                            _logger.InfoFormat("Checksum couldn't be calculated for file :{0}", newCachedAgentPath);
                        }
                    }
                    else
                    {
                        if (_logger.IsWarnEnabled)
                        {
                            _logger.Warn("Latest Agent not downloaded yet; update checksum to null.");
                        }
                        // With no file yet, the checksum becomes null, so IsValidAgent rejects any
                        // installer until a checksum is set again.
                        ProbeRepositoryConfig.Instance.LatestAgentSHA1CheckSum = null;
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("Failed to update Agent Data:{0}", ex.Message);
                }
            }

        }


        /// <summary>
        /// Update cached agent data by using version and checksum available.
        /// This will change the cached data without actually downloading it or verifying it.
        /// </summary>
        /// <param name="version">New version of the agent</param>
        /// <param name="checksum">SHA1 check sum of the downloaded agent</param>
        internal void UpdateCachedAgentData(string version, string checksum)
        {
            // Unlike the one-argument overload, this stores values as given, without checking the
            // file or comparing with current values.
            try
            {
                if (_logger.IsDebugEnabled)
                {
                    _logger.DebugFormat("Update Agent Data:Version:{0}, Checksum:{1}", version, checksum);
                }

                // Assigned first, so if the path lookup throws, ServerVersion is updated while the
                // path and checksum keep their old values.
                ProbeRepositoryConfig.Instance.ServerVersion = version;
                string newCachedAgentPath = Utility.GetCachedAgentInstallerPath(version);
                ProbeRepositoryConfig.Instance.LatestAgentInstallerPath = newCachedAgentPath;
                ProbeRepositoryConfig.Instance.LatestAgentSHA1CheckSum = checksum;

                if (_logger.IsDebugEnabled)
                {
                    _logger.DebugFormat("Update Agent Data successful.");
                }
            }
            catch (System.Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("Failed to update Agent Data:{0}", ex.Message);
                }
            }
        }


        /// <summary>
        /// Verify we get a valid agent install media i.e. null check, zero size, and verify checksum.
        /// </summary>
        /// <param name="agent">Agent file to verify</param>
        /// <returns>true if valid agent file found.</returns>
        internal bool IsValidAgent(string agent)
        {
            if (string.IsNullOrEmpty(agent))
            {
                return false;
            }

            if (!File.Exists(agent))
            {
                return false;
            }

            if (_logger.IsWarnEnabled)
            {
                _logger.InfoFormat("Agent Installer exists:" + agent);
            }


            FileInfo agentFileInfo = new FileInfo(agent);
            if (agentFileInfo.Length == 0)
            {
                return false;
            }

            if (_logger.IsWarnEnabled)
            {
                _logger.InfoFormat("Agent Installer length > 0");
            }

            if (_logger.IsWarnEnabled)
            {
                _logger.InfoFormat("Checking checksum");
            }
            string checkSum = SHA1Helper.ComputeFileChecksum(agent, null);
            string checkSumQuavoTia = ProbeRepositoryConfig.Instance.LatestAgentSHA1CheckSum;

            if (_logger.IsWarnEnabled)
            {
                _logger.InfoFormat("File checksum:{0} checkSumQuavoTia:{1}", checkSum, checkSumQuavoTia);
            }


            // Both hashes present but different, compared case-insensitively, is an explicit
            // mismatch.
            if (!string.IsNullOrEmpty(checkSum) && !string.IsNullOrEmpty(checkSumQuavoTia) &&
                string.Compare(checkSumQuavoTia, checkSum, true) != 0)
            {
                if (_logger.IsWarnEnabled)
                {
                    _logger.InfoFormat("Check sum failed, expected check sum is:{0}", checkSumQuavoTia);
                }

                return false;

            }

            // Passing needs both hashes non-empty, and by the check above they then match. A null
            // stored checksum therefore fails even a correct file.
            return !string.IsNullOrEmpty(checkSum) && !string.IsNullOrEmpty(checkSumQuavoTia);
        }

        internal void CreateNAShareLink(string localPath)
        {
            try
            {
                // The share entry takes the file name of localPath, so "X\agent.exe" becomes
                // "<share>\agent.exe".
                string nashareFile = Path.Combine(Utility.GetProbeShareFolder(), Path.GetFileName(localPath));
                NetShare share = new NetShare();
                share.CreateFileLink(_logger, nashareFile, localPath);
            }
            catch (System.Exception ex)
            {
                if (_logger.IsWarnEnabled)
                {
                    _logger.WarnFormat("Failed to create hard link in NAShare after download:{0}", ex.Message);
                }
            }
        }

        internal bool VerifyAndFixNAShareAgent()
        {
            string nashareFile = Path.Combine(Utility.GetProbeShareFolder(), Utility.GetAgentInstallerName());
            // A missing share file is recreated and reported as true without checking the creation
            // result.
            if (!File.Exists(nashareFile))
            {
                CreateNAShareLink(ProbeRepositoryConfig.Instance.LatestAgentInstallerPath);
                return true;
            }

            try
            {
                string checkSumQuavoTia = ProbeRepositoryConfig.Instance.LatestAgentSHA1CheckSum;

                string checkSum = SHA1Helper.ComputeFileChecksum(nashareFile, null);

                // A stored null checksum against a computed one also counts as a mismatch, so the
                // share file is deleted and linked again.
                if (!string.IsNullOrEmpty(checkSum) && string.Compare(checkSumQuavoTia, checkSum, true) != 0)
                {
                    if (_logger.IsWarnEnabled)
                    {
                        _logger.InfoFormat("Check sum failed, expected check sum is:{0}", checkSumQuavoTia);
                    }
                    File.Delete(nashareFile);
                    CreateNAShareLink(ProbeRepositoryConfig.Instance.LatestAgentInstallerPath);
                }
            }
            catch (System.Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("Failed to update Agent Data:{0}", ex.Message);
                }

                // False only when reading, hashing or deleting throws; the share may then be left
                // without a file.
                return false;
            }

            return true;
        }

    }
}
