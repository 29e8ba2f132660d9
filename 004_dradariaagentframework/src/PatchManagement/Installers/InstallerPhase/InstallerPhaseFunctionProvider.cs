/*
 * Supplies installer phases with their side-effecting operations: ESD decryption, directory and
 * file creation, removal and moves, external process runs, disk-space and reboot-flag checks, and
 * scheduling a reboot that carries a startup action. Most methods turn exceptions into a logged
 * false result, so a phase can report failure instead of throwing. Most of them throw
 * ArgumentNullException when given a null path, and removing a missing file or directory counts as
 * success. The logger is the only instance state, and it is handed on to the key data provider,
 * the startup actions manager and the rebooter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using dradaria.agent.framework.PatchManagement.Installers.InstallerPhase.AnniversaryUpdate.EsdDecryptor;
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.PatchManagement.MetadataProviders;
using dradaria.agent.framework.PatchManagement.StartupActions;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Installers.InstallerPhase
{
    public class InstallerPhaseFunctionProvider : IInstallerPhaseFunctionProvider
    {
        private readonly IAgentLog _logger;

        /// <summary>
        /// Only exit code 0 is listed, so RunProcess treats every other exit code as a failure.
        /// </summary>
        private static readonly ICollection<int> SuccesstExitCodes = new List<int>
        {
            0
        };

        public InstallerPhaseFunctionProvider(IAgentLog logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            _logger = logger;
        }

        /// <summary>
        /// A new key data provider and decryptor are built on each call. A failure to read the
        /// encryption data is logged and still returns true, because the ESD is treated as possibly
        /// already decrypted; any other exception returns false.
        /// </summary>
        public bool DecryptEsd(string esdFilePath)
        {
            try
            {
                var esdFileKeyDataProvider = new AnniversaryUpdatesEsdFileKeyDataProvider(_logger);
                var decryptor = new EsdDecryptor.EsdDecryptor(esdFileKeyDataProvider);
                decryptor.DecryptEsd(esdFilePath);
                return true;

            }
            catch (EsdReadException exception)
            {
                _logger.ErrorFormat(
                    "Failed to read encryption data from ESD, ESD is possibly already decrypted, continuing. Exception: {0}",
                    exception);
                return true;
            }
            catch (Exception exception)
            {
                _logger.ErrorFormat("Phase failed on exception: {0}", exception);
                return false;
            }
        }

        public bool CreateDirectory(string pathToCreate)
        {
            if (pathToCreate == null)
            {
                throw new ArgumentNullException("pathToCreate");
            }

            DirectoryInfo result;
            try
            {
                result = Directory.CreateDirectory(pathToCreate);
            }
            catch (Exception exception)
            {
                _logger.ErrorFormat(string.Format("Create directory failed with exception: {0}", exception));
                return false;
            }

            // Directory.CreateDirectory also returns without error for a directory that already
            // exists, so an existing path counts as success; this check catches a returned info
            // that reports the directory missing.
            if (!result.Exists) // Directory exists job complete?
            {
                _logger.ErrorFormat(string.Format("Create directory failed to create directory {0}.", pathToCreate));
                return false;
            }
            return true;
        }

        public bool RemoveDirectory(string pathToRemove)
        {
            if (pathToRemove == null)
            {
                throw new ArgumentNullException("MountDir");
            }

            // Directory does not exist? compliance fullfilled, skip remove logic.
            if (!Directory.Exists(pathToRemove))
            {
                _logger.WarnFormat("Directory {0} does not exists. Skipping remove.", pathToRemove);
                return true;
            }

            // A failure partway through the recursive delete is logged only as a warning, and the
            // part of the tree already deleted stays gone.
            try
            {
                Directory.Delete(pathToRemove, true); // Recursive delete.
            }
            catch (Exception exception)
            {
                _logger.WarnFormat("Remove failed on exception: {0}", exception);
                return false;
            }
            return true;
        }

        public bool RemoveFile(string pathToRemove)
        {
            if (pathToRemove == null)
            {
                throw new ArgumentNullException("WimFilePath");
            }

            // As with directories, a missing file already meets the goal, so the method returns
            // true without deleting anything.
            if (!File.Exists(pathToRemove))
            {
                _logger.WarnFormat("File {0} does not exists. Skipping remove.", pathToRemove);
                return true;
            }

            try
            {
                File.Delete(pathToRemove);
            }
            catch (Exception exception)
            {
                _logger.WarnFormat("Remove failed on exception: {0}", exception);
                return false;
            }
            return true;

        }

        /// <summary>
        /// The command line is built by string.Format from argumentFormat and the arguments. For
        /// example, "/s \"{0}\" \"{1}\"" with C:\m and C:\i gives /s "C:\m" "C:\i". The Format call
        /// runs before the try block, so a FormatException (for instance from a null params array
        /// replaced by an empty one while the format still has placeholders) reaches the caller
        /// instead of returning false.
        /// </summary>
        public bool RunProcess(string command, int timeoutMiliseconds, string argumentFormat, params string[] arguments)
        {
            if (string.IsNullOrEmpty(command))
            {
                throw new ArgumentNullException(command);
            }

            if (string.IsNullOrEmpty(argumentFormat))
            {
                throw new ArgumentNullException(argumentFormat);
            }

            if (arguments == null)
            {
                arguments = new string[0];
            }

            // Turning off UseShellExecute makes the command run directly as an executable, and
            // CreateNoWindow keeps a console window from appearing.
            var process = new Process
            {
                StartInfo =
                {
                    FileName = command,
                    Arguments = string.Format(argumentFormat, arguments),
                    CreateNoWindow = true,
                    UseShellExecute = false
                }
            };
            

            try
            {
                process.Start();
                // WaitForExit returns false when the timeout elapses; the process is then killed
                // and reported as failed, and the finally block releases the process handle on
                // every path.
                var procHasExited = process.WaitForExit(timeoutMiliseconds);
                if (!procHasExited)
                {
                    process.Kill();
                    _logger.ErrorFormat("Process timed out after {0} miliseconds.", timeoutMiliseconds);
                    return false;
                }

                if (!SuccesstExitCodes.Contains(process.ExitCode))
                {
                    _logger.ErrorFormat("Process failed with exit code {0}.", process.ExitCode);
                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                _logger.ErrorFormat("Process failed with exception: {0}", exception);
                return false;
            }
            finally
            {
                process.Close();
            }
        }

        /// <summary>
        /// The source must exist beforehand and the destination must exist afterwards. If the
        /// destination already exists, File.Move throws, and that exception is logged and returns
        /// false.
        /// </summary>
        public bool MoveFile(string moveSource, string moveDestination)
        {
            if (moveSource == null)
            {
                throw new ArgumentNullException("moveSource");
            }

            if (moveDestination == null)
            {
                throw new ArgumentNullException("moveDestination");
            }

            if (!File.Exists(moveSource))
            {
                _logger.ErrorFormat("{0} file does not exist.",moveSource);
                return false;
            }

            try
            {
                File.Move(moveSource, moveDestination);
            }
            catch (Exception exception)
            {
                _logger.ErrorFormat("Phase failed with exception: {0}", exception);
                return false;
            }

            if (!File.Exists(moveDestination))
            {
                _logger.ErrorFormat("Phase failed to move: {0} to {1}", moveSource, moveDestination);
                return false;
            }

            return true;
        }

        public bool CheckFile(string path)
        {
            // A null path gives false instead of throwing, unlike the other path methods.
            return path != null && File.Exists(path);
        }


        /// <summary>
        /// For example, 21,474,836,480 free bytes divided by 1024^3 is exactly 20.0 GB. A
        /// requirement of 20 then returns false, because the comparison is strictly greater.
        /// </summary>
        public bool CheckAvailableDiskSize(int requiredSizeinGb)
        {
            try
            {
                double availableDiskSpace = Utility.GetSystemDriveAvailableDiskSpace_Bytes();
                // Convert Bytes to Gb (2^30) 1024*1024*1024
                var divisor = Math.Pow(1024, 3);
                var availableDiskSpaceInGb = availableDiskSpace / divisor;
                return availableDiskSpaceInGb > requiredSizeinGb;
            }
            catch (Exception exception)
            {
                _logger.Error(@"CheckAvailableDiskSize => error in disk space check", exception);
                return false;
            }
        }

        public bool GetRebootRequiredFlag()
        {
            // The flag is read from the shared InstallMngr singleton, not from state held by this
            // provider.
            return InstallMngr.Instance.RebootRequired;
        }

        /// <summary>
        /// The startup action with the patch guid is stored before the shutdown is requested, so it
        /// stays recorded even if the shutdown throws. That exception, including a failed cast of
        /// the logger to AgentLog, is only logged, and the method returns normally.
        /// </summary>
        public void InitiatePreInstallReboot(string patchGuid)
        {
            var startupAction = new InstallAnniversaryUpdatesStartupAction();
            startupAction.PatchGuid = patchGuid;

            var startupActionsManager = new StartupActionsMngr.StartupActionsMngr(_logger);
            startupActionsManager.SetAction(startupAction);

            try
            {
                var rebooter = new Rebooter();
                rebooter.ShutdownLocal(true, true, 30, @"A reboot has been requested to install Windows Upgrade", (AgentLog)_logger);
            }
            catch (Exception exception)
            {
                _logger.Error(@"AnniversaryUpdatesInstaller => error during restart device", exception);
            }
        }
    }
}
