/*
 * Describes the patch_other table. It has the same column texts as CimPatchKeys except UpdateID,
 * so the only way to identify a row is by content. Both key sets use KBArticleIDs together with
 * Description.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class CimPatchOtherKeys
    {
        /// <summary>
        /// These names are static readonly rather than const, so they cannot appear in switch case
        /// labels or attribute arguments.
        /// </summary>
        public static readonly string TABLE_NAME = "patch_other";

        public static readonly string FIELD_TITLE = "Title";
        public static readonly string FIELD_DESCRIPTION = "Description";
        public static readonly string FIELD_PRODUCTS = "Products";
        public static readonly string FIELD_KB_ARTICLE_IDS = "KBArticleIDs";
        public static readonly string FIELD_MORE_INFO_URLS = "MoreInfoURLs";
        public static readonly string FIELD_CATEGORY = "Category";
        public static readonly string FIELD_INSTALLATION_RESULT = "InstallationResult";
        public static readonly string FIELD_RELEASE_DATE = "ReleaseDate";
        public static readonly string FIELD_INSTALLED_DATE = "InstalledDate";


        /// <summary>
        /// There are nine columns here; UpdateID, which CimPatchKeys lists first, has no
        /// counterpart in this table.
        /// </summary>
        public static readonly string[] FIELDS = new string[] 
        { 
            FIELD_TITLE,
            FIELD_DESCRIPTION,
            FIELD_PRODUCTS,
            FIELD_KB_ARTICLE_IDS,
            FIELD_MORE_INFO_URLS, 
            FIELD_CATEGORY, 
            FIELD_INSTALLATION_RESULT, 
            FIELD_RELEASE_DATE, 
            FIELD_INSTALLED_DATE 
        };

        /// <summary>
        /// This is a compound key: a row is identified by its KB article IDs together with its
        /// description, and both parts are passed with true.
        /// </summary>
        public static readonly CimKey[] KEYS_AGENT = new CimKey[] { new CimKey(FIELD_KB_ARTICLE_IDS, true), new CimKey(FIELD_DESCRIPTION, true) };

        /// <summary>
        /// This array holds the same two keys in the same order as KEYS_AGENT, but it is a separate
        /// array.
        /// </summary>
        public static readonly CimKey[] KEYS_PROBE = new CimKey[] { new CimKey(FIELD_KB_ARTICLE_IDS, true), new CimKey(FIELD_DESCRIPTION, true)};
    }
}
