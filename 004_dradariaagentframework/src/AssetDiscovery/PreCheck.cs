/*
 * Names the cimdiscoveryhealth table: a discovery type column, six per-method columns and a
 * matching result column for each method, all thirteen listed in FIELDS.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class PreCheck
    {
        public const string TABLE_NAME = "cimdiscoveryhealth";

        public const string COLUMN_DISCOVERY_TYPE = "discoverytype";
        public const string COLUMN_WMI = "wmi";
        public const string COLUMN_REGISTRY_QUERIES = "registryqueries";
        public const string COLUMN_NET_BIOS = "netbios";
        public const string COLUMN_SNMP = "snmp";
        public const string COLUMN_ADMIN_SHARE = "adminshare";
        public const string COLUMN_SSH = "ssh";
        /// <summary>
        /// Each result column pairs with the column of the same stem above, for example wmi with
        /// wmiresult and ssh with sshresult.
        /// </summary>
        public const string COLUMN_WMI_RESULT = "wmiresult";
        public const string COLUMN_REGISTRY_QUERIES_RESULT = "registryqueriesresult";
        public const string COLUMN_NET_BIOS_RESULT = "netbiosresult";
        public const string COLUMN_SNMP_RESULT = "snmpresult";
        public const string COLUMN_ADMIN_SHARE_RESULT = "adminshareresult";
        public const string COLUMN_SSH_RESULT = "sshresult";

        public static readonly string[] FIELDS =
        {
            COLUMN_DISCOVERY_TYPE,
            COLUMN_WMI,
            COLUMN_REGISTRY_QUERIES,
            COLUMN_NET_BIOS,
            COLUMN_SNMP,
            COLUMN_ADMIN_SHARE,
            COLUMN_SSH,
            COLUMN_WMI_RESULT,
            COLUMN_REGISTRY_QUERIES_RESULT,
            COLUMN_NET_BIOS_RESULT,
            COLUMN_SNMP_RESULT,
            COLUMN_ADMIN_SHARE_RESULT,
            COLUMN_SSH_RESULT
        };

        /// <summary>
        /// KEYS is an empty array, not null, so callers iterating it get zero key columns for this
        /// table.
        /// </summary>
        public static readonly CimKey[] KEYS =
        {
        };
    }
}
