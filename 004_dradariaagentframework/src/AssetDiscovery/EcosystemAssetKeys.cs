/*
 * Groups a table name, four endpoint constants, their listed order, and a key set for ecosystem
 * asset data. Unlike the other key holders here, this class is not static and has a public
 * constructor, although all of its fields are const or static.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public class EcosystemAssetKeys
    {
        /// <summary>
        /// The constructor does nothing, and instances carry no state of their own.
        /// </summary>
        public EcosystemAssetKeys()
       {
       }
        
        public const string TABLE_NAME_ECOSYSTEM_ASSET_DATA = "EcosystemAssetData";


        public const string ENDPOINT_AGENT_ID = "";
        public const string ENDPOINT_AGENT_VERSION = "";
        public const string ENDPOINT_MANAGEMENT_SITE = "";
        public const string ENDPOINT_MANAGEMENT_URL = "";


        /// <summary>
        /// Holds the four endpoint constants in the order they are declared.
        /// </summary>
        public static readonly string[] ECOSYSTEM_ASSET_FIELDS = new string[]
        {
            ENDPOINT_AGENT_ID,
            ENDPOINT_AGENT_VERSION,
            ENDPOINT_MANAGEMENT_SITE,
            ENDPOINT_MANAGEMENT_URL
        };
        /// <summary>
        /// Only the agent ID and agent version constants are keys; each is passed with true.
        /// </summary>
        public static readonly CimKey[] ECOSYSTEM_ASSET_KEYS = new CimKey[]
        {
            new CimKey(ENDPOINT_AGENT_ID, true),
            new CimKey(ENDPOINT_AGENT_VERSION, true)
        };
    }
}
