/*
 * Mirrors InterfaceKeys for the Interface_64 table. Every column text carries a 64 suffix, so
 * column names from InterfaceKeys do not match this table.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class InterfaceKeys64
    {
        public const string TABLE_NAME = "Interface_64";

        public const string FIELD_INTERFACE_PORT_64 = "InterfacePort64";
        public const string FIELD_INTERFACE_TYPE_ID_64 = "InterfaceTypeID64";
        /// <summary>
        /// The column text is ifIndex64, not ifIndex, so it differs from the InterfaceKeys index
        /// column.
        /// </summary>
        public const string FIELD_IF_INDEX_64 = "ifIndex64";
        public const string FIELD_IFALIAS_INT_64 = "ifAlias64";
        public const string FIELD_IFSPEED_INT_64 = "ifSpeed64";

        public static readonly string[] FIELDS = new string[]
        {
            FIELD_IF_INDEX_64,
            FIELD_INTERFACE_PORT_64,
            FIELD_INTERFACE_TYPE_ID_64,
            FIELD_IFALIAS_INT_64,
            FIELD_IFSPEED_INT_64
        };
        /// <summary>
        /// As in InterfaceKeys, the key is the index column alone.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_IF_INDEX_64,true)
        };
    }
}
