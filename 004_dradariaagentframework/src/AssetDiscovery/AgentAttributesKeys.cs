/*
 * Names the agent_attributes table as a name and a value column, with only name in KEYS.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class AgentAttributesKeys
    {
        public const string TABLE_NAME = "agent_attributes";
        
        /// <summary>
        /// FIELDS can use constants declared below it because const values are fixed at compile
        /// time, so their order does not matter.
        /// </summary>
        public static readonly string[] FIELDS = {
            FIELD_NAME,
            FIELD_VALUE
        };

        public static readonly CimKey[] KEYS = {
            new CimKey(FIELD_NAME, true)
        };

        public const string FIELD_NAME      = "name";
        public const string FIELD_VALUE     = "value";
    }
}
