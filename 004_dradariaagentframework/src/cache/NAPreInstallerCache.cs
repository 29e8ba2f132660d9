/*
 * Downloads a pre-installer file into the agent's local cache on a timer. One minute after the
 * singleton is created, and then every five minutes, each tick asks the server for the
 * pre-installer's version, download URI, file name, size and SHA1 value while no version is held
 * yet. It then builds a path under the repository's quavotia folder and downloads the file if it
 * is absent. On a later tick an existing file is checked against the server's size and checksum: a
 * mismatch deletes it so a following tick downloads it again, and a match stops the timer. The
 * fetched info lives in one NAPreInstallerVersion kept for the object's lifetime.
 */
using System;
using System.IO;
using System.Threading;
using dradaria.agent.framework.cache;
using log4net;
using log4net.Layout;
using dradaria.agent.framework.util;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.rpc;

namespace dradaria.agent.framework.cache
{
    /**
* Pre installer version. Adding this to use when the agent 
*  upgrade is downloading from NASIS agent cache
* - It keeps checking the server until it gets the version info,  
* Once it has the info it downloads from nasis agent cache using that info.
 */
    class NAPreInstallerCache
    {
        private readonly AgentLog logger;
        /**
         * The timer delegate delegates the calls to run(), where the logic is
         * written to download the file from the server.
         */
        TimerCallback timerDelegate;
        /**
         * The timer, that is used to schedule the beginning and the intervals of
         * calling the downloading logic.
         */
        Timer timer;
        /// <summary>
        /// Due time in milliseconds: 1000 * 60 = 60000, so the first tick comes one minute after
        /// construction.
        /// </summary>
        long MINUTE = 1000 * 60;
        /// <summary>
        /// Period in milliseconds: 1000 * 60 * 5 = 300000, five minutes between ticks until
        /// StopTimer disposes the timer.
        /// </summary>
        long FIVE_MINUTE = 1000 * 60 * 5;
        /// <summary>
        /// Built in Run as repository/quavotia/&lt;Version&gt;/&lt;FileName&gt;, and null until
        /// server info with a version is accepted.
        /// </summary>
        private string preInstallerLocalPath = null;

        #region Singleton

        /// <summary>
        /// The constructor starts the timer, so touching Instance is enough to begin polling.
        /// </summary>
        public static readonly NAPreInstallerCache Instance = new NAPreInstallerCache();

        #endregion

        /// <summary>
        /// Run treats an empty Version as "not fetched yet", so clearing Version forces a fresh
        /// server query on the next tick.
        /// </summary>
        readonly NAPreInstallerVersion pre = new NAPreInstallerVersion();

        private NAPreInstallerCache()
        {
            timerDelegate = new TimerCallback(TimerCallBack);
            timer = new Timer(timerDelegate, new object(), MINUTE, FIVE_MINUTE);
            this.logger = new AgentLog(log4net.LogManager.GetLogger(typeof(QuavoTiaCache)),
                                null, null);
        }

        /// <summary>
        /// Fills pre from the first reply entry's child keys, using only each child's first value
        /// and skipping children with none. Returns false when GetConfig throws, when the reply is
        /// null or empty, or when no version is set afterwards. An unparsable size is logged and
        /// leaves FileSize as it was.
        /// </summary>
        internal bool GetPreInstallerInfoFromServer()
        {
            logger.WarnFormat("GetPreInstallerInfoFromServer => GetConfig() call");
            bool status = true;
            string[] config = new string[] { "AgentCaching"};
            T_Config [] serverReply=null;
            T_Config[] filter = new T_Config[1];
            filter[0] = new T_Config();
            filter[0].Key1 = "NAPreInstaller";

            try
            {
                serverReply = dradaria.agent.framework.rpc.ServerProxy.Instance.GetConfig(config, filter);
                logger.WarnFormat("GetPreInstallerInfoFromServer => GetConfig() call done..");
            }
            catch (System.Exception e)
            {
                status = false;
                logger.WarnFormat("GetPreInstallerInfoFromServer => GetConfig() call failed",e.Message);
            }

            // serverReply is still null when GetConfig threw, so this one check covers both an
            // exception and an empty reply.
            if (serverReply == null || serverReply.Length < 1)
            {
                logger.Warn("GetPreInstallerInfoFromServer => GetConfig() call failed");
                status = false;
                return status;
            }

            T_Config serverAgentCaching = serverReply[0];
            logger.InfoFormat("GetPreInstallerInfoFromServer => GetConfig() ->t.complexValues.Length:{0}",serverAgentCaching.ComplexValues.Length);
            // No children means no pre-installer is offered, so polling stops for good; called
            // from Run with an empty Version, the method then returns false.
            if (serverAgentCaching.ComplexValues.Length == 0)
            {
                logger.InfoFormat("GetPreInstallerInfoFromServer stopping timer because no NAPreInstaller keys exist on server (installablesoftwareoptions table).");
                StopTimer();
            }
            foreach (T_Config item in serverAgentCaching.ComplexValues)
            {
                if (item.Values == null || item.Values.Length < 1)
                {
                    continue;
                }
                logger.WarnFormat("GetPreInstallerInfoFromServer:{0}:{1}",item.Key1,item.Values[0]);
                switch (item.Key1)
                {
                    case "NAPreInstallerVersion":
                        pre.Version = item.Values[0];
                        break;
                    case "NAPreInstallerDownloadURI":
                        pre.DownloadUri = item.Values[0];
                        break;
                    case "NAPreInstallerSHA1":
                        pre.Checksum = item.Values[0];
                        break;
                    case "NAPreInstallerFilename":
                        pre.FileName = item.Values[0];
                        break;
                    case "NAPreInstallerFilesize":
                        try
                        {
                            pre.FileSize = Convert.ToInt64(item.Values[0]);
                        }
                        catch (System.Exception e)
                        {
                            logger.WarnFormat("NAPreInstallerCache:NAPreInstallerFilesize couldn't be extracted:"+e.Message);
                        }
                        break;
                }
            }
            if (string.IsNullOrEmpty(pre.Version))
            {
                status = false;
            }
            
            return status;
        }

        /// <summary>
        /// Catches every exception from Run, so a failed tick only writes a trace and the schedule
        /// continues.
        /// </summary>
        private void TimerCallBack(object state)
        {
            logger.Trace("NAPreInstallerCache:Timer fired - Downloading NAPreInstaller.");
            try
            {
                Run();
            }
            catch (System.Exception e)
            {
                logger.Trace("NAPreInstallerCache:Failed:"+e.StackTrace);
            }
        }

        /// <summary>
        /// A download and its validation happen on separate ticks, because the download branch ends
        /// the tick without checking the new file.
        /// </summary>
        private void Run()
        {
            //if we haven't gotten the info from the server nor pull it.
            if (string.IsNullOrEmpty(pre.Version))
            {
                if (!GetPreInstallerInfoFromServer())
                {
                    return;
                }
                preInstallerLocalPath = 
                        Path.Combine(Utility.GetRepositoryFolder(), "quavotia");
                string cacheFolder = preInstallerLocalPath;
                preInstallerLocalPath = Path.Combine(preInstallerLocalPath,pre.Version);
                preInstallerLocalPath = Path.Combine(preInstallerLocalPath, pre.FileName);
                // Rejects a Version or FileName that resolves outside the quavotia folder, for
                // example a version of ..\x; clearing Version makes the next tick ask the server
                // again.
                if (!IsInsideFolder(cacheFolder, preInstallerLocalPath))
                {
                    logger.WarnFormat("NAPreInstallerCache:Invalid version {0} or file name {1}", pre.Version, pre.FileName);
                    pre.Version = null;
                    preInstallerLocalPath = null;
                    return;
                }
                logger.InfoFormat(
                        "NAPreInstallerCache:NAPreInstaller LocalPath="
                                + preInstallerLocalPath);
            }
            if (!File.Exists(preInstallerLocalPath))
            {
                // The file name is appended directly to DownloadUri, so "/files/" plus "setup.exe"
                // gives "/files/setup.exe"; the file is checked on a later tick.
                Download(pre.DownloadUri + pre.FileName, preInstallerLocalPath);
            }
            else
            {
                FileInfo info = new FileInfo(preInstallerLocalPath);
                if (info.Length == 0)
                {
                    logger.InfoFormat("NAPreInstallerCache:Size zero for file :{0}",preInstallerLocalPath);
                    File.Delete(preInstallerLocalPath);
                    return;
                }
                // FileSize stays 0 when the server sent no parsable size, and then any non-empty
                // file fails here and is deleted.
                if (info.Length != pre.FileSize)
                {
                    logger.InfoFormat("NAPreInstallerCache:Size {0} of the file {1} doesn't match the one on server:{2}",info.Length,preInstallerLocalPath,pre.FileSize);
                    File.Delete(preInstallerLocalPath);
                    return;
                }
                // The SHA1 check is skipped when the server sent no checksum; the comparison
                // ignores case.
                if (!string.IsNullOrEmpty(pre.Checksum) &&
                        string.Compare(SHA1Helper.ComputeFileChecksum(preInstallerLocalPath, null), pre.Checksum, true) != 0)
                {
                    logger.InfoFormat("NAPreInstallerCache:Checksum of the file {0} doesn't match the one on server",preInstallerLocalPath);
                    File.Delete(preInstallerLocalPath);
                    return;
                }
                logger.GlobalTrace("Preinstaller downloaded to cache.");
                //we downloaded so lets stop the timer.
                StopTimer();
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and requires path to start with the base plus a
        /// trailing separator, ignoring case, so a sibling such as quavotia2 does not match
        /// quavotia. Any exception while resolving gives false.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void StopTimer()
        {
            // The null check makes repeat calls, from Run and from GetPreInstallerInfoFromServer,
            // dispose the timer only once.
            if(timer != null){
                if (logger.IsInfoEnabled)
                {
                    logger.Info("NAPreInstallerCache:stopping timer.");
                }
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Any exception from FileDownloader is logged and turned into false instead of
        /// propagating.
        /// </summary>
        public bool Download(String url, String localPath)
        {
            try
            {
                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("NAPreInstallerCache:Downloading {0} To localPath: {1}", url, localPath);
                }
                FileDownloader.DownloadFromServer(url, localPath);
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("NAPreInstallerCache:Download => Failed to download. downloadUri: {0} localPath: {1}", url, localPath);
                    logger.ErrorFormat("NAPreInstallerCache:Download => {0}", e.Message);
                }
                return false;
            }
            return true;
        }
    }
}
