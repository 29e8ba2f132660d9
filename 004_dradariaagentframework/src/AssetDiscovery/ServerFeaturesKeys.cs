/*
 * Names the ServerFeature table with Name, ID and ParentID columns and keys it on ID alone.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public class ServerFeaturesKeys
    {
        public const string TABLE_NAME = "ServerFeature";
        public const string FEATURE_NAME = "Name";
        public static readonly string[] FIELDS = {
            FEATURE_NAME , FEATURE_ID, FEATURE_PARENT_ID
        };

        public static readonly CimKey[] KEYS = {
             new CimKey(FEATURE_ID, true)
        };

        /// <summary>
        /// These constants sit below the arrays that use them, which const members allow.
        /// </summary>
        public const string FEATURE_ID = "ID";
        public const string FEATURE_PARENT_ID = "ParentID";
    }
}
