/*
 * Names the windows_dns table with name and description columns, both in FIELDS, and keys it on
 * name alone.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class WindowsDNS
    {
        public const string TABLE_NAME = "windows_dns";
        
        public const string FIELD_DNSNAME = "name";
        public const string FIELD_DNSDESCRIPTION = "description";

        public static readonly string[] FIELDS = 
        {
            FIELD_DNSNAME,
            FIELD_DNSDESCRIPTION
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_DNSNAME, true)
        };

    }
}
