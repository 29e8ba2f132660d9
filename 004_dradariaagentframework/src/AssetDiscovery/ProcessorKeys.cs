/*
 * Describes the Processor table's columns, from CPU ID and clock speed to core count and vendor,
 * and keys each row on the CPU ID.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class ProcessorKeys
    {
        public const string TABLE_NAME = "Processor";

        public const string FIELD_CPU_ID = "CPUID";
        public const string FIELD_MAX_CLOCK_SPEED = "MaxClockSpeed";
        public const string FIELD_DESCRIPTION = "Description";
        public const string FIELD_NAME = "Name";
        public const string FIELD_PROCESSOR_ID = "ProcessorID";
        public const string FIELD_PROCESSOR_TYPE = "ProcessorType";
        public const string FIELD_NUM_CPU_CORES = "NumberCpuCores";
        public const string FIELD_VENDOR = "Vendor";
        public const string FIELD_ARCHITECTURE = "Architecture";

        /// <summary>
        /// The column list is led by CPUID, matching the key column.
        /// </summary>
        public static readonly string[] FIELDS = new string[]
        {
            FIELD_CPU_ID,
            FIELD_MAX_CLOCK_SPEED,
            FIELD_DESCRIPTION,
            FIELD_NAME,
            FIELD_PROCESSOR_ID,
            FIELD_PROCESSOR_TYPE,
            FIELD_NUM_CPU_CORES,
            FIELD_VENDOR
        };
        /// <summary>
        /// The key is CPUID alone; ProcessorID is not part of it.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
            new CimKey(FIELD_CPU_ID, true)
        };
    }
}
