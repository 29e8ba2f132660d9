/*
 * Describes the NetworkAdapter table's eight columns and keys each row on MAC address and adapter
 * ID together.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class NetworkAdapterKeys
    {
        public const string TABLE_NAME = "NetworkAdapter";

        public const string FIELD_ADAPTER_ID = "AdapterID";
        public const string FIELD_MAC_ADDRESS = "MACAddress";
        public const string FIELD_DESCRIPTION = "Description";
        public const string FIELD_WAKEONLAN = "WakeOnLan";
        /// <summary>
        /// The column text is SpeedMb, which differs from the constant's name.
        /// </summary>
        public const string FIELD_SPEED = "SpeedMb";
        public const string FIELD_ADAPTERTYPE = "AdapterType";
        public const string FIELD_MANUFACTURER = "Manufacturer";
        public const string FIELD_PNPDEVICEID = "PNPDeviceID";

        /// <summary>
        /// This array uses the short array initializer without new string[], which builds the same
        /// string array. MACAddress is listed first.
        /// </summary>
        public static readonly string[] FIELDS =
        {
            FIELD_MAC_ADDRESS,
            FIELD_ADAPTER_ID,
            FIELD_DESCRIPTION,
            FIELD_WAKEONLAN,
            FIELD_SPEED,
            FIELD_ADAPTERTYPE,
            FIELD_MANUFACTURER,
            FIELD_PNPDEVICEID
        };

        /// <summary>
        /// This is a two-part key, MAC address plus adapter ID, and each part is passed with true.
        /// </summary>
        public static readonly CimKey[] KEYS =
        {
            new CimKey(FIELD_MAC_ADDRESS, true),
            new CimKey(FIELD_ADAPTER_ID, true)
        };
    }
}
