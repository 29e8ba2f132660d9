/*
 * Stores agent results as XML files in a cache directory under the application base directory, and
 * later sends them to the server. Two kinds of record are kept: T_DataWithState batches in
 * Cache_<ticks>.xml files and T_RemoteExecutionTaskResult batches in RemoteExCache_<ticks>.xml
 * files. The writers drain a queue in blocks and run CheckCachePolicy, which may delete existing
 * files or refuse the write. They then serialize the block and restrict the file's ACL to
 * LocalSystem. PersistenceTimerCallback sends remote-execution files first, then data files, in
 * FileInfoComparator order, deleting each file once the server accepts it. File work is serialized
 * through lockCacheObject, but the array overloads of submitToCache and submitToCacheRemoteExec do
 * not take it themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Threading;
using dradaria.agent.framework.serverproxy;
using System.Xml.Serialization;
using System.Security.Principal;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.util;
using System.Security.AccessControl;

namespace dradaria.agent.framework.cache
{
    /// <summary>
    /// This is a singleton class that manages data persistence
    /// </summary>
    public class DataPersistenceManager
    {
        /// <summary>
        /// GetFiles wildcard patterns matching the names built from the two formats below. They are
        /// public so callers can pass them to HasCacheFiles.
        /// </summary>
        public const String FileNamePrefix_TData = "Cache_*.xml";
        public const String FileNamePrefix_RemoteEx = "RemoteExCache_*.xml";
        /// <summary>
        /// Composite formats whose {0} is filled with DateTime.Now.Ticks by getFileName. They must
        /// stay matched by the patterns above, or written files would never be found again for
        /// sending or for policy checks.
        /// </summary>
        private String FileNameFormat_TData = "Cache_{0}.xml";
        private String FileNameFormat_RemoteEx = "RemoteExCache_{0}.xml";
        /// <summary>
        /// Shared by every instance and created once in the static constructor.
        /// </summary>
        private static AgentLog Logger;
        /// <summary>
        /// Single monitor that keeps the senders and writers from reading, writing or deleting
        /// cache files at the same time.
        /// </summary>
        private object lockCacheObject = new object();

        /// <summary>
        /// Static field initializers, including the creation of instance below, run before this
        /// body. Nothing done while constructing that instance may use Logger.
        /// </summary>
        static DataPersistenceManager()
        {
            Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(DataPersistenceManager)),
                                 null, null);
        }

        /// <summary>
        /// Eager singleton created when the type initializes. Only code that goes through
        /// getInstance shares this object's lockCacheObject; a separately constructed instance
        /// would have its own lock.
        /// </summary>
        private static DataPersistenceManager instance = new DataPersistenceManager();

        public static DataPersistenceManager getInstance()
        {
            return instance;
        }



        /// <summary>
        /// Returns true when at least one file in the cache directory matches the pattern, for
        /// example FileNamePrefix_TData. The directory is created if it is missing. This check does
        /// not take lockCacheObject.
        /// </summary>
        public bool HasCacheFiles(String FileSearchFormat)
        {
            try
            {
                FileInfo[] lFileList = retreiveSortedFileList(true, FileSearchFormat);

                if (lFileList != null && lFileList.Length > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("DataPersistenceManager.HasCacheFiles({0}), Exception: {1} ", FileSearchFormat, ex.ToString());
                // Any failure while listing is reported as "has files", so callers treat an
                // unreadable cache as non-empty rather than empty.
                return true;
            }
        }

        /// <summary>
        /// Sends every Cache_*.xml file to the server, one file per submitTask call, deleting each
        /// file after the server accepts it. Returns false when the agent status is not Normal, or
        /// when a server status ends the run; the remaining files stay for the next timer tick.
        /// Returns true when the list is exhausted.
        /// </summary>
        public bool SendPersistedData()
        {
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.SendPersistedData() : Begin");
            // This status check happens before the lock is taken, so a non-Normal agent never
            // waits on a writer.
            if (StatusMachine.Instance.Status != AgentStatus.Normal)
            {
                if (Logger.IsInfoEnabled) Logger.InfoFormat("The current agent status is {0}. Can not send data to central server.", StatusMachine.Instance.Status);
                return false;
            }

            bool lockTaken = false;
            object lockObj = null;
            try
            {
                // The ref overload sets lockTaken only once the monitor is actually held, so the
                // finally block exits only a lock that this call owns.
                Monitor.Enter(lockObj = lockCacheObject, ref lockTaken);

                ServerProxy lProxy = ServerProxy.Instance;

                DataPersistenceConfig.DropPolicy lCachePolicy = DataPersistenceConfig.Instance.CachePolicy;

                // Files come back sorted by FileInfoComparator with ascending set to true, which
                // fixes the order in which batches reach the server.
                FileInfo[] lFileList = retreiveSortedFileList(true, FileNamePrefix_TData);

                if (lFileList != null && lFileList.Length > 0)
                {
                    if (Logger.IsInfoEnabled) Logger.Info("Persisted data found, preparing to send");

                    // One serializer is built for the whole run and reused for every file.
                    XmlSerializer lXmlSerializer = new XmlSerializer(typeof(T_DataWithState[]));

                    foreach (FileInfo lFile in lFileList)
                    {
                        try
                        {
                            // The status is checked again for each file because a previous submit
                            // can change it, for example to ServerBusy below. The loop then stops
                            // and leaves the unsent files on disk.
                            if (StatusMachine.Instance.Status != AgentStatus.Normal)
                            {
                                if (Logger.IsInfoEnabled) Logger.InfoFormat("The current agent status is {0}. Can not send data to central server.", StatusMachine.Instance.Status);
                                return false;
                            }

                            // FileMode.Open throws if the file is gone. That exception, like a
                            // deserialization error, lands in the per-file catch below.
                            using (FileStream lFileStream = new FileStream(lFile.FullName, FileMode.Open))
                            {
                                T_DataWithState[] lData = (T_DataWithState[])lXmlSerializer.Deserialize(lFileStream);

                                string subscriptionIDsPattern = "";
                                foreach (T_DataWithState item in lData)
                                {
                                    // The delay is recomputed at send time, so it also counts the
                                    // time the record spent in the cache.
                                    item.DataDelay = calculateDataDelay(item);
                                    // Builds a list such as "12, 34, " that is used only in the
                                    // debug messages.
                                    subscriptionIDsPattern += item.TaskID.ToString() + ", ";
                                }

                                AgentStatus lStatus = AgentStatus.Normal;
                                string lMessage = "";
                                if (Logger.IsInfoEnabled) Logger.Info("Sending persisted data in batch. Cache file: " + lFile.FullName);
                                int[] lSubscribersToBeUnsubscribed;

                                // lSubscribersToBeUnsubscribed is filled by the proxy but not used
                                // here.
                                lProxy.submitTask(lData, out lSubscribersToBeUnsubscribed, out lStatus, out lMessage);

                                // When the returned message contains that code, the status is
                                // switched to ServerBusy. The current file is still judged by
                                // lStatus, but the next iteration stops at the status check.
                                if (lMessage.Contains("8400"))
                                {
                                    if (Logger.IsErrorEnabled) Logger.Error("Execute: Server returned message 8400 for SendPersistedData. Set the Agent/Probe status to SERVERBUSY");
                                    StatusMachine.Instance.Status = AgentStatus.ServerBusy;
                                }

                                // Normal and Normal2 both fall through to deleting the file. Any
                                // other status returns false and keeps this file, so it is retried
                                // on a later call.
                                if (lStatus == AgentStatus.Normal)
                                {
                                    if (Logger.IsInfoEnabled) Logger.Info("Successfuly sent persisted data, removing data from cache");
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("Successfuly submitted responses of task {0}.", subscriptionIDsPattern);
                                }
                                else if (lStatus == AgentStatus.Normal2)
                                {
                                    if (Logger.IsInfoEnabled) Logger.Info("Server Error 5000 catched, removing data from cache");
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("Removed responses of task {0} from cache.", subscriptionIDsPattern);
                                }
                                else
                                {
                                    if (Logger.IsErrorEnabled) Logger.ErrorFormat("Server Error {0} catched, cancel sending data.", lStatus);
                                    // Returning here leaves the using block and then the outer
                                    // finally, so both the stream and the lock are released.
                                    return false;
                                }
                            }

                            try
                            {
                                // Deletion happens only after the using block has closed the
                                // stream, so the file is not held open while it is removed.
                                lFile.Delete();
                                if (Logger.IsInfoEnabled) Logger.Info("Deleted cache file: " + lFile.FullName);
                            }
                            catch (Exception ex)
                            {
                                if (Logger.IsErrorEnabled) Logger.Error("Failed to delete cache file: " + lFile.FullName);
                                if (Logger.IsErrorEnabled) Logger.Error(ex, ex);
                            }

                            //pause 100 milliseconds between batches
                            System.Threading.Thread.Sleep(100);
                        }
                        catch (Exception ex)
                        {
                            // Any exception while opening, deserializing, computing delays or
                            // submitting ends up here. The file is then deleted, so its records
                            // are dropped instead of being retried.
                            if (Logger.IsErrorEnabled) Logger.Error(ex);

                            try
                            {
                                lFile.Delete();
                                if (Logger.IsInfoEnabled) Logger.Info("Delete empty cache file: " + lFile.FullName);
                            }
                            catch (Exception e)
                            {
                                if (Logger.IsErrorEnabled) Logger.Error("Failed to delete empty cache file: " + lFile.FullName);
                                if (Logger.IsErrorEnabled) Logger.Error(e, e);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(lockObj);
            }

            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.SendPersistedData() : End");
            return true;
        }

        /// <summary>
        /// Returns a full path in the cache directory, creating the directory if needed. The name
        /// comes from the format with the current tick count, for example
        /// Cache_638000000000000000.xml.
        /// </summary>
        private String getFileName(String FileNameFormat)
        {
            //Sleep 10 millisecond to avoid the same name files that generated in one timer tick;
            System.Threading.Thread.Sleep(10);

            // A relative CacheLocation is resolved against the application base directory.
            // Path.Combine returns an absolute CacheLocation unchanged.
            DirectoryInfo lDirInfo = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataPersistenceConfig.Instance.CacheLocation));

            if (!lDirInfo.Exists)
            {
                lDirInfo.Create();
            }

            return Path.Combine(lDirInfo.FullName, String.Format(FileNameFormat, DateTime.Now.Ticks)); ;
        }

        /// <summary>
        /// Decides whether a new file of this kind may be written, returning true to allow it. A
        /// file fails a check when it is at least CacheDataWindow minutes old, when drive free
        /// space is at or below CacheDiskSpaceMin, or when the cache directory is at or above
        /// CacheDiskSpaceMax. A failing file is deleted under DropPolicy.New, and the next file is
        /// tested. Under any other policy the method returns false at once. Any exception also
        /// returns false, and the writers then drop their data.
        /// </summary>
        private bool CheckCachePolicy(String FileNameFormat)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.CheckCachePolicy() : Begin");
            DataPersistenceConfig.DropPolicy lDropPolicy = DataPersistenceConfig.Instance.CachePolicy;
            DataPersistenceConfig.DiskSpaceUnit lCacheDiskSpaceUnitMin = DataPersistenceConfig.Instance.CacheDiskSpaceUnitMin;
            DataPersistenceConfig.DiskSpaceUnit lCacheDiskSpaceUnitMax = DataPersistenceConfig.Instance.CacheDiskSpaceUnitMax;
            int lCacheDiskSpaceMin = DataPersistenceConfig.Instance.CacheDiskSpaceMin;
            int lCacheDiskSpaceMax = DataPersistenceConfig.Instance.CacheDiskSpaceMax;
            int lCacheDataWindow = DataPersistenceConfig.Instance.CacheDataWindow;

            // Each flag latches once true and is never rechecked. The three checks therefore run
            // in a fixed order across files: age first, then free space, then cache size.
            bool lFreeSpaceCheckOK = false; //the free space is OK
            bool lSpaceCheckOK = false; //both free space and cache disk space is OK
            bool lDateSpanCheckOK = false; //the data span is OK

            try
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Checking data persistence drop policy...");
                DirectoryInfo lDirInfo = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataPersistenceConfig.Instance.CacheLocation));
                //if the directory is not existed, create it
                if (!lDirInfo.Exists)
                {
                    lDirInfo.Create();
                }
                // The root of the cache directory, for example "C:\", identifies the drive used
                // for the size and free-space figures.
                String lDriveString = lDirInfo.Root.FullName;

                //get the number of cache files
                FileInfo[] lFiles = retreiveSortedFileList(true, FileNameFormat);
                // GetFiles returns an array, possibly empty, so this branch is not reached in
                // normal operation.
                if (lFiles == null)
                {
                    if (Logger.IsErrorEnabled) Logger.Error("Cache location is not found.");
                    return false;
                }

                if (Logger.IsDebugEnabled) Logger.DebugFormat("The current drop policy is {0}", lDropPolicy);

                //if there is no cache file in the cache directory
                if (lFiles.Length == 0)
                {
                    //get the information of the cache disk drive
                    DriveInfo lDriveInfo = new DriveInfo(lDriveString);
                    if (!lDriveInfo.IsReady)
                    {
                        if (Logger.IsErrorEnabled) Logger.Error("Failed to access the information of drive: " + lDriveString);
                        return false;
                    }

                    //get the total disk capacity in megabyte
                    Int64 lTotalSize = lDriveInfo.TotalSize / (1024 * 1024);
                    Int64 lFreeSpace = lDriveInfo.AvailableFreeSpace / (1024 * 1024);

                    if (Logger.IsDebugEnabled) Logger.DebugFormat("The current drive size is {0}MB, cache size is 0MB, available free space is {1}MB.",
                                                                 lTotalSize, lFreeSpace);

                    // The Min unit governs only the free-space test. Any unit other than MB is
                    // treated as a percentage of the drive's total size.
                    if (lCacheDiskSpaceUnitMin == DataPersistenceConfig.DiskSpaceUnit.MB)
                    {
                        if (lFreeSpace > lCacheDiskSpaceMin)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // The multiplication is done in Int64 because lTotalSize is Int64. For
                        // example, with 10% of a 500,000 MB drive the threshold is 10 * 500000 /
                        // 100 = 50,000 MB, so 40,000 MB free fails. When the empty-cache check
                        // fails, the loop below has nothing to iterate and the method ends with
                        // false.
                        if (lFreeSpace > lCacheDiskSpaceMin * lTotalSize / 100)
                        {
                            return true;
                        }
                    }
                }

                //if there is any cache file, check every file in a cycle
                foreach (FileInfo lFile in lFiles)
                {
                    //check the date span again if the free space check fails
                    if (!lDateSpanCheckOK)
                    {
                        //get the TimeSpan of the cache data window
                        TimeSpan lDataSpan = new TimeSpan(0, lCacheDataWindow, 0);
                        if (Logger.IsDebugEnabled) Logger.DebugFormat("The creation time of the oldest cache file is {0}", lFile.CreationTime);
                        // A window of 60 minutes makes any file created 60 or more minutes ago
                        // fail. Once a younger file is met, the age check is no longer applied to
                        // later files.
                        if (DateTime.Now - lFile.CreationTime >= lDataSpan)
                        {
                            if (lDropPolicy == DataPersistenceConfig.DropPolicy.New)
                            {
                                if (Logger.IsDebugEnabled) Logger.DebugFormat("The date span({0}min) is exceeded, deleting cache file {1} with creation time {2}.",
                                                                             lDataSpan.Minutes, lFile.FullName, lFile.CreationTime);
                                // Deleting leaves the entry in lFiles; lFiles.Length below still
                                // counts the original number of files.
                                lFile.Delete();
                                continue;
                            }
                            else
                            {
                                if (Logger.IsDebugEnabled) Logger.DebugFormat("The date span({0}min) is exceeded and the drop policy is Newest, skip writing data to cache files.",
                                                                             lDataSpan.Minutes);
                                return false;
                            }
                        }
                        else
                        {
                            lDateSpanCheckOK = true;
                        }
                    }

                    //check the free space again if the date span check fails.
                    if (lDateSpanCheckOK && !lFreeSpaceCheckOK)
                    {
                        //get latest information of the cache disk drive
                        DriveInfo lDriveInfo = new DriveInfo(lDriveString);
                        if (!lDriveInfo.IsReady)
                        {
                            if (Logger.IsErrorEnabled) Logger.Error("Failed to access the information of drive: " + lDriveString);
                            return false;
                        }
                        Int64 lTotalSize = lDriveInfo.TotalSize / (1024 * 1024);
                        Int64 lFreeSpace = lDriveInfo.AvailableFreeSpace / (1024 * 1024);

                        if (Logger.IsDebugEnabled) Logger.DebugFormat("The current drive size is {0}MB, available free space is {1}MB.", lTotalSize, lFreeSpace);

                        // Free space is measured again on each pass, so deleting files under the
                        // New policy can raise it before the next file is tested.
                        if (lCacheDiskSpaceUnitMin == DataPersistenceConfig.DiskSpaceUnit.MB)
                        {
                            if (lFreeSpace <= lCacheDiskSpaceMin)
                            {
                                if (lDropPolicy == DataPersistenceConfig.DropPolicy.New)
                                {
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("The available free space is less than {0}MB, deleting cache file {1}.",
                                                                                 lCacheDiskSpaceMin, lFile.FullName);
                                    lFile.Delete();
                                    continue;
                                }
                                else
                                {

                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("The available free space is less than {0}MB and the drop policy is Newest, skip writing data to cache files.",
                                                                            lCacheDiskSpaceMin);
                                    return false;
                                }
                            }
                            else
                            {
                                lFreeSpaceCheckOK = true;
                            }
                        }
                        else
                        {
                            // The threshold uses the same percentage arithmetic as the empty-cache
                            // case, with <= here, so free space exactly at the limit fails.
                            if (lFreeSpace <= lCacheDiskSpaceMin * lTotalSize / 100)
                            {
                                if (lDropPolicy == DataPersistenceConfig.DropPolicy.New)
                                {
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("The available free space is less than {0}%, deleting cache file {1}.",
                                                                                 lCacheDiskSpaceMin, lFile.FullName);
                                    lFile.Delete();
                                    continue;
                                }
                                else
                                {
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("The available free space is less than {0}% and the drop policy is Newest, skip writing data to cache files.",
                                                                            lCacheDiskSpaceMin);
                                    return false;
                                }
                            }
                            else
                            {
                                lFreeSpaceCheckOK = true;
                            }
                        }
                        lDriveInfo = null;
                    }

                    //check the cache disk space at last if both the free space check and data span check are OK
                    if (lDateSpanCheckOK && lFreeSpaceCheckOK && !lSpaceCheckOK)
                    {
                        //get the cache disk space
                        Int64 lCacheSize = 0;
                        // The cache size is recomputed on each pass after deletions. It covers
                        // every file in the directory, whatever its name, not only those matching
                        // FileNameFormat.
                        DirectoryInfo lParent = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataPersistenceConfig.Instance.CacheLocation));
                        FileInfo[] lSubFiles = lParent.GetFiles();
                        //use/compute the used cache disk space in a loop
                        foreach (FileInfo lSubFile in lSubFiles)
                        {
                            lCacheSize = lCacheSize + lSubFile.Length;
                        }
                        // The total is truncated to whole megabytes before comparison, so a 0.9 MB
                        // cache counts as 0 MB.
                        lCacheSize = lCacheSize / (1024 * 1024);

                        DriveInfo lDriveInfo = new DriveInfo(lDriveString);
                        if (!lDriveInfo.IsReady)
                        {
                            if (Logger.IsErrorEnabled) Logger.Error("Failed to access the information of drive: " + lDriveString);
                            return false;
                        }
                        Int64 lTotalSize = lDriveInfo.TotalSize / (1024 * 1024);
                        if (Logger.IsDebugEnabled) Logger.DebugFormat("The current drive size is {0}MB, cache size is {1}MB.", lTotalSize, lCacheSize);
                        // The Max unit governs only the cache-size test; a non-MB unit is a
                        // percentage of the drive's total size.
                        if (lCacheDiskSpaceUnitMax == DataPersistenceConfig.DiskSpaceUnit.MB)
                        {
                            if (lCacheSize >= lCacheDiskSpaceMax)
                            {
                                if (lDropPolicy == DataPersistenceConfig.DropPolicy.New)
                                {
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("The max disk space({0}MB) is exceeded, deleting cache file {1}.",
                                                                                 lCacheDiskSpaceMax, lFile.FullName);
                                    lFile.Delete();
                                    continue;
                                }
                                else
                                {
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("The max disk space({0}MB) is exceeded and the drop policy is Newest, skip writing data to cache files.",
                                                                                 lCacheDiskSpaceMax);
                                    return false;
                                }
                            }
                            else
                            {
                                lSpaceCheckOK = true;
                            }
                        }
                        else
                        {
                            // For example, 5% of a 200,000 MB drive allows 10,000 MB, and a 10,000
                            // MB cache already fails because the test is >=.
                            if (lCacheSize >= lCacheDiskSpaceMax * lTotalSize / 100)
                            {
                                if (lDropPolicy == DataPersistenceConfig.DropPolicy.New)
                                {
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("The max disk space({0}%) is exceeded, deleting cache file {1}.",
                                                                                 lCacheDiskSpaceMax, lFile.FullName);
                                    lFile.Delete();
                                    continue;
                                }
                                else
                                {
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("The max disk space({0}%) is exceeded and the drop policy is Newest, skip writing data to cache files.",
                                                                                 lCacheDiskSpaceMax);
                                    return false;
                                }
                            }
                            else
                            {
                                lSpaceCheckOK = true;
                            }
                        }
                        lDriveInfo = null;
                    }
                    //if all the checks pass, return success immediately after we delete at least 1 cache file.
                    else
                    {
                        // Reached on the pass after all three flags became true. Passing the
                        // checks once is enough to allow the write, without examining the rest of
                        // the files.
                        return true;
                    }

                }


                //if free space check passes, space check passes and the cache files is empty, return success.
                //or if just the date span check passes, and the space check passes, return success.
                //This is the real "Oldest" policy.
                if (lFreeSpaceCheckOK && lSpaceCheckOK)
                {
                    // Control gets here with true only when the last file in the list passed the
                    // final check. If every file was deleted under the New policy, the flags stay
                    // unset and the method returns false.
                    if (lDateSpanCheckOK || lFiles.Length == 0)
                    {
                        return true;
                    }
                }

            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Failed to check cache disk space.");
                if (Logger.IsErrorEnabled) Logger.Error(ex);
                return false;
            }

            //Usually, we will not run to here.
            if (Logger.IsWarnEnabled) Logger.Warn("Can not make more room in the cache to write data.");
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.CheckCachePolicy() : End");
            // Reached after the New policy deleted every file, or when an empty cache failed the
            // free-space test. In both cases the pending data is refused.
            return false;
        }

        /// <summary>
        /// Returns the whole seconds between LocalScanTime and now, with the fraction truncated by
        /// the cast. For example, a scan 90.7 seconds ago gives 90, and a future scan time gives a
        /// negative value. DateTime.Parse uses the current culture and throws on an unparsable
        /// string; in SendPersistedData that sends the file to the delete-on-error path.
        /// </summary>
        private int calculateDataDelay(T_DataWithState data)
        {
            String lLocalScanTime = data.LocalScanTime;
            DateTime lLScanTime = DateTime.Parse(lLocalScanTime);
            TimeSpan lSpan = new TimeSpan(DateTime.Now.Ticks - lLScanTime.Ticks);
            return (int)lSpan.TotalSeconds;
        }

        /// <summary>
        /// The persistence timer's callback function. Will automatically send persisted data to the server.
        /// </summary>
        public void PersistenceTimerCallback()
        {
            // Remote-execution files are sent before data files, and the return values are
            // ignored. If the first send leaves the status non-Normal, SendPersistedData returns
            // false immediately. An exception escaping the first call skips the second for this
            // tick.
            try
            {
                SendPersistedRemoteExecutionData();
                SendPersistedData();
            }
            catch (Exception ex)
            {
                if (Logger.IsFatalEnabled) Logger.Fatal("PersistenceTimerCallback() Error.", ex);
            }
        }

        /// <summary>
        /// Creates the cache directory if needed and lists it. A null pattern returns every file. A
        /// non-empty result is sorted with FileInfoComparator in the requested direction, which
        /// determines send order and the order CheckCachePolicy tests files in.
        /// </summary>
        private FileInfo[] retreiveSortedFileList(bool ascending, String searchPattern)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.retreiveSortedFileList() : Begin");

            FileInfo[] lSortedFiles = null;
            DirectoryInfo lDirInfo = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataPersistenceConfig.Instance.CacheLocation));

            if (!lDirInfo.Exists)
            {
                lDirInfo.Create();
            }

            if (searchPattern == null)
            {
                lSortedFiles = lDirInfo.GetFiles();
            }
            else
            {
                lSortedFiles = lDirInfo.GetFiles(searchPattern);
            }
            if (lSortedFiles != null && lSortedFiles.Length > 0)
            {
                Array.Sort(lSortedFiles, new FileInfoComparator(ascending));
            }

            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.retreiveSortedFileList() : End");

            return lSortedFiles;
        }

        /// <summary>
        /// Restricts the file to the LocalSystem account using the overload below.
        /// </summary>
        private void SetFileSecurity(String filePath)
        {
            SecurityIdentifier si = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            SetFileSecurity(filePath, si);
        }

        /// <summary>
        /// Does nothing if the file does not exist. Otherwise it turns off inheritance without
        /// copying inherited rules, removes each explicit rule it reads, adds a FullControl Allow
        /// rule for the given SID, and writes the result back. The written ACL holds only that one
        /// explicit rule.
        /// </summary>
        private void SetFileSecurity(String filePath, SecurityIdentifier securityIdentifier)
        {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Exists)
            {
                return;
            }
            FileSecurity fs = fi.GetAccessControl();

            //disable inherit and do not copy the inherted rule
            fs.SetAccessRuleProtection(true, false);

            // Rules are read with NTAccount identities, so each SID in the ACL is translated to an
            // account name before removal.
            AuthorizationRuleCollection acl = fs.GetAccessRules(true, true, typeof(NTAccount));
            foreach (FileSystemAccessRule ace in acl)
            {
                fs.RemoveAccessRule(ace);
            }
            fs.AddAccessRule(new FileSystemAccessRule(securityIdentifier, FileSystemRights.FullControl, AccessControlType.Allow));

            //finally apply the new rule
            File.SetAccessControl(filePath, fs);
        }

        /// <summary>
        /// Drains the whole queue into cache files under the lock, including a final partial block.
        /// For example, with DataBlockSize 100 and 250 queued responses, files are written for 100,
        /// 100 and 50 responses. Each response may contribute several T_DataWithState records.
        /// </summary>
        public void submitAllToCache(ref System.Collections.Queue taskQueue)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitAllToCache() : Begin");

            int lBlockSize = DataPersistenceConfig.Instance.DataBlockSize;

            // A block size below 1 would never remove anything from the queue, so the method
            // returns before touching it.
            if (lBlockSize < 1)
            {
                if (Logger.IsInfoEnabled) Logger.InfoFormat("Incorrect DataBlockSize ({0}), cancel caching data.", lBlockSize);
                return;
            }

            bool lockTaken = false;
            object lockObj = null;
            try
            {
                Monitor.Enter(lockObj = lockCacheObject, ref lockTaken);

                //check the cache policy first
                //if required by policy, remove some old cache files to save the new one
                if (!CheckCachePolicy(FileNamePrefix_TData))
                {
                    if (Logger.IsWarnEnabled) Logger.Warn("Dropped all the data in the task response queue.");
                    taskQueue.Clear();
                    PerfMon.Instance.SetTaskResponseQueueCount(0);
                    return;
                }

                while (taskQueue.Count > 0)
                {
                    ArrayList lTempList = new ArrayList();
                    for (int i = 0; i < lBlockSize && taskQueue.Count > 0; i++)
                    {
                        DTOResponse lDtoResponse = (DTOResponse)taskQueue.Dequeue();
                        // Each dequeued response is reported to PerfMon, whether or not it carries
                        // any records.
                        PerfMon.Instance.IncTaskResponseQueueCount(false);
                        T_DataWithState[] lDataWithState = lDtoResponse.GetDataWithState();
                        if (lDataWithState != null && lDataWithState.Length > 0)
                        {
                            lTempList.AddRange(lDataWithState);
                        }
                    }

                    // A block whose responses had no records yields an empty array, which
                    // submitToCache skips without writing a file.
                    T_DataWithState[] lTaskResponses = (T_DataWithState[])lTempList.ToArray(typeof(T_DataWithState));
                    // submitToCache runs CheckCachePolicy again for each block, so one block can
                    // be dropped while earlier blocks have already been written.
                    submitToCache(ref lTaskResponses);

                    lTempList.Clear();
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(lockObj);
            }
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitAllToCache() : End");
        }

        /// <summary>
        /// Same as submitToCache for an array, but takes lockCacheObject first, for callers that do
        /// not already hold it. Monitor is re-entrant, so calling it while holding the lock is also
        /// allowed.
        /// </summary>
        public void submitToCache_WLock(ref T_DataWithState[] data)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitToCache() : Begin");

            bool lockTaken = false;
            object lockObj = null;
            try
            {
                Monitor.Enter(lockObj = lockCacheObject, ref lockTaken);

                submitToCache(ref data);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(lockObj);
            }

            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitToCache() : End");
        }

        /// <summary>
        /// Writes only when the queue holds at least MaxQueueSize responses, and writes only full
        /// blocks. For example, with MaxQueueSize 1000, DataBlockSize 100 and 1050 queued, ten
        /// files are written and 50 responses stay queued.
        /// </summary>
        public void submitToCache(ref System.Collections.Queue taskQueue)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitToCache() : Begin");
            int lMaxQueueSize = DataPersistenceConfig.Instance.MaxQueueSize;
            int lBlockSize = DataPersistenceConfig.Instance.DataBlockSize;

            bool lockTaken = false;
            object lockObj = null;
            try
            {
                // The early returns happen before the lock is taken. lockTaken is still false, so
                // the finally block does not call Monitor.Exit.
                if (taskQueue.Count < lMaxQueueSize)
                {
                    if (Logger.IsInfoEnabled) Logger.Info("Task response queue is not full, cancel caching data.");
                    return;
                }

                if (lBlockSize < 1)
                {
                    if (Logger.IsInfoEnabled) Logger.InfoFormat("Incorrect DataBlockSize ({0}), cancel caching data.", lBlockSize);
                    return;
                }

                Monitor.Enter(lockObj = lockCacheObject, ref lockTaken);

                if (Logger.IsErrorEnabled) Logger.Error("Task response queue is full. Preparing to save data to cache file.");

                //check the cache policy first after queue size reaches maximum
                //if required by policy, remove some old cache files to save the new one
                if (!CheckCachePolicy(FileNamePrefix_TData))
                {
                    if (Logger.IsWarnEnabled) Logger.Warn("Dropped all the data in the task response queue.");
                    taskQueue.Clear();
                    PerfMon.Instance.SetTaskResponseQueueCount(0);
                    return;
                }

                while (taskQueue.Count >= lBlockSize)
                {
                    ArrayList lTempList = new ArrayList();
                    // No count check is needed inside this loop because the while condition
                    // guarantees at least lBlockSize entries.
                    for (int i = 0; i < lBlockSize; i++)
                    {
                        DTOResponse lDtoResponse = (DTOResponse)taskQueue.Dequeue();
                        PerfMon.Instance.IncTaskResponseQueueCount(false);
                        T_DataWithState[] lDataWithState = lDtoResponse.GetDataWithState();
                        if (lDataWithState != null && lDataWithState.Length > 0)
                        {
                            lTempList.AddRange(lDataWithState);
                        }
                    }

                    T_DataWithState[] lTaskResponses = (T_DataWithState[])lTempList.ToArray(typeof(T_DataWithState));
                    submitToCache(ref lTaskResponses);

                    lTempList.Clear();
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(lockObj);
            }
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitToCache() : End");
        }

        /// <summary>
        /// Writes one array to a new Cache_*.xml file if CheckCachePolicy allows it. The caller
        /// must hold lockCacheObject, as the queue methods and submitToCache_WLock do. An empty
        /// array writes nothing. A null array throws at the Length check.
        /// </summary>
        public void submitToCache(ref T_DataWithState[] data)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitToCache() : Begin");
            if (Logger.IsErrorEnabled) Logger.Error("Preparing to save data to cache file.");
            if (data.Length > 0)
            {
                //check the cache policy first after queue size reaches maximum
                //if required by policy, remove some old cache files to save the new one
                if (!CheckCachePolicy(FileNamePrefix_TData))
                {
                    if (Logger.IsWarnEnabled) Logger.Warn("Dropped the current T_Data array.");
                    return;
                }

                // A serializer is created on every call.
                XmlSerializer lXmlSerializer = new XmlSerializer(typeof(T_DataWithState[]));

                try
                {
                    String FileName = getFileName(FileNameFormat_TData);

                    // StreamWriter creates the file, or overwrites one with the same name, using
                    // UTF-8.
                    using (StreamWriter sw = new StreamWriter(FileName))
                    {
                        lXmlSerializer.Serialize(sw, data);

                        if (Logger.IsInfoEnabled) Logger.Info("Succeed to save data to cache file: " + FileName);
                    }
                    // The file is written before its ACL is changed. An exception from
                    // SetFileSecurity reaches the same handler after the file already exists on
                    // disk.
                    SetFileSecurity(FileName);
                }
                catch (Exception ex)
                {
                    // Serialization and I/O errors are logged and not rethrown, so the caller's
                    // dequeued data is not restored to the queue.
                    if (Logger.IsErrorEnabled) Logger.Error("Failed to save data to cache file.");
                    if (Logger.IsErrorEnabled) Logger.Error(ex);
                }
            }
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitToCache() : End");
        }

        //Send persisted data to C3 server.
        public bool SendPersistedRemoteExecutionData()
        {
            // Sends every RemoteExCache_*.xml file, one submitRemoteExectionTask call per file,
            // using the same status checks, lock and delete rules as SendPersistedData. The proxy
            // returns no status here, so success is judged from StatusMachine after the call.
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.SendPersistedRemoteExecutionData() : Begin");
            if (StatusMachine.Instance.Status != AgentStatus.Normal)
            {
                if (Logger.IsInfoEnabled) Logger.InfoFormat("The current agent status is {0}. Can not send data to central server.", StatusMachine.Instance.Status);
                return false;
            }

            bool lockTaken = false;
            object lockObj = null;
            try
            {
                Monitor.Enter(lockObj = lockCacheObject, ref  lockTaken);

                ServerProxy lProxy = ServerProxy.Instance;

                DataPersistenceConfig.DropPolicy lCachePolicy = DataPersistenceConfig.Instance.CachePolicy;

                FileInfo[] lFileList = retreiveSortedFileList(true, FileNamePrefix_RemoteEx);

                if (lFileList != null && lFileList.Length > 0)
                {
                    if (Logger.IsInfoEnabled) Logger.Info("Persisted data found, preparing to send");

                    XmlSerializer lXmlSerializer = new XmlSerializer(typeof(T_RemoteExecutionTaskResult[]));

                    foreach (FileInfo lFile in lFileList)
                    {
                        try
                        {
                            if (StatusMachine.Instance.Status != AgentStatus.Normal)
                            {
                                if (Logger.IsInfoEnabled) Logger.InfoFormat("The current agent status is {0}. Can not send data to central server.", StatusMachine.Instance.Status);
                                return false;
                            }

                            using (FileStream lFileStream = new FileStream(lFile.FullName, FileMode.Open))
                            {
                                // A file whose array is empty makes lData[0] below throw. Like any
                                // other exception for this file, that deletes the file in the
                                // catch block.
                                T_RemoteExecutionTaskResult[] lData = (T_RemoteExecutionTaskResult[])lXmlSerializer.Deserialize(lFileStream);

                                string subscriptionIDsPattern = "";
                                foreach (T_RemoteExecutionTaskResult item in lData)
                                {
                                    subscriptionIDsPattern += item.RemoteExecutionTaskID.Value.ToString() + ", ";
                                }

                                AgentStatus lStatus = AgentStatus.Normal;
                                string lMessage = "";
                                if (Logger.IsInfoEnabled) Logger.Info("Sending persisted data in batch. Cache file: " + lFile.FullName);

                                // The whole batch is submitted under the task id of its first
                                // element.
                                lProxy.submitRemoteExectionTask(lData, lData[0].RemoteExecutionTaskID.Value);
                                // As in DataSender, a failed submit is known by the status the proxy left.
                                lStatus = StatusMachine.Instance.Status;

                                if (lMessage.Contains("8400"))
                                {
                                    if (Logger.IsErrorEnabled) Logger.Error("Execute: Server returned message 8400 for SendPersistedData. Set the Agent/Probe status to SERVERBUSY");
                                    StatusMachine.Instance.Status = AgentStatus.ServerBusy;
                                }

                                // As in SendPersistedData, Normal and Normal2 let the file be
                                // deleted, and any other status keeps it and ends the run.
                                if (lStatus == AgentStatus.Normal)
                                {
                                    if (Logger.IsInfoEnabled) Logger.Info("Successfuly sent persisted data, removing data from cache");
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("Successfuly submitted responses of task {0}.", subscriptionIDsPattern);
                                }
                                else if (lStatus == AgentStatus.Normal2)
                                {
                                    if (Logger.IsInfoEnabled) Logger.Info("Server Error 5000 catched, removing data from cache");
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("Removed responses of task {0} from cache.", subscriptionIDsPattern);
                                }
                                else
                                {
                                    if (Logger.IsErrorEnabled) Logger.ErrorFormat("Server Error {0} catched, cancel sending data.", lStatus);
                                    return false;
                                }
                            }

                            try
                            {
                                lFile.Delete();
                                if (Logger.IsInfoEnabled) Logger.Info("Deleted cache file: " + lFile.FullName);
                            }
                            catch (Exception ex)
                            {
                                if (Logger.IsErrorEnabled) Logger.Error("Failed to delete cache file: " + lFile.FullName);
                                if (Logger.IsErrorEnabled) Logger.Error(ex, ex);
                            }
                            //pause 100 milliseconds between batches
                            System.Threading.Thread.Sleep(100);
                        }
                        catch (Exception ex)
                        {
                            // Any failure for this file, including a proxy exception, deletes the
                            // file, so its results are not retried.
                            if (Logger.IsErrorEnabled) Logger.Error(ex);

                            try
                            {
                                lFile.Delete();
                                if (Logger.IsInfoEnabled) Logger.Info("Delete empty cache file: " + lFile.FullName);
                            }
                            catch (Exception e)
                            {
                                if (Logger.IsErrorEnabled) Logger.Error("Failed to delete empty cache file: " + lFile.FullName);
                                if (Logger.IsErrorEnabled) Logger.Error(e, e);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(lockObj);
            }

            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.SendPersistedData() : End");
            return true;
        }

        /// <summary>
        /// Takes lockCacheObject and then writes the array via submitToCacheRemoteExec, for callers
        /// that do not already hold the lock.
        /// </summary>
        public void submitToCacheRemoteExec_WLock(ref T_RemoteExecutionTaskResult[] data)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitToCacheRemoteExec_WLock() : Begin");

            bool lockTaken = false;
            object lockObj = null;
            try
            {
                Monitor.Enter(lockObj = lockCacheObject, ref lockTaken);

                submitToCacheRemoteExec(ref data);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(lockObj);
            }

            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitToCacheRemoteExec_WLock() : End");
        }

        /// <summary>
        /// Writes one array to a new RemoteExCache_*.xml file after CheckCachePolicy runs against
        /// that pattern. The caller must hold lockCacheObject. An empty array writes nothing, and
        /// write failures are logged and swallowed.
        /// </summary>
        public void submitToCacheRemoteExec(ref T_RemoteExecutionTaskResult[] data)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitToCacheRemoteExec() : Begin");
            if (Logger.IsErrorEnabled) Logger.Error("Preparing to save data to cache file.");
            if (data.Length > 0)
            {
                //check the cache policy first after queue size reaches maximum
                //if required by policy, remove some old cache files to save the new one
                if (!CheckCachePolicy(FileNamePrefix_RemoteEx))
                {
                    if (Logger.IsWarnEnabled) Logger.Warn("Dropped the current T_RemoteExecutionTaskResult array.");
                    return;
                }

                XmlSerializer lXmlSerializer = new XmlSerializer(typeof(T_RemoteExecutionTaskResult[]));

                try
                {
                    String FileName = getFileName(FileNameFormat_RemoteEx);

                    using (StreamWriter sw = new StreamWriter(FileName))
                    {
                        lXmlSerializer.Serialize(sw, data);

                        if (Logger.IsInfoEnabled) Logger.Info("Succeed to save data to cache file: " + FileName);
                    }
                    // The new file is restricted to LocalSystem only after it has been fully
                    // written and closed.
                    SetFileSecurity(FileName);
                }
                catch (Exception ex)
                {
                    if (Logger.IsErrorEnabled) Logger.Error("Failed to save data to cache file.");
                    if (Logger.IsErrorEnabled) Logger.Error(ex);
                }
            }
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitToCacheRemoteExec() : End");
        }

        //Put data lists with constant size in Queue to a file.
        public void submitToCacheRemoteExec(ref System.Collections.Queue taskQueue)
        {
            // Same threshold and full-block rules as submitToCache for a queue, but it collects
            // remote-execution results. Every dequeued entry counts toward the block size, even
            // one that contributes no result.
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitToCacheRemotExec() : Begin");
            int lMaxQueueSize = DataPersistenceConfig.Instance.MaxQueueSize;
            int lBlockSize = DataPersistenceConfig.Instance.DataBlockSize;

            bool lockTaken = false;
            object lockObj = null;
            try
            {
                if (taskQueue.Count < lMaxQueueSize)
                {
                    if (Logger.IsInfoEnabled) Logger.Info("DataPersistenceManager.submitToCacheRemotExec(). Task response queue is not full, cancel caching data.");
                    return;
                }

                if (lBlockSize < 1)
                {
                    if (Logger.IsInfoEnabled) Logger.InfoFormat("DataPersistenceManager.submitToCacheRemotExec(). Incorrect DataBlockSize ({0}), cancel caching data.", lBlockSize);
                    return;
                }

                // The lock is taken only after both early returns, so they leave lockTaken false.
                Monitor.Enter(lockObj = lockCacheObject, ref lockTaken);

                if (Logger.IsErrorEnabled) Logger.Error("DataPersistenceManager.submitToCacheRemotExec(). Task response queue is full. Preparing to save data to cache file.");

                //check the cache policy first after queue size reaches maximum
                //if required by policy, remove some old cache files to save the new one
                if (!CheckCachePolicy(FileNamePrefix_RemoteEx))
                {
                    // Failing the policy clears the whole queue, including entries of other task
                    // types, and resets the PerfMon counter to 0.
                    if (Logger.IsWarnEnabled) Logger.Warn("DataPersistenceManager.submitToCacheRemotExec().Dropped all the data in the task response queue.");
                    taskQueue.Clear();
                    PerfMon.Instance.SetTaskResponseQueueCount(0);
                    return;
                }

                while (taskQueue.Count >= lBlockSize)
                {
                    ArrayList lTempList = new ArrayList();
                    for (int i = 0; i < lBlockSize; i++)
                    {
                        DTOResponse lDtoResponse = (DTOResponse)taskQueue.Dequeue();
                        // Only responses whose task type equals TYPE_ASSET_TASK_SIMPLE contribute
                        // results and are reported to PerfMon. Other entries are removed from the
                        // queue and discarded.
                        if (lDtoResponse.getTaskType().Equals(DTOResponse.TYPE_ASSET_TASK_SIMPLE))
                        {
                            PerfMon.Instance.IncTaskResponseQueueCount(false);
                            T_RemoteExecutionTaskResult[] lDataWithState = null;
                            lDataWithState = lDtoResponse.getRemoteExeJobResult();
                            if (lDataWithState != null && lDataWithState.Length > 0)
                            {
                                lTempList.AddRange(lDataWithState);
                            }
                        }
                    }

                    T_RemoteExecutionTaskResult[] lTaskResponses = (T_RemoteExecutionTaskResult[])lTempList.ToArray(typeof(T_RemoteExecutionTaskResult));
                    // A block with no matching results writes no file. A new list is created on
                    // the next pass, so skipping Clear here does not carry items over.
                    if (lTaskResponses != null && lTaskResponses.Length > 0)
                    {
                        submitToCacheRemoteExec(ref lTaskResponses);
                        lTempList.Clear();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(lockObj);
            }
            if (Logger.IsDebugEnabled) Logger.Debug("DataPersistenceManager.submitToCache() : End");
        }
    }
}
