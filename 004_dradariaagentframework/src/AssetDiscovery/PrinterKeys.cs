/*
 * Names the Printer table with four columns, keyed on the port column alone rather than the
 * printer name.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public class PrinterKeys
    {
        public const string TABLE_NAME = "Printer";
        /// <summary>
        /// FIELDS refers to constants declared further down, which compiles because const values do
        /// not depend on initialization order.
        /// </summary>
        public static readonly string[] FIELDS = 
        { FIELD_NAME, FIELD_PATH, FIELD_PORT, FIELD_DEFAULT };

        public static readonly CimKey[] KEYS = 
        { new CimKey(FIELD_PORT, true) };
        
        public const string FIELD_NAME = "Name";
        public const string FIELD_PATH = "Path";
        public const string FIELD_PORT = "Port";
        public const string FIELD_DEFAULT = "SystemDefault";
    }
}
