/*
 * Names the sql_wmi_commands table: one instance name column and seven columns named after WMI
 * classes, all eight listed in FIELDS, keyed on instance name.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class SQLInstanceKeys
    {
        public const string TABLE_NAME = "sql_wmi_commands";
        public const string INSTANCENAME = "instancename";
        public const string WMIDATABASESCLASS = "wmidatabasesclass";
        public const string WMIMEMORYCLASS = "wmimemoryclass";
        public const string WMIBUFFERCLASS = "wmibufferclass";
        public const string WMILOCKSCLASS = "wmilocksclass";
        public const string WMILATCHESCLASS = "wmilatchesclass";
        public const string WMIACCESSMETHODSCLASS = "wmiaccessmethodsclass";
        public const string WMIGENERALSTATISTICSCLASS = "wmigeneralstatisticsclass"; 

        /// <summary>
        /// FIELDS lists the columns in declaration order, instance name first, then the seven class
        /// columns.
        /// </summary>
        public static readonly string[] FIELDS = 
        {
            INSTANCENAME,
            WMIDATABASESCLASS,
            WMIMEMORYCLASS,
            WMIBUFFERCLASS,
            WMILOCKSCLASS,
            WMILATCHESCLASS,
            WMIACCESSMETHODSCLASS,
            WMIGENERALSTATISTICSCLASS
        };

        /// <summary>
        /// Instance name is the sole key, so the seven class columns all stay outside it.
        /// </summary>
        public static readonly CimKey[] KEYS = 
        {
            new CimKey(INSTANCENAME, true)
        };
    }
}
