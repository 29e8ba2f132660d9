/*
 * Names the Probe_Login_Info table with UserName and Password columns, both of which form the key.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class ProbeCredentialKeys
    {
        public const string TABLE_NAME = "Probe_Login_Info";
        public static readonly string[] FIELDS = 
        { FIELD_USERNAME, FIELD_PASSWORD };
        public static readonly CimKey[] KEYS = 
        { new CimKey(FIELD_USERNAME, true), new CimKey(FIELD_PASSWORD, true) };
        public const string FIELD_USERNAME = "UserName";
        public const string FIELD_PASSWORD = "Password";
    }
}
