/*
 * Names the windows_dhcp table with name and description columns, both in FIELDS, and keys it on
 * name alone.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class WindowsDHCP
    {
        public const string TABLE_NAME = "windows_dhcp";
        
        public const string FIELD_DHCPNAME = "name";
        public const string FIELD_DHCPDESCRIPTION = "description";

        public static readonly string[] FIELDS = 
        {
            FIELD_DHCPNAME,
            FIELD_DHCPDESCRIPTION
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_DHCPNAME, true)
        };

    }
}
