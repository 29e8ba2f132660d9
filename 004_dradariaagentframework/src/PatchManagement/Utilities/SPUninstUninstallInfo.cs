/*
 * Uninstall strategy that runs spuninst.exe from a $NtUninstall folder directly under the Windows
 * directory whose path contains the KB number. It reports through the WUSA event-log provider and
 * uses the same exit-code lists as the other strategies. When no folder matches, it throws
 * ArgumentException instead of returning null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    class SPUninstUninstallInfo : AbstractUninstallInfo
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
                    _rebootExitCodes = new List<int> { 3010, 2359301 };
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
                    _existingInstallationExitCodes = new List<int> { 2359303 };
                }
                return _existingInstallationExitCodes;
            }
        }

        public SPUninstUninstallInfo(IAgentLog logger)
            : base(logger)
        {
        }

        public override ProcessStartInfo GetProcessStartInfo(Metric metric)
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            // No KB appears in the arguments, because the chosen folder itself decides which
            // update is removed.
            info.Arguments = " /quiet /norestart";

            bool found = false;
            DirectoryInfo di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            // Only direct subfolders of the Windows directory are searched, and only those whose
            // names begin with "$NtUninstall".
            DirectoryInfo[] dirInfos = di.GetDirectories("$NtUninstall*");
            foreach (DirectoryInfo dirInfo in dirInfos)
            {
                // The first $NtUninstall folder whose path contains the KB, not followed by
                // another digit, wins.
                if (ContainsKb(dirInfo.FullName, metric.Kbid))
                {
                    // spuninst.exe is started from its own spuninst folder, which is also set as
                    // the working directory.
                    info.WorkingDirectory = Path.Combine(dirInfo.FullName, "spuninst");
                    info.FileName = Path.Combine(info.WorkingDirectory, "spuninst.exe");
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                throw new ArgumentException(String.Format("Failed to find uninstall arguments. Could not locate NtUninstall directory for Guid[{0}] Kb[{1}] Title[{2}]",
                    metric.Guid, metric.Kbid, metric.Title));
            }

            return info;
        }

        /// <summary>
        /// Ordinal substring search that rejects a match followed by another digit. Example: kb
        /// "1234" in "...KB12345$" finds "1234" followed by '5' and moves on; with no other
        /// occurrence the result is false. Kb "12345" in the same name is followed by '$' and gives
        /// true.
        /// </summary>
        private static bool ContainsKb(string name, string kb)
        {
            int index = name.IndexOf(kb, StringComparison.Ordinal);
            while (index >= 0)
            {
                int end = index + kb.Length;
                // A match that ends at the very end of the string counts as a whole number.
                if (end >= name.Length || !char.IsDigit(name[end]))
                {
                    return true;
                }
                // Restarting one character further on also finds occurrences that overlap the
                // rejected one.
                index = name.IndexOf(kb, index + 1, StringComparison.Ordinal);
            }
            return false;
        }
    }
}
