/*
 * Names the USBDevice table with caption, manufacturer and status columns and keys it on caption.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    /// <summary>
    /// Non-static, but every member is static or const, so no instance is needed.
    /// </summary>
    public class  USBDeviceKeys
    {
        public const string TABLE_NAME = "USBDevice";
        
        public static readonly string[] FIELDS = {
            FIELD_CAPTION,
            FIELD_MANUFACTURER,
            FIELD_STATUS
        };

        public static readonly CimKey[] KEYS = {
            new CimKey(FIELD_CAPTION, true)
        };

        public const string FIELD_CAPTION = "Caption";
        public const string FIELD_MANUFACTURER = "Manufacturer";
        public const string FIELD_STATUS = "Status";
    }


  
}
