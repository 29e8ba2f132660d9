/*
 * Collects task responses from the agent and sends them to the central server through ServerProxy
 * on background threads, falling back to cache files through DataPersistenceManager when the agent
 * status is not Normal or a submit fails. EnqueueForSubmit routes each DTOResponse by task type
 * into one of two synchronized static queues and signals an AutoResetEvent. A dedicated watched
 * thread per queue wakes on that event or every five minutes, uploads any cached files first, then
 * drains its queue. Scan responses are gathered into blocks of up to DataBlockSize and submitted
 * together, while non-scan responses are sent one at a time by type, with repeated
 * last-logged-in-user reports dropped. Raw T_DataWithState arrays take a third path: they are
 * appended to a locked list that a triggered worker drains and submits, and task IDs the server
 * reports as invalid gather in a shared list queried through isInvalidTask.
 */
#define TRACE
#define DEBUG
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using dradaria.agent.framework.cache;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.rpc
{
    /// <summary>
    /// There is a single instance, created by the static initializer, and its constructor starts
    /// all three workers, so the first use of any DataSender member starts sending. The queues, the
    /// invalid-ID list and the logger are static and shared by those threads and by callers.
    /// </summary>
    public class DataSender
    {
        #region fields

        private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(DataSender)));
        /// <summary>
        /// Queue.Synchronized makes each single call on the queue thread-safe, so callers can
        /// enqueue while a sender thread dequeues. A Count check followed by a Dequeue is still two
        /// separate steps, not one atomic step.
        /// </summary>
        private static Queue scanTaskQueue = Queue.Synchronized(new Queue());
        private static Queue nonScanTaskQueue = Queue.Synchronized(new Queue());
        
        /// <summary>
        /// Declared after Logger and the two queues. Static initializers run in textual order, so
        /// those fields already exist when the constructor starts the threads that use them.
        /// </summary>
        private static DataSender mDataSender = new DataSender();
        /// <summary>
        /// Holds task IDs reported invalid by the server, added from both sender threads. IDs are
        /// appended without a duplicate check, so one ID may appear more than once.
        /// </summary>
        private static ArrayList mInvalidTaskList = new ArrayList();
        public const int MAX_NONSCANTASK_QUEUE_SIZE = 3000;

        private IThreadInfo mScanTaskSubmitThread;
        private IThreadInfo mNonScanTaskSubmitThread;
        /// <summary>
        /// Auto-reset: one Set wakes the waiting sender once, and several Sets before it wakes
        /// collapse into one wake-up. This is enough because the sender then works through
        /// everything queued rather than one item per signal.
        /// </summary>
        private AutoResetEvent mScanTaskSubmitEvent;
        private AutoResetEvent mNonScanTaskSubmitEvent;

        /// <summary>
        /// Worker that runs ExecuteAsynchronousServiceSubmit when
        /// EnqueueForSubmit(T_DataWithState[]) triggers it. The data itself travels in
        /// asynchronousServiceData, not in the trigger.
        /// </summary>
        private TriggeredThreadUsingDelegates asynchronousServiceTTUD;
        /// <summary>
        /// Guards asynchronousServiceData, which producers append to and the worker copies out and
        /// clears.
        /// </summary>
        private object asynchronousServiceDataLock = new object();
        private List<T_DataWithState> asynchronousServiceData = new List<T_DataWithState>();
        #endregion

        #region constructor/destructor/singleton
        /// <summary>
        /// Returns the instance built during type initialization; it is never null and never
        /// rebuilt.
        /// </summary>
        public static DataSender getInstance()
        {
            return mDataSender;
        }

        /// <summary>
        /// Use the Singleton pattern
        /// </summary>
        private DataSender()
        {

            // Both events start unsignalled, so each sender thread first blocks until a response
            // is enqueued or its five-minute wait times out.
            mScanTaskSubmitEvent = new AutoResetEvent(false);
            mNonScanTaskSubmitEvent = new AutoResetEvent(false);
            // The thread procedures take an object argument. SendScanTaskData and
            // SendNonScanTaskData treat it as a ping delegate only when it is a
            // CriticalThreads.PingDelegate; otherwise they run without pinging.
            mScanTaskSubmitThread = CriticalThreads.Instance.AddThread(new ParameterizedThreadStart(SendScanTaskData), "Scan Task Data Sender", 3600000);
            mNonScanTaskSubmitThread = CriticalThreads.Instance.AddThread(new ParameterizedThreadStart(SendNonScanTaskData), "Non-Scan Task Data Sender", 3600000);
            mScanTaskSubmitThread.StartWatching();
            mNonScanTaskSubmitThread.StartWatching();

            asynchronousServiceTTUD = new TriggeredThreadUsingDelegates("AsynchServiceSubmit");
            asynchronousServiceTTUD.Logger = Logger;
            // A single pending trigger is enough to flush the list, because each run drains all of
            // asynchronousServiceData rather than one item per trigger.
            asynchronousServiceTTUD.MaxQueueSize = 1;
            asynchronousServiceTTUD.ExecuteTask += new ExecuteTaskDelegate(ExecuteAsynchronousServiceSubmit);
            asynchronousServiceTTUD.Start();
        }

        #endregion

        /// <summary>
        /// Calls Abort on both sender threads and then stops the async worker. Responses still in
        /// the queues or in asynchronousServiceData are neither sent nor cached here.
        /// </summary>
        public void Stop()
        {
            if (Logger.IsInfoEnabled) Logger.Info("Stop() Begin");
            mScanTaskSubmitThread.Abort();
            mNonScanTaskSubmitThread.Abort();
            asynchronousServiceTTUD.Stop();
            if (Logger.IsInfoEnabled) Logger.Info("Stop() End");
        }

        #region public methods
        /// <summary>
        /// In the string overload the ID is used only in log messages, so routing depends on the
        /// response alone.
        /// </summary>
        public void EnqueueForSubmit(DTOResponse response, int taskId)
        {
            EnqueueForSubmit(response, taskId.ToString());
        }

        /// <summary>
        /// Routes by response.getTaskType(): only TYPE_SCAN_TASK goes to the scan queue, and every
        /// other type goes to the non-scan queue. Each path increments the shared PerfMon queue
        /// counter and sets its own event so the matching sender thread wakes. A null response
        /// throws to the caller.
        /// </summary>
        public void EnqueueForSubmit(DTOResponse response, string taskId)
        {
            // Queue Internal task responses
            if (response.getTaskType().Equals(DTOResponse.TYPE_SCAN_TASK))
            {
                if (Logger.IsDebugEnabled) Logger.Debug("EnqueueForSubmit(): Enqueueing scan task data for task id " + taskId);
                scanTaskQueue.Enqueue(response);
                PerfMon.Instance.IncTaskResponseQueueCount(true);
                // Set comes after Enqueue so the woken thread finds the item. In the reverse order
                // the thread could wake, see an empty queue and go back to waiting until the next
                // signal or the five-minute timeout.
                mScanTaskSubmitEvent.Set();
                if (Logger.IsDebugEnabled) Logger.Debug("EnqueueForSubmit(): Sucessfully queued scan task data for task id " + taskId);
            }
            // Queue External task responses
            else
            {
                if (Logger.IsDebugEnabled) Logger.Debug("EnqueueForSubmit(): Enqueueing non-scan task data for task id " + taskId);
                nonScanTaskQueue.Enqueue(response);
                PerfMon.Instance.IncTaskResponseQueueCount(true);
                mNonScanTaskSubmitEvent.Set();
                if (Logger.IsDebugEnabled) Logger.Debug("EnqueueForSubmit(): Sucessfully queued non-scan task data for task id " + taskId);
            }
        }

        /// <summary>
        /// Appends under the lock, then triggers the worker. Exceptions, such as AddRange rejecting
        /// a null array, are logged and swallowed, so the caller never sees a failure.
        /// </summary>
        public void EnqueueForSubmit(T_DataWithState[] tDataWithState)
        {
            if (Logger.IsInfoEnabled) Logger.Info("EnqueueForSubmit - begin");
            try
            {
                lock (asynchronousServiceDataLock)
                {
                    asynchronousServiceData.AddRange(tDataWithState);
                }
                // The null argument is only a wake-up; ExecuteAsynchronousServiceSubmit ignores it
                // and reads the shared list.
                asynchronousServiceTTUD.Enqueue(null);
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Exception in EnqueueForSubmit", ex);
            }
            finally
            {
                if (Logger.IsInfoEnabled) Logger.Info("EnqueueForSubmit - end");
            }
        }

        /// <summary>
        /// Runs on the async worker. If the agent status is Stop it returns before touching the
        /// list, so the data stays pending. Otherwise it copies and clears the list under the lock
        /// and submits outside it, so producers are not blocked during the network call. From then
        /// on only SubmitScanTaskResponses holds the batch and either sends it, caches it or logs
        /// the failure.
        /// </summary>
        private void ExecuteAsynchronousServiceSubmit(object arg)
        {
            if (Logger.IsInfoEnabled) Logger.Info("ExecuteAsynchronousServiceSubmit - begin");
            try
            {
                if (StatusMachine.Instance.Status == AgentStatus.Stop)
                {
                    return;
                }

                T_DataWithState[] temp;

                lock (asynchronousServiceDataLock)
                {
                    temp = asynchronousServiceData.ToArray();
                    asynchronousServiceData.Clear();
                }

                // ToArray does not return null, so an empty copy means an earlier run already took
                // the items and nothing is sent.
                if (temp != null && temp.Length > 0)
                {
                    SubmitScanTaskResponses(temp);
                }
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Exception in ExecuteAsynchronousServiceSubmit:", ex);
            }
            finally
            {
                if (Logger.IsInfoEnabled) Logger.Info("ExecuteAsynchronousServiceSubmit - end");
            }
        }
        #endregion

        #region Task Submit Thread procedure

        /// <summary>
        /// Each lock is held by its sender thread for a whole pass over its queue.
        /// </summary>
        private object lockScanTaskSendData = new object();
        private object lockNonScanTaskSendData = new object();

        /// <summary>
        /// Thread procedure for scan responses; it loops until it sees AgentStatus.Stop. Each pass
        /// waits for the event or five minutes, calls the ping delegate, spills to cache if the
        /// status is not Normal, retries cached files, then sends one batch. An exception in a pass
        /// is logged and the loop continues, so one bad response does not end the thread.
        /// </summary>
        private void SendScanTaskData(Object obj)
        {
            CriticalThreads.PingDelegate ping = null;
            if (obj is CriticalThreads.PingDelegate)
                ping = (CriticalThreads.PingDelegate)obj;

            WaitHandle[] waitObj = new WaitHandle[1];
            waitObj[0] = mScanTaskSubmitEvent;

            int count;

            while (true)
            {
                try
                {
                    // The result is ignored, so a timeout after 300000 ms (five minutes) runs a
                    // pass just like a signal. Cached files are therefore retried and ping is
                    // called even when nothing new arrives.
                    WaitHandle.WaitAll(waitObj, 300000, false);
                    // Ping the thread monitor every time we go to the wait state
                    if (ping != null)
                    {
                        ping();
                    }

                    lock (lockScanTaskSendData)
                    {
                        // break leaves the while loop, which ends the thread.
                        if (StatusMachine.Instance.Status == AgentStatus.Stop)
                        {
                            break;
                        }

                        // Any status other than Normal (Stop was handled above) moves everything
                        // queued into cache files instead of sending. The queue is passed by ref,
                        // so submitToCache can replace the static queue reference.
                        if ((StatusMachine.Instance.Status != AgentStatus.Normal))
                        {
                            if (Logger.IsErrorEnabled) Logger.ErrorFormat("The central server is busy or unreachable (status:{0}). Try to save data to cache file...", StatusMachine.Instance.Status);
                            DataPersistenceManager.getInstance().submitToCache(ref scanTaskQueue);
                            continue;
                        }

                        // Check whether any cache file
                        if (DataPersistenceManager.getInstance().HasCacheFiles("Cache_*.xml"))
                        {
                            // Try to upload persisted data
                            if (!DataPersistenceManager.getInstance().SendPersistedData())
                            {
                                // Submit failed, queue task response
                                count = DataPersistenceConfig.Instance.MaxQueueSize;
                                // This check runs only when cache files exist and uploading them
                                // fails. A queue holding more than five times MaxQueueSize is
                                // emptied and its responses are dropped. With MaxQueueSize 200, a
                                // queue of 1001 is cleared, while one of 1000 is kept and the pass
                                // goes on to send.
                                if (scanTaskQueue.Count > count * 5)
                                {
                                    if (Logger.IsErrorEnabled) Logger.Error("There are too many responses in the task response queue, clear the task response queue");
                                    scanTaskQueue.Clear();
                                    // The counter is set to 0 even though EnqueueForSubmit also
                                    // increments it for the non-scan queue.
                                    PerfMon.Instance.SetTaskResponseQueueCount(0);
                                    continue;
                                }
                            }
                        }

                        // One batch is sent per pass. Responses beyond the block stay queued for a
                        // later pass, triggered by a new enqueue or by the timeout.
                        if (scanTaskQueue.Count > 0)
                        {
                            if (StatusMachine.Instance.Status == AgentStatus.Stop)
                            {
                                break;
                            }

                            int blocksize = DataPersistenceConfig.Instance.DataBlockSize;
                            DTOResponse[] batchTasksToSend = null;
                            int[] invalidTaskIdList = null;

                            ArrayList taskList = new ArrayList();
                            // Runs up to DataSubmitWaitCount + 1 times, sleeping
                            // DataSubmitWaitTime before every iteration but the first so late
                            // arrivals can join the block. It stops early when the queue is empty
                            // after a sleep or the block is full. Example with DataBlockSize 50,
                            // DataSubmitWaitCount 2 and 20 queued: iteration 0 takes 20; if 40
                            // arrive during the first sleep, iteration 1 takes 30, the block of 50
                            // is sent and 10 stay queued.
                            for (int waitCount = 0; waitCount <= ApplianceConfig.Instance.DataSubmitWaitCount; waitCount++)
                            {
                                if (Logger.IsDebugEnabled) Logger.DebugFormat("SendScanTaskData(): Begining iteration {0} of the task submit optimization loop.", waitCount);
                                if (StatusMachine.Instance.Status == AgentStatus.Stop)
                                {
                                    // return ends the thread procedure itself, not only this loop.
                                    return;
                                }

                                if (waitCount > 0)
                                {
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("SendScanTaskData(): Sleeping for DataSubmitWaitTime = {0} ms", ApplianceConfig.Instance.DataSubmitWaitTime);
                                    Thread.Sleep(ApplianceConfig.Instance.DataSubmitWaitTime);
                                }

                                if (scanTaskQueue.Count == 0)
                                {
                                    if (Logger.IsDebugEnabled) Logger.Debug("SendScanTaskData(): No more scan tasks in queue after sleeping - exiting loop to submit tasks.");
                                    break;
                                }

                                if (Logger.IsDebugEnabled) Logger.Debug("SendScanTaskData(): Dequeueing scan tasks from queue into DTOResponse list.");
                                count = 0;
                                // Null entries are dequeued and counted in count but not added, so
                                // count can exceed the number of responses actually taken. The
                                // PerfMon counter is decremented for every item dequeued, null or
                                // not.
                                while (taskList.Count < blocksize && scanTaskQueue.Count > 0)
                                {
                                    DTOResponse resp = (DTOResponse)scanTaskQueue.Dequeue();
                                    PerfMon.Instance.IncTaskResponseQueueCount(false);
                                    if (resp != null)
                                        taskList.Add(resp);
                                    count++;
                                }
                                if (Logger.IsDebugEnabled) Logger.DebugFormat("SendScanTaskData(): Dequeued {0} scan tasks from queue into DTOResponse list.", count);
                                
                                if (taskList.Count >= blocksize)
                                {
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("SendScanTaskData(): Max data block size reached - {0} tasks.", taskList.Count);
                                    break;
                                }

                            }
                            if (Logger.IsDebugEnabled) Logger.Debug("SendScanTaskData(): Out of scan-task submit optimization loop and about to send the DTOResponse list to SubmitScanTaskResponses().");
                            batchTasksToSend = (DTOResponse[])taskList.ToArray(typeof(DTOResponse));
                            if (Logger.IsDebugEnabled) Logger.DebugFormat("SendScanTaskData(): Calling SubmitScanTaskResponses() with {0} tasks to submit", taskList.Count);
                            // The returned IDs are copied into mInvalidTaskList. On an exception
                            // SubmitScanTaskResponses returns null, so nothing is added.
                            invalidTaskIdList = SubmitScanTaskResponses(batchTasksToSend);
                            taskList.Clear();
                            taskList = null;
                            batchTasksToSend = null;
                            if (invalidTaskIdList != null && invalidTaskIdList.Length > 0)
                            {
                                foreach (int taskid in invalidTaskIdList)
                                {
                                    if (Logger.IsDebugEnabled) Logger.DebugFormat("SendScanTaskData(): invalid ID: {0}", taskid);
                                    mInvalidTaskList.Add(taskid);
                                }
                                invalidTaskIdList = null;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (Logger.IsErrorEnabled) Logger.Error("DataSender.SendScanTaskData(): Outer loop error: " + ex.Message);
                    if (Logger.IsErrorEnabled) Logger.Error(ex);
                }

            }
        }

        /// <summary>
        /// Thread procedure for non-scan responses. It follows the same wait, ping, status and
        /// cache steps as SendScanTaskData, but with the remote-execution cache methods and
        /// RemoteExCache file pattern. It then sends responses one at a time instead of in blocks.
        /// </summary>
        private void SendNonScanTaskData(Object obj)
        {
            CriticalThreads.PingDelegate ping = null;
            if (obj is CriticalThreads.PingDelegate)
                ping = (CriticalThreads.PingDelegate)obj;

            WaitHandle[] waitObj = new WaitHandle[1];
            waitObj[0] = mNonScanTaskSubmitEvent;

            while (true)
            {
                try
                {
                    WaitHandle.WaitAll(waitObj, 300000, false);
                    // Ping the thread monitor every time we go to the wait state
                    if (ping != null)
                    {
                        ping();
                    }

                    lock (lockNonScanTaskSendData)
                    {
                        if (StatusMachine.Instance.Status == AgentStatus.Stop)
                        {
                            break;
                        }

                        if ((StatusMachine.Instance.Status != AgentStatus.Normal))
                        {
                            if (Logger.IsErrorEnabled) Logger.Error("The central server is busy or unreachable. Try to save data to cache file...");
                            // While the status is anything but Normal, the non-scan queue goes to
                            // cache through submitToCacheRemoteExec and nothing is sent.
                            DataPersistenceManager.getInstance().submitToCacheRemoteExec(ref nonScanTaskQueue);
                            continue;
                        }

                        // Check whether any cache file
                        if (DataPersistenceManager.getInstance().HasCacheFiles("RemoteExCache_*.xml"))
                        {
                            // Try to upload persisted data
                            if (!DataPersistenceManager.getInstance().SendPersistedRemoteExecutionData())
                            {
                                // Submit failed, queue task response
                                int count = DataPersistenceConfig.Instance.MaxQueueSize;
                                // The same overflow rule as the scan thread: after a failed upload
                                // of existing cache files, more than five times MaxQueueSize
                                // queued responses are all discarded.
                                if (nonScanTaskQueue.Count > count * 5)
                                {
                                    if (Logger.IsErrorEnabled) Logger.Error("There are too many responses in the task response queue, clear the task response queue");
                                    nonScanTaskQueue.Clear();
                                    PerfMon.Instance.SetTaskResponseQueueCount(0);
                                    continue;
                                }
                            }
                        }

                        // to filter out same last logged in user report.
                        DTOResponse respTemp = null;

                        // respTemp lives only for this drain. The first ID-0 report of each
                        // wake-up is always sent, and only later ones in the same drain are
                        // compared with it. The loop runs until the queue is empty, including
                        // items enqueued during the drain.
                        while (nonScanTaskQueue.Count > 0)
                        {
                            if (StatusMachine.Instance.Status == AgentStatus.Stop)
                            {
                                // Returns from the thread procedure; items still queued stay in
                                // nonScanTaskQueue.
                                return;
                            }

                            DTOResponse resp = (DTOResponse)nonScanTaskQueue.Dequeue();
                            if (resp != null)
                            {
                                // respTemp is passed by ref so FilterOutAndSendNonScanData can
                                // remember the last report it sent, for comparison with later
                                // items in this loop.
                                int[] invalidTaskIdList = FilterOutAndSendNonScanData(ref respTemp, resp);
                                if (invalidTaskIdList != null && invalidTaskIdList.Length > 0)
                                {
                                    foreach (int taskid in invalidTaskIdList)
                                    {
                                        if (Logger.IsDebugEnabled) Logger.DebugFormat("SendNonScanTaskData(): invalid ID: {0}", taskid);
                                        mInvalidTaskList.Add(taskid);
                                    }
                                }
                                invalidTaskIdList = null;
                                resp = null;
                            }
                            // 10 ms pause between items. lockNonScanTaskSendData stays held for
                            // the whole drain.
                            Thread.Sleep(10);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Logger.IsErrorEnabled) Logger.Error("DataSender.SendNonScanTaskData(): Outer loop error: " + ex.Message);
                    if (Logger.IsErrorEnabled) Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// A response with ID 0 is treated as a last-logged-in-user report; any other ID is sent
        /// unconditionally. The first ID-0 report is sent and saved in respTemp. A later one is
        /// sent and saved only when both its first and second CIM value fields differ (by !=) from
        /// the saved report's. If either matches, nothing is sent and null is returned.
        /// </summary>
        private int[] FilterOutAndSendNonScanData(ref DTOResponse respTemp, DTOResponse resp)
        {
            int[] invalidTaskIdList = null;
            // to filter out same last logged in user report.
            if (resp.getId() != 0)
            {
                // not lastloggedin user report, send anyway.
                invalidTaskIdList = SubmitNonScanTaskResponse(resp);
            }
            else
            {
                // last logged in user report case
                if (respTemp == null)
                {
                    // first last logged in user report, send and save it.
                    invalidTaskIdList = SubmitNonScanTaskResponse(resp);
                    // Saved after sending, so the next ID-0 report in this drain is compared
                    // against this one.
                    respTemp = resp;
                }
                else
                {
                    // Assumes both reports have at least one asset result, CIM data set, record
                    // and two value fields, or the indexing throws. The catch in
                    // SendNonScanTaskData then logs it and the next pass starts. Example: with
                    // saved fields (a, b), a new (c, d) is sent, while (a, d) or (c, b) is
                    // dropped.
                    if (respTemp.getAssetJobResult()[0].CimData[0].CimRecords[0].CimValueFields[0] != resp.getAssetJobResult()[0].CimData[0].CimRecords[0].CimValueFields[0]
                         && respTemp.getAssetJobResult()[0].CimData[0].CimRecords[0].CimValueFields[1] != resp.getAssetJobResult()[0].CimData[0].CimRecords[0].CimValueFields[1])
                    {
                        // not same last logged in user report, send it.
                        respTemp = resp;
                        invalidTaskIdList = SubmitNonScanTaskResponse(resp);
                    }
                    else if (Logger.IsDebugEnabled) Logger.Debug("FilterOutAndSendNonScanData - filtering out last login user AssetDiscJobSubmit task");
                }
            }
            return invalidTaskIdList;
        }
       
        #endregion

        #region Send/Save Task Data
        /// <summary>
        /// Flattens the T_DataWithState arrays of all responses into one array and submits it in a
        /// single ServerProxy.submitTask call. If the status is not Normal, or the server returns a
        /// status other than Normal or Normal2, that array and then the rest of scanTaskQueue go to
        /// cache files. Normal2 only logs, so that batch is neither resent nor cached. Returns the
        /// server's invalid task IDs, or null when the status blocked the call or an exception
        /// occurred.
        /// </summary>
        private static int[] SubmitScanTaskResponses(DTOResponse[] responses)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("SubmitScanTaskResponses() : Begin");
            int[] invalidTaskIdList = null;
            try
            {
                string strData = "";
                ArrayList dataSetList = new ArrayList();
                foreach (DTOResponse resp in responses)
                {
                    T_DataWithState[] tempdws = resp.GetDataWithState();
                    // Responses without data still add their ID to the log text.
                    if (tempdws != null && tempdws.Length > 0)
                        dataSetList.AddRange(tempdws);

                    strData += resp.getId().ToString() + ", ";
                }
                T_DataWithState[] tTaskData = (T_DataWithState[])dataSetList.ToArray(typeof(T_DataWithState));

                if (Logger.IsDebugEnabled) Logger.DebugFormat("Preparing to send responses of task {0}.", strData);

                // The status is read again here because it may have changed between dequeueing and
                // submitting.
                if (StatusMachine.Instance.Status != AgentStatus.Normal)
                {
                    if (Logger.IsInfoEnabled) Logger.InfoFormat("The current agent status is {0}. Can not send data to central server.", StatusMachine.Instance.Status);
                    DataPersistenceManager.getInstance().submitToCache_WLock(ref tTaskData);
                    DataPersistenceManager.getInstance().submitToCache(ref scanTaskQueue);
                    if (Logger.IsDebugEnabled) Logger.DebugFormat("Serialized responses to cache files for task {0}.", strData);
                }
                else
                {
                    int[] invalidOrder;
                    AgentStatus returnStatus = AgentStatus.Normal;
                    ServerProxy sp = ServerProxy.Instance;
                    string message = "";

                    invalidTaskIdList = sp.submitTask(tTaskData, out invalidOrder, out returnStatus, out message);
                    if (invalidTaskIdList != null)
                    {
                        foreach (int taskId in invalidTaskIdList)
                        {
                            if (Logger.IsDebugEnabled) Logger.DebugFormat("SubmitScanTaskResponses(): invalid taskId: {0}", taskId);
                        }
                    }

                    // A message containing SERVER_CODE_BUSY sets the shared status to ServerBusy,
                    // whatever returnStatus says. Both sender threads then cache instead of
                    // sending until the status is Normal again.
                    if (message.Contains(StatusMachine.SERVER_CODE_BUSY))
                    {
                        if (Logger.IsErrorEnabled) Logger.Error("Execute: Server returned message 8400 for SubmitScanTaskResponses. Set the Agent/Probe status to SERVERBUSY");
                        StatusMachine.Instance.Status = AgentStatus.ServerBusy;
                    }

                    if (returnStatus == AgentStatus.Normal)
                    {
                        if (Logger.IsDebugEnabled) Logger.DebugFormat("Successfuly submitted responses of task {0}.", strData);

                        // Write to log if there is any invalid format data in the task
                        if (invalidOrder != null)
                        {
                            foreach (int invalidElementOrder in invalidOrder)
                            {
                                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Execute: Malformated data from task : " + invalidElementOrder);
                            }
                            invalidOrder = null;
                        }
                    }
                    else if (returnStatus == AgentStatus.Normal2)
                    {
                        // Normal2 is logged only. The batch was already taken off the queue and is
                        // not cached, so it is not resent.
                        if (Logger.IsErrorEnabled) Logger.Error("Data submit was failed due to generic server error.");
                        if (Logger.IsErrorEnabled) Logger.ErrorFormat("Failed to submit responses of task {0}.", strData);
                    }
                    else
                    {
                        // Every other status caches this batch first and then whatever remains in
                        // scanTaskQueue.
                        if (Logger.IsErrorEnabled) Logger.Error("Data submit was failed. Try to save data to cache file...");
                        DataPersistenceManager.getInstance().submitToCache_WLock(ref tTaskData);
                        DataPersistenceManager.getInstance().submitToCache(ref scanTaskQueue);
                        if (Logger.IsDebugEnabled) Logger.DebugFormat("Serialized responses to cache files for task {0}.", strData);
                    }
                }
                dataSetList.Clear();
                dataSetList = null;
                tTaskData = null;
                strData = null;

            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Failed to submit scan task array to central server.");
                if (Logger.IsErrorEnabled) Logger.Error(ex, ex);
            }
            if (Logger.IsDebugEnabled) Logger.Debug("SubmitScanTaskResponses(<T_DataWithState[]>) : End");
            return invalidTaskIdList;
        }

        /// <summary>
        /// This is used only in ExecuteAsynchronousServiceSubmit, which takes state as a parameter
        /// </summary>
        /// <param name="data"></param>
        private static int[] SubmitScanTaskResponses(T_DataWithState[] data)
        {
            // Follows the same flow as the DTOResponse overload, but on an array that is already
            // flat, logging each item's TaskID. A null array throws in the foreach; the exception
            // is logged and null is returned.
            if (Logger.IsDebugEnabled) Logger.Debug("SubmitScanTaskResponses(<T_DataWithState[]>) : Begin");
            int[] invalidTaskIdList = null;
            try
            {
                string strData = "";
                foreach (T_DataWithState dws in data)
                {
                    strData += dws.TaskID.ToString() + ", ";
                }
                if (Logger.IsDebugEnabled) Logger.DebugFormat("Preparing to send responses of task {0}.", strData);

                if (StatusMachine.Instance.Status != AgentStatus.Normal)
                {
                    if (Logger.IsInfoEnabled) Logger.InfoFormat("The current agent status is {0}. Can not send data to central server.", StatusMachine.Instance.Status);
                    // Caching also flushes scanTaskQueue, even though this data arrived through
                    // the async path rather than that queue.
                    DataPersistenceManager.getInstance().submitToCache_WLock(ref data);
                    DataPersistenceManager.getInstance().submitToCache(ref scanTaskQueue);
                    if (Logger.IsDebugEnabled) Logger.DebugFormat("Serialized responses to cache files for task {0}.", strData);
                }
                else
                {
                    int[] invalidOrder;
                    AgentStatus returnStatus = AgentStatus.Normal;
                    ServerProxy sp = ServerProxy.Instance;
                    string message = "";

                    // The returned invalid IDs are not logged here, and
                    // ExecuteAsynchronousServiceSubmit discards them, so they never reach
                    // mInvalidTaskList.
                    invalidTaskIdList = sp.submitTask(data, out invalidOrder, out returnStatus, out message);

                    if (message.Contains(StatusMachine.SERVER_CODE_BUSY))
                    {
                        if (Logger.IsErrorEnabled) Logger.Error("Execute: Server returned message 8400 for SubmitScanTaskResponses. Set the Agent/Probe status to SERVERBUSY");
                        StatusMachine.Instance.Status = AgentStatus.ServerBusy;
                    }

                    if (returnStatus == AgentStatus.Normal)
                    {
                        if (Logger.IsDebugEnabled) Logger.DebugFormat("Successfuly submitted responses of task {0}.", strData);

                        // Write to log if there is any invalid format data in the task
                        if (invalidOrder != null)
                        {
                            foreach (int invalidElementOrder in invalidOrder)
                            {
                                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Execute: Malformated data from task : " + invalidElementOrder);
                            }
                            invalidOrder = null;
                        }
                    }
                    else if (returnStatus == AgentStatus.Normal2)
                    {
                        if (Logger.IsErrorEnabled) Logger.Error("Data submit was failed due to generic server error.");
                        if (Logger.IsErrorEnabled) Logger.ErrorFormat("Failed to submit responses of task {0}.", strData);
                    }
                    else
                    {
                        if (Logger.IsErrorEnabled) Logger.Error("Data submit was failed. Try to save data to cache file...");
                        DataPersistenceManager.getInstance().submitToCache_WLock(ref data);
                        DataPersistenceManager.getInstance().submitToCache(ref scanTaskQueue);
                        if (Logger.IsDebugEnabled) Logger.DebugFormat("Serialized responses to cache files for task {0}.", strData);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Failed to submit scan task array to central server.");
                if (Logger.IsErrorEnabled) Logger.Error(ex, ex);
            }
            if (Logger.IsDebugEnabled) Logger.Debug("SubmitScanTaskResponses(<T_DataWithState[]>) : End");
            return invalidTaskIdList;
        }

        /// <summary>
        /// Reads the response's ID, completion flag, type and error text once, then dispatches on
        /// the type to the matching ServerProxy call. Only the asset, simple-asset,
        /// remote-execution and topology branches capture invalid IDs. The remediation and upgrade
        /// branches and an unknown type return null. A proxy exception is not caught here and
        /// reaches SendNonScanTaskData's outer catch.
        /// </summary>
        private static int[] SubmitNonScanTaskResponse(DTOResponse response)
        {
            int taskId = response.getId();
            bool jobCompleted = response.isJobCompleted();
            int taskType = response.getTaskType();
            string errorMsg = response.getErrorMessage();

            int[] invalidTaskIdList = null;
            #region perform submit based on response type

            #region Asset and AssetSimple task
            if (taskType == DTOResponse.TYPE_ASSET_TASK)// -> AssetDiscoJobSubmit
            {
                T_AssetData[] repValues = response.getAssetJobResult();
                // Send Asset Task Response
                if (Logger.IsDebugEnabled) Logger.Debug("SubmitNonScanTaskResponse(): TYPE_ASSET_TASK: Retreived task result for sending, taskId= " + taskId);
                int applianceId = 0;
                // A nonzero appliance ID is sent only when the deploy type is Standalone;
                // otherwise 0 is sent.
                if (ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.Standalone)
                    applianceId = DiscoveryConfig.Instance.AssetDiscoApplianceID;
                bool sendNetworkPath = false;
                if (Logger.IsDebugEnabled) Logger.DebugFormat("SubmitNonScanTaskResponse: applianceId:{0}, taskId:{1}, SchedulerType:{2} jobCompleted:{3}", applianceId.ToString(), taskId.ToString(), response.SchedulerType, jobCompleted.ToString());
                // Passes true and the response's SchedulerType, where the simple-asset branch
                // passes false and no scheduler type.
                invalidTaskIdList = ServerProxy.Instance.submitAssetDiscoTask(repValues, applianceId, taskId, jobCompleted, errorMsg, true, response.SchedulerType, out sendNetworkPath);
                if (Logger.IsDebugEnabled) Logger.DebugFormat("SubmitNonScanTaskResponse: invalidId:{0} error:{1}", (invalidTaskIdList == null) ? "null" : invalidTaskIdList.Length.ToString(), errorMsg);
            }
            else if (taskType == DTOResponse.TYPE_ASSET_TASK_SIMPLE) // -> AssetDiscoJobSubmitSimple
            {
                // Sent only when there is exactly one asset result. Any other count sends nothing
                // and returns null, and a null array throws.
                T_AssetData[] repValues = response.getAssetJobResult();

                // Send Asset Task Response
                if (repValues.Length == 1)
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("SubmitNonScanTaskResponse(): TYPE_ASSET_TASK_SIMPLE: Retreived last logged in user scan task result for sending, taskId= " + taskId);
                    int applianceId = 0;
                    if (ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.Standalone)
                        applianceId = DiscoveryConfig.Instance.AssetDiscoApplianceID;
                    invalidTaskIdList = ServerProxy.Instance.submitAssetDiscoTask(repValues, applianceId, taskId, jobCompleted, errorMsg, false);
                }
            }
            #endregion
            #region Remote Execution Task
            else if (taskType == DTOResponse.TYPE_REMOTE_EXE_TASK)// -> RemoteExecutionTaskSubmit
            {
                T_RemoteExecutionTaskResult[] RemoteExResult = response.getRemoteExeJobResult();
                if (Logger.IsDebugEnabled) Logger.Debug("SubmitNonScanTaskResponse(): TYPE_REMOTE_EXE_TASK. Retreived task result for sending, taskId= " + taskId);
                // Delegates to SubmitRemoteExecResponse, which does its own status check and
                // caching.
                invalidTaskIdList = SubmitRemoteExecResponse(RemoteExResult);
            }
            #endregion
            #region Remediation Task
            else if (taskType == DTOResponse.TYPE_REMEDIATION_TASK)// -> RemediationActionReport
            {
                T_ActionReport[] RemediationResult = response.getRemediationJobResult();
                // Send Remediation Task Response
                if (Logger.IsDebugEnabled) Logger.Debug("SubmitNonScanTaskResponse(): TYPE_REMEDIATION_TASK. Retreived task result for sending, taskId= " + taskId);
                // Nothing is captured from this call, so this branch returns null.
                ServerProxy.Instance.remediationActionReport(RemediationResult, taskId, jobCompleted, null);
            }
            #endregion

            #region Upgrade Task
            else if (taskType == DTOResponse.TYPE_UPGRADE_TASK)
            {
                T_UpgradeStatusInfo UpgradeStatus = response.getUpgradeStatusInfo();
                // Send Upgrade Task Status Response
                if (Logger.IsDebugEnabled) Logger.Debug("SubmitNonScanTaskResponse(): TYPE_UPGRADE_TASK. Retreived task result for sending, taskId= " + taskId);
                // As with remediation, nothing is captured, so no invalid IDs come back.
                ServerProxy.Instance.submitApplianceUpgradeStatus(UpgradeStatus, taskId, jobCompleted, null);
            }
            #endregion


            #region Topology Task
            else if (taskType == DTOResponse.TYPE_TOPOLOGY_TASK)
            {
                if (Logger.IsDebugEnabled) Logger.Debug("SubmitNonScanTaskResponse(): TYPE_TOPOLOGY_TASK: Retrieved task result for sending, taskId= " + taskId);
                string jsonValue = response.JsonValue;
                int applianceId = 0;
                bool sendNetworkPath = false;
                // Topology results always go with appliance ID 0 and a null error message,
                // whatever the deploy type or errorMsg.
                invalidTaskIdList = ServerProxy.Instance.TopologyDiscoJobSubmit(jsonValue, taskId, applianceId, jobCompleted, null, out sendNetworkPath);
            }
            #endregion
            else
            {
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Invalid task type({0}) of task {1}.", taskType, taskId);
            }
            #endregion
            if (Logger.IsDebugEnabled) Logger.DebugFormat("Successfuly submitted responses of task {0}.", taskId);

            return invalidTaskIdList;
        }

        /// <summary>
        /// Returns the live static synchronized queue, not a copy, so anything a caller enqueues or
        /// dequeues is seen by the sender thread.
        /// </summary>
        public Queue getScanTaskQueue()
        {
            return scanTaskQueue;
        }

        public Queue getNonScanTaskQueue()
        {
            return nonScanTaskQueue;
        }
        #endregion

        #region isInvalidTask
        /// <summary>
        /// Linear search of the shared list. taskId is boxed and compared by value, so an ID added
        /// by either sender thread is found.
        /// </summary>
        public bool isInvalidTask(int taskId)
        {
            return mInvalidTaskList.Contains(taskId);
        }
        
        /// <summary>
        /// ArrayList.Remove drops only the first matching entry and does nothing when the ID is
        /// absent, so an ID added twice needs two calls.
        /// </summary>
        public void removeInvalidTask(int taskId)
        {
            try
            {
                mInvalidTaskList.Remove(taskId);
                if (Logger.IsDebugEnabled) Logger.DebugFormat("Remove invalid task {0} from the invalid task table.", taskId);
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Failed to remove invalid task {0}.", taskId);
                if (Logger.IsErrorEnabled) Logger.Error(ex);
            }
        }
        #endregion

        /// <summary>
        /// Submits a set of remote-execution results under the task ID of its first element; null
        /// or empty input sends nothing and returns null. It caches when the status is not Normal
        /// beforehand. After the call it re-reads StatusMachine rather than using a returned
        /// status: any state other than Normal or Normal2 caches the results and the rest of
        /// nonScanTaskQueue.
        /// </summary>
        private static int[] SubmitRemoteExecResponse(T_RemoteExecutionTaskResult[] RemoteExResult)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("SubmitRemoteExTaskResponses() : Begin");
            int[] invalidTaskIdList = null;
            try
            {
                string strData = "";

                if (RemoteExResult != null && RemoteExResult.Length > 0)
                {
                    ServerProxy sp = ServerProxy.Instance;

                    // Only the first element's ID is used, for logging and as the submitted task
                    // ID, so all results in the array are sent under one task.
                    strData = RemoteExResult[0].RemoteExecutionTaskID.ToString();

                    if (StatusMachine.Instance.Status != AgentStatus.Normal)
                    {
                        if (Logger.IsInfoEnabled) Logger.InfoFormat("The current agent status is {0}. Can not send data to central server.", StatusMachine.Instance.Status);
                        DataPersistenceManager.getInstance().submitToCacheRemoteExec_WLock(ref RemoteExResult);
                        DataPersistenceManager.getInstance().submitToCacheRemoteExec(ref nonScanTaskQueue);
                        if (Logger.IsDebugEnabled) Logger.DebugFormat("Serialized responses to cache files for task {0}.", strData);
                    }
                    else
                    {
                        invalidTaskIdList = sp.submitRemoteExectionTask(RemoteExResult, RemoteExResult[0].RemoteExecutionTaskID.Value);

                        // Normal2 counts as no-cache here, matching the scan path, where Normal2
                        // is logged but not cached.
                        if (StatusMachine.Instance.Status != AgentStatus.Normal && StatusMachine.Instance.Status != AgentStatus.Normal2)
                        {
                            if (Logger.IsErrorEnabled) Logger.Error("Data submit was failed. Try to save data to cache file...");
                            DataPersistenceManager.getInstance().submitToCacheRemoteExec_WLock(ref RemoteExResult);
                            DataPersistenceManager.getInstance().submitToCacheRemoteExec(ref nonScanTaskQueue);
                            if (Logger.IsDebugEnabled) Logger.DebugFormat("Serialized responses to cache files for task {0}.", strData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the method returns null, so SendNonScanTaskData
                // records no invalid IDs for this response.
                Logger.ErrorFormat("Failed to submit scan task array to central server.Exception: {0}", ex);
            }
            if (Logger.IsDebugEnabled) Logger.Debug("SubmitRemoteExecResponse() : End");
            return invalidTaskIdList;
        }
    }
}
