/*
 * Names the Windowsbackup table with next, last and scheduled backup columns.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class WindowsBackup
    {
        public const string TABLE_NAME = "Windowsbackup";

        public const string FIELD_NEXTBACKUPTIME = "nextbackuptime";
        public const string FIELD_LASTBACKUPTIME = "lastbackuptime";
        public const string FIELD_SCHEDULEBACKUP = "scheduledbackup";

        public static readonly string[] FIELDS =
        {
            FIELD_NEXTBACKUPTIME,
            FIELD_LASTBACKUPTIME,
            FIELD_SCHEDULEBACKUP
        };

        /// <summary>
        /// Only scheduledbackup is in the key, so the two time columns stay outside it; the
        /// trailing comma adds no element.
        /// </summary>
        public static readonly CimKey[] KEYS =
        {
            new CimKey(FIELD_SCHEDULEBACKUP, true),
        };
    }
}
