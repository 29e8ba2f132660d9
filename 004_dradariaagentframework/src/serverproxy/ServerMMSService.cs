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
    }
}
