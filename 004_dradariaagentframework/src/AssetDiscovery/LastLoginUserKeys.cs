/*
 * Describes the lastloggedinuser table, with user name, domain and still-logged-in columns, and
 * declares no key.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
   public static  class LastLoginUserKeys
    {
       public const string TABLE_NAME = "lastloggedinuser";

       /// <summary>
       /// The column texts username and userdomain are the same ones CurrentLoginUserKeys uses.
       /// </summary>
       public const string FIELD_USER_NAME = "username";
        public const string FIELD_USER_DOMAIN = "userdomain";
        public const string FIELD_STILL_LOGGED_IN = "stillloggedin";
        public const string FIELD_STILL_SESSIONTYPE = "sessiontype";

       public static readonly string[] FIELDS = new string[]
        {
            FIELD_USER_NAME,
            FIELD_USER_DOMAIN,
            FIELD_STILL_LOGGED_IN
        };
        /// <summary>
        /// Empty: none of the columns is declared as a key.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
        };
    }
}
