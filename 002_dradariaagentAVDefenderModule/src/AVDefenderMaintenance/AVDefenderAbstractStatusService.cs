using System.Collections.Generic;
using System.ServiceProcess;
using dradaria.agent.framework;
using dradaria.agent.framework.util;

namespace dradaria.agent.AVDefenderMaintenance
{
    /// <summary>
    /// Base of the AV Defender status tasks: the scan details a task reports, keyed by TEnum, and
    /// the Windows services (name to display name) the product needs running.
    /// </summary>
    public abstract class AVDefenderAbstractStatusService<TEnum> : NBaseModule
    {
        protected ScanDetailCollection<TEnum> scanDetails;
        protected string taskID;
        protected Dictionary<string, string> requiredServices = new Dictionary<string, string>();

        /// <summary>
        /// Logs every scan detail set for the task.
        /// </summary>
        public void PrintLogs()
        {
            if (scanDetails != null && Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("TaskID : {0}, scan details:{1}{2}", taskID, System.Environment.NewLine, scanDetails.PrintContentsToString());
            }
        }

        /// <summary>
        /// The status's name as the service message shows it, e.g. "Stopped".
        /// </summary>
        public string GetServiceStatus(ServiceControllerStatus status)
        {
            return status.ToString();
        }
    }
}
