/*
 * Names the vmware_login_info table with five connection columns, keyed on username plus password;
 * port, HTTPS flag and server type stay outside the key.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class VMwareLoginKeys
    {
        public const string TABLE_NAME = "vmware_login_info";

        public static readonly string[] VMWARE_LOGIN_FIELDS = {
            USERNAME,
            PASSWORD,
            PORTWS,
            HTTPS,
            SERVERTYPE
        };

        public static readonly CimKey[] VMWARE_LOGIN_KEYS = {
            new CimKey(USERNAME, true),
            new CimKey(PASSWORD, true)
        };

        public const string USERNAME = "Username";
        public const string PASSWORD = "Password";
        /// <summary>
        /// The column strings PortWebServices and IsHttps differ from the PORTWS and HTTPS constant
        /// names.
        /// </summary>
        public const string PORTWS   = "PortWebServices";
        public const string HTTPS    = "IsHttps";
        public const string SERVERTYPE = "ServerType";
    }

}
