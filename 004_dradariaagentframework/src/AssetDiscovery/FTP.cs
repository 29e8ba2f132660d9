/*
 * Declares two classes, for windows_ftp and windows_microsoftftp, each with a name and a
 * description column listed in FIELDS and keyed on name.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class WindowsFTP
    {
        public const string TABLE_NAME = "windows_ftp";
        
        public const string FIELD_FTPNAME = "name";
        public const string FIELD_FTPDESCRIPTION = "description";

        public static readonly string[] FIELDS = 
        {
            FIELD_FTPNAME,
            FIELD_FTPDESCRIPTION
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_FTPNAME, true)
        };

    }

    /// <summary>
    /// Same layout and identical column strings as WindowsFTP; TABLE_NAME is what separates the two
    /// tables.
    /// </summary>
    public static class WindowsMicrosoftFTP
    {
        public const string TABLE_NAME = "windows_microsoftftp";
        
        public const string FIELD_MSFTPNAME = "name";
        public const string FIELD_MSFTPDESCRIPTION = "description";

        public static readonly string[] FIELDS = 
        {
            FIELD_MSFTPNAME,
            FIELD_MSFTPDESCRIPTION
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_MSFTPNAME, true)
        };

    }
}
