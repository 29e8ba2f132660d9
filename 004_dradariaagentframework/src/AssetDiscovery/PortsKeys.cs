/*
 * Describes the Port table, which maps a port to a service name and is keyed on the port.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class PortsKeys
    {
        /// <summary>
        /// The table name and FIELD_PORT share the same text, Port.
        /// </summary>
        public const string TABLE_NAME = "Port";

        public const string FIELD_PORT = "Port";
        public const string FIELD_SERVICE_NAME = "ServiceName";

        public static readonly string[] FIELDS = new string[]
        {            
            FIELD_PORT,
            FIELD_SERVICE_NAME,
        };
        /// <summary>
        /// The key is the port alone, so two services listed on the same port share a key value.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_PORT, true)
        };
    }
}
