/*
 * Holds the fixed values the rest of the agent framework refers to by name: configuration section
 * names, relative directory and file names, key names for task, monitor and discovery settings,
 * schedule type texts, a date format, and integer result codes for installer and defender runs.
 * Keys is a static class with only fields and no methods, so there is no call order to respect and
 * no state changes except through the one field that is neither const nor readonly. Const fields
 * are copied into each caller when it is compiled. Static readonly fields are read from this class
 * at run time. Many differently named fields carry the same text, so they address the same entry
 * in any store keyed by these strings.
 */
using System;
using System.Reflection;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Declared static, so it cannot be instantiated or inherited and every member is reached as
    /// Keys.Name; the static readonly fields are set by the type's initializer before any of them
    /// is first read.
    /// </summary>
    public static class Keys
	{

        //Task Constants
        public static readonly string ServerSectionName = "serverconfig";
        public static readonly string ApplianceSectionName = "applianceconfig";
        public static readonly string DataPersistenceSectionName = "datapersistence";
        public static readonly string AssetDiscoverySectionName = "assetdiscovery";
        public static readonly string InterfaceDiscoverySectionName = "interfacediscovery";
        public static readonly string NSysLogServerSectionName ="syslogserver";
        public static readonly string CredentialSectionName ="credential";
        public static readonly string ActionModuleSectionName ="actoionmodule";
        public static readonly string RunTimeSectionName = "runtimeflag";
        
        // When the agent is safe exited, it will upgrade itself to the latest agent installation.
        // for single user SFC, install the Agent Installation is located at [All User]\Application Data\N-Central\cache
        // for multi-user SFC, install the Agent Installation is located at [All User]\Application Data\N-Central\[CustomerID]\cache
        public static readonly string AgentCacheDirectory = "cache";
        public static readonly string AgentBinDirectory = "bin";
        public static readonly string AgentTempDirectory = "Temp";
        public static readonly string AgentRepositoryDirectory = "Repository";
        public static readonly string AgentLogDirectory = "log";
        public static readonly string AgentConfigDirectory = "config";
        public static readonly string AgentSyslogDirectory = "syslog";
        public static readonly string AgentLwtS1Directory = "LwtS1Installer";
        /// <summary>
        /// A bare file name with its extension and no directory part.
        /// </summary>
        public static readonly string LwtS1InstallerName = "msp-lwt-edr-module.exe";

        /// <summary>
        /// Because these are const, the numbers 0 and 203 are compiled into every caller; changing
        /// one here leaves already-built callers comparing against the old number until they are
        /// rebuilt.
        /// </summary>
        public const int FULLUPGRADE_TASKID = 0;
        public const int MODULEUPGRADE_TASKID = 203;

        // Upgrade
        public const string UPGRADE_VERSION = "Version";
        public const string UPGRADE_AGENTINSTALLNAME = "WinNTAgentInstallName";
        public const string UPGRADE_AGENTINSTALLURL = "WinNTAgentInstallURL";
        public const string UPGRADE_AGENTINSTALLSHA1 = "WinNTAgentInstallSHA1";
        public const string UPGRADE_AGENTINSTALLSIZE = "WinNTAgentInstallSize";
        public const string UPGRADE_ALLOWREBOOT = "Option4Value";
        public const string UPGRADE_DEVICE_USERNAME = "ProbeLoginUsername";
        public const string UPGRADE_DEVICE_PASSWORD = "ProbeLoginPassword";
        public const string UPGRADE_REGISTRATION_TOKEN = "RegistrationToken";
        public const string UPGRADE_ASSETIMAGELABEL = "AssetImageLabel";
        public const string UPGRADE_SOURCEDIRECTORY = "SourceDirectory";
        public const string UPGRADE_DESTDIRECTORY = "DestDirectory";
        public const string UPGRADE_FILELIST = "FileList";
        public const string UPGRADE_RESTARTSERVICELIST = "RestartServiceList";

        public const string REGISTRY_KEY_SHARED = "Shared";
        public const string REGISTRY_KEY_UPDATE_CLIENT = "";

        /// <summary>
        /// The two pool names differ, so work registered under one name never shares a pool with
        /// the other.
        /// </summary>
        public const string THREADPOOL_SCANTASK = "ScanTaskThreadPool";
        public const string THREADPOOL_REMOTETASK = "RemoteTaskThreadPool";

        // Installer exit codes
        public const int MSI_EXIT_SUCCESS = 0;
        public const int MSI_EXIT_INSTALL_SERVICE_FAILURE = 1601;
        public const int MSI_EXIT_INSTALL_USEREXIT = 1602;
        public const int MSI_EXIT_INSTALL_FAILURE = 1603;
        public const int MSI_EXIT_INSTALL_SUSPEND = 1604;
        public const int MSI_EXIT_UNKNOWN_PRODUCT = 1605;
        public const int MSI_EXIT_UNKNOWN_FEATURE = 1606;
        public const int MSI_EXIT_UNKNOWN_COMPONENT = 1607;
        public const int MSI_EXIT_UNKNOWN_PROPERTY = 1608;
        public const int MSI_EXIT_INVALID_HANDLE_STATE = 1609;
        public const int MSI_EXIT_BAD_CONFIGURATION = 1610;
        public const int MSI_EXIT_INDEX_ABSENT = 1611;
        public const int MSI_EXIT_INSTALL_SOURCE_ABSENT = 1612;
        public const int MSI_EXIT_INSTALL_PACKAGE_VERSION = 1613;
        public const int MSI_EXIT_PRODUCT_UNINSTALLED = 1614;
        public const int MSI_EXIT_BAD_QUERY_SYNTAX = 1615;
        public const int MSI_EXIT_INVALID_FIELD = 1616;
        public const int MSI_EXIT_INSTALL_ALREADY_RUNNING = 1618;
        public const int MSI_EXIT_INSTALL_PACKAGE_OPEN_FAILED = 1619;
        public const int MSI_EXIT_INSTALL_PACKAGE_INVALID = 1620;
        public const int MSI_EXIT_INSTALL_UI_FAILURE = 1621;
        public const int MSI_EXIT_INSTALL_LOG_FAILURE = 1622;
        public const int MSI_EXIT_INSTALL_LANGUAGE_UNSUPPORTED = 1623;
        public const int MSI_EXIT_INSTALL_PACKAGE_REJECTED = 1625;
        public const int MSI_EXIT_FUNCTION_NOT_CALLED = 1626;
        public const int MSI_EXIT_FUNCTION_FAILED = 1627;
        public const int MSI_EXIT_INVALID_TABLE = 1628;
        public const int MSI_EXIT_DATATYPE_MISMATCH = 1629;
        public const int MSI_EXIT_UNSUPPORTED_TYPE = 1630;
        public const int MSI_EXIT_CREATE_FAILED = 1631;
        public const int MSI_EXIT_INSTALL_TEMP_UNWRITABLE = 1632;
        public const int MSI_EXIT_INSTALL_PLATFORM_UNSUPPORTED = 1633;
        public const int MSI_EXIT_INSTALL_NOTUSED = 1634;
        /// <summary>
        /// 1624 is listed after 1634, so this block is not in numeric order and cannot be scanned
        /// by position to find a given code.
        /// </summary>
        public const int MSI_EXIT_INSTALL_TRANSFORM_FAILURE = 1624;
        public const int MSI_EXIT_PATCH_PACKAGE_OPEN_FAILED = 1635;
        public const int MSI_EXIT_PATCH_PACKAGE_INVALID = 1636;
        public const int MSI_EXIT_PATCH_PACKAGE_UNSUPPORTED = 1637;
        public const int MSI_EXIT_PRODUCT_VERSION = 1638;
        public const int MSI_EXIT_INVALID_COMMAND_LINE = 1639;
        /// <summary>
        /// Two distinct numbers carry the disk-space name, each suffixed with its own value, so a
        /// test for that condition has to compare against both 90000 and 80053.
        /// </summary>
        public const int MSI_EXIT_NOT_ENOUGH_FREE_DISK_SPACE_90000 = 90000;
        public const int MSI_EXIT_NOT_ENOUGH_FREE_DISK_SPACE_80053 = 80053;
        public const int MSI_EXIT_JOB_RUNNING = 80051;
        public const int MSI_EXIT_NOT_SUPPORTED_VERSION_FOR_UPGRADE = 80043;
        /// <summary>
        /// Codes from here on (3010, 1072, 3017, 1641, 80060) lie outside 1601 to 1639, so a range
        /// test over that span alone would not match them.
        /// </summary>
        public const int MSI_EXIT_SUCCESS_REBOOT_REQUIRED = 3010;
        public const int MSI_EXIT_SERVICE_MARKED_FOR_DELETE = 1072;
        public const int MSI_EXIT_ERROR_FAIL_REBOOT_REQUIRED = 3017;
        public const int MSI_EXIT_ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        public const int MSI_REBOOT_REQUIRED = 80060;

        // AV Defender error codes
        public const int AVDEF_ERROR_ACCOUNT_RESTRICTION = 1372;
        public const int AVDEF_ERROR_JASON_APPLY_NOT_COMPLETE = 1033;
        public const int AVDEF_ERROR_MISSING_CONFIG_FILES = 1168;
        public const int AVDEF_ERROR_NOT_ENOUGH_MEMORY = 8;
        public const int AVDEF_ERROR_APP_WRONG_OS = 1151;
        public const int AVDEF_ERROR_THIRDPARTY_AV_REMOVE_FAILURE = 31;
        public const int AVDEF_ERROR_INVALID_PARAMETER = 87;
        public const int AVDEF_ERROR_ACCESSING_INSTALL_DIRECTORY = 267;
        public const int AVDEF_ERROR_FAILED_REBOOT_REQUIRED = 3071;
        public const int AVDEF_ERROR_ALREADY_RUNNING = 183;
        public const int AVDEF_ERROR_DISK_FULL = 112;

        // Automation policies
        public const string SH_AutomationPolicy_UUID = "automationPolicyUUID";
        public const string SH_AutomationPolicy_ParamsXML = "automationmanagertaskparameters";
        public const string PreServiceExecution_AutomationPolicy_UUID = "PreServiceExecution_automationPolicyUUID";
        public const string PreServiceExecution_AutomationPolicy_ParamsXML = "PreServiceExecution_automationmanagertaskparameters";

        /// <summary>
        /// The asterisk is a wildcard in file-name search patterns, so a name such as
        /// "TeamViewerX_Logfile.log" matches while "Logfile.log" alone does not.
        /// </summary>
        public const string TeamviewerLogFile = "TeamViewer*_Logfile.log";
        /// <summary>
        /// A .NET custom format: four-digit year, two-digit month and day, 24-hour HH, then minutes
        /// and seconds; it has no offset or fractional seconds, so text produced with it loses the
        /// time zone and sub-second part, and ParseExact accepts only this exact shape.
        /// </summary>
        public const string DATE_FORMAT_STRING = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Seven space-separated fields, each a bare wildcard.
        /// </summary>
        public const string ALWAYS_SCHEDULE_AS_STRING = "* * * * * * *";

        /// <summary>
        /// Same text as ASIGRA_URI and VMware_URI, so all three read and write one entry.
        /// </summary>
        public static readonly string TARGET_URI = "TargetURI";
		public static readonly string FIRST_TIME = "FirstTime";
        public static readonly string SERVICE_ID = "ServiceID";
        public static readonly string TASK_ID = "TaskID";
        /// <summary>
        /// Same text as ODBC_TimeOut and ORACLE_DB_ConnectionTimeOut.
        /// </summary>
        public static readonly string TIMEOUT_VAL = "timeout_value";
        public static readonly string PORT = "port";
        public static readonly string VALIDATING_STRING = "validating_string";

        public static readonly string SERVICE_TYPE = "servicetype";
		public static readonly string GenericTCP_Prefix = "GenericTCPPrefix";
        public static readonly string Service_Prefix = "ServicePrefix";
        public static readonly string HTTP_URL = "http_url";
        public static readonly string HTTP_USERNAME = "http_username";
        public static readonly string HTTP_PASSWORD = "http_password";
        public static readonly string HTTP_AUTHTYPE = "http_authentication_type";
        public static readonly string NORMAL_RESPONSECODE = "normal_responsecode";
        public static readonly string WARNING_RESPONSECODE = "warning_responsecode";
        public static readonly string SEND_CMD_STRING = "send_cmd_string";
		public static readonly string TARGET_FQDN = "target_fqdn";
        public static readonly string CONTENT_REGEX = "content_regex";

        /// <summary>
        /// Same text as VMware_CACHETIMEOUT.
        /// </summary>
        public static readonly string SCAN_INTERVAL = "scan_interval";

        public static readonly string CLASS_NAME = "class_name";
        public static readonly string DLL_NAME = "dll_name";

        /// <summary>
        /// SCHEDULE has the same text as REMOTE_SCHEDULE; the scheduler type itself is stored under
        /// "ScheduleType", a different key.
        /// </summary>
        public static readonly string SCHEDULE = "Schedule";
        public static readonly string SCHEDULER_TYPE = "ScheduleType";

        /// <summary>
        /// These scheduler type values include spaces and a hyphen ("Cron-like Scheduler"), so an
        /// exact string comparison must match them character for character; SCHEDULER_RECURRING
        /// also equals ASSET_RECUURING and ASSET_DISCO_RECURRING.
        /// </summary>
        public static readonly string SCHEDULER_RUN_ONCE = "OnceNow";
        public static readonly string SCHEDULER_RUN_ONCE_LATER = "OnceLater";
        public static readonly string SCHEDULER_INTERVAL_BASED = "Interval Based Scheduler";
        public static readonly string SCHEDULER_CRON_BASED = "Cron-like Scheduler"; 
        public static readonly string SCHEDULER_RECURRING = "Recurring";
        public static readonly string SCHEDULER_QUARTZ_BASED = "Quartz Based Scheduler";
        
        public static readonly string TASK_DELAY_AFTER_BOOTUP="TaskDelayAfterBootup";
        public static readonly string TASK_DELAY_PRIOR_TORERUN="TaskDelayPriorToRerun";
        public static readonly string TASK_EXPIRY="Expiry";
		public static readonly string TASK_LAST_RUN_TIME = "LastRunTime";
		public static readonly string TASK_CREATED_TIME = "CreatedTime";
		public static readonly string TASK_USE_LOCAL_AGENT = "UseLocalAgent";

        public static readonly string INTERVAL="interval";

        public static readonly string PACKET_INTERVAL = "packet_interval";
        public static readonly string PACKET_NUMBER = "packet_number";
        public static readonly string PACKET_SIZE = "packet_size";
        public static readonly string DEFAULT_TTL = "default_ttl";

        public static readonly string GENERIC_LOG_PREFIX="GenericLogPrefix";
        public static readonly string FILE_SPEC="FileSpec";
        public static readonly string LAST_LINE_PROCESSED="LastLineProcessed";
        public static readonly string LOG_SIGNATURE="LogSignature";
        /// <summary>
        /// The seven keys are "Reg" followed by 0 to 6, so "Reg" + i gives the same text for i in
        /// that range; no field exists for 7 or above.
        /// </summary>
        public static readonly string REG0 = "Reg0";
        public static readonly string REG1 = "Reg1";
        public static readonly string REG2 = "Reg2";
        public static readonly string REG3 = "Reg3";
        public static readonly string REG4 = "Reg4";
        public static readonly string REG5 = "Reg5";
        public static readonly string REG6 = "Reg6";
        public static readonly string GENERIC_LOG_CHECK_SIGNATURE_ONLY = "CheckSignatureOnly";

        public static readonly string SUS_SERVER = "SUS_server";
        public static readonly string TIME_OFFSET ="Time_offset";

        public static readonly string PREFIX="Prefix";
        public static readonly string PARAMETERS="Parameters";
        public static readonly string EXECPATHLOC="ExecPathLoc";


        public static readonly string SNMP_SCAN_DETAIL_MGR = "snmp_scandetail";
        public static readonly string SNMP_GROUP_MGR = "snmp_var";
        
        /// <summary>
        /// The SNMPV3 timeout, retry and port keys below are separate texts from these, so version
        /// 3 settings live in their own entries.
        /// </summary>
        public static readonly string SNMP_TIMEOUT = "SNMPTimeOut";
        public static readonly string SNMP_VERSION = "SNMPVersion";
        public static readonly string SNMP_RETRY = "SNMPRetry";
        public static readonly string SNMP_COMMUNITY = "Community";
        public static readonly string SNMP_PORT = "SNMPPort";
        public static readonly string SNMPV3PROPERTIES = "SNMPV3Properties";
        public static readonly string SNMP_USER = "SNMPUser";
        public static readonly string SNMP_CONTEXTNAME = "SNMPContextName";
        public static readonly string SNMP_AUTHTYPE = "SNMPAuthType";
        public static readonly string SNMP_AUTHPASSWORD = "SNMPAuthPassword";
        public static readonly string SNMP_ENCRYPTIONTYPE = "SNMPEncryptionType";
        public static readonly string SNMP_ENCRYPTIONPASSWORD = "SNMPEncryptionPassword";
        public static readonly string SNMP_V3TIMEOUT = "SNMPV3Timeout";
        public static readonly string SNMP_V3RETRY = "SNMPV3Retry";
        public static readonly string SNMP_V3PORT = "SNMPV3Port";
        public static readonly string SNMP_DISCOVERYCONFIG = "SNMPDiscoveryConfig";
        /// <summary>
        /// Unlike its neighbours this is an int value, not a key name, and as static readonly it
        /// cannot serve as a case label.
        /// </summary>
        public static readonly int SNMP_PROFILEID = 0;
        public static readonly string SNMP_PROFILENAME = "SNMPProfileName";
        public static readonly string SNMP_TYPE = "SNMPType";
        public static readonly string SNMP_ANYVERSION = "SNMPANYVersion";

        public static readonly string DEVICE_UNDER_DOWNTIME = "DeviceUnderDowntime";

        public static readonly string Customer_ID = "CustomerID";
        /// <summary>
        /// ASSET_IP_NETMASK is "IPNetmask" while ASSET_DISCO_NETMASK is "Netmask", and ASSET_JOB_ID
        /// is "JobID" while ASSET_DISCO_JOBID is "AssetJobID"; by contrast the job name, IP range,
        /// scan time and recurring keys share text across the two groups.
        /// </summary>
        public static readonly string ASSET_IP_NETMASK = "IPNetmask";
        public static readonly string ASSET_IP_RANGE = "IPRange";
        public static readonly string ASSET_JOB_ID = "JobID";
        public static readonly string ASSET_JOB_NAME = "JobName";
        public static readonly string ASSET_JOB_STATUS = "JobStatus";
        /// <summary>
        /// "JOB_TYPE" is singular and differs from the "JOB_TYPES" keys used by
        /// VERITAS_DISCO_JOB_TYPES and EXEC_DISCO_JOB_TYPES.
        /// </summary>
        public static readonly string ASSET_JOB_TYPE = "JOB_TYPE";
        public static readonly string ASSET_LAST_SCAN = "LastScanDate";
        public static readonly string ASSET_NOTIFY_FAILURE = "NotifyOnFailure";
        public static readonly string ASSET_NOTIFY_ON_SUCESS = "NotifyOnSuccess";
        public static readonly string ASSET_PROBE_ID = "ProbeId";
        public static readonly string ASSET_RECUURING = "Recurring";
        public static readonly string ASSET_SCAN_TIME = "ScanTime";
        public static readonly string ASSET_UNPID = "UNPID";
        
        //Config key names used by asset discovery job
        public static readonly string ASSET_DISCO_JOBID = "AssetJobID";
        public static readonly string ASSET_DISCO_JOBNAME = "JobName";
        public static readonly string ASSET_DISCO_IPRANGE = "IPRange";
        public static readonly string ASSET_DISCO_NETMASK = "Netmask";
        public static readonly string ASSET_DISCO_RECURRING = "Recurring";
        public static readonly string ASSET_DISCO_SCANTIME = "ScanTime";
        public static readonly string ASSET_DISCO_PORTS = "Ports";
        public static readonly string ASSET_DISCO_MIBOID = "MIBOIDs";
        public static readonly string ASSET_DISCO_PROPERTY = "Properties";
        /// <summary>
        /// Shares the "XA" lead with the ASIGRA_DISCO_ keys, while the backup-exec flag uses "DB".
        /// </summary>
        public static readonly string ASSET_DISCO_ASIGRA = "XAEnabled";
        public static readonly string ASSET_DISCO_BACKUP_EXEC = "DBEnabled";
        // For GPO pubshed asset job, result will be more then 64K, we store to file instead of regsitry key
        // Added for GPO file store
        public static readonly string ASSET_DISCO_DUMP_TO_FILE = "DumpResultToFile";
        // Used by topology discovery job
        public static readonly string TOPOLOGY_DISCO_JOB = "TopologyDiscoveryJob";
        // Used by Syslog
        public static readonly string APPLIANCE_ID = "ApplianceID";

        // Interface Discovery
        public static readonly string INTERFACE_JOB_ID = "InterfaceJobID"; 
        public static readonly string INTERFACE_DEVICE_ID = "DeviceID"; 
        public static readonly string INTERFACE_DEVICE_URI = "DeviceURI"; 
        
        public static readonly string INTERFACE_JOB_STATE = "JobState";
		public static readonly string KEY_APPLICATIONCOMPLIANCESCANINTERVAL = "ApplicationComplianceScanInterval";
        public static readonly string INTERFACE_JOB_EXPIRY = "JobExpiry";
        public static readonly string INTERFACE_UNPID = "UserNotificationPreferenceID";

        // Remote Group Update Action
        public static readonly string DISCO_APPS_UPDATE_SUFFIX = "_AppsUpdate";

        // Remote Execution
        public static readonly string ActionID = "ActionID";
        public static readonly string ActionName = "ActionName";
        public static readonly string ActionType = "ActionType";
        public static readonly string RemoteExecutionTaskID = "RemoteExecutionTaskID";
        public static readonly string UniqueID = "UniqueID";
        /// <summary>
        /// The value is all lowercase, while VMware_ENABLED is "VMEnabled", so these are two
        /// separate entries.
        /// </summary>
        public static readonly string Enabled = "enabled";
        public static readonly string RemoteExecutionItemName = "RemoteExecutionItemName"; //Used by ExecutionScript property in Remote execution module
        public static readonly string RemoteExecutionItemID = "RemoteExecutionItemID";
        public static readonly string Files = "Files";
        /// <summary>
        /// "DeviceURIs" and "DeviceURI" differ only by the trailing s, so the list key and the
        /// single-device key never collide.
        /// </summary>
        public static readonly string DeviceUriList = "DeviceURIs";
        public static readonly string DeviceUri = "DeviceURI";
        public static readonly string TargetIPs = "TargetIPs";
        /// <summary>
        /// Same text as SCHEDULE.
        /// </summary>
        public static readonly string REMOTE_SCHEDULE = "Schedule";
        public static readonly string TargetConfigs = "TargetConfigs";
        public static readonly string TargetPath = "TargetPath";
        public static readonly string ExpiryTime = "ExpiryTime";
        public static readonly string NetworkShareURL = "NetworkShareURL";
        /// <summary>
        /// Field names start lowercase, but the stored texts of the user name and password keys
        /// start uppercase while the two file keys start lowercase.
        /// </summary>
        public static readonly string networkShareUserName = "NetworkShareAccountUserName";
        public static readonly string networkSharePassword = "NetworkShareAccountPassword";
        public static readonly string networkShareFile = "networkShareFile";
        public static readonly string networkShareParamsFile = "networkShareParamsFile";
        // Task elevation More Info fields
        public static readonly string taskUserName = "AgentProbeAccountUserName"; //Input passed by PMF
        public static readonly string taskPassword = "AgentProbeAccountPassword";
        public static readonly string packageType = "packageType";

        /// <summary>
        /// Static readonly ints, so, unlike the const MSI_ codes, they cannot be switch case
        /// labels; SUCCESSFUL_EXECUTION equals MSI_EXIT_SUCCESS as a number.
        /// </summary>
        public static readonly int SUCCESSFUL_EXECUTION =0;
        public static readonly int EXECUTION_FAILED = 1;
        
        // ODBC Monitor
        public static readonly string ODBC_DatabaseDriver = "Database.Driver";
        public static readonly string ODBC_DatabasePort = "Database.Port";
        public static readonly string ODBC_DatabaseInstance = "INSTANCE";
        public static readonly string ODBC_DatabaseName = "Database.Name";
        public static readonly string ODBC_DatabaseUsername = "Database.Username";
        public static readonly string ODBC_DatabasePassword = "Database.Password";
        public static readonly string ODBC_DatabaseQuery = "Database.Query";
        /// <summary>
        /// Prefix and suffix pieces: "Column." + "2" + ".Regex" gives "Column.2.Regex"; the
        /// ORACLE_DB_ column pieces have identical text.
        /// </summary>
        public static readonly string ODBC_Column = "Column.";
        public static readonly string ODBC_ColumnName = ".Name";
        public static readonly string ODBC_ColumnRegex = ".Regex";


       
        /// <summary>
        /// Same text as TIMEOUT_VAL.
        /// </summary>
        public static readonly string ODBC_TimeOut = "timeout_value";

		/// <summary>
		/// Every VERITAS_ODBC_ connection key from here to the password has the same text as its
		/// EXEC_DISCO_ counterpart further down.
		/// </summary>
		public static readonly string VERITAS_ODBC_TargetURI = "TARGET_URI";
		public static readonly string VERITAS_ODBC_DatabaseInstance = "INSTANCE";
		public static readonly string VERITAS_ODBC_DatabaseDriver = "DRIVERNAME";
		public static readonly string VERITAS_ODBC_DatabaseName = "DBNAME";
		public static readonly string VERITAS_ODBC_DatabasePort = "DBPORT";
		public static readonly string VERITAS_ODBC_DatabaseUsername = "DBACCOUNT";
		public static readonly string VERITAS_ODBC_DatabasePassword = "DBPASSWD";
		public static readonly string VERITAS_ODBC_JOB_GUID ="JOB_GUID";
    
		public static readonly string VERITAS_ODBC_FAILED_LIST="FAILEDJOBSTATUSLIST";
		public static readonly string VERITAS_ODBC_WARN_LIST ="WARNINGJOBSTATUSLIST";
		public static readonly string VERITAS_ODBC_LAST_SCANNED = "LAST_SCANTIME";
		public static readonly string VERITAS_ODBC_Start_SCANNED = "start_time";

		public static readonly string VERITAS_ODBC_JobTimeOutHours="JOBTIMEOUTHOURS";

        // Oracle Monitor
        public static readonly string ORACLE_DB_Hostnanme = "Oracle.Hostname";
        public static readonly string ORACLE_DB_DatabasePort = "Oracle.Port";
        public static readonly string ORACLE_DB_DatabaseInstance = "Oracle.Instancename";
        public static readonly string ORACLE_DB_DatabaseName = "Oracle.Name";
        public static readonly string ORACLE_DB_DatabaseUsername = "Oracle.Username";
        public static readonly string ORACLE_DB_DatabasePassword = "Oracle.Password";
        public static readonly string ORACLE_DB_DatabaseQuery = "Oracle.Query";
        public static readonly string ORACLE_DB_DatabaseConnectionType = "Oracle.ConnectionType";
        public static readonly string ORACLE_DB_DatabaseServerType = "Oracle.ServerType";
        public static readonly string ORACLE_DB_Column = "Column.";
        public static readonly string ORACLE_DB_ColumnName = ".Name";
        public static readonly string ORACLE_DB_ColumnRegex = ".Regex";

        /// <summary>
        /// "Numeric." + "0" + ".Name" concatenates to exactly ORACLE_DB_Numeric.
        /// </summary>
        public static readonly string ORACLE_DB_ColumnNumeric = "Numeric.";

        public static readonly string ORACLE_DB_ConnectionTimeOut = "timeout_value";
        /// <summary>
        /// A distinct key from the connection timeout, so the two timeouts are stored separately.
        /// </summary>
        public static readonly string ORACLE_DB_QueryTimeOut = "query_timeout_value";

        public static readonly string ORACLE_DB_Numeric = "Numeric.0.Name";

        public static readonly string ORACLE_DB_ConnectionString = "Oracle.ConnectionString";

        /// <summary>
        /// Each placeholder is wrapped in square brackets, so none of them equals any plain key
        /// name in this class.
        /// </summary>
        public static readonly string ORACLE_USERNAME_VALUE = "[USERNAME_VALUE]";
        public static readonly string ORACLE_PASSWORD_VALUE = "[PASSWORD_VALUE]";
        /// <summary>
        /// Even the semicolon is bracketed as "[;]", so a bare ";" is not this token.
        /// </summary>
        public static readonly string ORACLE_SEMICOLON = "[;]";
        public static readonly string ORACLE_HOSTNAME_VALUE = "[HOSTNAME_VALUE]";
        public static readonly string ORACLE_PORT_VALUE = "[PORT_VALUE]";
        public static readonly string ORACLE_SERVER_TYPE_VALUE = "[SERVER_TYPE_VALUE]";
        public static readonly string ORACLE_SERVICE_NAME_VALUE = "[SERVICE_NAME_VALUE]";
        public static readonly string ORACLE_CONNECT_TIME_OUT_VALUE = "[CONNECT_TIME_OUT_VALUE]";

        /// <summary>
        /// Same text as EXEC_DISCO_JOB_TYPES.
        /// </summary>
        public static readonly string VERITAS_DISCO_JOB_TYPES = "JOB_TYPES";
        public static readonly string VERITAS_SEARCH_STRING  = "searchstring";
        public static readonly string VERITAS_SUFFIX = "suffix";
        public static readonly string VERITAS_DIRECTORY = "directory";
        public static readonly string VERITAS_OFFSET = "offset";
        /// <summary>
        /// Holds the same text as VERITAS_SEARCH_STRING.
        /// </summary>
        public static readonly string VERITAS_="searchstring";
        public static readonly string VERITAS_PREFIX = "prefix";
		public static readonly string VERITAS_JobStatusListFailed = "JobStatusListFailed";

		/// <summary>
		/// Lowercase with underscores, unlike the job status list keys around them.
		/// </summary>
		public static readonly string VERITAS_STATUS_SPEC = "status_spec";
		public static readonly string VERITAS_STARTTIME_SPEC = "starttime_spec";
		public static readonly string VERITAS_ENDTIME_SPEC = "endtime_spec";
		public static readonly string VERITAS_DATA_AMOUNT_SPEC = "dataamount_spec";
		public static readonly string VERITAS_JobStatusListWarning = "JobStatusListWarning";

        public static readonly string PROCESS_NAME = "ProcessName";

        public static readonly string SYSLOG_PREFIX = "SysLogPrefix";
        public static readonly string DATE_AT = "at";

        public static readonly string LOCAL_ASSET_SCAN_TYPE = "LocalAssetDiscoveryType";

        // AMT Wireless Management
        public static readonly string WIRELESS_MGMT_STATE = "AMTWirelessMgmtState";
        public static readonly string WIRELESS_MGMT_PROFILENAME = "AMTWirelessProfileName";

        // AMT Remote Execution
        public static readonly string KEY_FILETRANSFER_TIMEOUT = "RemoteExecutionTimeout";
        public static readonly string AMT_SCRIPT_FILENAME = "IntelAmtScriptFilename";
        public static readonly string AMT_SCRIPT_ARGS = "IntelAmtScriptArguments";
        public static readonly string REMOTE_EXECUTION_UTIL = "RemoteExecutionName";
        public static readonly string AMT_WD_GUID = "WD_GUID";
        public static readonly string AMT_LAST_RECORD = "last_record";
        
        //Asigra
        public static readonly string ASIGRA_DISCO_URI = "XATARGET_URI";
        public static readonly string ASIGRA_DISCO_PORT = "XAPORT";
        public static readonly string ASIGRA_DISCO_USERNAME = "XAUSERNAME";
        public static readonly string ASIGRA_DISCO_PASSWORD = "XAPASSWORD";
        public static readonly string ASIGRA_URI = "TargetURI";
        public static readonly string ASIGRA_PORT = "port";
        public static readonly string ASIGRA_USERNAME = "username";
        public static readonly string ASIGRA_PASSWORD = "password";
        public static readonly string ASIGRA_SET_ID = "backup_set_ID";
        public static readonly string ASIGRA_JOB_TIMEOUT = "job_timeout_hours";

        //SPX
        public static readonly string SPX_PORT = "spx_port";
        public static readonly string SPX_USERNAME = "spx_username";
        public static readonly string SPX_PASSWORD = "spx_password";
        public static readonly string SPX_JOBNAME = "spx_jobname";

        // This definition is for Agent Backup Exec ODBC Related Job or Module
        public static readonly string EXEC_DISCO_URI = "TARGET_URI";
		public static readonly string EXEC_DISCO_INSTANCE = "INSTANCE";
		public static readonly string EXEC_DISCO_DRIVER = "DRIVERNAME";
		public static readonly string EXEC_DISCO_DB = "DBNAME";
		public static readonly string EXEC_DISCO_PORT = "DBPORT";
		public static readonly string EXEC_DISCO_ACCOUNT = "DBACCOUNT";
		public static readonly string EXEC_DISCO_PASSWORD = "DBPASSWD";
        public static readonly string EXEC_DISCO_JOB_TYPES ="JOB_TYPES";
   
		// For MAX Backup specific

		public static readonly string MAX_BACKUP_PLUGIN = "MAX_BACKUP_PLUGIN";
		public static readonly string MAX_BACKUP_STATUS="MAX_BACKUP_STATUS";
		public static readonly string MAX_BACKUP_STATUS_DESC= "MAX_BACKUP_STATUS_DESC";
		public static readonly string MAX_BACKUP_TIME="MAX_BACKUP_TIME";
		public static readonly string MAX_SUCCESSFUL_BACKUP_TIME="MAX_SUCCESSFUL_BACKUP_TIME";
        public static readonly string MAX_TIME_SINCE_SUCCESS ="MAX_TIME_SINCE_SUCCESS";
		public static readonly string MAX_PROCESSED_SIZE="MAX_PROCESSED_SIZE";
		public static readonly string MAX_SELECTED_SIZE="MAX_SELECTED_SIZE";
		public static readonly string MAX_SENT_SIZE="MAX_SENT_SIZE";
		public static readonly string MAX_ERRORS_COUNT = "MAX_ERRORS_COUNT";
		public static readonly string MAX_REMOVED_COUNT = "MAX_REMOVED_COUNT";
		public static readonly string MAX_ARCHIVED = "MAX_ARCHIVED";
		public static readonly string MAX_COLORBAR="MAX_COLORBAR";



		// For COVE Backup specific

		public static readonly string COVE_BACKUP_PLUGIN = "COVE_BACKUP_PLUGIN";
		public static readonly string COVE_BACKUP_STATUS="COVE_BACKUP_STATUS";
		public static readonly string COVE_BACKUP_STATUS_DESC= "COVE_BACKUP_STATUS_DESC";
		public static readonly string COVE_BACKUP_TIME="COVE_BACKUP_TIME";
		public static readonly string COVE_SUCCESSFUL_BACKUP_TIME="COVE_SUCCESSFUL_BACKUP_TIME";
        public static readonly string COVE_TIME_SINCE_SUCCESS ="COVE_TIME_SINCE_SUCCESS";
		public static readonly string COVE_PROCESSED_SIZE="COVE_PROCESSED_SIZE";
		public static readonly string COVE_SELECTED_SIZE="COVE_SELECTED_SIZE";
		public static readonly string COVE_SENT_SIZE="COVE_SENT_SIZE";
		public static readonly string COVE_ERRORS_COUNT = "COVE_ERRORS_COUNT";
		public static readonly string COVE_REMOVED_COUNT = "COVE_REMOVED_COUNT";
		public static readonly string COVE_ARCHIVED = "COVE_ARCHIVED";
		public static readonly string COVE_COLORBAR="COVE_COLORBAR";

        /// <summary>
        /// The two texts differ, so the remote execution and service task names never match each
        /// other.
        /// </summary>
        public static readonly string Q_REMOTEEXECUTION_TASK = "RemoteExecution";
        public static readonly string Q_SERVICE_TASK = "ServiceExecution";

        // VMWare monitor specific keys
        public static readonly string VMware_CREDENTIALS = "VMware_credentials";
        public static readonly string VMware_ENABLED = "VMEnabled";
        public static readonly string VMware_CIM_CUSTOM_DISCO_PORTS="CimPortCustomScanList";
        public static readonly string VMware_WEB_CUSTOM_DISCO_PORTS="WebServiceCustomScanList";
        public static readonly string VMware_CIM_CUSTOM_DEFAULT_DISCO_PORTS="CimPortCustomDefaultList";
        public static readonly string VMware_WEB_CUSTOM_DEFAULT_DISCO_PORTS="WebServiceCustomDefaultList";
        /// <summary>
        /// These are flag keys distinct from the custom and default port list keys above.
        /// </summary>
        public static readonly string VMware_CIM_CUSTOM_DEFAULT_PORTS_FLAG = "CimPortScanDefault";
        public static readonly string VMware_WEB_CUSTOM_DEFAULT_PORTS_FLAG = "WebServiceScanDefault";
        public static readonly string VMware_USERNAME = "username";
        public static readonly string VMware_PASSWORD = "password";
        public static readonly string VMware_URI = "TargetURI";
        public static readonly string VMware_CIM_PORT = "cim_port";
        public static readonly string VMware_WEBPORT = "web_port";
        public static readonly string VMware_CACHETIMEOUT = "scan_interval";
        public static readonly string VMware_FAN_ID = "fan_ID";
        public static readonly string VMware_FAN_NAME = "fan_name";
        public static readonly string VMware_TEMPERATURESENSOR_ID = "sensor_ID";
        public static readonly string VMware_POWERSUPPLY_ID = "PS_ID";
        public static readonly string VMware_POWERSUPPLY_NAME = "PS_name";
        public static readonly string VMware_LOGICALDRIVE_ID = "drive_ID";
        public static readonly string VMware_PHYSICALDRIVE_ID = "drive_ID";
        public static readonly string VMware_PHYSICALDRIVE_NAME = "drive_name";
        public static readonly string VMware_RAID_ID = "controller_ID";
        public static readonly string VMware_RAID_NAME = "controller_name";
        public static readonly string VMware_NIC_ID = "NIC_ID";
        public static readonly string VMware_CPU_ID = "CPU_ID";
        public static readonly string VMware_HOST_ID = "host_ID";
        public static readonly string VMware_MEMORY_ID = "memory_ID";
        public static readonly string VMware_DATASTORE_ID = "datastore_ID";
        public static readonly string VMware_MAINTENANCEMODE_ID = "maintenanceMode_ID";
        public static readonly string VMware_LICENSING_ID = "host_ID";
        public static readonly string VMware_HOST_UUID="host_UUID";
        public static readonly string VMware_GUEST_ID = "GUEST_ID";

        // D2D monitor specific keys
        public static readonly string D2D_USERNAME = "username";
        public static readonly string D2D_PASSWORD = "password";

        // SSH credentials block name
        public static readonly string SSH_CREDENTIALS = "SSH_credentials";

        // OS Type
        public static readonly string MAC_DEVICE = "MacDevice";
        public static readonly string Linux_DEVICE = "LinuxDevice";

        // For Generic Error that shows up multiple place in the monitor
        public static string ERRRO_INVALID_CREDENTIALS = "Invalid credentials.";
	}
}
