/*
 * Names the Memory table with seven module columns, listed in FIELDS in declaration order, and
 * keys rows on location plus serial number.
 */
using System;

namespace dradaria.agent.framework.AssetDiscovery
{
    /// <summary>
    /// A non-static class that holds only static and const members.
    /// </summary>
    public class RAMKeys
    {
        public const string TABLE_NAME = "Memory";

        public const string FIELD_LOCATION = "Location";
        public const string FIELD_PART_NUMBER = "PartNumber";
        public const string FIELD_SERIAL_NUMBER = "SerialNumber";
        public const string FIELD_TYPE = "Type";
        public const string FIELD_MANUFACTURER = "Manufacturer";
        public const string FIELD_SPEED = "Speed";
        public const string FIELD_CAPACITY = "Capacity";

        public static readonly string[] FIELDS = 
        {
            FIELD_LOCATION,
            FIELD_PART_NUMBER,
            FIELD_SERIAL_NUMBER,
            FIELD_TYPE,
            FIELD_MANUFACTURER,
            FIELD_SPEED,
            FIELD_CAPACITY
        };

        /// <summary>
        /// Part number, type, manufacturer, speed and capacity stay outside this two-column key.
        /// </summary>
        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_LOCATION, true),
            new CimKey(FIELD_SERIAL_NUMBER, true)
        };
    }
}
