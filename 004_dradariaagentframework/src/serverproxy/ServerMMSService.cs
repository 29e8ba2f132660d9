namespace dradaria.agent.framework.serverproxy {
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ServerMMSSoapBinding", Namespace="http://www.branovik.com/mickey")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_DiscoveryCredentials))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_DiscoveryConfigProfile))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_DiscoveryJobConfig))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_Data))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_Cooked))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_DataWithState))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_CookedWithState))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_ActivityResult))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_TargetConfig))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_MIBOID))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_Acknowledge))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_Module))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_TaskConfig))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_CheckConfig))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_ActionReport))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_TaskConfig2))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_Config))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_ConfigValue))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_Parameter))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_ConfigMultiValue))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_AssetResendList))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_ThresholdConfiguration))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_ThresholdBasicConfiguration))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_Cim))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_CimData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_CimRecord))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_KeyValuePair))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_ActionModule))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_MMS_Module))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_Action))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_ApplianceAction))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_DiscoverService))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_MMS_AssetJob))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_NetworkJob))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_NetworkData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_RemoteExecutionSchedule))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_RemoteExecutionTaskFile))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_RemoteExecutionTask))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_RemoteExecutionTaskResult))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_EventDataRecord))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_EventData))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_QuarantinedItem))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_ManagementTask))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_NetworkAssetDiscovery))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_TasksStateStatusPriority))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_AV1QuarantineTaskItem))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_NetworkBackupDiscovery))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_DroneSchedule))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_InterfaceJob))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_InterfaceData))]
    public partial class ServerMMSService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback MaintActionGetOperationCompleted;
        
        private System.Threading.SendOrPostCallback EventDataSubmitOperationCompleted;
        
        private System.Threading.SendOrPostCallback ActionModuleCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback ActionModuleListOperationCompleted;
        
        private System.Threading.SendOrPostCallback ActionModuleUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback AgentInstallerCheckOperationCompleted;
        
        private System.Threading.SendOrPostCallback AgentInstallerCheckCustomerOperationCompleted;
        
        private System.Threading.SendOrPostCallback ApplianceConfigOperationCompleted;
        
        private System.Threading.SendOrPostCallback ApplianceGetConfigOperationCompleted;
        
        private System.Threading.SendOrPostCallback ApplianceGetConfig1OperationCompleted;
        
        private System.Threading.SendOrPostCallback ApplianceLogSubmitOperationCompleted;
        
        private System.Threading.SendOrPostCallback ApplianceRegistrationOperationCompleted;
        
        private System.Threading.SendOrPostCallback AppliancePingOperationCompleted;
        
        private System.Threading.SendOrPostCallback ApplianceUpgradeStatusSendOperationCompleted;
        
        private System.Threading.SendOrPostCallback AssetDiscoJobCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback AssetDiscoJobListOperationCompleted;
        
        private System.Threading.SendOrPostCallback PatchSubmitTableDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback AssetDiscoJobListNewOperationCompleted;
        
        private System.Threading.SendOrPostCallback AssetDiscoJobSubmitOperationCompleted;
        
        private System.Threading.SendOrPostCallback AssetDiscoJobSubmit1OperationCompleted;
        
        private System.Threading.SendOrPostCallback AssetDiscoJobSubmit2OperationCompleted;
        
        private System.Threading.SendOrPostCallback DiscoveryJobCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback DiscoveryJobListOperationCompleted;
        
        private System.Threading.SendOrPostCallback DiscoveryJobSubmitOperationCompleted;
        
        private System.Threading.SendOrPostCallback DiscoveryModuleCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback DiscoveryModuleListOperationCompleted;
        
        private System.Threading.SendOrPostCallback DiscoveryModuleUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback DroneGetConfigOperationCompleted;
        
        private System.Threading.SendOrPostCallback DroneIsConfigRequiredOperationCompleted;
        
        private System.Threading.SendOrPostCallback DroneUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback InterfaceJobCountOperationCompleted;

        private System.Threading.SendOrPostCallback InterfaceJobListOperationCompleted;

        private System.Threading.SendOrPostCallback InterfaceJobList1OperationCompleted;

        private System.Threading.SendOrPostCallback InterfaceJobSubmitOperationCompleted;
        
        private System.Threading.SendOrPostCallback ModuleCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback ScanModuleCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback ModuleListOperationCompleted;
        
        private System.Threading.SendOrPostCallback ModuleListAllOperationCompleted;
        
        private System.Threading.SendOrPostCallback ScanModuleListOperationCompleted;
        
        private System.Threading.SendOrPostCallback ModuleUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback ScanModuleUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback NetworkJobCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback NetworkJobListOperationCompleted;
        
        private System.Threading.SendOrPostCallback NetworkJobSubmitOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemediationActionCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemediationActionListOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemediationActionReportOperationCompleted;
        
        private System.Threading.SendOrPostCallback SessionHelloOperationCompleted;
        
        private System.Threading.SendOrPostCallback SessionHello1OperationCompleted;
        
        private System.Threading.SendOrPostCallback SessionHello2OperationCompleted;
        
        private System.Threading.SendOrPostCallback SessionQuitOperationCompleted;
        
        private System.Threading.SendOrPostCallback SystemIsConfigRequiredOperationCompleted;
        
        private System.Threading.SendOrPostCallback ApplianceCheckConfigOperationCompleted;
        
        private System.Threading.SendOrPostCallback ApplianceCheckConfig2OperationCompleted;
        
        private System.Threading.SendOrPostCallback TaskAcknowledgeOperationCompleted;
        
        private System.Threading.SendOrPostCallback TaskCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback TaskListOperationCompleted;
        
        private System.Threading.SendOrPostCallback TaskListWithThresholdOperationCompleted;
        
        private System.Threading.SendOrPostCallback TaskSubmitOperationCompleted;
        
        private System.Threading.SendOrPostCallback TaskSubmit1OperationCompleted;
        
        private System.Threading.SendOrPostCallback TaskSubmitWithStateOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoteExecutionTaskCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoteExecutionTaskListOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoteExecutionTaskSubmitOperationCompleted;
        
        private System.Threading.SendOrPostCallback ManagementTaskListOperationCompleted;
        
        private System.Threading.SendOrPostCallback AssetDiscoSimplifiedInfoSubmitOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTaskStateStatusPriorityOperationCompleted;
        
        private System.Threading.SendOrPostCallback ApplianceRestartedOperationCompleted;
        
        private System.Threading.SendOrPostCallback QuarantinedItemsSubmitOperationCompleted;
        
        private System.Threading.SendOrPostCallback ComponentStatusUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckAssetJobOrTaskValidityOperationCompleted;
        
        private System.Threading.SendOrPostCallback KeepAliveOperationCompleted;
        
        private System.Threading.SendOrPostCallback MspaEventOperationCompleted;
        
        private System.Threading.SendOrPostCallback ApplianceActionUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback AssetDiscoveryDeletedJobListOperationCompleted;
        
        public ServerMMSService() {
            this.Url = "http://127.0.0.1:8080/dms/services/ServerMMS";
        }
        
        public event MaintActionGetCompletedEventHandler MaintActionGetCompleted;
        
        public event EventDataSubmitCompletedEventHandler EventDataSubmitCompleted;
        
        public event ActionModuleCountCompletedEventHandler ActionModuleCountCompleted;
        
        public event ActionModuleListCompletedEventHandler ActionModuleListCompleted;
        
        public event ActionModuleUpdateCompletedEventHandler ActionModuleUpdateCompleted;
        
        public event AgentInstallerCheckCompletedEventHandler AgentInstallerCheckCompleted;
        
        public event AgentInstallerCheckCustomerCompletedEventHandler AgentInstallerCheckCustomerCompleted;
        
        public event ApplianceConfigCompletedEventHandler ApplianceConfigCompleted;
        
        public event ApplianceGetConfigCompletedEventHandler ApplianceGetConfigCompleted;
        
        public event ApplianceGetConfig1CompletedEventHandler ApplianceGetConfig1Completed;
        
        public event ApplianceLogSubmitCompletedEventHandler ApplianceLogSubmitCompleted;
        
        public event ApplianceRegistrationCompletedEventHandler ApplianceRegistrationCompleted;
        
        public event AppliancePingCompletedEventHandler AppliancePingCompleted;
        
        public event ApplianceUpgradeStatusSendCompletedEventHandler ApplianceUpgradeStatusSendCompleted;

        /// <summary>
        /// Bearer token sent as "Authorization: Bearer ..." with every call while it is set.
        /// </summary>
        public string BearerToken { get; set; }

        protected override System.Net.WebRequest GetWebRequest(System.Uri uri) {
            System.Net.WebRequest request = base.GetWebRequest(uri);
            if (!string.IsNullOrEmpty(this.BearerToken)) {
                request.Headers["Authorization"] = "Bearer " + this.BearerToken;
            }
            return request;
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("SessionHelloReturn")]
        public int SessionHello(int applianceID) {
            object[] results = this.Invoke("SessionHello", new object[] {applianceID});
            return ((int)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("SessionQuitReturn")]
        public bool SessionQuit(int sessionID) {
            object[] results = this.Invoke("SessionQuit", new object[] {sessionID});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        public void KeepAlive(int sessionID) {
            this.Invoke("KeepAlive", new object[] {sessionID});
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("AppliancePingReturn")]
        public bool AppliancePing(int applianceID) {
            object[] results = this.Invoke("AppliancePing", new object[] {applianceID});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("TaskListReturn")]
        public T_TaskConfig[] TaskList(int sessionID, bool changedOnly) {
            object[] results = this.Invoke("TaskList", new object[] {sessionID, changedOnly});
            return ((T_TaskConfig[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("TaskSubmitReturn")]
        public int[] TaskSubmit(int sessionID, T_Data[] data, out int[] malformedData) {
            object[] results = this.Invoke("TaskSubmit", new object[] {sessionID, data});
            malformedData = ((int[])(results[1]));
            return ((int[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("TaskSubmitWithStateReturn")]
        public int[] TaskSubmitWithState(int sessionID, T_DataWithState[] data, out int[] malformedData) {
            object[] results = this.Invoke("TaskSubmitWithState", new object[] {sessionID, data});
            malformedData = ((int[])(results[1]));
            return ((int[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("AssetDiscoJobSubmit1Return")]
        public int[] AssetDiscoJobSubmit1(int sessionID, T_AssetData[] assetResult, int applianceID, int jobID, bool jobCompleted, string errorMessage, bool isFullScan) {
            object[] results = this.Invoke("AssetDiscoJobSubmit1", new object[] {sessionID, assetResult, applianceID, jobID, jobCompleted, errorMessage, isFullScan});
            return ((int[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("AssetDiscoJobSubmit2Return")]
        public int[] AssetDiscoJobSubmit2(int sessionID, T_AssetData[] assetResult, int applianceID, int jobID, bool jobCompleted, string errorMessage, bool isFullScan, string scheduleType, out bool successfulSubmission) {
            object[] results = this.Invoke("AssetDiscoJobSubmit2", new object[] {sessionID, assetResult, applianceID, jobID, jobCompleted, errorMessage, isFullScan, scheduleType});
            successfulSubmission = ((bool)(results[1]));
            return ((int[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("TopologyJobSubmitReturn")]
        public int[] TopologyJobSubmit(int sessionID, string json, int jobID, int applianceID, bool jobCompleted, string errorMessage, out bool sendNetworkPath) {
            object[] results = this.Invoke("TopologyJobSubmit", new object[] {sessionID, json, jobID, applianceID, jobCompleted, errorMessage});
            sendNetworkPath = ((bool)(results[1]));
            return ((int[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("RemoteExecutionTaskListReturn")]
        public T_RemoteExecutionTask[] RemoteExecutionTaskList(int sessionID, bool isStartup, bool isXmpp) {
            object[] results = this.Invoke("RemoteExecutionTaskList", new object[] {sessionID, isStartup, isXmpp});
            return ((T_RemoteExecutionTask[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("RemoteExecutionTaskSubmitReturn")]
        public int[] RemoteExecutionTaskSubmit(int sessionID, T_RemoteExecutionTaskResult[] resultArray, int jobID) {
            object[] results = this.Invoke("RemoteExecutionTaskSubmit", new object[] {sessionID, resultArray, jobID});
            return ((int[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("RemediationActionListReturn")]
        public T_Action[] RemediationActionList(int sessionID) {
            object[] results = this.Invoke("RemediationActionList", new object[] {sessionID});
            return ((T_Action[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("RemediationActionReportReturn")]
        public bool RemediationActionReport(int sessionID, T_ActionReport[] resultArray, int jobID, bool jobCompleted, string errorMessage) {
            object[] results = this.Invoke("RemediationActionReport", new object[] {sessionID, resultArray, jobID, jobCompleted, errorMessage});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        public void ApplianceUpgradeStatusSend(int sessionID, T_UpgradeStatusInfo upgradeStatusInfo, string jobID, bool jobCompleted, string errorMessage) {
            this.Invoke("ApplianceUpgradeStatusSend", new object[] {sessionID, upgradeStatusInfo, jobID, jobCompleted, errorMessage});
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("ManagementTaskListReturn")]
        public T_ManagementTask[] ManagementTaskList(int sessionID, bool isStartup) {
            object[] results = this.Invoke("ManagementTaskList", new object[] {sessionID, isStartup});
            return ((T_ManagementTask[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("ApplianceCheckConfigReturn")]
        public T_CheckConfig[] ApplianceCheckConfig(int sessionID) {
            object[] results = this.Invoke("ApplianceCheckConfig", new object[] {sessionID});
            return ((T_CheckConfig[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("ApplianceGetConfigReturn")]
        public T_Config[] ApplianceGetConfig(int sessionID, string[] configTypes) {
            object[] results = this.Invoke("ApplianceGetConfig", new object[] {sessionID, configTypes});
            return ((T_Config[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("ApplianceGetConfig1Return")]
        public T_Config[] ApplianceGetConfig1(int sessionID, string[] configTypes, T_Config[] inputParameters) {
            object[] results = this.Invoke("ApplianceGetConfig1", new object[] {sessionID, configTypes, inputParameters});
            return ((T_Config[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("ComponentStatusUpdateReturn")]
        public string ComponentStatusUpdate(int sessionID, T_Config[] configUpdate) {
            object[] results = this.Invoke("ComponentStatusUpdate", new object[] {sessionID, configUpdate});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("ModuleListAllReturn")]
        public T_MMS_Module[] ModuleListAll(int sessionID) {
            object[] results = this.Invoke("ModuleListAll", new object[] {sessionID});
            return ((T_MMS_Module[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("ApplianceLogSubmitReturn")]
        public bool ApplianceLogSubmit(int sessionID, string logType, byte[] contents) {
            object[] results = this.Invoke("ApplianceLogSubmit", new object[] {sessionID, logType, contents});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("ApplianceRegistrationReturn")]
        public bool ApplianceRegistration(T_ApplianceRegistration registration, out int applianceID, out int waitMinutes, out string jwt, out string message) {
            object[] results = this.Invoke("ApplianceRegistration", new object[] {registration});
            applianceID = ((int)(results[1]));
            waitMinutes = ((int)(results[2]));
            jwt = ((string)(results[3]));
            message = ((string)(results[4]));
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("GetTaskStateStatusPriorityReturn")]
        public T_TasksStateStatusPriority[] GetTaskStateStatusPriority(int sessionID) {
            object[] results = this.Invoke("GetTaskStateStatusPriority", new object[] {sessionID});
            return ((T_TasksStateStatusPriority[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("ApplianceRestartedReturn")]
        public bool ApplianceRestarted(int sessionID) {
            object[] results = this.Invoke("ApplianceRestarted", new object[] {sessionID});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("QuarantinedItemsSubmitReturn")]
        public bool QuarantinedItemsSubmit(int sessionID, T_QuarantinedItem[] items) {
            object[] results = this.Invoke("QuarantinedItemsSubmit", new object[] {sessionID, items});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("CheckAssetJobOrTaskValidityReturn")]
        public bool CheckAssetJobOrTaskValidity(int sessionID, int taskID, string taskType) {
            object[] results = this.Invoke("CheckAssetJobOrTaskValidity", new object[] {sessionID, taskID, taskType});
            return ((bool)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        public void PatchSubmitTableData(int sessionID, string tableName, T_KeyValuePair[][] submission) {
            this.Invoke("PatchSubmitTableData", new object[] {sessionID, tableName, submission});
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("ApplianceActionUpdateReturn")]
        public string ApplianceActionUpdate(int sessionID, T_ApplianceAction[] actionDetail) {
            object[] results = this.Invoke("ApplianceActionUpdate", new object[] {sessionID, actionDetail});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        public void EventDataSubmit(int sessionID, T_EventData[] dataArray) {
            this.Invoke("EventDataSubmit", new object[] {sessionID, dataArray});
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        public void MspaEvent(int sessionID, int status) {
            this.Invoke("MspaEvent", new object[] {sessionID, status});
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("AcquireTokenReturn")]
        public string AcquireToken(int sessionID) {
            object[] results = this.Invoke("AcquireToken", new object[] {sessionID});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        [return: System.Xml.Serialization.SoapElementAttribute("RenewTokenReturn")]
        public string RenewToken(int sessionID) {
            object[] results = this.Invoke("RenewToken", new object[] {sessionID});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.branovik.com/mickey", ResponseNamespace="http://www.branovik.com/mickey")]
        public void ConfirmTokenReceived(string jti) {
            this.Invoke("ConfirmTokenReceived", new object[] {jti});
        }
    }
}
