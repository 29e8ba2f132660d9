/*
 * Names the webservice table with name and description columns, keyed on name.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class WebService
    {
        public const string TABLE_NAME = "webservice";
        /// <summary>
        /// Same name and description strings as the cluster, FTP, DHCP and DNS tables; only
        /// TABLE_NAME keeps them apart.
        /// </summary>
        public const string FIELD_WEBSERVICENAME = "name";
        public const string FIELD_DESCRIPTION = "description";

        public static readonly string[] FIELDS = 
        {
            FIELD_WEBSERVICENAME,
            FIELD_DESCRIPTION            
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_WEBSERVICENAME, true)
        };
    }
}
