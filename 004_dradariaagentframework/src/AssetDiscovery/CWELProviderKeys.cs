/*
 * Names the cwelprovider table and its fifteen column strings, all listed in FIELDS in declaration
 * order, with a three-column KEYS set.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class CWELProviderKeys
    {
        public const string TABLE_NAME = "cwelprovider";
        
        public const string PROVIDER_NAME = "providername";
        public const string DISPLAY_NAME = "displayname";
        public const string DISPLAY_PATH = "displaypath";
        public const string PARENT_NAME = "parentname";        
        public const string LEAF_NODE = "leafnode";
        public const string ROOT_NODE = "rootnode";
        public const string SIZE = "size";
        public const string COUNT = "count";        
        public const string FILE_NAME = "filename";
        public const string LAST_ACCESS_TIME = "lastaccesstime";
        public const string IS_LOG_FULL = "islogfull";
        public const string LAST_WRITE_TIME = "lastwritetime";
        public const string OLDEST_RECORD_NUMBER = "oldestrecordnumber";
        public const string ATTRIBUTES = "attributes";
        public const string LOG_LEVELS = "loglevels";
        


        /// <summary>
        /// The trailing comma after LOG_LEVELS is allowed by C# array initializers and adds no
        /// element.
        /// </summary>
        public static readonly string[] FIELDS = 
        {
            PROVIDER_NAME, 
            DISPLAY_NAME,  
            DISPLAY_PATH,  
            PARENT_NAME, 
            LEAF_NODE,  
            ROOT_NODE,  
            SIZE,  
            COUNT,  
            FILE_NAME, 
            LAST_ACCESS_TIME, 
            IS_LOG_FULL, 
            LAST_WRITE_TIME, 
            OLDEST_RECORD_NUMBER, 
            ATTRIBUTES, 
            LOG_LEVELS, 
        };

        /// <summary>
        /// The key joins provider name, parent name and display name; display path, file name and
        /// the size, count, time and flag columns are left out of it.
        /// </summary>
        public static readonly CimKey[] KEYS = 
        {
            new CimKey(PROVIDER_NAME, true),
            new CimKey(PARENT_NAME, true),
            new CimKey(DISPLAY_NAME, true)
        };

    }
}
