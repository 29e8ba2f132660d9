/*
 * Column names for the googleprofiles table, grouped into FIELDS, which lists all five, and KEYS,
 * which picks two of them.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public class GoogleChromeProfileKeys
    {
        public const string TABLE_NAME = "googleprofiles";

        public const string FIELD_LAST_ACTIVE_TIME = "activetime";

        public const string FIELD_GAIA_ID = "gaiaid";

        public const string FIELD_GAIA_FULLNAME = "gaianame";

        /// <summary>
        /// The constant's name and its column value differ: the email field is stored under the
        /// column "username".
        /// </summary>
        public const string FIELD_EMAIL = "username";

        public const string FIELD_PROFILE = "profile";

        public static readonly string[] FIELDS = new string[] {            
            FIELD_EMAIL,
            FIELD_PROFILE,
            FIELD_GAIA_ID,
            FIELD_GAIA_FULLNAME, 
            FIELD_LAST_ACTIVE_TIME
        };

        /// <summary>
        /// Profile and Gaia id together form the key, and both are compared case-sensitively.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_PROFILE),
            new CimKey(FIELD_GAIA_ID)
        };
    }
}
