/*
 * Describes the CIMService table's six columns, from service and executable names through startup
 * type, account and caption. Rows are keyed on the service name and executable name.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class ServiceKeys
    {
        public const string TABLE_NAME = "CIMService";

        public const string FIELD_SERVICE_NAME = "ServiceName";
        public const string FIELD_EXECUTABLE_NAME = "ExecutableName";
        public const string FIELD_STARTUP_TYPE = "StartupType";
        public const string FIELD_USER_ACCOUNT = "UserAccount";
        public const string FIELD_CAPTION = "Caption";
        /// <summary>
        /// The column text SWRunSNMPindex has a lower-case i in index.
        /// </summary>
        public const string FIELD_SW_RUN_SNMP_INDEX = "SWRunSNMPindex"; 

        public static readonly string[] FIELDS = new string[]
        {
            FIELD_SERVICE_NAME,
            FIELD_EXECUTABLE_NAME,
            FIELD_STARTUP_TYPE,
            FIELD_USER_ACCOUNT,
            FIELD_CAPTION,
            FIELD_SW_RUN_SNMP_INDEX
        };
        
        /// <summary>
        /// These are the only keys in this folder passed with false rather than true. The key is
        /// compound: the service name plus the executable name.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_SERVICE_NAME, false),
            new CimKey(FIELD_EXECUTABLE_NAME, false)
        };
    }
}
