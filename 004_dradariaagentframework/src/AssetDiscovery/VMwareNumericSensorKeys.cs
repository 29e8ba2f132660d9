/*
 * Names the cim_vm_numericsensor table with four sensor columns and keys it on SensorId.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class VMwareNumericSensorKeys
    {
        public const string TABLE_NAME = "cim_vm_numericsensor";

        public static readonly string[] VMWARE_NUMERICSENSORS_FIELDS = {
            SENSORID,
            SENSORNAME,
            SENSORTYPE,
            SENSORDESCRIPTION
        };

        public static readonly CimKey[] VMWARE_NUMERICSENSORS_KEYS = {
           new CimKey(SENSORID, true)
        };

        /// <summary>
        /// SensorId is mixed case while the other three column strings are lower case and
        /// shortened, as sensordesc for the description.
        /// </summary>
        public const string SENSORID = "SensorId";
        public const string SENSORNAME = "sensorname";
        public const string SENSORTYPE = "sensortype";
        public const string SENSORDESCRIPTION = "sensordesc";
    }
}
