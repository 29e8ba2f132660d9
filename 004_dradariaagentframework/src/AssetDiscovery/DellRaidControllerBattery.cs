/*
 * Column names for the dellcontrollerbattery table, with FIELDS listing all four columns and KEYS
 * marking which of them are keys.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class DellRaidControllerBattery
    {
        public const string TABLE_NAME = "dellcontrollerbattery";

        public const string FIELD_CONTROLLERINDEX = "controllerindex";

        public const string FIELD_BATTERYINDEX = "batteryindex";

        public const string FIELD_CONTROLLERNAME = "controllername";

        public const string FIELD_BATTERYNAME = "batteryname";

        public static readonly string[] FIELDS = new string[] {
            FIELD_CONTROLLERINDEX,
            FIELD_BATTERYINDEX,
            FIELD_CONTROLLERNAME,
            FIELD_BATTERYNAME
        };

        /// <summary>
        /// Only the controller index is a key, compared case-sensitively by the CimKey default; the
        /// battery index is not a key.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_CONTROLLERINDEX)
        };
    }
}
