/*
 * Shared string and integer constants for activity and remote task states, a loopback address, a
 * local account name and backup and recovery labels. Every field is static readonly, so callers
 * read them through the class and never need an instance.
 */
using System;

namespace dradaria.agent.framework.util
{
    public class RemoteExecutionTaskKeys
    {
        public static readonly string T_ACTIVITY_FAILED = "Failed";
        /// <summary>
        /// The two in-progress values differ only by a hyphen versus a space, so a string
        /// comparison must use the spelling the other side holds.
        /// </summary>
        public static readonly string T_ACTIVITY_IN_PROGRESS_DOWNTIME = "In-Progress";
        public static readonly string T_ACTIVITY_IN_PROGRESS = "In Progress";
        public static readonly string T_ACTIVITY_SCHEDULED = "Scheduled";

        public static readonly string T_ACTIVITY_SUCCESS = "Success";
        public static readonly int T_ACTIVITY_SUCCESS_CODE = 0;
        public static readonly int T_ACTIVITY_FAILURE_CODE = 1;

        public static readonly string REMOTE_EXECUTION_TASK_COMPLETED = "Completed";
        /// <summary>
        /// Carries the same text as T_ACTIVITY_FAILED, so the two cannot be told apart by value.
        /// </summary>
        public static readonly string REMOTE_EXECUTION_TASK_FAILED = "Failed";
        public static readonly string REMOTE_EXECUTION_TASK_IN_PROGRESS = "In-Progress";
        public static readonly string REMOTE_EXECUTION_TASK_SCHEDULED = "Scheduled";

        public static readonly string IP_127_0_0_1 = "127.0.0.1";

        public static readonly string LOCAL_SYSTEM = "Local System";
        public static readonly string EMPTY_MESSAGE = "";

        public static readonly string BACKUP_MANAGER_FULL_BACKUP = "Full";
        public static readonly string BACKUP_STATUS_UNKNOWN = "Unknown";

        public static readonly string RECOVERY_POINT_EXPORT = "RecoveryPointExport";
        public static readonly string D2D_BACKUP = "Backup";
    }
}
