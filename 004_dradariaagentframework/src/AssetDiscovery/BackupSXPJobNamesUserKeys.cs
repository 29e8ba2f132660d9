/*
 * Describes the backupspxjobname table, which has a single jobname column that also serves as its
 * only key.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class BackupSXPJobNamesUserKeys
    {
        public const string TABLE_NAME = "backupspxjobname";

        public const string FIELD_JOB_NAME = "jobname";
       

        public static readonly string[] FIELDS = new string[]
        {
             FIELD_JOB_NAME
        };
        /// <summary>
        /// The table's only column is also its whole key, passed with true.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {

            new CimKey(FIELD_JOB_NAME, true)
        };
    }
}
