/*
 * Describes the MediaAccessDevice table's eight columns, from identity and capacity to vendor and
 * drive name, and keys its rows on UniqueID.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class MediaAccessDeviceKeys
    {
        public const string TABLE_NAME = "MediaAccessDevice";

        public const string FIELD_UNIQUE_ID = "UniqueID";
        public const string FIELD_CAPABILITIES = "Capabilities";
        public const string FIELD_CAPACITY = "Capacity";
        public const string FIELD_MEDIA_TYPE = "MediaType";
        public const string FIELD_MODEL_NUMBER = "ModelNumber";
        public const string FIELD_SERIAL_NUMBER = "SerialNumber";
        public const string FIELD_VENDOR = "Vendor";
        /// <summary>
        /// The column text is drive_name, lower case with an underscore, unlike the PascalCase
        /// texts of the other columns in this class.
        /// </summary>
        public const string FIELD_NAME = "drive_name";

        /// <summary>
        /// All eight declared columns appear here in the order they are declared.
        /// </summary>
        public static readonly string[] FIELDS = new string[]
        {
            FIELD_UNIQUE_ID,
            FIELD_CAPABILITIES,
            FIELD_CAPACITY,
            FIELD_MEDIA_TYPE,
            FIELD_MODEL_NUMBER,
            FIELD_SERIAL_NUMBER,
            FIELD_VENDOR, 
            FIELD_NAME 
        };
        /// <summary>
        /// The key is UniqueID alone; the drive name is not part of it.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_UNIQUE_ID, true)
        };

    }
}
