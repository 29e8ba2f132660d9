/*
 * Names the codedropresults table and its five columns, with a key of appliance ID plus code drop
 * name.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class CodeDropStatusKeys
    {
        public const string TABLE_NAME              = "codedropresults";
        public const string CODEDROP_APPLIANCEID    = "applianceid";
        public const string CODEDROP_NAME           = "codedrop_name";
        public const string CODEDROP_STATUS         = "codedrop_status";
        public const string CODEDROP_TIME           = "codedrop_time";
        public const string CODEDROP_DESCRIPTION    = "codedrop_desc";
        
        public static readonly string[] FIELDS = {
            CODEDROP_APPLIANCEID,
            CODEDROP_NAME,
            CODEDROP_STATUS,
            CODEDROP_TIME,
            CODEDROP_DESCRIPTION
        };

        /// <summary>
        /// Status, time and description stay outside this two-column key.
        /// </summary>
        public static readonly CimKey[] KEYS = {
            new CimKey(CODEDROP_APPLIANCEID, true),
            new CimKey(CODEDROP_NAME, true)
        };
    }
}
