/*
 * Names the BIOS table and its column strings, with a FIELDS list of six entries and a key on the
 * serial number alone.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    /// <summary>
    /// A non-static class, unlike most holders here, but every member is static or const, so no
    /// instance is ever needed.
    /// </summary>
    public class BIOSKeys
    {
        public const string TABLE_NAME = "BIOS";

        /// <summary>
        /// Column strings such as SMBIOSBIOSVersion keep mixed case and must be matched exactly as
        /// written.
        /// </summary>
        public const string CURRENT_LANGUAGE = "CurrentLanguage";
        public const string MANUFACTURER = "Manufacturer";
        public const string RELEASE_DATE = "ReleaseDate";
        public const string SERIAL_NUMBER = "SerialNumber";
        public const string BIOS_VERSION = "SMBIOSBIOSVersion";
        public const string BIOS_MAJOR_VERSION = "SMBIOSMajorVersion";
        public const string BIOS_MINOR_VERSION = "SMBIOSMinorVersion";
        public const string SMBIOS_VERSION = "SMBIOSVersion";

        public static readonly string[] FIELDS = 
        {            
            CURRENT_LANGUAGE,
            MANUFACTURER,
            RELEASE_DATE,
            SERIAL_NUMBER,
            BIOS_VERSION,
            SMBIOS_VERSION
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(SERIAL_NUMBER, true)
        };
    }
}
