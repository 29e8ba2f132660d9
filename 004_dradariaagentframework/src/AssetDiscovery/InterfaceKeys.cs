/*
 * Describes the Interface table's five columns and keys its rows on the interface index column.
 * InterfaceKeys64 mirrors this class for the Interface_64 table.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class InterfaceKeys
    {
        public const string TABLE_NAME = "Interface";

        public const string FIELD_INTERFACE_PORT = "InterfacePort";
        public const string FIELD_INTERFACE_TYPE_ID = "InterfaceTypeID";
        /// <summary>
        /// The column text starts in lower case (ifIndex), as do ifAlias and ifSpeed, unlike the
        /// other columns here.
        /// </summary>
        public const string FIELD_IF_INDEX = "ifIndex";
        public const string FIELD_IFALIAS_INT = "ifAlias";
        public const string FIELD_IFSPEED_INT = "ifSpeed";

        /// <summary>
        /// The index column is listed first, ahead of the declaration order.
        /// </summary>
        public static readonly string[] FIELDS = new string[]
        {
            FIELD_IF_INDEX,
            FIELD_INTERFACE_PORT,
            FIELD_INTERFACE_TYPE_ID,
            FIELD_IFALIAS_INT,
            FIELD_IFSPEED_INT
        };
        /// <summary>
        /// The key is the interface index alone.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_IF_INDEX,true)
        };
    }
}
