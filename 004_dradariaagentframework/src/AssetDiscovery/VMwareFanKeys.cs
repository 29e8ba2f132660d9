/*
 * Names the vmware_host_fans table with six columns and keys rows on FanID alone.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class VMwareFanKeys
    {
        public const string TABLE_NAME = "vmware_host_fans";

        /// <summary>
        /// Array order matches the declaration order of the constants below; the five columns after
        /// FanID stay outside the key.
        /// </summary>
        public static readonly string[] VMWARE_FAN_FIELDS = {
            FANID,
            ELEMENTNAME,
            ENABLEDSTATE,
            VARIABLESPEED,
            CONTROLMODE,
            ACTIVECOOLING
        };

        public static readonly CimKey[] VMWARE_FAN_KEYS = {
           new CimKey(FANID, true)
        };

        public const string FANID = "FanID";
        public const string ELEMENTNAME = "ElementName";
        public const string ENABLEDSTATE = "EnabledState";
        public const string VARIABLESPEED  = "VariableSpeed";
        public const string CONTROLMODE = "ControlMode";
        public const string ACTIVECOOLING = "ActiveCooling";
    }
}
