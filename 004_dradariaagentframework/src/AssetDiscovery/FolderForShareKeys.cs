/*
 * Describes the FolderForShare table, which pairs a share name with its path.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class FolderForShareKeys
    {
        public const string TABLE_NAME = "FolderForShare";

        public const string FIELD_SHARE_NAME = "ShareName";
        public const string FIELD_PATH = "Path";
        

        public static readonly string[] FIELDS = new string[]
        {
            FIELD_SHARE_NAME,
            FIELD_PATH
        };

        /// <summary>
        /// The key is the share name alone; Path is not part of the key.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
             new CimKey(FIELD_SHARE_NAME, true)
        };

    }
}
