/*
 * Uninstalls a KB through DISM in two runs. It first runs dism /get-packages in table format and
 * scans the output for the package whose name names the KB. It then builds a silent, no-restart
 * Remove-Package command for that package. The event-log provider and exit-code lists feed the
 * base-class checks. When the package cannot be found or its name is refused, GetProcessStartInfo
 * returns null instead of start info.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    class DismUninstallInfo : AbstractUninstallInfo
    {
        private IEnumerable<int> _rebootExitCodes;
        private IEnumerable<int> _existingInstallationExitCodes;

        protected override string EventLogProviderName
        {
            get { return "Microsoft-Windows-Servicing"; }
        }

        protected override IEnumerable<int> RebootExitCodes
        {
            get
            {
                if (null == _rebootExitCodes)
                {
                    // Built on first read and then reused for every later exit-code check.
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

        public DismUninstallInfo(IAgentLog logger)
            : base(logger)
        {
        }

        public override ProcessStartInfo GetProcessStartInfo(Metric metric)
        {
            var packageName = GetPackageNameByDism(metric);
            if (string.IsNullOrEmpty(packageName))
            {
                _logger.WarnFormat("Package name for KB{0} ({1}) wasn't found by DISM tool.", metric.Kbid, metric.Guid);
                return null;
            }

            // The name goes unquoted into the argument string, so a space, tab, quote or slash
            // would split it or add extra switches; such names are refused.
            if (packageName.IndexOfAny(new[] { ' ', '\t', '"', '/' }) >= 0)
            {
                _logger.WarnFormat("Package name for KB{0} ({1}) contains unexpected characters: {2}", metric.Kbid, metric.Guid, packageName);
                return null;
            }

            ProcessStartInfo info = new ProcessStartInfo {CreateNoWindow = true, UseShellExecute = false};

            string dismDirectory;
            if (Environment.Is64BitOperatingSystem)
            {
                // From a 32-bit process on 64-bit Windows, Sysnative reaches the native System32
                // instead of the redirected SysWOW64, so the native dism.exe runs.
                dismDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative");
            }
            else
            {
                dismDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
            }
            info.FileName = Path.Combine(dismDirectory, "dism.exe");

            // Example: package "Package_for_KB12345~x" gives "/online /Remove-Package
            // /PackageName:Package_for_KB12345~x /quiet /norestart".
            info.Arguments = "/online /Remove-Package /PackageName:" + packageName + " /quiet /norestart";
            return info;
        }

        /// <summary>
        /// Runs DISM with both output streams redirected and returns null on a timeout or when no
        /// row names the KB.
        /// </summary>
        private string GetPackageNameByDism(Metric metric)
        {
            string dismDirectory;
            if (Environment.Is64BitOperatingSystem)
            {
                dismDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative");
            }
            else
            {
                dismDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
            }
            ProcessStartInfo info = new ProcessStartInfo
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                FileName = Path.Combine(dismDirectory, "dism.exe"),
                Arguments = "/online /get-packages /format:table",
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            _logger.DebugFormat("    Get package list, launching DISM tool: {0} {1}", info.FileName, info.Arguments);
            var proc = Process.Start(info);
            // ReadToEnd returns only after DISM closes its output, so the 120 000 ms wait below
            // applies only to what remains after the output has been read.
            string output = proc.StandardOutput.ReadToEnd();
            string errors = proc.StandardError.ReadToEnd();
            bool finished = proc.WaitForExit(1000 * 120);
            if (!finished)
            {
                _logger.ErrorFormat("Package name wasn't found by DISM tool. Process timeouted. KB{0}, std output: {1}, error output: {2}", metric.Kbid, output, errors);
                return null;
            }
            return FindPackageName(output, metric.Kbid);
        }

        /// <summary>
        /// Takes the first table row whose first pipe-separated column contains "KB" followed by the
        /// KB number and no further digit, and returns that column, trimmed.
        /// </summary>
        private string FindPackageName(string dismTable, string kb)
        {
            if (string.IsNullOrEmpty(dismTable))
            {
                _logger.Warn("FindPackageName: DISM result is empty");
                return null;
            }

            // The table is split into rows on Environment.NewLine, and empty rows are dropped.
            var packages = dismTable.Split(new []{Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var package in packages)
            {
                var packageName = package.Split('|')[0].Trim();
                // The KB is escaped, so any regex characters in it are literal, and the match
                // ignores case. Example with KB "12345": "package_for_kb12345~x" matches, while
                // "Package_for_KB123456~x" fails because the lookahead rejects a following digit.
                if (Regex.IsMatch(packageName, "KB" + Regex.Escape(kb) + @"(?!\d)", RegexOptions.IgnoreCase))
                {
                    _logger.DebugFormat("    Found package [{0}] for KB:{1}", packageName, kb);
                    return packageName;
                }
            }
            return null;
        }
    }
}
