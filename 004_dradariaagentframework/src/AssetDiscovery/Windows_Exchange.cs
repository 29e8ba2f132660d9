/*
 * Column names for the windows_exchange table: FIELDS lists five columns in declaration order, and
 * KEYS picks two of them.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class Windows_Exchange
    {
        public const string TABLE_NAME = "windows_exchange";

        public const string FIELD_NAME = "name";

        public const string FIELD_DESCRIPTION = "description";

        public const string FIELD_EXCHVERSION = "exchangeversion";

        public const string FIELD_EXCHDATABASENAME = "databasename";

        public const string FIELD_EXCHDATABASEINSTANCE = "databaseinstance";

        public static readonly string[] FIELDS = new string[] {
            FIELD_NAME,
            FIELD_DESCRIPTION,
            FIELD_EXCHVERSION,
            FIELD_EXCHDATABASENAME,
            FIELD_EXCHDATABASEINSTANCE
        };

        /// <summary>
        /// Database name and database instance together form the key, and the name and description
        /// columns are not keys; both key fields use the case-sensitive CimKey default.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
           new CimKey(FIELD_EXCHDATABASENAME),
           new CimKey(FIELD_EXCHDATABASEINSTANCE)
        };
    }
}
