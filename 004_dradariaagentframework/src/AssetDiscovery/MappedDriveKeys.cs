/*
 * Describes the MappedDrive table, which pairs a drive name with its remote path.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class MappedDriveKeys
    {
        public const string TABLE_NAME = "MappedDrive";

        public const string FIELD_DRIVE_NAME = "DriveName";
        public const string FIELD_REMOTE_PATH = "RemotePath";

        public static readonly string[] FIELDS = new string[]
        {
            FIELD_DRIVE_NAME,
            FIELD_REMOTE_PATH
        };
        /// <summary>
        /// The key is the drive name alone; RemotePath is not part of it.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_DRIVE_NAME, true)
        };
    }
}
