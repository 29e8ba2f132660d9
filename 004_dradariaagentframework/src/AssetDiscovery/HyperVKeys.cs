/*
 * Names the hyperv_guest table with six columns in FIELDS and a key on the guest name alone.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class HyperVKeys
    {
        public const string TABLE_NAME = "hyperv_guest";
        public const string GUESTNAME = "guestname";
        public const string INSTALLDATE = "installdate";
        /// <summary>
        /// These column strings keep mixed casing, as StatusDescriptions, EnabledState and
        /// processID, unlike the lower-case ones around them, so case-sensitive lookups must match
        /// them exactly.
        /// </summary>
        public const string STATUSDESCRIPTION = "StatusDescriptions";
        public const string ENABLESTATE = "EnabledState";
        public const string PROCESSID = "processID";
        public const string NAMESPACE = "namespace";

        public static readonly string[] FIELDS = 
        {
            GUESTNAME,
            INSTALLDATE,
            STATUSDESCRIPTION,
            ENABLESTATE,
            PROCESSID,
            NAMESPACE
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(GUESTNAME, true)
        };
        
    }
}
