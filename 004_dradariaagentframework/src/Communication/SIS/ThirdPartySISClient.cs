using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using dradaria.agent.framework.Communication.DataStructures;
using dradaria.agent.framework.util;
using log4net;

namespace dradaria.agent.framework.Communication.SIS
{
    /// <summary>
    /// handles third party downloads and validates fixed sum time intervals for disabled status
    /// </summary>
    public class ThirdPartySISClient
    {
        #region Private Members

        /// <summary>
        /// Created eagerly by the static initializer, so the download thread object exists before
        /// any caller reaches Instance; the thread itself only runs after Start.
        /// </summary>
        private static readonly ThirdPartySISClient instance = new ThirdPartySISClient();

        /// <summary>
        /// Counts large (.exe/.EXE/.zip) downloads since the last reset. It is only touched on the
        /// download thread, so it is not guarded by itemsLock.
        /// </summary>
        private int downloadCount = 0;
        /// <summary>
        /// Set when the count first hits MAX_DOWNLOAD_COUNT; the disable period is measured from
        /// here.
        /// </summary>
        private DateTime downloadBlockTime;
        private Timer timer;
        private TriggeredThreadUsingDelegates downloadManagerThread;

        AgentLog logger = new AgentLog(LogManager.GetLogger(typeof(SISClient)), null, null);
        private int MAX_DOWNLOAD_COUNT = 50;
        /// <summary>
        /// Can be replaced by the number in OVERRIDE_FILE_NAME each time ResetQuota runs, and the
        /// new value stays for the rest of the process.
        /// </summary>
        private int DISABLE_PERIOD_HOURS = 23;
        private string OVERRIDE_FILE_NAME = ("thirdpartysislimit.cfg");

        /// <summary>
        /// Guards downloadingItems. Download takes this lock and then calls helpers that take it
        /// again; Monitor locks are reentrant, so the nested calls do not deadlock.
        /// </summary>
        private object itemsLock = new object();
        /// <summary>
        /// Keyed by ResourcePath, so two requests for the same path share one DownloadStatusInfo
        /// and one queued job.
        /// </summary>
        private Dictionary<string, DownloadStatusInfo> downloadingItems = new Dictionary<string, DownloadStatusInfo>();

        private ThirdPartySISClient()
        {
            downloadManagerThread = new TriggeredThreadUsingDelegates("ThirdPartySIS Download Manager");
            downloadManagerThread.Logger = logger;
            // Every queued item is handled by ExecuteDownload on this single thread, so downloads
            // run one at a time in queue order.
            downloadManagerThread.ExecuteTask += new ExecuteTaskDelegate(ExecuteDownload);
        }
        #endregion

        #region Public Members

        /// <summary>
        /// return the singleton instance
        /// </summary>
        public static ThirdPartySISClient Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// start the thread that handles the downloads ..
        /// </summary>
        public void Start()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("ThirdPartySISClient: start");
            }

            try
            {
                downloadManagerThread.Start();
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("Failed starting the ThirdPartySISClient's ThriggeredThreadUsingDelegates: " + e);
                }
                // Rethrown so the caller knows no downloads will be processed.
                throw; // rethrow as this should not happen
            }
        }

        /// <summary>
        /// stop the download thread
        /// </summary>
        public void Stop()
        {
            if (logger.IsWarnEnabled)
            {
                logger.Warn("ThirdPartySISClient.Stop() begin");
            }

            // The thread is stopped before the timer is disposed.
            downloadManagerThread.Stop();
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            if (logger.IsWarnEnabled)
            {
                logger.Warn("ThirdPartySISClient.Stop() end");
            }
        }

        /// <summary>
        /// helper for retrieving download status from dictionary
        /// </summary>
        /// <param name="fileDescription"></param>
        /// <returns></returns>
        public DownloadStatusInfo GetDownloadStatus(FileDescription fileDescription)
        {
            try
            {
                if (logger.IsInfoEnabled) logger.Info("GetDownloadStatus - begin");

                lock (itemsLock) {
                    DownloadStatusInfo dsi = null;
                    // Returns null when the path has no queued or running download, including
                    // after a finished download has been removed.
                    if (this.downloadingItems.ContainsKey(fileDescription.ResourcePath))
                    {
                        dsi = this.downloadingItems[fileDescription.ResourcePath];
                    }
                    return dsi;
                }

            }
            finally
            {
                if (logger.IsInfoEnabled) logger.Info("GetDownloadStatus - end");
            }
        }

        /// <summary>
        /// helper for adding downloading status to dictionary
        /// </summary>
        /// <param name="fileDescription"></param>
        /// <param name="dsi"></param>
        private void AddDownloadStatus(FileDescription fileDescription, DownloadStatusInfo dsi) {
            try
            {
                if (logger.IsInfoEnabled) logger.Info("AddDownloadStatus - begin");

                lock (itemsLock)
                {
                    // Removing first keeps Dictionary.Add from throwing when the key already
                    // exists, so the new entry replaces the old one.
                    RemoveDownloadStatus(fileDescription);
                    this.downloadingItems.Add(fileDescription.ResourcePath, dsi);
                }

            }
            finally
            {
                if (logger.IsInfoEnabled) logger.Info("AddDownloadStatus - end");
            }
        }

        /// <summary>
        /// helper for removing downloading status from dictionary
        /// </summary>
        /// <param name="fileDescription"></param>
        private void RemoveDownloadStatus(FileDescription fileDescription)
        {
            try
            {
                if (logger.IsInfoEnabled) logger.Info("RemoveDownloadStatus - begin");

                lock (itemsLock)
                {
                    // A missing key is a no-op, so calling this twice for the same file is
                    // harmless.
                    if (this.downloadingItems.ContainsKey(fileDescription.ResourcePath))
                    {
                        this.downloadingItems.Remove(fileDescription.ResourcePath);
                    }
                }

            }
            finally
            {
                if (logger.IsInfoEnabled) logger.Info("RemoveDownloadStatus - end");
            }
        }

        /// <summary>
        /// request to download the object (non-blocking will get confirmation of download via notification ..)
        /// </summary>
        /// <param name="fileDescription"></param>
        /// <param name="notification"></param>
        public DownloadStatusInfo Download(FileDescription fileDescription, Notification notification)
        {
            return Download(fileDescription, notification, null, false);
        }

        /// <summary>
        /// request to download the object (non-blocking will get confirmation of download via notification ..)
        /// </summary>
        /// <param name="fileDescription"></param>
        /// <param name="notification"></param>
        public DownloadStatusInfo Download(FileDescription fileDescription, Notification notification, Func<bool> validate, bool noCaching = false)
        {
            // The lookup, add and enqueue happen under one lock, so two callers asking for the
            // same path at once cannot both queue a download.
            lock (itemsLock)
            {
                try
                {
                    if (logger.IsWarnEnabled) logger.WarnFormat("Download - begin: fileDescription.ResourcePath = {0}", fileDescription.ResourcePath);

                    // Test switch: fails at once without queueing, adding to the dictionary or
                    // firing the notification.
                    if (ApplianceConfig.Instance.Test_DisableSISDownload)
                    {
                        if (logger.IsWarnEnabled) logger.Warn("Test_DisableSISDownload is True, so SIS download is going to return failed.");
                        return new DownloadStatusInfo { DownloadStatus = DownloadStatus.Failed };
                    }

                    DownloadStatusInfo dsi = GetDownloadStatus(fileDescription);
                    // First request for this path: register and queue it. Later requests only
                    // attach their notification to the entry already in flight.
                    if (dsi == null)
                    {
                        dsi = new DownloadStatusInfo();
                        dsi.DownloadStatus = DownloadStatus.Queued;
                        if (notification != null)
                        {
                            dsi.Notification += notification;
                        }
                        AddDownloadStatus(fileDescription, dsi);
                        // The job array order (file, status, validate, noCaching) must match the
                        // unpacking in ExecuteDownload.
                        downloadManagerThread.Enqueue(new object[] { fileDescription, dsi, validate, noCaching });
                    }
                    else if (notification != null)
                    {
                        dsi.Notification += notification;
                    }

                    // Callers get the shared status object; it moves from Queued to Downloading to
                    // Completed or Failed, and the notification fires once it finishes.
                    return dsi;
                }
                finally
                {
                    if (logger.IsWarnEnabled) logger.Warn("Download - end");
                }
            }
        }

        #endregion

        #region Private Members
        private void ExecuteDownload(Object arg)
        {
            DownloadStatusInfo dsi = null;
            FileDescription fd = null;
            logger.WarnFormat("ExecuteDownload - begin, SIS Url: {0}", ApplianceConfig.Instance.SISServerURL ?? "null");
            try
            {
                try
                {
                    if (arg is object[])
                    {
                        Object[] o = arg as object[];
                        fd = o[0] as FileDescription;
                        dsi = o[1] as DownloadStatusInfo;
                        Func<bool> validate = o[2] as Func<bool>;
                        Boolean noCaching = false;
                        // Guards against shorter job arrays, which leave noCaching false.
                        if (o.Length >= 4)
                        {
                            noCaching = Convert.ToBoolean(o[3]);
                        }
                        logger.InfoFormat("ExecuteDownload:fd.ResourcePath=" + fd.ResourcePath);
                        // The quota is checked before the download starts, so a blocked file is
                        // never fetched.
                        bool blockByQuota = CheckQuotaReached(fd);
                        if (blockByQuota)
                        {
                            logger.WarnFormat("Download Quota Reached: Download Count: {0} > MAX ALLOWED: {1} ", downloadCount, MAX_DOWNLOAD_COUNT);

                            // The entry is removed before the notification fires, so a caller that
                            // asks again from its callback queues a new job instead of reusing
                            // this failed one.
                            RemoveDownloadStatus(fd);

                            dsi.DownloadStatus = DownloadStatus.Failed;
                            if (dsi.Notification != null)
                            {
                                dsi.Notification();
                            }
                        }
                        else
                        {
                            bool valid = false;
                            try
                            {
                                // sis virtual directory downloads from the root of the site 
                                // however, because it is iis6 it does not automatically see the backslach 
                                // as a boundary between virtual sub directories  
                                // so we need to convert all the backslashes to forward slashes 
                                string resourceUrl = fd.ResourcePath.Replace('\\', '/');

                                logger.WarnFormat("Downloading: {0}", resourceUrl);

                                dsi.DownloadStatus = DownloadStatus.Downloading;
                                dsi.TimeStarted = DateTime.Now;
                                // delete the local file if it already exists ..
                                if (File.Exists(fd.LocalPath))
                                {
                                    File.Delete(fd.LocalPath);
                                }
                                try
                                {
                                    FileDownloader.Download(resourceUrl, fd.LocalPath, noCaching);

                                    if (IsLargeFile(fd))
                                    {
                                        // The count goes up once the transfer returns, before
                                        // validation, so a large file that fails validation still
                                        // uses up quota.
                                        downloadCount++;
                                    }
                                    logger.Warn("Download Count=" + downloadCount);

                                    logger.Info("Download completed for file=" + fd.LocalPath + " from=" + resourceUrl);
                                    valid = fd.IsValid;
                                    logger.Warn("Downloaded file isValid=" + fd.IsValid);
                                    // The caller's validate function runs only when the file's own
                                    // IsValid check passed.
                                    if (valid && validate != null) {
                                        logger.Info("Calling validate function.");
                                        valid = validate();
                                    } else {
                                        logger.Info("Validate function is NULL.");
                                    }

                                    if (!valid)
                                    {
                                        logger.Warn("File is invalid:" + fd.LocalPath);
                                    } else {
                                        logger.Warn("File is valid");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A download or validation exception is logged and leaves
                                    // valid false, so the file is deleted and the status ends as
                                    // Failed.
                                    logger.ErrorFormat("Exception during download: {0}", ex.ToString());
                                }
                                if (!valid)
                                {
                                    // an invalid "downloaded file" may pollute the local file cache
                                    try
                                    {
                                        // Delete failures are ignored so the finally block still
                                        // reports the result.
                                        File.Delete(fd.LocalPath);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            finally
                            {
                                // Removed before the final status and notification, so a request
                                // made from the callback starts a fresh download.
                                RemoveDownloadStatus(fd);
                                dsi.DownloadStatus = (valid ? DownloadStatus.Completed : DownloadStatus.Failed);
                                logger.WarnFormat("ExecuteDownload: Download complete. DownloadStatus={0}", dsi.DownloadStatus);
                                if (dsi.Notification != null)
                                {
                                    dsi.Notification();
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catches anything not handled above, including a bad job array, so the
                    // manager thread keeps running.
                    logger.Warn("Exception caught retrieving parameters in ExecuteDownload: ", e);
                }
            }
            finally
            {
                logger.Warn("ExecuteDownload - end");
            }
        }

        /// <summary>
        /// method to check quota reached for downloading large files
        /// Sets downloadCount to zero if it is greater than MAX_DOWNLOAD_COUNT
        /// Reset's second counter and adds one to count if downloadCount is set
        /// </summary>
        /// <param name="fd"></param>
        /// <returns></returns>
        private bool CheckQuotaReached(FileDescription fd)
        {
            bool blockByQuota = false;

            // Only large files count toward the quota or are ever blocked; other files always go
            // through.
            if (IsLargeFile(fd))
            {
                // At exactly MAX_DOWNLOAD_COUNT the block starts: the block time is recorded and
                // this request fails. With MAX 50, the first 50 large downloads run and the 51st
                // is blocked, leaving the count at 51.
                if (downloadCount == MAX_DOWNLOAD_COUNT)
                {
                    downloadBlockTime = DateTime.Now;
                    blockByQuota = true;
                    // Going past the limit sends later calls to the elapsed-time branch below, so
                    // downloadBlockTime is not reset on each blocked request.
                    downloadCount++; //Go over MAX_DOWNLOAD_COUNT to prevent recalculation
                }
                else if (downloadCount > MAX_DOWNLOAD_COUNT) // Count allowing for an recalculation
                {
                    //Determine time interval between download block and now if later than DISABLE_PERIOD_HOURS then reset the counter
                    bool resetCounters = true;
                    int diffHrs = 0;
                    try
                    {
                        TimeSpan diff = DateTime.Now.Subtract(downloadBlockTime);
                        logger.InfoFormat("DownloadBlockTime:{0},Hr:{1},Min:{2}", DateTime.Now, diff.Hours, diff.Minutes);
                        diffHrs = (int)diff.TotalHours;
                        resetCounters = ResetQuota(diffHrs);
                    }
                    catch (Exception e)
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.Error("Failed to calculate blocked time interval.", e);
                        }
                    }

                    // On reset the count goes back to 0 and this request is allowed, which starts
                    // a new cycle of MAX_DOWNLOAD_COUNT downloads.
                    if (resetCounters)
                    {
                        blockByQuota = false;
                        downloadCount = 0;

                        if (logger.IsInfoEnabled)
                        {
                            logger.InfoFormat("Duration {0} more than {1} hours - re-enabling download.", diffHrs, DISABLE_PERIOD_HOURS);
                            logger.InfoFormat("Download count/disableDownload is being reset to: {0}/{1}", downloadCount, blockByQuota);
                        }
                    }
                    else
                    {
                        if (logger.IsInfoEnabled)
                        {
                            logger.InfoFormat("Duration {0} less than {1} hours - download is disabled.", diffHrs, DISABLE_PERIOD_HOURS);
                        }
                        blockByQuota = true;
                        // Each blocked request raises the count further, which keeps it above
                        // MAX_DOWNLOAD_COUNT until the reset.
                        downloadCount++;
                    }
                }
            }

            return blockByQuota;
        }

        /// <summary>
        /// method to check the quota limit using reset period..
        /// </summary>
        /// <param name="hoursSinceBlock"></param>
        /// <returns></returns>
        private bool ResetQuota(int hoursSinceBlock)
        {
            // Returns false (stay blocked) only when hoursSinceBlock is below the disable period;
            // any exception while reading the file lets the quota reset.
            try
            {
                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("ResetQuota parameter={0}", hoursSinceBlock);
                }

                // The override file is read again on each call, so editing it changes the period
                // without a restart.
                string filePath = Path.Combine(Utility.ApplianceBaseDirectory, OVERRIDE_FILE_NAME);
                if (File.Exists(filePath))
                {
                    // the config file exists so read it to determine if there is an entry for the limit...
                    string s = File.ReadAllText(filePath).Trim();
                    if (logger.IsInfoEnabled)
                    {
                        logger.Info("sislimit.cfg found with value=" + s);
                    }
                    int lim = DISABLE_PERIOD_HOURS;
                    Int32.TryParse(s, out lim);
                    DISABLE_PERIOD_HOURS = lim;
                }

                // Example with 23 hours: hoursSinceBlock of 22 keeps the block in place, and
                // hoursSinceBlock of 23 or more resets the quota.
                if (hoursSinceBlock < DISABLE_PERIOD_HOURS)
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }

            return true;
        }


        /// <summary>
        /// Logic to determine if file is large (.exe or zip)
        /// </summary>
        /// <param name="fd"></param>
        /// <returns></returns>
        private static bool IsLargeFile(FileDescription fd)
        {
            // The match is case sensitive, so only ".exe", ".EXE" and ".zip" count; for example
            // ".Exe" or ".ZIP" is not treated as large.
            return fd.ResourcePath.EndsWith(".exe") || fd.ResourcePath.EndsWith(".EXE") || fd.ResourcePath.EndsWith(".zip");
        }

        #endregion
    }
}
