/*
 * Declares four static classes of identical shape, one per cluster table: each names its table, a
 * name and a description column, lists both in FIELDS and keys on name alone. Because every class
 * uses the same two column strings, only TABLE_NAME tells their rows apart; the constant names are
 * the only other difference.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class WindowsClusterGroup
    {
        public const string TABLE_NAME = "windows_clustergroup";
        
        public const string FIELD_CLUSTERNAME = "name";
        public const string FIELD_CLUSTERDESCRIPTION = "description";

        public static readonly string[] FIELDS = 
        {
            FIELD_CLUSTERNAME,
            FIELD_CLUSTERDESCRIPTION
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_CLUSTERNAME, true)
        };
    }   

    /// <summary>
    /// Its constants keep the spelling FIELD_CLUSTERNETWORKINTERFACERNAME, which callers must use
    /// exactly.
    /// </summary>
    public static class WindowsClusterNetworkInterface
    {
        public const string TABLE_NAME = "windows_clusternetworkinterface";
        
        public const string FIELD_CLUSTERNETWORKINTERFACERNAME = "name";
        public const string FIELD_CLUSTERNETWORKINTERFACEDESCRIPTION = "description";

        public static readonly string[] FIELDS = 
        {
            FIELD_CLUSTERNETWORKINTERFACERNAME,
            FIELD_CLUSTERNETWORKINTERFACEDESCRIPTION
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey( FIELD_CLUSTERNETWORKINTERFACERNAME, true)
        };
    }

    public static class WindowsClusterNetwork
    {
        public const string TABLE_NAME = "windows_clusternetwork";
        
        /// <summary>
        /// The constant names read FIELD_CLUSTENETWORKRNAME and FIELD_CLUSTERNETWORKEDESCRIPTION,
        /// and code outside must use these spellings, though the column strings are plain name and
        /// description.
        /// </summary>
        public const string FIELD_CLUSTENETWORKRNAME = "name";
        public const string FIELD_CLUSTERNETWORKEDESCRIPTION= "description";

        public static readonly string[] FIELDS = 
        {
            FIELD_CLUSTENETWORKRNAME,
            FIELD_CLUSTERNETWORKEDESCRIPTION
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey( FIELD_CLUSTENETWORKRNAME, true)
        };
    }

    /// <summary>
    /// Same two columns again, under node-specific constant names.
    /// </summary>
    public static class WindowsClusterNode
    {
        public const string TABLE_NAME = "windows_clusternode";
        
        public const string FIELD_CLUSTERNODENAME = "name";
        public const string FIELD_CLUSTERNODEDESCRIPTION = "description";

        public static readonly string[] FIELDS = 
        {
            FIELD_CLUSTERNODENAME,
            FIELD_CLUSTERNODEDESCRIPTION
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey( FIELD_CLUSTERNODENAME, true)
        };
    }
}
