using System.IO;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Where remote execution scripts run and leave their standard output.
    /// </summary>
    public static class RemoteExecutionTaskUtil
    {
        public static string GetScriptDir()
        {
            return Path.Combine(Utility.ApplianceBaseDirectory, "Scripts");
        }

        public static string GetRemoteExecutionStdOutputFileName(int taskId)
        {
            return taskId + "_StdOutput.txt";
        }
    }
}
