/*
 * Names the windows_sharepoint table with name, description and version columns, keyed on name
 * alone.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class WindowsSharePoint
    {
        public const string TABLE_NAME = "windows_sharepoint";

        public const string FIELD_SHAREPOINTNAME = "name";
        public const string FIELD_SHAREPOINTDESCRIPTION = "description";
        /// <summary>
        /// This is the one column specific to the table; name and description reuse the strings
        /// shared by the other Windows role tables.
        /// </summary>
        public const string FIELD_SHAREPOINTVERSION = "sharepointversion";

        public static readonly string[] FIELDS =
        {
            FIELD_SHAREPOINTNAME,
            FIELD_SHAREPOINTDESCRIPTION,
            FIELD_SHAREPOINTVERSION
        };

        public static readonly CimKey[] KEYS =
        {
            new CimKey(FIELD_SHAREPOINTNAME, true)
        };
    }
}
