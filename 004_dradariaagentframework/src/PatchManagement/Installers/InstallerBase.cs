/*
 * Provides the shared install loop for file-based patch installers. It first checks that every
 * file of the patch exists, then starts one process per file, waits up to the configured timeout,
 * and passes each exit code to the subclass. Subclasses supply the start info and interpret the
 * results, while the base decides the final state: Complete when metric.Error is still empty after
 * the loop, otherwise OnSchedule. A timeout or an exception stops the remaining files from
 * running. A per-file error set by the subclass does not.
 */
namespace dradaria.agent.framework.PatchManagement.Installers
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using dradaria.agent.framework.PatchManagement.Objects;
    using dradaria.agent.framework.PatchManagement.Utilities;

    internal abstract class InstallerBase
    {
        protected readonly IAgentLog _logger;
        /// <summary>
        /// Used as the prefix of every log line written by the installer.
        /// </summary>
        protected string InstallerName { get; set; }

        public InstallerBase(IAgentLog logger, string installerName)
        {
            this._logger = logger;
            this.InstallerName = installerName;
        }

        public void Install(Metric metric, out bool rebootRequired)
        {
            if (metric == null)
                throw new ArgumentNullException("metric");

            rebootRequired = false;
            metric.Error = string.Empty;

            // Any missing file stops the install before a process is started, so no file of the
            // patch runs at all.
            if (!this.InstallationFilesExist(metric))
            {
                this._logger.ErrorFormat("Skipping installation ({0}) due to missing installation files.", metric.Guid);
                metric.CurrentState = Metric.State.OnSchedule;
                metric.Error = "Download Failure";
                return;
            }

            foreach (var fileInfo in metric.IndexedFileInfo)
            {
                try
                {
                    var processStartInfo = GetInstallProcessStartInfo(fileInfo.ArchivePath);
                    this._logger.TraceFormat("{0} => Starting installation of patch [{1}] {2}", this.InstallerName, metric.Guid, metric.Title);
                    this._logger.DebugFormat("                   File path: {0}", fileInfo.ArchivePath);
                    Process process = Process.Start(processStartInfo);

                    // This early return skips the final state block and the summary trace, so the
                    // state is set here instead.
                    if (process == null)
                    {
                        this._logger.Error("Couldn't start process, null is returned.");
                        metric.Error = "Couldn't start installation process";
                        metric.CurrentState = Metric.State.OnSchedule;
                        return;
                    }

                    int installTimeout = GetInstallTimeout();
                    // The configured value is in minutes. The default of 30 gives 30 * 60 * 1000 =
                    // 1,800,000 ms.
                    if (process.WaitForExit(installTimeout * 60 * 1000))
                    {
                        this._logger.DebugFormat("{0} => Installation finished with exit code '{1}'.", this.InstallerName, process.ExitCode);
                        // rebootRequired stays set once any file's result asks for a reboot.
                        bool fileRebootRequired;
                        ProcessInstallationResult(metric, process.ExitCode, out fileRebootRequired);
                        rebootRequired = rebootRequired || fileRebootRequired;
                        process.Close();
                        process.Dispose();
                    }
                    else
                    {
                        // The loop breaks, so later files are not run and the non-empty Error
                        // makes the patch OnSchedule.
                        metric.Error = "Failed to install after timeout";
                        this._logger.ErrorFormat("{0} => Patch [{1}] failed to install after timeout.", this.InstallerName, metric.Guid);
                        process.Close();
                        process.Dispose();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // This message overwrites any earlier per-file Error, and the loop stops at
                    // this file.
                    metric.Error = "Patch failed to install";
                    this._logger.Error(string.Format("{0} => Patch failed to install: [{1}] {2}", this.InstallerName, metric.Guid, metric.Title), ex);
                    break;
                }
            }

            // An exit code from the reboot set leaves Error empty, so such a patch ends Complete
            // with rebootRequired true.
            if (string.IsNullOrEmpty(metric.Error))
            {
                metric.CurrentState = Metric.State.Complete;
            }
            else
            {
                metric.CurrentState = Metric.State.OnSchedule;
            }

            this._logger.Trace(string.Format("{0} => Installation finished: Guid[{1}] Status[{2}] Reboot[{3}] Recache[{4}] InstallError[{5}]", this.InstallerName, metric.Guid, metric.CurrentState, rebootRequired, metric.RecacheFiles, metric.Error));
        }

        /// <summary>
        /// Checks every file rather than stopping at the first missing one, so each gap is logged
        /// with its 1-based position. For example, three files with the second missing log "(2)"
        /// and return false.
        /// </summary>
        protected bool InstallationFilesExist(Metric metric)
        {
            bool result = true;
            int counter = 1;
            foreach (IndexedFileInfo fileInfo in metric.IndexedFileInfo)
            {
                var filePath = fileInfo.ArchivePath;
                if (!File.Exists(filePath))
                {
                    this._logger.ErrorFormat("{0} => Missing installation file for patch [{1}]: ({2}) {3}", this.InstallerName, metric.Guid, counter, filePath);
                    result = false;
                }

                counter++;
            }

            return result;
        }

        protected abstract ProcessStartInfo GetInstallProcessStartInfo(string filePath);

        /// <summary>
        /// Reads "InstallTimeout" in minutes from the patch configuration and falls back to 30 when
        /// no value is set. A configured 0 is passed through, so WaitForExit(0) times out unless
        /// the process has already exited.
        /// </summary>
        internal static int GetInstallTimeout()
        {
            var timeoutInMinutes = ConfigUtil.GetPatchConfigValue<int?>("InstallTimeout");
            if (timeoutInMinutes == null)
                return 30; //default value

            return timeoutInMinutes.GetValueOrDefault();
        }

        /// <summary>
        /// Implementations set rebootRequired and may write Error or RecacheFiles on the metric.
        /// Any non-empty Error left behind makes the patch OnSchedule.
        /// </summary>
        protected abstract void ProcessInstallationResult(Metric metric, int exitCode, out bool rebootRequired);
    }
}
