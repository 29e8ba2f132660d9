/*
 * Describes the intelraid table, which holds a controller name and serial number per row and is
 * keyed on the controller name.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class RAIDKeys
    {
        public const string TABLE_NAME = "intelraid";

        public const string FIELD_CONTROLLER_NAME = "controllername";
        public const string FIELD_SERIAL_NUMBER = "serialnumber";
       
         public static readonly string[] FIELDS = new string[]
        {
            FIELD_CONTROLLER_NAME,
            FIELD_SERIAL_NUMBER
           
        };
        /// <summary>
        /// The key is the controller name alone; serialnumber is not part of it.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
             new CimKey(FIELD_CONTROLLER_NAME, true)
        };
    }
}
