/*
 * Uninstall strategy that runs wusa.exe with /uninstall and the KB number, silently and without
 * restart. It shares the WUSA event-log provider and the exit-code lists with the spuninst
 * strategy. It needs no lookup, so GetProcessStartInfo always returns start info.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    class WusaUninstallInfo : AbstractUninstallInfo
    {
        private IEnumerable<int> _rebootExitCodes;
        private IEnumerable<int> _existingInstallationExitCodes;

        protected override string EventLogProviderName
        {
            get { return "Microsoft-Windows-WUSA"; }
        }

        protected override IEnumerable<int> RebootExitCodes
        {
            get
            {
                if (null == _rebootExitCodes)
                {
                    // Built on first read and reused after that.
                    _rebootExitCodes = new List<int> {3010, 2359301};
                }
                return _rebootExitCodes;
            }
        }

        protected override IEnumerable<int> ExistingInstallationExitCodes
        {
            get
            {
                if (null == _existingInstallationExitCodes)
                {
                    _existingInstallationExitCodes = new List<int> {2359303};
                }
                return _existingInstallationExitCodes;
            }
        }

        public WusaUninstallInfo(IAgentLog logger)
            : base(logger)
        {
        }
        public override ProcessStartInfo GetProcessStartInfo(Metric metric)
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            // Kbid is used as the bare number: Kbid "12345" gives "/uninstall /kb:12345 /quiet
            // /norestart".
            info.Arguments = "/uninstall /kb:" + metric.Kbid + " /quiet /norestart";

            if (Environment.Is64BitOperatingSystem)
            {
                // Sysnative makes a 32-bit process on 64-bit Windows start the native wusa.exe
                // instead of the redirected SysWOW64 copy.
                info.WorkingDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative");
            }
            else
            {
                info.WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
            }

            // FileName is built from WorkingDirectory, so the directory has to be chosen first.
            info.FileName = Path.Combine(info.WorkingDirectory, "wusa.exe");

            return info;
        }
    }
}
