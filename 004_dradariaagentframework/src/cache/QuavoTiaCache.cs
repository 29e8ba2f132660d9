/*
 * Keeps the current agent installer cached locally. InitAsync runs Init on a new thread, which
 * takes the wanted version either from a FileDescription passed to InitWithParamAsync or from the
 * server's AgentCaching config. If that version is already cached it stops there; otherwise it
 * deletes same-named files in the probe share and repository folders, downloads into the version
 * folder, and prunes old versions. A failed server-sourced run arms a one-shot 15-minute retry,
 * and a product-version config message also starts a run. The _inProgress, _initQueued and
 * _inProgressVersion fields serialise runs and let IsAgentCached answer false for a version still
 * being fetched.
 */
using System;
using System.IO;
using dradaria.agent.framework.Communication.DataStructures;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;
using dradaria.agent.framework.Communication.APC;
using log4net.Layout;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Threading;

namespace dradaria.agent.framework.cache
{
    public class QuavoTiaCache
    {
        /// <summary>
        /// Converted in StartRetryTimer to 15 * 60 * 1000 = 900000 ms.
        /// </summary>
        private const int RetryDownloadTimeInMins = 15;//Min time to wait to retry downloading of a failed file
        private readonly AgentLog _logger;
        private readonly QuavoTiaCacheManager _cacheMgr;
        private readonly Net4Cache _net4Mgr;
        /// <summary>
        /// Reading NAPreInstallerCache.Instance creates that singleton, and its constructor starts
        /// its own polling timer.
        /// </summary>
        private readonly NAPreInstallerCache _preInstallerMgr;
        private readonly AgentAssetImageCache _agentAssetImageMgr;
        private Thread _thread;
        private Timer _timer;
        private static readonly object SyncRootSingleton = new object();
        /// <summary>
        /// volatile so the double-checked lock in Instance never hands out a reference before the
        /// object is fully published.
        /// </summary>
        private static volatile QuavoTiaCache _instance;
        /// <summary>
        /// True from InitAsync until InitExit; while it is set, further InitAsync calls only set
        /// _initQueued.
        /// </summary>
        private bool _inProgress = false;        
        /// <summary>
        /// Several InitAsync calls during one run collapse into a single rerun, which InitExit
        /// starts on the same thread.
        /// </summary>
        private bool _initQueued = false;
        /// <summary>
        /// Version the active run is working on, null outside a run; IsAgentCached reports false
        /// for it.
        /// </summary>
        private string _inProgressVersion = null;
        /// <summary>
        /// Cleared by GetInfoFromRemoting, so only the next run uses the descriptor and later runs
        /// go back to the server.
        /// </summary>
        private FileDescription _rfd; //from remoting

        public static QuavoTiaCache Instance
        {
            get
            {
                if(_instance == null)
                {
                    lock (SyncRootSingleton)
                    {
                        if(_instance == null)
                        {
                            _instance = new QuavoTiaCache();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// If a run is already active, the queued rerun picks up this descriptor.
        /// </summary>
        public void InitWithParamAsync(FileDescription fd)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("InitWithParamAsync => Started");
            }
            _rfd = fd;
            InitAsync();
        }
        /// <summary>
        /// Starts Init on a fresh thread unless a run is active; in that case the request is only
        /// recorded in _initQueued.
        /// </summary>
        public void InitAsync()
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("InitAsync => Started");
            }
            if (_inProgress)
            {
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug("InitAsync => Call queued");
                }
                _initQueued = true;
                return;
            }
            _inProgress = true;
            _thread = new Thread(Init);
            _thread.Start();
        }

        /// <summary>
        /// Returns false for a descriptor that fails conversion or validation. While a run is
        /// active, it also returns false when that run's version is not known yet or matches fd's
        /// version ignoring case, since that file may still be downloading.
        /// </summary>
        public bool IsAgentCached(ref FileDescription fd)
        {
            QuavoTiaVersion av = ConvertFileDescriptorToQuavoTiaVersion(ref fd);
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("IsAgentCached: in. Path:{0}", fd.ResourcePath);
            }
            if (av == null)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error("IsAgentCached:  Null QuavoTiaVersion object");
                }
                return false;
            }
            if (!av.IsValid())
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error("IsAgentCached: Invalid QuavoTiaVersion object");
                }
                return false;
            }
            if (_inProgress)
            {
                if (string.IsNullOrEmpty(_inProgressVersion))
                {
                    if (_logger.IsInfoEnabled)
                    {
                        _logger.Info("IsAgentCached: _inProgressVersion");
                    }
                    return false;
                }
                if (string.Equals(_inProgressVersion, av.Version, StringComparison.OrdinalIgnoreCase))
                {
                    if (_logger.IsInfoEnabled)
                    {
                        _logger.Info("IsAgentCached: versions match");
                    }
                    return false;
                }
            }
            bool cached = _cacheMgr.IsAgentCached(av);
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("IsAgentCached: out. ret:{0}", cached);
            }
            return cached;
        }

        /// <summary>
        /// DownloadUri and ResourcePath are always required; Version, a positive Size and Checksum
        /// are required only when VerifySizeAndChecksum is set. A null fd or any missing item gives
        /// null. ResourcePath becomes FileName.
        /// </summary>
        public QuavoTiaVersion ConvertFileDescriptorToQuavoTiaVersion(ref FileDescription fd)
        {
            if (fd == null)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error("ConvertFileDescriptorToQuavoTiaVersion: fd null");
                }
                return null;
            }
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("ConvertFileDescriptorToQuavoTiaVersion:: version:{0} Uri:{1} path:{2} size:{3} checksum:{4}", fd.Version, fd.DownloadUri, fd.ResourcePath, fd.Size, fd.Checksum);
            }
            bool noGood = string.IsNullOrEmpty(fd.DownloadUri);
            noGood |= string.IsNullOrEmpty(fd.ResourcePath);
            if (!fd.VerifySizeAndChecksum)
            {
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug("ConvertFileDescriptorToQuavoTiaVersion: not checking size, checksum, and version");
                }
            }
            else
            {
                noGood |= string.IsNullOrEmpty(fd.Version);
                noGood |= fd.Size <= 0;
                noGood |= string.IsNullOrEmpty(fd.Checksum);
            }
            if (noGood)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error("ConvertFileDescriptorToQuavoTiaVersion: fd not valid");
                }
                return null;
            }
            QuavoTiaVersion av = new QuavoTiaVersion()
            {
                Version = fd.Version,
                DownloadUri = fd.DownloadUri,
                FileName = fd.ResourcePath,
                FileSize = fd.Size,
                Checksum = fd.Checksum,
                VerifySizeAndChecksum = fd.VerifySizeAndChecksum
            };
            return av;
        }
        public string GetCachedAgentPath(ref QuavoTiaVersion av)
        {
            return _cacheMgr.GetCachedAgentPath(av, false);
        }

        /// <summary>
        /// Every exit path goes through InitExit, so the in-progress flags are cleared and a queued
        /// request is served.
        /// </summary>
        private void Init()
        {
            // Stopped first, so a retry armed by an earlier failure does not queue an extra rerun
            // while this run works.
            StopRetryTimer();
            bool remoting;
            QuavoTiaVersion av = GetInfoFromServerOrRemoting(out remoting);
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Init => QuavoTiaVersion object received from {0}", remoting ? "Remoting" : "Server");
            }
            if (av == null)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("Init => Null QuavoTiaVersion object");
                }
                // Only a failed server lookup is retried; after a remoting failure _rfd is already
                // cleared, so a retry would ask the server instead.
                if(!remoting)
                {
                    StartRetryTimer();
                }
                InitExit();
                return;
            }
            _inProgressVersion = av.Version;
            _agentAssetImageMgr._version = av.Version;

            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Init => Received from {0} DownloadUri: {1} Version: {2} Filename: {3}", remoting ? "Remoting" : "Server", av.DownloadUri, av.Version, av.FileName);
            }
            if (_cacheMgr.IsAgentCached(av))
            {
                if (_logger.IsDebugEnabled)
                {
                    _logger.DebugFormat("Init => {0} {1} already cached", av.FileName, av.Version);
                }
                InitExit();
                return;
            }
            if (!Download(av))
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error("Init => Failed to download");
                }
                if (!remoting)
                {
                    StartRetryTimer();
                }
                InitExit();
                return;
            }
            // The share's link, which DeleteOldVersionFiles removed, to the server's version
            new NAPreInstallerChanges(_logger).VerifyAndFixNAShareAgent();
            // Pruning happens only after a successful download and keeps at most six version
            // folders.
            _cacheMgr.ClearOldCache();
            InitExit();
        }

        /// <summary>
        /// A queued request runs Init synchronously here; that nested Init ends in its own
        /// InitExit, and the flags are cleared after it returns.
        /// </summary>
        private void InitExit()
        {
            if(_initQueued)
            {
                _initQueued = false;
                Init(); //calls InitExit()
            }
            _inProgress = false;
            _inProgressVersion = null;
        }

        /// <summary>
        /// Builds the remote path as "/" + cleaned DownloadUri + "/" + FileName, so "\agents\" and
        /// "setup.exe" give "/agents/setup.exe". On a download exception the version folder is
        /// deleted, so a partial file is not later seen as cached.
        /// </summary>
        private bool Download(QuavoTiaVersion av)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Download => Downloading agent DownloadUri: {0}  Version: {1} Filename: {2}", av.DownloadUri, av.Version, av.FileName);
            }
            string downloadUri = "/" + CleanPath(av.DownloadUri) + "/" + av.FileName;
            // Passing true creates the version folder if needed; null means the folder or file
            // name was rejected.
            string localPath = _cacheMgr.GetCachedAgentPath(av, true);
            if (string.IsNullOrEmpty(localPath))
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error("Download => Invalid localPath");
                }
                return false;
            }

            // Runs before the download, so stale copies carrying the new file's name in the probe
            // share and repository folders are gone.
            DeleteOldVersionFiles(localPath);

            try
            {
                FileDownloader.DownloadFromServer(downloadUri, localPath);
            }
            catch (Exception e)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("Download => Failed to download. downloadUri: {0} localPath: {1}", downloadUri, localPath);
                    _logger.ErrorFormat("Download => {0}", e.ToString());
                }
                _cacheMgr.RemoveCachedAgent(av.Version);
                return false;
            }
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("Download => Finished downloading");
            }
            return true;
        }

        /// <summary>
        /// Looks only at the file name of localPath in each folder; failures are logged as warnings
        /// and never stop the download.
        /// </summary>
        private void DeleteOldVersionFiles(string localPath)
        {
            try
            {
                string shareFilePath = Path.Combine(Utility.GetProbeShareFolder(), Path.GetFileName(localPath));
                try
                {
                    _logger.GlobalTrace("Deleting (on download of new version from server):" + shareFilePath);
                    if (File.Exists(shareFilePath))
                    {
                        File.Delete(shareFilePath);
                        _logger.GlobalTraceFormat("Deleted: {0}", shareFilePath);
                    }
                    string repositoryFilePath = Path.Combine(Utility.GetRepositoryFolder(), Path.GetFileName(localPath));
                    if (File.Exists(repositoryFilePath))
                    {
                        File.Delete(repositoryFilePath);
                        _logger.GlobalTraceFormat("Deleted: {0}", repositoryFilePath);
                    }
                }
                catch (Exception ex)
                {
                    if (_logger.IsWarnEnabled)
                    {
                        _logger.WarnFormat("Failed to delete old hard link in NAShare after agent download:", ex.Message);
                    }
                }
            }
            catch (Exception)
            {
                if (_logger.IsWarnEnabled)
                {
                    _logger.Warn("Failed to create hard link in NAShare after agent download.");
                }
            }
        }

        /// <summary>
        /// remoting is true whenever a descriptor was supplied, even if it then fails validation,
        /// which keeps Init from arming the retry timer in that case.
        /// </summary>
        private QuavoTiaVersion GetInfoFromServerOrRemoting(out bool remoting)
        {
            remoting = _rfd != null;
            QuavoTiaVersion av = (_rfd != null) ? GetInfoFromRemoting() : GetInfoFromServer();
            if (av == null)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error("GetInfoFromServerOrRemoting => Null QuavoTiaVersion object");
                }
                return null;
            }

            if (!av.IsValid())
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error("GetInfoFromServerOrRemoting => Invalid QuavoTiaVersion object");
                }
                return null;
            }
            return av;
        }

        private QuavoTiaVersion GetInfoFromRemoting()
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("GetInfoFromRemoting: in");
            }
            QuavoTiaVersion av = ConvertFileDescriptorToQuavoTiaVersion(ref _rfd);
            _rfd = null;
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("GetInfoFromRemoting: out: isNull:{0}", av == null);
            }
            return av;
        }

        /// <summary>
        /// Reads the first AgentCaching entry's child keys into a new object, using only each
        /// child's first value and ignoring unknown keys. An unparsable size or flag becomes 0 or
        /// false.
        /// </summary>
        internal QuavoTiaVersion GetInfoFromServer()
        {
            T_Config[] serverReply = ServerProxy.Instance.GetConfig(new[] { "AgentCaching" });
            if (_logger.IsDebugEnabled)
            {
                _logger.Info("GetInfoFromServer => GetConfig() being called");
            }
            if (serverReply == null || serverReply.Length < 1)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error("GetInfoFromServer => GetConfig() call failed");
                }
                return null;
            }
            QuavoTiaVersion av = new QuavoTiaVersion();
            T_Config serverAgentCaching = serverReply[0];
            foreach (T_Config item in serverAgentCaching.ComplexValues)
            {
                if (item.Values == null || item.Values.Length < 1)
                {
                    continue;
                }
                switch (item.Key1)
                {
                    case "Version":
                        av.Version = item.Values[0];
                        break;
                    case "DownloadURI":
                        av.DownloadUri = item.Values[0];
                        break;
                    case "SHA1Digest":
                        av.Checksum = item.Values[0];
                        break;
                    case "Filename":
                        av.FileName = item.Values[0];
                        break;
                    case "Filesize":
                        av.FileSize = ConvertStringToLong(item.Values[0]);
                        break;
                    case "VerifySizeAndChecksum":
                        av.VerifySizeAndChecksum = ConvertStringToBool(item.Values[0]);
                        break;
                }
            }
            {
                if (_logger.IsWarnEnabled)
                {
                    _logger.Info("Calling UpdateCachedAgentData");
                }
                // Runs before IsValid, so version and checksum are passed on even when
                // GetInfoFromServerOrRemoting later rejects this object.
                NAPreInstallerChanges preInstaller = new NAPreInstallerChanges(_logger);
                preInstaller.UpdateCachedAgentData(av.Version, av.Checksum);
            }
            return av;
        }

        /// <summary>
        /// Config callback registered in the constructor; it forwards the new value and starts a
        /// run, which is only queued if one is active.
        /// </summary>
        private void OnServerVersionReceived(string key, string value, string oldValue = null)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("OnServerVersionChanged => Received key: \"{0}\" value: {1}", key, value);
            }
            NAPreInstallerChanges preInstaller = new NAPreInstallerChanges(_logger);
            preInstaller.UpdateCachedAgentData(value);
            InitAsync();
        }

        private void OnRetryTimer(object sender, ElapsedEventArgs e)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("OnRetryTimer => Started");
            }
            InitAsync();
        }

        /// <summary>
        /// With AutoReset false, Elapsed fires once; any earlier timer is stopped first, so only
        /// one retry is pending.
        /// </summary>
        private void StartRetryTimer()
        {
            if (IsRetryTimerActive())
            {
                StopRetryTimer();
            }
            _timer = new Timer(RetryDownloadTimeInMins * 60 * 1000)
            {
                AutoReset = false
            };
            _timer.Elapsed += OnRetryTimer;
            _timer.Start();

            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("StartRetryTimer => Retry timer started");
            }
        }

        /// <summary>
        /// A null _timer is what IsRetryTimerActive reads as "no retry pending".
        /// </summary>
        private void StopRetryTimer()
        {
            if (IsRetryTimerActive())
            {
                _timer.Stop();
                _timer = null;
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug("StopRetryTimer => Retry timer stopped");
                }
            }
        }

        private bool IsRetryTimerActive()
        {
            if (_timer == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns backslashes into slashes and trims slashes at both ends, so "\a\b\" becomes "a/b".
        /// </summary>
        private string CleanPath(string path)
        {
            path = path.Replace('\\', '/');
            path = path.Trim('/');
            return path;
        }

        /// <summary>
        /// Returns 0 for a value that is not a valid 64-bit number, which IsValid rejects as a size
        /// when verification is on.
        /// </summary>
        private long ConvertStringToLong(string value)
        {
            try
            {
                return Convert.ToInt64(value);
            }
            catch (Exception e)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("ConvertStringToLong => Failed to convert long to string. {0}", e.ToString());
                }
            };
            return 0;
        }
        /// <summary>
        /// Only "true" or "false", in any case, parse; anything else, such as "yes", gives false.
        /// </summary>
        private bool ConvertStringToBool(string value)
        {
            try
            {
                return Convert.ToBoolean(value);
            }
            catch (Exception e)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("ConvertStringToBool => Failed to convert string to bool. {0}", e.ToString());
                }
            };
            return false;
        }

        /// <summary>
        /// Registering the config callback here lets product-version messages start runs as soon as
        /// the singleton exists.
        /// </summary>
        private QuavoTiaCache()
        {
            _logger = new AgentLog(log4net.LogManager.GetLogger(typeof(QuavoTiaCache)),
                                 null /*layout*/,
                                 null /*layout*/);
            _net4Mgr = Net4Cache.Instance;
            _preInstallerMgr = NAPreInstallerCache.Instance;
            _cacheMgr = new QuavoTiaCacheManager();
            _agentAssetImageMgr = new AgentAssetImageCache();
            AgentConfigManager.RegisterConfigItem("Installation: Deployment Product Version", OnServerVersionReceived);//agentConfigKey for server messages on agent version            
        }
    }
}
