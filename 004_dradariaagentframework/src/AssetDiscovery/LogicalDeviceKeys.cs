/*
 * Describes the LogicalDevice table's six columns and keys its rows on the volume name.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class LogicalDeviceKeys
    {
        public const string TABLE_NAME = "LogicalDevice";

        public const string FIELD_VOLUME_NAME = "VolumeName";
		public const string FIELD_MAX_CAPACITY = "MaxCapacity";
		public const string FIELD_PROVIDER_NAME = "ProviderName";
		public const string FIELD_DRIVE_TYPE = "DriveType";
        /// <summary>
        /// The column text StorageSNMPIndex uses upper-case SNMP, unlike the SWRunSNMPindex column
        /// in ServiceKeys.
        /// </summary>
        public const string FIELD_STORAGE_SNMP_INDEX = "StorageSNMPIndex"; 
		public const string FIELD_UNIQUE_ID = "UniqueID";

        public static readonly string[] FIELDS = new string[]
        {
            FIELD_VOLUME_NAME,
            FIELD_MAX_CAPACITY,
            FIELD_PROVIDER_NAME,
            FIELD_DRIVE_TYPE,
            FIELD_STORAGE_SNMP_INDEX,
            FIELD_UNIQUE_ID
        };
        /// <summary>
        /// The key is the volume name alone, so UniqueID and StorageSNMPIndex are not part of it.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_VOLUME_NAME, true)
        };
    }
}
