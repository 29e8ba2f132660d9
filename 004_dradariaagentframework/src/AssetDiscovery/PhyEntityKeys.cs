/*
 * Describes the PhyEntity table, with model, serial number, manufacturer and index columns, and
 * keys its rows on the index.
 */
using System;

namespace dradaria.agent.framework.AssetDiscovery
{
    public static class PhyEntityKeys
    {
        public const string TABLE_NAME = "PhyEntity";

        public const string FIELD_MODEL = "Model";
        /// <summary>
        /// The column text is Serialnumber, with a lower-case n, unlike the SerialNumber column in
        /// MotherboardKeys.
        /// </summary>
        public const string FIELD_SERIALNUMBER = "Serialnumber";
        public const string FIELD_MANUFACTURER = "Manufacturer";
        /// <summary>
        /// The column text is the plain Index, shared with CUCMKeys and MIBKeys.
        /// </summary>
        public const string FIELD_PHYENTITYINDEX = "Index";
        
        public static readonly string[] FIELDS = new string[]
        {
           FIELD_MODEL,
           FIELD_SERIALNUMBER,
           FIELD_MANUFACTURER,
           FIELD_PHYENTITYINDEX
        };
        /// <summary>
        /// The key is the index alone.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_PHYENTITYINDEX, true)
        };
    }
}
