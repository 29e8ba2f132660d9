/*
 * Names the application_pool table, whose pool name and state columns are listed in FIELDS and
 * whose key is the name column alone.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class ApplicationPool
    {
        public const string TABLE_NAME = "application_pool";
        /// <summary>
        /// The pool name is stored under the column string name, not poolname.
        /// </summary>
        public const string FIELD_POOLNAME = "name";
        public const string FIELD_POOLSTATE = "poolstate";

        public static readonly string[] FIELDS = 
        {
            FIELD_POOLNAME,
            FIELD_POOLSTATE           
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_POOLNAME, true)
        };
    }
}
