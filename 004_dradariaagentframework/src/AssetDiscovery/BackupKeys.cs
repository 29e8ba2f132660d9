/*
 * Describes two tables at once: BackupJob, whose columns are in BACKUPSET_FIELDS and key in
 * BACKUPSET_KEYS, and BackupDiscoConfig, whose columns are in BACKUPCONFIG_FIELDS and key in
 * BACKUPCONFIG_KEYS. Both tables carry a DiscoveryType column, declared twice under different
 * constant names with the same string.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public class BackupKeys
    {
        /// <summary>
        /// The arrays can sit above the constants they use because const members are resolved at
        /// compile time; textual order only matters between static readonly initializers.
        /// </summary>
        public static readonly string[] BACKUPSET_FIELDS = {
            BACKUP_DISCOVERYTYPE,
            BACKUP_JOBTYPE,
            BACKUP_JOBGUID,
            BACKUP_JOBNAME,
            BACKUP_DEVICENAME,
            BACKUP_SETDESC,
            BACKUP_JOBSCHEDULE,
            BACKUP_CURSTAT,
            BACKUP_PREVSTAT
        };

        public static readonly string[] BACKUPCONFIG_FIELDS = {
            BACKUP_CONFIG_DISCOVERYTYPE,
            BACKUP_CONFIG_TARGETURI,
            BACKUP_CONFIG_INSTANCE,
            BACKUP_CONFIG_DBNAME,
            BACKUP_CONFIG_PORT,
            BACKUP_CONFIG_ACCOUNT,
            BACKUP_CONFIG_PASSWORD,
            BACKUP_CONFIG_JOBTYPES
        };

        /// <summary>
        /// The job key combines discovery type and job GUID; name, device, description, schedule
        /// and both status columns stay outside it.
        /// </summary>
        public static readonly CimKey[] BACKUPSET_KEYS = 
        {
            new CimKey(BACKUP_DISCOVERYTYPE, true),
            new CimKey(BACKUP_JOBGUID, true)
        };
        
        public static readonly CimKey[] BACKUPCONFIG_KEYS = 
        {
            new CimKey(BACKUP_CONFIG_DISCOVERYTYPE, true)
        };
        
        /// <summary>
        /// These two strings appear in neither FIELDS array; they are plain values offered to
        /// callers, not column names.
        /// </summary>
        public const string DISCOVERY_TYPE_BACKUP_EXEC = "BackupExec";
        public const string DISCOVERY_TYPE_XILOCORE_ASIGRA = "XABackup";

        public const string TABLE_NAME_BACKUP_DATA = "BackupJob";
        public const string TABLE_NAME_BACKUP_CONFIG = "BackupDiscoConfig";

        public const string BACKUP_JOBTYPE = "JobType";
        public const string BACKUP_DISCOVERYTYPE = "DiscoveryType";
        public const string BACKUP_JOBGUID = "JobGuid";

        public const string BACKUP_JOBNAME = "JobName";
        public const string BACKUP_DEVICENAME = "DeviceName";
        public const string BACKUP_SETDESC = "SetDesc";

        public const string BACKUP_JOBSCHEDULE = "JobSchedule";
        public const string BACKUP_CURSTAT = "CurStat";
        public const string BACKUP_PREVSTAT = "PrevStat";

        public const string BACKUP_CONFIG_DISCOVERYTYPE = "DiscoveryType";
        public const string BACKUP_CONFIG_TARGETURI = "TargetURI";
        public const string BACKUP_CONFIG_INSTANCE = "Instance";
        public const string BACKUP_CONFIG_DBNAME = "DBName";
        public const string BACKUP_CONFIG_PORT = "Port";
        public const string BACKUP_CONFIG_ACCOUNT = "Account";
        public const string BACKUP_CONFIG_PASSWORD = "Password";
        public const string BACKUP_CONFIG_JOBTYPES = "JobTypes";
    }
}
