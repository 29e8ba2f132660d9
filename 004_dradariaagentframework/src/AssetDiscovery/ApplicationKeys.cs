/*
 * Defines the Application table's name, its seven column names, the order in which those columns
 * are listed, and which columns make up a row's key. Code that reads or writes this table can
 * refer to columns through these constants instead of repeating the literal strings.
 */
using System;

namespace dradaria.agent.framework.AssetDiscovery
{
    public static class ApplicationKeys
    {
        public const string TABLE_NAME = "Application";

        public const string FIELD_DISPLAY_NAME = "DisplayName";
        public const string FIELD_PUBLISHER = "Publisher";
        public const string FIELD_VERSION = "Version";
        public const string FIELD_PRODUCT_ID = "ProductId";
        public const string FIELD_LICENSE_KEY = "LicenseKey";
        public const string FIELD_LICENSE_TYPE = "LicenseType";
        public const string FIELD_INSTALLATION_DATE = "InstallationDate";

        /// <summary>
        /// Column order follows this array, not the declaration order above: FIELD_VERSION comes
        /// before FIELD_PUBLISHER here.
        /// </summary>
        public static readonly string[] FIELDS = new string[]
        {
            FIELD_DISPLAY_NAME,
            FIELD_VERSION,
            FIELD_PUBLISHER,
            FIELD_PRODUCT_ID,
            FIELD_LICENSE_KEY,
            FIELD_LICENSE_TYPE,
            FIELD_INSTALLATION_DATE
        };
        /// <summary>
        /// Six of the seven columns appear here, each passed with true; FIELD_PUBLISHER is listed
        /// in FIELDS but is not part of the key.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_DISPLAY_NAME, true),
            new CimKey(FIELD_VERSION, true),
            new CimKey(FIELD_PRODUCT_ID, true),
            new CimKey(FIELD_LICENSE_KEY, true),
            new CimKey(FIELD_LICENSE_TYPE, true),
            new CimKey(FIELD_INSTALLATION_DATE, true)
        };
    }
}
