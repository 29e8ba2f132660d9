using System;
using System.IO;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Managers
{
    /// <summary>
    /// Whether the patch monitor scans or takes the update list saved last (Patches.branovik beside
    /// the binaries, SyncComponents): a list saved before the machine last started, or none, is no
    /// longer the machine's, so the monitor scans.
    /// </summary>
    public class PostRebootScanMngr
    {
        private static readonly PostRebootScanMngr _instance = new PostRebootScanMngr();

        public static PostRebootScanMngr Instance { get { return _instance; } }

        private PostRebootScanMngr()
        {
        }

        public bool DoRealPatchScan
        {
            get
            {
                string saved = AppDomain.CurrentDomain.BaseDirectory + "Patches.branovik";
                return !File.Exists(saved) || File.GetLastWriteTime(saved) < SystemTicks.GetSystemStartupTime();
            }
        }
    }
}
