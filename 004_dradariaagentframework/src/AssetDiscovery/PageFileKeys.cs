/*
 * Describes the PageFile table, which holds a file name and its size.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static  class PageFileKeys
    {
        public const string TABLE_NAME = "PageFile";

        public const string FIELD_FILE_NAME = "FileName";
        public const string FIELD_FILE_SIZE = "FileSize";


        public static readonly string[] FIELDS = new string[]
        {
            FIELD_FILE_NAME,
            FIELD_FILE_SIZE
        };
        /// <summary>
        /// The key is the file name alone; FileSize is not part of it.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
             new CimKey(FIELD_FILE_NAME, true)
        };
    }
}
