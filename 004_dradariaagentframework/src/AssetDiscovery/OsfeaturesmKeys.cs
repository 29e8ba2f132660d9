/*
 * Describes the osfeatures table as name and value pairs: each row holds one name in pkey and its
 * value in pvalue, keyed on the name.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class OsfeaturesmKeys
    {
        public const string TABLE_NAME = "osfeatures";

        /// <summary>
        /// This constant and the three that follow are not listed in FIELDS, which holds only the
        /// pkey and pvalue columns.
        /// </summary>
        public const string FIELD_POWERSHELLVERSION = "PowerShellVersion";
        public const string FIELD_DOTNET_4_VERSION = "Dotnet_4_Version";
        public const string FIELD_DOTNET_2_VERSION = "Dotnet_2_Version";
        public const string FIELD_WINDOWS_UPDATE_CLIENT_INSTALLED_VERSION = "WindowsUpdateClientInstalledVersion";
        public const string PKEY_NAME = "pkey";
        public const string PKEY_VALUE = "pvalue"; // for representing each column with its value
        
        /// <summary>
        /// The table has just two columns, whatever the number of names stored in it.
        /// </summary>
        public static readonly string[] FIELDS =
        {
            PKEY_NAME,
            PKEY_VALUE
        };

        /// <summary>
        /// The key is the pkey column, so each name maps to one row.
        /// </summary>
        public static readonly CimKey[] KEYS = { new CimKey(PKEY_NAME, true) };
    }
}
