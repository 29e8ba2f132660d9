/*
 * Names the veeamjobs table with job name, job type and instance UID columns, keyed on instance
 * UID rather than job name.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class VeeamJobs
    {
        public const string TABLE_NAME = "veeamjobs";
        public const string FIELD_VEEAMJOBNAME = "jobname";
        public const string FIELD_VEEAMJOBTYPE = "jobtype";
        public const string FIELD_VEEAMINSTANCEUID = "instanceuid";

        /// <summary>
        /// The trailing comma after the instance UID adds no element; FIELDS has three entries.
        /// </summary>
        public static readonly string[] FIELDS = 
        {
            FIELD_VEEAMJOBNAME,
            FIELD_VEEAMJOBTYPE,
            FIELD_VEEAMINSTANCEUID,       
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_VEEAMINSTANCEUID, true)
        };

    }
}
