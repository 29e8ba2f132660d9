/*
 * Names the RebootRequired table with required, reason and delay columns.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public class RebootRequiredKeys
    {
        public const string TABLE_NAME = "RebootRequired";
        
        public static readonly string[] FIELDS = 
        {
            FIELD_REBOOT_REQUIRED,
            FIELD_REBOOT_REASON,
            FIELD_REBOOT_DELAY
        };
        
        /// <summary>
        /// All three columns are in KEYS, so every field of a row is part of its key; FIELDS and
        /// KEYS list them in the same order.
        /// </summary>
        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_REBOOT_REQUIRED, true),
            new CimKey(FIELD_REBOOT_REASON, true),
            new CimKey(FIELD_REBOOT_DELAY, true)
        };
        
        public const string FIELD_REBOOT_REQUIRED = "RebootRequired";
        public const string FIELD_REBOOT_REASON = "RebootReason";
        public const string FIELD_REBOOT_DELAY = "RebootDelay";
    }
}
