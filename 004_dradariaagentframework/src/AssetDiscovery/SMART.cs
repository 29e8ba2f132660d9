/*
 * Names the smart_status table with drive name and status columns, keyed on drive name.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class SMART
    {
        public const string TABLE_NAME = "smart_status";
        public const string FIELD_DRIVENAME = "drivename";
        /// <summary>
        /// The constant is FIELD_SMARTSTATUS but the column string is just status.
        /// </summary>
        public const string FIELD_SMARTSTATUS = "status";

        public static readonly string[] FIELDS = 
        {
            FIELD_DRIVENAME,
            FIELD_SMARTSTATUS            
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_DRIVENAME, true)
        };
    }
}
