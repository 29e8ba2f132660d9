/*
 * Describes the Patch table's ten columns and provides two alternative key sets over it. One set
 * keys rows on the update ID and the other keys them on the description.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class CimPatchKeys
    {
        /// <summary>
        /// These names are static readonly rather than const. Unlike the const fields in the
        /// sibling classes, they cannot be used in switch case labels or attribute arguments.
        /// </summary>
        public static readonly string TABLE_NAME = "Patch";

        public static readonly string FIELD_TITLE = "Title";
        public static readonly string FIELD_DESCRIPTION = "Description";
        public static readonly string FIELD_PRODUCTS = "Products";
        public static readonly string FIELD_KB_ARTICLE_IDS = "KBArticleIDs";
        public static readonly string FIELD_MORE_INFO_URLS = "MoreInfoURLs";
        public static readonly string FIELD_CATEGORY = "Category";
        public static readonly string FIELD_INSTALLATION_RESULT = "InstallationResult";
        public static readonly string FIELD_RELEASE_DATE = "ReleaseDate";
        public static readonly string FIELD_INSTALLED_DATE = "InstalledDate";
        public static readonly string FIELD_UPDATE_ID = "UpdateID";

        /// <summary>
        /// FIELD_UPDATE_ID is moved to the front of the column list, ahead of the order in which
        /// the fields are declared.
        /// </summary>
        public static readonly string[] FIELDS = new string[]
        {
            FIELD_UPDATE_ID,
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
        /// The agent key set identifies a patch row by UpdateID alone.
        /// </summary>
        public static readonly CimKey[] KEYS_AGENT = new CimKey[]
        {
            new CimKey(FIELD_UPDATE_ID, true)
        };

        /// <summary>
        /// The probe key set identifies rows of the same table by Description instead of UpdateID.
        /// </summary>
        public static readonly CimKey[] KEYS_PROBE = new CimKey[]
        {
            new CimKey(FIELD_DESCRIPTION, true)
        };
    }
}
