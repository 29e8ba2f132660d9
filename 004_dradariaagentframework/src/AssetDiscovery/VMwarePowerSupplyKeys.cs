/*
 * Names the vmware_host_powersupplies table with ID, element name and enabled state columns, keyed
 * on the ID alone.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class VMwarePowerSupplyKeys
    {
        public const string TABLE_NAME = "vmware_host_powersupplies";

        public static readonly string[] VMWARE_POWERSUPPLY_FIELDS = {
            POWERSUPPLYID,
            ELEMENTNAME,
            ENABLEDSTATE            
        };

        public static readonly CimKey[] VMWARE_POWERSUPPLY_KEYS = {
           new CimKey(POWERSUPPLYID, true)
        };

        public const string POWERSUPPLYID = "PowerSupplyID";
        /// <summary>
        /// ElementName and EnabledState use the same strings as in VMwareFanKeys.
        /// </summary>
        public const string ELEMENTNAME = "ElementName";
        public const string ENABLEDSTATE = "EnabledState";
    }
}
