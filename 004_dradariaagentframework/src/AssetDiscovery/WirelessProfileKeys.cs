/*
 * Describes the amtwirelessprofiles table, which holds one wireless profile per row with its name,
 * SSID, authentication and encryption types, priority and pass phrase. It declares no key columns.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class WirelessProfileKeys
    {
        public const string TABLE_NAME = "amtwirelessprofiles";

        public const string FIELD_PROFILE_NAME = "profilename";
        public const string FIELD_SSID = "ssid";
        public const string FIELD_AUTHENTICATION_TYPE = "authenticationtype";
        public const string FIELD_ENCRYPTION_TYPE = "encryptiontype";
        public const string FIELD_PRIORITY = "priority";
        public const string FIELD_PASS_PHRASE = "passphrase";

        /// <summary>
        /// All six declared columns appear here in declaration order.
        /// </summary>
        public static readonly string[] FIELDS = new string[]
        {
            FIELD_PROFILE_NAME,
            FIELD_SSID,
            FIELD_AUTHENTICATION_TYPE,
            FIELD_ENCRYPTION_TYPE,
            FIELD_PRIORITY,
            FIELD_PASS_PHRASE
        };
        /// <summary>
        /// Empty: no column, including the profile name, is declared as a key.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {

        };

    }
}
