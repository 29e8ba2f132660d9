/*
 * Keeps credential strings for the agent service, Intel AMT, the device, a backup share and
 * registration in one shared instance. Its attributed fields are handled by the inherited
 * ConfigurationFile code and the file named in its attribute. The private constructor calls Load
 * once, when the static instance is created. CredentialConfigReactive is a serializable copy whose
 * constructor reads each value from CredentialsConfig.Instance. Building a copy therefore forces
 * the singleton to be created and loaded first. Later changes to the singleton do not reach copies
 * already made.
 */
#pragma warning disable CS1591
using System;
using System.IO;
using System.Threading;
using dradaria.agent.framework.Configuration;

namespace dradaria.agent.framework
{
    /// <summary>
    /// This class contains a place for all credential store data specific to the Branovik Agent.
    /// </summary>
    [ConfigurationFile("CredentialsConfig.xml", "../config")]
    public class CredentialsConfig : ConfigurationFile
    {
        /// Agent background service access information.
        [ConfigurationItem] public string AgentUserName;
        [ConfigurationItem] public string AgentPassword;

        /// Intel AMT access information
        [ConfigurationItem] public string AMTUserName;
        [ConfigurationItem] public string AMTPassword;

        /// Device level username password
        [ConfigurationItem] public string DeviceUserName;
        [ConfigurationItem] public string DevicePassword;

        /// Backup Share information
        [ConfigurationItem] public string BackupShareURL;
        [ConfigurationItem] public string BackupShareAccountUserName;
        [ConfigurationItem] public string BackupShareAccountPassword;

        /// Registration Token 
        [ConfigurationItem] public string RegistrationToken;

        /// <summary>
        /// Returns the one object built by the static initializer. The private constructor leaves
        /// no other way to get one.
        /// </summary>
        public static CredentialsConfig Instance { get { return instance; } }

        private CredentialsConfig()
        {
            this.Load();
        }

        public void RestoreBackup()
        {
        }

        private static readonly CredentialsConfig instance = new CredentialsConfig();
    }

    /// <summary>
    /// Because of the new modifier, code that holds this object as a ConfigReactive reaches that
    /// type's members of the same name, not these copied fields.
    /// </summary>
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
        /// Values are copied field by field when the object is constructed. A field added to
        /// CredentialsConfig must also be declared and copied here, or the snapshot will not carry
        /// it.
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
