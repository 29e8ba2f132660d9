/*
 * Describes the backupspxport table, which holds a single port column.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
   public static  class BackupSXPUserKeys
    {
       public const string TABLE_NAME = "backupspxport";

       public const string FIELD_PORT = "port";

       public static readonly string[] FIELDS = new string[]
        {
            FIELD_PORT
        };
        /// <summary>
        /// Empty: no column of this table is declared as a key, although FIELDS holds one.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
        };
    }
}
