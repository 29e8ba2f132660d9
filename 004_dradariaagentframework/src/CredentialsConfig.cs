#pragma warning disable CS1591
using System;
using System.IO;
using System.Threading;

namespace dradaria.agent.framework
{
    /// <summary>
    /// This class contains a place for all credential store data specific to the Branovik Agent.
    /// </summary>
    public class CredentialsConfig
    {
        /// Agent background service access information.
        public string AgentUserName;
        public string AgentPassword;

        /// Intel AMT access information
        public string AMTUserName;
        public string AMTPassword;

        /// Device level username password
        public string DeviceUserName;
        public string DevicePassword;

        /// Backup Share information
        public string BackupShareURL;
        public string BackupShareAccountUserName;
        public string BackupShareAccountPassword;

        /// Registration Token 
        public string RegistrationToken;

        public static CredentialsConfig Instance { get { return instance; } }

        private CredentialsConfig()
        {
        }

        public void Save()
        {
            // The path is relative to the program's base directory, matching the "../config"
            // folder of the other configuration files. The folder is created first because
            // FileStream does not create missing directories.
            string configFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../config");
            if (!Directory.Exists(configFolder))
            {
                Directory.CreateDirectory(configFolder);
            }
            string configFile = Path.Combine(configFolder, "CredentialsConfig.xml");
            FileStream configFileStream = null;
            // This allows up to 30 open attempts, with a 1 second pause after each failure, about
            // 29 seconds in all. The 30th failure throws an IOException that wraps the last error.
            int triesToOpen = 30;
            bool isOpened;
            do
            {
                triesToOpen--;
                isOpened = false;
                try
                {
                    // FileMode.Create truncates an existing file when it opens it.
                    configFileStream = new FileStream(configFile, FileMode.Create, FileAccess.Write);
                    isOpened = true;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // This is rethrown at once so an aborting thread does not sit through the
                    // retry sleeps.
                    throw;
                }
                catch (Exception ex)
                {
                    if (triesToOpen == 0)
                    {
                        throw new IOException("Failed to open file: " + configFile, ex);
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            } while (!isOpened && triesToOpen > 0);
            // The loop exits only with the stream open, because the last failure throws. So
            // configFileStream is never null here.
            StreamWriter sWriter = new StreamWriter(configFileStream);
            sWriter.Write(string.Empty);
            sWriter.Flush();
            sWriter.Close();
            configFileStream.Close();
        }

        public void Backup()
        {
        }

        public void RestoreBackup()
        {
        }

        private static readonly CredentialsConfig instance = new CredentialsConfig();
    }

    [Serializable]
    public class CredentialConfigReactive : ConfigReactive
    {
        /// Agent background service access information.
        public new string AgentUserName;
        public new string AgentPassword;

        /// Intel AMT access information
        public new string AMTUserName;
        public new string AMTPassword;

        /// Device level username password
        public new string DeviceUserName;
        public new string DevicePassword;

        /// Backup Share information
        public new string BackupShareURL;
        public new string BackupShareAccountUserName;
        public new string BackupShareAccountPassword;

        /// Registration Token 
        public new string RegistrationToken;


        /// <summary>
        /// Copies the singleton's current values. Later changes to CredentialsConfig.Instance are
        /// not seen by this object.
        /// </summary>
        public CredentialConfigReactive()
        {
            AgentUserName = CredentialsConfig.Instance.AgentUserName;
            AgentPassword = CredentialsConfig.Instance.AgentPassword;
            AMTUserName = CredentialsConfig.Instance.AMTUserName;
            AMTPassword = CredentialsConfig.Instance.AMTPassword;
            DeviceUserName = CredentialsConfig.Instance.DeviceUserName;
            DevicePassword = CredentialsConfig.Instance.DevicePassword;
            BackupShareURL = CredentialsConfig.Instance.BackupShareURL;
            BackupShareAccountUserName = CredentialsConfig.Instance.BackupShareAccountUserName;
            BackupShareAccountPassword = CredentialsConfig.Instance.BackupShareAccountPassword;
            RegistrationToken = CredentialsConfig.Instance.RegistrationToken;
        }
    }
}
