/*
 * Holds shared status strings, result messages and one integer code as static read-only fields, so
 * every caller compares and reports against a single copy of each text. Being readonly rather than
 * const, these strings cannot serve as switch case labels.
 */
namespace dradaria.agent.tasks.tasktype
{
    public static class RemediationKeys
    {
        public static readonly string SH_INPROGRESS = "InProgress";
        /// <summary>
        /// The stored text is "Success", not the field's name, so status matching must compare
        /// against this value.
        /// </summary>
        public static readonly string SH_COMPLETED = "Success";
        public static readonly string SH_COMPLETEDWITHERRORS = "SuccessWithErrors";
        public static readonly string SH_CONDITIONAL_FAILURE = "ConditionalFailure";
        public static readonly string SH_MAXRETRIESREACHED = "MaxRetriesReached";
        public static readonly string SH_FAILED = "Failed";
        public static readonly string FAILED_TO_COLLECT_RESULTS = "Failed to collect execution results.";
        public static readonly string SCRIPT_EXECUTION_TIME_OUT_MESSAGE = "Process was launched and execution timed out.";
        public static readonly string AUTOMATION_POLICY_TIMED_OUT = "Automation policy timed out.";
        public static readonly int TIMEOUT_ERROR_CODE = 258;
    }
}
