/*
 * Names the MAXBMDeviceInfo table with username, password and partner name columns; the key is the
 * username and password pair, leaving partner name outside it.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class MAXBMDeviceKeys
    {
        public const string TABLE_NAME = "MAXBMDeviceInfo";
        public const string MAXBM_USER = "Username";
        public const string MAXBM_PASS = "Password";
        public const string MAXBM_PARTNER="PartnerName";
        public static readonly string[] FIELDS = {
            MAXBM_USER,MAXBM_PASS,MAXBM_PARTNER
        };
        public static readonly CimKey[] KEYS = {
            new CimKey(MAXBM_USER, true),
            new CimKey(MAXBM_PASS, true),
        };
    }
}
