using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.ssh
{
    /// <summary>
    /// The platform behind ISshUtilWrapper: this machine's processes, files, deploy type and FIPS
    /// policy.
    /// </summary>
    public class SshUtilWrapper : ISshUtilWrapper
    {
        /// <summary>
        /// Windows' FIPS policy switch (a DWORD, 1 when FIPS mode is on).
        /// </summary>
        private const string FipsPolicyKey = @"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy";

        public bool IsAgentDeployType()
        {
            return ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.agent;
        }

        public bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public string GetBinFolder()
        {
            return Utility.GetBinFolder();
        }

        /// <summary>
        /// True when a running process was started from destPath's copy of fileName.
        /// </summary>
        public bool IsFileInUseByProcess(string fileName, string destPath, IAgentLog logger)
        {
            string path = Path.Combine(destPath, fileName);
            foreach (Process process in GetProcessesByName(Path.GetFileNameWithoutExtension(fileName)))
            {
                if (string.Equals(GetProcessExecutablePath(process, logger), path, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Off Windows a new process runs its parent's program until it has loaded its own (fork,
        /// then exec), and is named after that meanwhile: a process that runs no other program
        /// than this one yet is given up to a second for it.
        /// </summary>
        public Process GetProcessById(int pid)
        {
            Process process = Process.GetProcessById(pid);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return process;
            string runtime = GetProcessExecutablePath(Process.GetCurrentProcess(), null);
            for (int wait = 0; wait < 20; wait++)
            {
                string path = GetProcessExecutablePath(process, null);
                if (path != null && path != runtime)
                    break;
                Thread.Sleep(50);
                process = Process.GetProcessById(pid);
            }
            return process;
        }

        public Process[] GetProcessesByName(string exeName)
        {
            return Process.GetProcessesByName(exeName);
        }

        public bool KillProcessAndWait(Process process, int milliseconds, IAgentLog logger)
        {
            try
            {
                process.Kill();
                return process.WaitForExit(milliseconds);
            }
            catch (Exception e)
            {
                if (logger != null)
                    logger.WarnFormat("KillProcessAndWait: process {0}: {1}", process.Id, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The file the process was started from; null when it cannot be read (another user's
        /// process, or one that has exited).
        /// </summary>
        public string GetProcessExecutablePath(Process process, IAgentLog logger)
        {
            try
            {
                return process.MainModule.FileName;
            }
            catch (Exception e)
            {
                if (logger != null)
                    logger.DebugFormat("GetProcessExecutablePath: process {0}: {1}", process.Id, e.Message);
                return null;
            }
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public string[] ReadAllLines(string path)
        {
            return File.ReadAllLines(path);
        }

        public void WriteAllLines(string path, string[] contents)
        {
            File.WriteAllLines(path, contents);
        }

        public string GetFileVersion(string path)
        {
            return FileIOHelper.FileVersion(path);
        }

        public void LogDeviceFipsModeStatus(IAgentLog logger)
        {
            if (logger == null)
                return;
            long? enabled = RegistryUtil.ReadRegKey64Numeric(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, FipsPolicyKey, "Enabled");
            logger.InfoFormat("Device FIPS mode policy: {0}", enabled == null ? "not set" : enabled == 1 ? "enabled" : "disabled");
        }
    }
}
