/*
 * Describes the MIBOID table, which holds an OID, an index and a value per row, and keys rows on
 * the OID and index together.
 */
using System;

namespace dradaria.agent.framework.AssetDiscovery
{
    public static class MIBKeys
    {
        /// <summary>
        /// The table name and FIELD_MIB_OID share the same text, MIBOID.
        /// </summary>
        public const string TABLE_NAME = "MIBOID";

        public const string FIELD_MIB_OID = "MIBOID";
        public const string FIELD_INDEX = "Index";
        public const string FIELD_VALUE = "Value";

        public static readonly string[] FIELDS = new string[]
        {            
            FIELD_MIB_OID,
            FIELD_INDEX,
            FIELD_VALUE
        };
        /// <summary>
        /// This is a compound key: the same OID can appear on several rows as long as each row has
        /// a different Index.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_MIB_OID, true),
            new CimKey(FIELD_INDEX, true)
        };
    }
}
