/*
 * Describes the Motherboard table's five columns and declares no key for it.
 */
using System;

namespace dradaria.agent.framework.AssetDiscovery
{
    public static class MotherboardKeys
    {
        public const string TABLE_NAME = "Motherboard";

        public const string FIELD_MANUFACTURER = "Manufacturer";
        public const string FIELD_PRODUCT = "Product";
        public const string FIELD_VERSION = "Version";
        public const string FIELD_SERIAL_NUMBER = "SerialNumber";
        /// <summary>
        /// The column text is BiosVersion, which differs from the constant's name.
        /// </summary>
        public const string FIELD_BIOS_NUMBER = "BiosVersion";

        /// <summary>
        /// FIELD_PRODUCT is listed ahead of FIELD_MANUFACTURER, which reverses the declaration
        /// order.
        /// </summary>
        public static readonly string[] FIELDS = new string[]
        {
           FIELD_PRODUCT,
            FIELD_MANUFACTURER,
            FIELD_VERSION,
            FIELD_SERIAL_NUMBER,
            FIELD_BIOS_NUMBER
        };
        /// <summary>
        /// Empty: none of the five columns is declared as a key.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
        };
    }
}
