/*
 * Names the vmware_host_raidcontrollers table with three columns; the key pairs controller ID with
 * controller name, leaving EnabledState out.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class VMwareRaidKeys
    {
        public const string TABLE_NAME = "vmware_host_raidcontrollers";

        public static readonly string[] VMWARE_RAID_FIELDS = {
            CONTROLLERID,
            CONTROLLERNAME,
            ENABLEDSTATE
        };

        public static readonly CimKey[] VMWARE_RAID_KEYS = {
           new CimKey(CONTROLLERID, true),
           new CimKey(CONTROLLERNAME, true)
        };

        public const string CONTROLLERID = "ControllerID";
        public const string CONTROLLERNAME = "ControllerName";
        /// <summary>
        /// Same EnabledState string as the fan and power-supply tables.
        /// </summary>
        public const string ENABLEDSTATE = "EnabledState";
    }
}
