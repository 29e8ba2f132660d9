using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using dradaria.agent.framework.util;
using System.IO;
using log4net;
using System.ServiceProcess;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// This is a generic installed class for installing dlls and executable
    /// </summary>
    public class AgentInstaller
    {
        private static AgentLog Logger = new AgentLog(LogManager.GetLogger(typeof(AgentInstaller)),null,null);

        /// <summary>
        /// This backs up files and returns the paths to the backed up files
        /// </summary>
        /// <param name="filesToBackup">These are the files to backup</param>
        /// <param name="location">The location where the files are located.</param>
        /// <param name="backupLocation">The location of where the files will get backed up.</param>
        /// <returns>The paths to the backup files </returns>
        public static String[] Backup(String[] filesToBackup, String location, String backupLocation)
        {
            // Stays null when filesToBackup is null, so callers must check for null as well as an
            // empty array.
            String[] backedUpFiles = null;
            if (filesToBackup != null)
            {
                int i = 0;
                backedUpFiles = new String[filesToBackup.Length];
                foreach (String fileToBackup in filesToBackup)
                {
                    // The separator is a literal double slash, so "C:\agent" and "a.dll" give
                    // "C:\agent//a.dll"; Windows path parsing accepts the doubled separator.
                    String filePath = new StringBuilder(location).Append(@"//").Append(fileToBackup).ToString();
                    String csBackupPath = new StringBuilder(backupLocation).Append(@"//").Append(fileToBackup).ToString();
                    FileInfo csExe = new FileInfo(filePath);
                    // Overwrites any earlier backup of the same name, and a missing source throws
                    // and aborts the rest of the loop with no partial result returned.
                    csExe.CopyTo(csBackupPath, true);
                    // Entries keep the order of filesToBackup, one backup path per input name.
                    backedUpFiles[i++] = csBackupPath;
                }
            }
            return backedUpFiles;
        }

        /// <summary>
        /// This overwrites the dlls in the agent
        /// </summary>
        /// <param name="dllList">The list of dlls to overwrite</param>
        /// <param name="serviceName">The name of the service to shutdown</param>
        /// <param name="dllRepository">The repository where the dlls will reside</param>
        /// <param name="moduleDirectory">Where the dlls will get overwritten.</param>
        public void InstallDll(String[] dllList, String serviceName, String dllRepository, String moduleDirectory)
        {
            if (Logger.IsWarnEnabled)
            {
                Logger.Warn("Preparing to update DLL"); 
            }
            if (dllList != null)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("Preparing to stop service");
                }
                // The service is stopped before copying so the agent does not hold the dlls open;
                // stopService waits until the Stopped state is reached.
                stopService(serviceName);
                try
                {
                    foreach (String dll in dllList)
                    {
                        String dllPath = new StringBuilder(dllRepository).Append(@"//").Append(dll).ToString();
                        String agentDllPath = new StringBuilder(moduleDirectory).Append(@"//").Append(dll).ToString();
                        FileInfo dllInfo = new FileInfo(dllPath);
                        // If any copy throws, the service is still started again below.
                        dllInfo.CopyTo(agentDllPath, true);
                    }
                }
                finally
                {
                    // Start is only issued when the status reads Stopped.
                    startService(serviceName);
                }
            }
        }

        public static void InstallAgent(String exeName, String exeRepository, String serviceName, String directoryToBackup,
            String installationLocation)
        {
            if (Logger.IsWarnEnabled)
            {
                Logger.Warn("Preparing to update " + exeName);
            }

        }

        /// <summary>
        /// This stops the agent.
        /// </summary>
        /// <param name="serviceName">The service name of the agent </param>
        public static void stopService(String serviceName)
        {
            ServiceController service = new ServiceController();
            service.ServiceName = serviceName;
            // Only a Running service is stopped; paused or pending states are left as they are.
            if (service.Status == ServiceControllerStatus.Running)
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped);
            }
        }
        
        /// <summary>
        /// This start the agent
        /// </summary>
        /// <param name="serviceName">The service of the agent</param>
        public static void startService(String serviceName)
        {
            ServiceController service = new ServiceController();
            service.ServiceName = serviceName;
            // Only a Stopped service is started; any other state, including StopPending, is left
            // untouched.
            if (service.Status == ServiceControllerStatus.Stopped)
            {
                service.Start();
            }
        }
    }
}
