using System;
using System.Collections.Generic;
using System.IO;
using dradaria.agent.framework.Communication.DataStructures;
using dradaria.agent.framework.util;
using log4net;

namespace dradaria.agent.framework.Communication.SIS
{
    /// <summary>
    /// Downloads repository files from the SIS web server: ResourcePath is relative to
    /// ApplianceConfig.SISServerURL. The twin of ThirdPartySISClient, whose paths are whole URLs:
    /// one queue thread (it runs after Start), one shared status per ResourcePath, and the
    /// notification once the file is there and valid, or the download failed.
    /// </summary>
    public class SISClient
    {
        private static readonly SISClient instance = new SISClient();

        private AgentLog logger = new AgentLog(LogManager.GetLogger(typeof(SISClient)), null, null);
        private TriggeredThreadUsingDelegates downloadManagerThread;
        private object itemsLock = new object();
        private Dictionary<string, DownloadStatusInfo> downloadingItems = new Dictionary<string, DownloadStatusInfo>();

        private SISClient()
        {
            downloadManagerThread = new TriggeredThreadUsingDelegates("SIS Download Manager");
            downloadManagerThread.Logger = logger;
            downloadManagerThread.ExecuteTask += new ExecuteTaskDelegate(ExecuteDownload);
        }

        public static SISClient Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Starts the thread that runs the queued downloads.
        /// </summary>
        public void Start()
        {
            if (logger.IsInfoEnabled) logger.Info("SISClient: start");
            downloadManagerThread.Start();
        }

        public void Stop()
        {
            downloadManagerThread.Stop();
        }

        /// <summary>
        /// The status of the queued or running download of the file, null when there is none.
        /// </summary>
        public DownloadStatusInfo GetDownloadStatus(FileDescription fileDescription)
        {
            lock (itemsLock)
            {
                DownloadStatusInfo dsi;
                downloadingItems.TryGetValue(fileDescription.ResourcePath, out dsi);
                return dsi;
            }
        }

        public DownloadStatusInfo Download(FileDescription fileDescription, Notification notification)
        {
            return Download(fileDescription, notification, null);
        }

        /// <summary>
        /// Queues the download (non-blocking) and returns its status, which the notification follows
        /// to Completed or Failed. A second request for a path in flight shares the first one.
        /// </summary>
        public DownloadStatusInfo Download(FileDescription fileDescription, Notification notification, Func<bool> validate)
        {
            lock (itemsLock)
            {
                if (ApplianceConfig.Instance.Test_DisableSISDownload)
                {
                    if (logger.IsWarnEnabled) logger.Warn("Test_DisableSISDownload is True, so SIS download is going to return failed.");
                    return new DownloadStatusInfo { DownloadStatus = DownloadStatus.Failed };
                }
                DownloadStatusInfo dsi = GetDownloadStatus(fileDescription);
                if (dsi == null)
                {
                    dsi = new DownloadStatusInfo { DownloadStatus = DownloadStatus.Queued };
                    downloadingItems.Add(fileDescription.ResourcePath, dsi);
                    downloadManagerThread.Enqueue(new object[] { fileDescription, dsi, validate });
                }
                if (notification != null)
                {
                    dsi.Notification += notification;
                }
                return dsi;
            }
        }

        private void ExecuteDownload(object arg)
        {
            object[] job = (object[])arg;
            FileDescription fd = (FileDescription)job[0];
            DownloadStatusInfo dsi = (DownloadStatusInfo)job[1];
            Func<bool> validate = (Func<bool>)job[2];
            bool valid = false;
            try
            {
                // The SIS site takes forward slashes only
                string resourceUrl = ApplianceConfig.Instance.SISServerURL.TrimEnd('/') + "/" + fd.ResourcePath.Replace('\\', '/').TrimStart('/');
                if (logger.IsInfoEnabled) logger.InfoFormat("SISClient: downloading {0} to {1}", resourceUrl, fd.LocalPath);
                dsi.DownloadStatus = DownloadStatus.Downloading;
                dsi.TimeStarted = DateTime.Now;
                FileDownloader.Download(resourceUrl, fd.LocalPath);
                valid = fd.IsValid && (validate == null || validate());
                if (!valid)
                {
                    if (logger.IsWarnEnabled) logger.Warn("SISClient: file is invalid: " + fd.LocalPath);
                    File.Delete(fd.LocalPath);
                }
            }
            catch (Exception e)
            {
                logger.Error("SISClient: download failed: " + fd.ResourcePath, e);
            }
            finally
            {
                lock (itemsLock)
                {
                    downloadingItems.Remove(fd.ResourcePath);
                }
                dsi.DownloadStatus = valid ? DownloadStatus.Completed : DownloadStatus.Failed;
                if (dsi.Notification != null)
                {
                    dsi.Notification();
                }
            }
        }
    }
}
