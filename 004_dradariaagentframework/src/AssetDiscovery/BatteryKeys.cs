/*
 * Defines the Battery table's name, its nine column names and their listed order. Only the battery
 * name is declared as a key column.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class BatteryKeys
    {
        public const string TABLE_NAME = "Battery";

        public const string FIELD_DEVICE_ID = "BatteryDeviceID";
        public const string FIELD_BATTERY_NAME = "BatteryName";
        public const string FIELD_DESCRIPTION = "Description";
        public const string FIELD_CHEMISTRY = "Chemistry";
        public const string FIELD_DESIGN_VOLTAGE = "DesignVoltage";
        public const string FIELD_DESIGN_CAPACITY = "DesignCapacity";
        public const string FIELD_LOCATION = "Location";
        public const string FIELD_MANUFACTURER = "Manufacturer";
        /// <summary>
        /// The column text is ManufacturerDate, which differs from the constant's spelling; code
        /// that matches columns by string must use this exact text.
        /// </summary>
        public const string FIELD_MANUFACTUREDATE = "ManufacturerDate";


        /// <summary>
        /// All nine columns appear here, with FIELD_BATTERY_NAME first even though FIELD_DEVICE_ID
        /// is declared first.
        /// </summary>
        public static readonly string[] FIELDS = new string[]
        {

            FIELD_BATTERY_NAME,
            FIELD_DEVICE_ID,
            FIELD_DESCRIPTION,
            FIELD_CHEMISTRY,
            FIELD_DESIGN_VOLTAGE,
            FIELD_DESIGN_CAPACITY,
            FIELD_LOCATION,
            FIELD_MANUFACTURER,
            FIELD_MANUFACTUREDATE


        };
        /// <summary>
        /// The key holds only the battery name; the BatteryDeviceID column is not part of it.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
           new CimKey(FIELD_BATTERY_NAME, true)
        };
    }
}
