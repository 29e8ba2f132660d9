
/*PROGRAM DESCRIPTION: This class describes functions associated with constants values
 */

namespace dradaria.agent.tasks.tasktype
{
    public class RemoteExecutionTaskConst
    {
        public const string OUTPUT_FILE = "Output";
        public const string OUTPUT_FILE_TRUNCATED = "-Truncated";
        public const string OUTPUT_FILE_EXTENSION = ".txt";
        /// <summary>
        /// Empty because the zip sits in the same folder as the console runner.
        /// </summary>
        public const string ZIP_NO_PATH = ""; // no path for zip because zip needs to be at the same folder as consolerunner.
        public const int SUCCESS_CODE = 0; //EXIT_SUCCESS;
        public const int FAILURE_CODE = 1; // EXIT_FAILURE;
        /// <summary>
        /// Exit code reported when PowerShell 2.0 is not present, kept apart from the generic
        /// failure code 1.
        /// </summary>
        public const int FAILURE_CODE_POWER_SHELL_20_MISSING = 20; // EXIT_FAILURE;
    }
}
