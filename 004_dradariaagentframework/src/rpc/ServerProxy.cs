using System;
using System.Net;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.rpc
{
    /// <summary>
    /// The agent's calls to the management server. A call takes its channel's session id from
    /// StatusMachine and goes through a ServerMMSService of its own, addressed from ServerConfig
    /// and carrying the channel's bearer token from JwtTokenManager. A failed call is handed to
    /// StatusMachine.ProcessError, and the caller gets null (false, an error result) back.
    /// </summary>
    public class ServerProxy : IServerProxy
    {
        private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(ServerProxy)));
        private static readonly ServerProxy instance = new ServerProxy();
        private readonly TaskDataDumper taskDataDumper = new TaskDataDumper(Logger);

        private ServerProxy()
        {
        }

        public static ServerProxy Instance
        {
            get { return instance; }
        }

        public TaskDataDumper TaskDataDumper
        {
            get { return taskDataDumper; }
        }

        private static string ServerAddress()
        {
            return ServerConfig.Instance.Protocol + "://" + ServerConfig.Instance.ServerIP + ":" + ServerConfig.Instance.Port;
        }

        /// <summary>
        /// One client per call, since the proxy serves several threads and Url and BearerToken
        /// belong to the call. SessionHello, AcquireToken and ConfirmTokenReceived go without a
        /// token: JwtTokenManager makes them while it gets one.
        /// </summary>
        private static ServerMMSService Service(ServerProxyType proxyType, bool withToken)
        {
            ServerMMSService service = new ServerMMSService();
            service.Url = ServerAddress() + "/dms/services/ServerMMS";
            if (withToken)
            {
                service.BearerToken = JwtTokenManager.Instance.GetJwtToken(proxyType);
            }
            return service;
        }

        /// <summary>
        /// Makes a call on the channel's session with its token. A failure goes to ProcessError
        /// and gives onError.
        /// </summary>
        private static T Call<T>(ServerProxyType proxyType, Func<ServerMMSService, int, T> call, T onError)
        {
            try
            {
                return CallOrThrow(proxyType, call);
            }
            catch (Exception)
            {
                return onError;
            }
        }

        /// <summary>
        /// The same for callers that learn of a failure by the exception.
        /// </summary>
        private static T CallOrThrow<T>(ServerProxyType proxyType, Func<ServerMMSService, int, T> call)
        {
            try
            {
                int sessionId = StatusMachine.Instance.GetSessionId(proxyType);
                return call(Service(proxyType, true), sessionId);
            }
            catch (Exception ex)
            {
                StatusMachine.Instance.ProcessError(proxyType, ex);
                throw;
            }
        }

        #region Session and link
        public AgentStatus Ping(ServerProxyType ProxyType)
        {
            try
            {
                // A ping the server does not confirm leaves the status as it is.
                return Service(ProxyType, false).AppliancePing(StatusMachine.Instance.GetApplianceId(ProxyType)) ? AgentStatus.Normal : StatusMachine.Instance.Status;
            }
            catch (Exception ex)
            {
                return StatusMachine.Instance.ProcessError(ProxyType, ex);
            }
        }

        public int SessionHello(ServerProxyType ProxyType, out AgentStatus agentStatus)
        {
            try
            {
                int sessionId = Service(ProxyType, false).SessionHello(StatusMachine.Instance.GetApplianceId(ProxyType));
                agentStatus = AgentStatus.Normal;
                return sessionId;
            }
            catch (Exception ex)
            {
                agentStatus = StatusMachine.Instance.ProcessError(ProxyType, ex);
                return -1;
            }
        }

        public void SessionQuit(int sessionID, ServerProxyType ProxyType)
        {
            try
            {
                Service(ProxyType, false).SessionQuit(sessionID);
            }
            catch (Exception ex)
            {
                StatusMachine.Instance.ProcessError(ProxyType, ex);
            }
        }

        /// <summary>
        /// Asks the server to keep the given session; any failure means not valid. The agent's own
        /// session state is left alone, since the id may not be the agent's.
        /// </summary>
        public bool IsSessionIDValid(int sessionID)
        {
            try
            {
                Service(ServerProxyType.ScanTask, true).KeepAlive(sessionID);
                return true;
            }
            catch (Exception ex)
            {
                if (Logger.IsWarnEnabled) Logger.WarnFormat("IsSessionIDValid({0}): {1}", sessionID, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The server's one endpoint (ServerConfig) is available when it answers HTTP.
        /// </summary>
        public AgentStatus TestServerEndPoints()
        {
            return testServerConnection(ServerAddress()) ? AgentStatus.Normal : AgentStatus.NetworkError;
        }

        public bool testServerConnection(String serverUri)
        {
            return TestConnection(serverUri, null);
        }

        /// <summary>
        /// The server reached through the proxy set in ServerConfig; without one there is no proxy
        /// to test.
        /// </summary>
        public bool testProxyConnection()
        {
            if (String.IsNullOrEmpty(ServerConfig.Instance.Proxy))
            {
                return false;
            }
            WebProxy proxy = new WebProxy(ServerConfig.Instance.Proxy);
            proxy.Credentials = new NetworkCredential(ServerConfig.Instance.ProxyUserName, ServerConfig.Instance.ProxyPassword);
            return TestConnection(ServerAddress(), proxy);
        }

        /// <summary>
        /// A GET of the address; any HTTP answer, an error page too, shows it is reachable.
        /// </summary>
        private static bool TestConnection(string uri, IWebProxy proxy)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                if (proxy != null)
                {
                    request.Proxy = proxy;
                }
                using (request.GetResponse())
                {
                }
                return true;
            }
            catch (WebException ex)
            {
                if (Logger.IsWarnEnabled) Logger.WarnFormat("TestConnection({0}): {1}", uri, ex.Message);
                return ex.Response != null;
            }
        }

        public bool applianceSelfRegistration(T_ApplianceRegistration selfReg, out int applianceID, out int waitminutes, out string jwt, out string msg)
        {
            try
            {
                return Service(ServerProxyType.ScanTask, false).ApplianceRegistration(selfReg, out applianceID, out waitminutes, out jwt, out msg);
            }
            catch (Exception ex)
            {
                StatusMachine.Instance.ProcessError(ServerProxyType.ScanTask, ex);
                applianceID = -1;
                waitminutes = 0;
                jwt = null;
                msg = ex.Message;
                return false;
            }
        }
        #endregion

        #region Bearer tokens
        public string IssueToken(ServerProxyType proxyType)
        {
            try
            {
                return Service(proxyType, false).AcquireToken(StatusMachine.Instance.GetSessionId(proxyType));
            }
            catch (Exception ex)
            {
                StatusMachine.Instance.ProcessError(proxyType, ex);
                throw;
            }
        }

        /// <summary>
        /// Renewed under the current token, which JwtTokenManager hands back while it renews.
        /// </summary>
        public string RenewToken(ServerProxyType proxyType)
        {
            return CallOrThrow(proxyType, (service, sessionId) => service.RenewToken(sessionId));
        }

        public bool ConfirmTokenReceipt(string jti)
        {
            try
            {
                Service(ServerProxyType.ScanTask, false).ConfirmTokenReceived(jti);
                return true;
            }
            catch (Exception ex)
            {
                StatusMachine.Instance.ProcessError(ServerProxyType.ScanTask, ex);
                return false;
            }
        }
        #endregion

        #region Task results
        public int[] submitTask(T_Data[] data, out int[] malFormedTaskId, out AgentStatus errorStatus, out string ServerMsg)
        {
            malFormedTaskId = null;
            errorStatus = AgentStatus.Normal;
            ServerMsg = "";
            try
            {
                int sessionId = StatusMachine.Instance.GetSessionId(ServerProxyType.ScanTask);
                return Service(ServerProxyType.ScanTask, true).TaskSubmit(sessionId, data, out malFormedTaskId);
            }
            catch (Exception ex)
            {
                errorStatus = StatusMachine.Instance.ProcessError(ServerProxyType.ScanTask, ex);
                ServerMsg = ex.Message;
                return null;
            }
        }

        public int[] submitTask(T_DataWithState[] data, out int[] malFormedTaskId, out AgentStatus errorStatus, out string ServerMsg)
        {
            malFormedTaskId = null;
            errorStatus = AgentStatus.Normal;
            ServerMsg = "";
            try
            {
                int sessionId = StatusMachine.Instance.GetSessionId(ServerProxyType.ScanTask);
                return Service(ServerProxyType.ScanTask, true).TaskSubmitWithState(sessionId, data, out malFormedTaskId);
            }
            catch (Exception ex)
            {
                errorStatus = StatusMachine.Instance.ProcessError(ServerProxyType.ScanTask, ex);
                ServerMsg = ex.Message;
                return null;
            }
        }

        public int[] submitAssetDiscoTask(T_AssetData[] assetResult, int applianceID, int jobId, bool jobCompleted, string errorMessage, bool bIsFullScan)
        {
            return Call(ServerProxyType.AssestDisco, (service, sessionId) => service.AssetDiscoJobSubmit1(sessionId, assetResult, applianceID, jobId, jobCompleted, errorMessage, bIsFullScan), null);
        }

        public int[] submitAssetDiscoTask(T_AssetData[] assetResult, int applianceID, int jobId, bool jobCompleted,
            string errorMessage, bool bIsFullScan, String ScheduleType, out bool SuccessfulSubmission)
        {
            bool successful = false;
            int[] rejected = Call(ServerProxyType.AssestDisco, (service, sessionId) => service.AssetDiscoJobSubmit2(sessionId, assetResult, applianceID, jobId, jobCompleted, errorMessage, bIsFullScan, ScheduleType, out successful), null);
            SuccessfulSubmission = successful;
            return rejected;
        }

        /// <summary>
        /// Topology results are a discovery job, sent on the asset discovery session.
        /// </summary>
        public int[] TopologyDiscoJobSubmit(string json, int taskId, int applianceId, bool jobCompleted, string err, out bool sendNetworkPath)
        {
            bool networkPath = false;
            int[] rejected = Call(ServerProxyType.AssestDisco, (service, sessionId) => service.TopologyJobSubmit(sessionId, json, taskId, applianceId, jobCompleted, err, out networkPath), null);
            sendNetworkPath = networkPath;
            return rejected;
        }

        /// <summary>
        /// No server operation answers this; a full discovery is always accepted (bIsFullScan of
        /// submitAssetDiscoTask), so the answer is yes.
        /// </summary>
        public bool IsFullAssetDiscoRequired(string ip, string cimTableName)
        {
            return true;
        }

        public int[] submitRemoteExectionTask(T_RemoteExecutionTaskResult[] resultArray, int jobId)
        {
            return Call(ServerProxyType.ScanTask, (service, sessionId) => service.RemoteExecutionTaskSubmit(sessionId, resultArray, jobId), null);
        }

        public void remediationActionReport(T_ActionReport[] resultArray, int jobId, bool jobCompleted, string errorMessage)
        {
            Call(ServerProxyType.ScanTask, (service, sessionId) => service.RemediationActionReport(sessionId, resultArray, jobId, jobCompleted, errorMessage), false);
        }

        public void submitApplianceUpgradeStatus(T_UpgradeStatusInfo upgradeStatusInfo, int jobId, bool jobCompleted, string errorMessage)
        {
            lock (StatusMachine.Instance.ApplianceUpgradeStatusSendLock)
            {
                Call(ServerProxyType.ScanTask, (service, sessionId) => { service.ApplianceUpgradeStatusSend(sessionId, upgradeStatusInfo, jobId.ToString(), jobCompleted, errorMessage); return true; }, false);
            }
        }

        /// <summary>
        /// A status report within the job: not completed, no error.
        /// </summary>
        public void SubmitUpgradeStatus(T_UpgradeStatusInfo upgradeStatusInfo, string jobId)
        {
            lock (StatusMachine.Instance.ApplianceUpgradeStatusSendLock)
            {
                Call(ServerProxyType.ScanTask, (service, sessionId) => { service.ApplianceUpgradeStatusSend(sessionId, upgradeStatusInfo, jobId, false, null); return true; }, false);
            }
        }

        public bool submitLog(String logType, byte[] contents)
        {
            return CallOrThrow(ServerProxyType.ScanTask, (service, sessionId) => service.ApplianceLogSubmit(sessionId, logType, contents));
        }

        public bool submitCheckerLog(byte[] contents)
        {
            return submitLog("checker", contents);
        }

        public bool SubmitQuarantineInfo(T_QuarantinedItem[] T_Quarantined)
        {
            return Call(ServerProxyType.ScanTask, (service, sessionId) => service.QuarantinedItemsSubmit(sessionId, T_Quarantined), false);
        }

        public void SubmitPatchMetatdata(string tableName, T_KeyValuePair[][] submission)
        {
            Call(ServerProxyType.ScanTask, (service, sessionId) => { service.PatchSubmitTableData(sessionId, tableName, submission); return true; }, false);
        }

        public bool SubmitApplianceActionUpdate(T_ApplianceAction[] actionDetail)
        {
            return SubmitApplianceActionUpdateRetString(actionDetail) != null;
        }

        public string SubmitApplianceActionUpdateRetString(T_ApplianceAction[] actionDetail)
        {
            lock (StatusMachine.Instance.ApplianceActionUpdateLock)
            {
                return Call(ServerProxyType.ScanTask, (service, sessionId) => service.ApplianceActionUpdate(sessionId, actionDetail), null);
            }
        }

        public void SubmitEventData(T_EventData[] dataArray, out Boolean dataSubmittedSuccessfully)
        {
            lock (StatusMachine.Instance.EvendDataSubmitLock)
            {
                dataSubmittedSuccessfully = Call(ServerProxyType.ScanTask, (service, sessionId) => { service.EventDataSubmit(sessionId, dataArray); return true; }, false);
            }
        }

        public void MspaEventRequest(MSPAStatus status)
        {
            Call(ServerProxyType.ScanTask, (service, sessionId) => { service.MspaEvent(sessionId, (int)status); return true; }, false);
        }

        public void SendApplianceRestartedMessage()
        {
            Call(ServerProxyType.ScanTask, (service, sessionId) => service.ApplianceRestarted(sessionId), false);
        }

        public string ComponentStatusUpdate(T_Config[] configUpdate)
        {
            return CallOrThrow(ServerProxyType.ScanTask, (service, sessionId) => service.ComponentStatusUpdate(sessionId, configUpdate));
        }
        #endregion

        #region Tasks and settings from the server
        public TaskListResult getTaskList(bool ChangedOnly)
        {
            return Call(ServerProxyType.ScanTask, (service, sessionId) => new TaskListResult(false, service.TaskList(sessionId, ChangedOnly)), new TaskListResult(true));
        }

        public RemoteExecutionTaskListResult getRemoteExecutionTaskList(bool isStartup, bool isXmpp)
        {
            return Call(ServerProxyType.ScanTask, (service, sessionId) => new RemoteExecutionTaskListResult(false, service.RemoteExecutionTaskList(sessionId, isStartup, isXmpp)), new RemoteExecutionTaskListResult(true));
        }

        public ManagementTaskListResult GetManagementTasks(bool isStartup)
        {
            return Call(ServerProxyType.ScanTask, (service, sessionId) => new ManagementTaskListResult(false, service.ManagementTaskList(sessionId, isStartup)), new ManagementTaskListResult(true));
        }

        public T_Action[] getRemediationTaskList()
        {
            return Call(ServerProxyType.ScanTask, (service, sessionId) => service.RemediationActionList(sessionId), null);
        }

        public T_CheckConfig[] CheckConfig()
        {
            return Call(ServerProxyType.ScanTask, (service, sessionId) => service.ApplianceCheckConfig(sessionId), null);
        }

        public T_Config[] GetConfig(string[] configTypes)
        {
            return Call(ServerProxyType.ScanTask, (service, sessionId) => service.ApplianceGetConfig(sessionId, configTypes), null);
        }

        public T_Config[] GetConfig(string[] configTypes, T_Config[] InputParameters)
        {
            return Call(ServerProxyType.ScanTask, (service, sessionId) => service.ApplianceGetConfig1(sessionId, configTypes, InputParameters), null);
        }

        public T_MMS_Module[] ListModules()
        {
            return Call(ServerProxyType.ScanTask, (service, sessionId) => service.ModuleListAll(sessionId), null);
        }

        /// <summary>
        /// cfgValue is left as it is when the call fails.
        /// </summary>
        public void getTaskStateStatusPriority(ref T_TasksStateStatusPriority[] cfgValue)
        {
            cfgValue = Call(ServerProxyType.ScanTask, (service, sessionId) => service.GetTaskStateStatusPriority(sessionId), cfgValue);
        }

        /// <summary>
        /// A check left unanswered does not make the task invalid.
        /// </summary>
        public bool GetTaskValidity(Int32 TaskID, String TaskType)
        {
            return Call(ServerProxyType.ScanTask, (service, sessionId) => service.CheckAssetJobOrTaskValidity(sessionId, TaskID, TaskType), true);
        }
        #endregion
    }
}
