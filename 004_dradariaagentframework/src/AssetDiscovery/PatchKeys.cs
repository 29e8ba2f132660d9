/*
 * Describes the patch table's seventeen lower-case column names, from identity and text fields
 * through install behaviour and language support. Unlike most of the sibling classes, it declares
 * no KEYS array.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class PatchKeys
    {
        public const string TABLE_NAME = "patch";

        /// <summary>
        /// The column text patchguid is the same text that CimPatchNeeded uses for its column.
        /// </summary>
        public const string FIELD_PATCH_GUID = "patchguid";
        public const string FIELD_KB_NUMBERS = "kbnumbers";
        public const string FIELD_TITLE = "title";
        public const string FIELD_DESCRIPTION = "description";
        public const string FIELD_PRODUCTS = "products";
        public const string FIELD_INFO_URLS = "infourls";
        public const string FIELD_PUBLISHED_DATE = "publisheddate";

        /// <summary>
        /// This constant begins the second group of ten column names.
        /// </summary>
        public const string FIELD_CLASSIFICATION = "classification";
        public const string FIELD_SEVERITY = "severity";
        public const string FIELD_IS_UNINSTALL_SUPPORTED = "uninstallsupported";
        public const string FIELD_EULA = "eula";
        public const string FIELD_IS_REMOVABLE = "removable";
        public const string FIELD_RESTART_BEHAVIOUR = "restartbehavior";
        public const string FIELD_MAY_REQUEST_USER_INPUT = "mayrequestuserinput";
        public const string FIELD_MUST_BE_INSTALLED_EXCLUSIVELY = "mustbeinstalledexclusively";
        public const string FIELD_UPDATES_SUPERSEDED_BY_THIS_UPDATE = "updatessupersededbythisupdate";
        public const string FIELD_LANGUAGES_SUPPORTED = "languagessupported";

        /// <summary>
        /// All seventeen declared columns appear here in declaration order, starting with
        /// FIELD_PATCH_GUID.
        /// </summary>
        public static readonly string[] FIELDS = new string[]{
                                    FIELD_PATCH_GUID,
                                    FIELD_KB_NUMBERS,
                                    FIELD_TITLE,
                                    FIELD_DESCRIPTION,
                                    FIELD_PRODUCTS,
                                    FIELD_INFO_URLS,
                                    FIELD_PUBLISHED_DATE,
                                    FIELD_CLASSIFICATION,
                                    FIELD_SEVERITY,
                                    FIELD_IS_UNINSTALL_SUPPORTED,
                                    FIELD_EULA,
                                    FIELD_IS_REMOVABLE,
                                    FIELD_RESTART_BEHAVIOUR,
                                    FIELD_MAY_REQUEST_USER_INPUT,
                                    FIELD_MUST_BE_INSTALLED_EXCLUSIVELY,
                                    FIELD_UPDATES_SUPERSEDED_BY_THIS_UPDATE,
                                    FIELD_LANGUAGES_SUPPORTED
                                };
    }
}
