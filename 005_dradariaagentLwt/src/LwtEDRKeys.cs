/*
 * Helper commands, the output phrase that marks an install, and status update key names for the
 * EDR integration.
 */
namespace dradaria.agent.Lwt
{
    public class LwtEDRKeys
    {
        public static readonly string CHECK_STATUS_CMD = "msp-lwt-edr-module.exe status --action=isinstalled";
        public static readonly string STATUS_DISCOVER_CMD = "msp-lwt-edr-module.exe status --action=discover";
        /// <summary>
        /// EDRStatusHandler matches this phrase with Contains on the helper's output.
        /// </summary>
        public const string ProcessOutputLWTInstalled = "SentinelOne is installed";
        public const string ProcessOutputLWTNotInstalled = "SentinelOne is not installed";

        public const string INSTALL_STATUS = "install_status";
        public const string STATUS_DETAILS = "status_details";
    }
}
