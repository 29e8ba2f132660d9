namespace dradaria.agent.framework.serverproxy
{
    // Data types of the server's ServerMMS SOAP service (rpc/encoded, see ServerMMSService), with
    // the members the agent reads or sets. Types the agent only passes on have no members here.
    // The offline cache (DataPersistenceManager) also writes them with XmlSerializer.

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_Data
    {
        public int? TaskID;
        public string LocalScanTime;
        public string ErrorMessage;
        public int DataDelay;
        public T_Cooked[] Cooked;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_Cooked
    {
        public string ScanDetail;
        public string CookedData;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_DataWithState
    {
        public int? TaskID;
        public int TaskState;
        public string LocalScanTime;
        public string ErrorMessage;
        public int DataDelay;
        public T_CookedWithState[] Cooked;
        public T_SelfHealing SelfHealing;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_CookedWithState
    {
        public string ScanDetail;
        public string CookedData;
        public int State;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_SelfHealing
    {
        public string SelfHealStatus;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_AssetData
    {
        public string Name;
        public string PrimaryIP;
        public T_KeyValuePair[] ExtraDetails;
        public T_CimData[] CimData;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_CimData
    {
        public string CimTableName;
        public string[] CimFieldNames;
        public T_CimRecord[] CimRecords;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_CimRecord
    {
        public string[] CimValueFields;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_KeyValuePair
    {
        public string Key;
        public string Value;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_Config
    {
        public string Key1;
        public string Key2;
        public string[] Values;
        public T_Config[] ComplexValues;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_RemoteExecutionTaskResult
    {
        public int? RemoteExecutionTaskID;
        public string Status;
        public string StatusMessage;
        public T_ActivityResult[] DeviceResults;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(T_ActivityResult3))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(T_ActivityResult3))]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_ActivityResult
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_ActivityResult3 : T_ActivityResult
    {
        public string DeviceURI;
        public string Message;
        public System.DateTime start_time;
        public System.DateTime finish_time;
        public string Username;
        public int return_code;
        public string Status;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_MMS_Module
    {
        public int ModuleID;
        public int ServiceID;
        public string ModuleName;
        public string Filename;
        public string Version;
        public string ApplianceType;
        public string SchedulerType;
        public string Classname;
        public string DownloadPath;
        public string SHA1digest;
        public int OSID;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_TasksStateStatusPriority
    {
        public int? TaskState;
        public int? Priority;
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_ActionReport
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_UpgradeStatusInfo
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_Action
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_CheckConfig
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_ApplianceRegistration
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_QuarantinedItem
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_ApplianceAction
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_EventData
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_TaskConfig
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_RemoteExecutionTask
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_ManagementTask
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_DiscoveryCredentials
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_DiscoveryConfigProfile
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_DiscoveryJobConfig
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_TargetConfig
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_MIBOID
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_Acknowledge
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_Module
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_TaskConfig2
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_ConfigValue
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_Parameter
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_ConfigMultiValue
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_AssetResendList
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_ThresholdConfiguration
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_ThresholdBasicConfiguration
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_Cim
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_ActionModule
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_DiscoverService
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_MMS_AssetJob
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_NetworkJob
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_NetworkData
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_RemoteExecutionSchedule
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_RemoteExecutionTaskFile
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_EventDataRecord
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_NetworkAssetDiscovery
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_AV1QuarantineTaskItem
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_NetworkBackupDiscovery
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_DroneSchedule
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_InterfaceJob
    {
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://www.branovik.com/mickey")]
    public partial class T_InterfaceData
    {
    }
}
