/*
 * Names the ShadowProtectJobs table, whose single JobName column is both its only field and its
 * key.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public class ShadowProtectBackupKeys
    {
        public const string TABLE_NAME = "ShadowProtectJobs";

        public static readonly string[] FIELDS = 
        {
            FIELD_JOB_NAME
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_JOB_NAME, true)
        };

        public const string FIELD_JOB_NAME = "JobName";
    }
}
