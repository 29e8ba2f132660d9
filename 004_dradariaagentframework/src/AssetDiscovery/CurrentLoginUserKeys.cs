/*
 * Describes the currentloggedinuser table, which has a user name column and a domain column and
 * declares no key.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
   public static class CurrentLoginUserKeys
    {
       public const string TABLE_NAME = "currentloggedinuser";

        /// <summary>
        /// The column texts username and userdomain are the same ones LastLoginUserKeys uses.
        /// </summary>
        public const string FIELD_USER_NAME = "username";
        public const string FIELD_USER_DOMAIN = "userdomain";
        
        public static readonly string[] FIELDS = new string[]
        {
            FIELD_USER_NAME,
            FIELD_USER_DOMAIN
        };

        /// <summary>
        /// Empty: neither column is declared as a key.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
        };
    }
}
