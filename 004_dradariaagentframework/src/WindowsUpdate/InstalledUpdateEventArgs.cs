using System;
using System.Collections.Generic;

namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// The updates the Windows Update log shows being installed.
    /// </summary>
    public class InstalledUpdateEventArgs : EventArgs
    {
        public InstalledUpdateEventArgs(List<string> updateIds)
        {
            UpdateIds = updateIds;
        }

        public List<string> UpdateIds { get; private set; }
    }

    /// <summary>
    /// An install the Windows Update log shows complete: "reboot" or "no reboot".
    /// </summary>
    public class InstallCompleteEventArgs : EventArgs
    {
        public InstallCompleteEventArgs(string reboot)
        {
            Reboot = reboot;
        }

        public string Reboot { get; private set; }
    }
}
