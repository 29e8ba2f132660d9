/*
 * Names the snmpdiscoveryresult table with eleven settings columns, all in FIELDS, and declares no
 * key columns.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class SnmpDiscoveryResultKeys
    {
        public const string TABLE_NAME = "snmpdiscoveryresult";

        public const string FIELD_VERSION = "version";

        public const string FIELD_COMMUNITY = "community";

        /// <summary>
        /// From here the column strings are camelCase, such as userName and contextName, while
        /// version, community, timeout, retry and port are lower case; they must be used exactly as
        /// written.
        /// </summary>
        public const string FIELD_USERNAME = "userName";

        public const string FIELD_CONTEXTNAME = "contextName";

        public const string FIELD_AUTHTYPE = "authType";

        public const string FIELD_AUTHPASSWORD = "authPassword";

        public const string FIELD_ENCRYPTIONTYPE = "encryptionType";

        public const string FIELD_ENCRYPTIONPASSWORD = "encryptionPassword";

        public const string FIELD_TIMEOUT = "timeout";

        public const string FIELD_RETRY = "retry";

        public const string FIELD_PORT = "port";

        public static readonly string[] FIELDS =
        {
            FIELD_VERSION,
            FIELD_COMMUNITY,
            FIELD_USERNAME,
            FIELD_CONTEXTNAME,
            FIELD_AUTHTYPE,
            FIELD_AUTHPASSWORD,
            FIELD_ENCRYPTIONTYPE,
            FIELD_ENCRYPTIONPASSWORD,
            FIELD_TIMEOUT,
            FIELD_RETRY,
            FIELD_PORT
        };

        /// <summary>
        /// An empty array rather than null, so code reading KEYS sees zero entries.
        /// </summary>
        public static readonly CimKey[] KEYS =
        {
        };
    }
}
