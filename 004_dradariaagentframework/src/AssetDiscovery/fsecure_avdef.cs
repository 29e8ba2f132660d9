/*
 * Column names for the fsecure_avdef table, with FIELDS listing all five columns and KEYS naming
 * which of them is the key.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class fsecure_avdef
    {
        public const string TABLE_NAME = "fsecure_avdef";

        public const string FIELD_ENGINEID = "engineid";

        public const string FIELD_ENGINENAME = "enginename";

        public const string FIELD_ENGINEVERSION = "engineversion";

        public const string FIELD_UPDATESERIALNUMBER = "updateserialnumber";

        public const string FIELD_UPDATETIME = "updatetime";

        public static readonly string[] FIELDS = new string[] { 
                FIELD_ENGINEID,
                FIELD_ENGINENAME,
                FIELD_ENGINEVERSION,
                FIELD_UPDATESERIALNUMBER,
                FIELD_UPDATETIME
        };

        /// <summary>
        /// Only the engine id is a key, compared case-sensitively by default; the name, version,
        /// serial number and update time columns are not keys.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[] {
                new CimKey(FIELD_ENGINEID)
        };
    }
}
