namespace dradaria.agent.framework.Communication.APC
{
    public class TemporaryPandaAndRepositoryConfig
    {
        private TemporaryPandaAndRepositoryConfig() { }
        /// <summary>
        /// Created eagerly by the static initializer, so every caller shares one instance; the
        /// private constructor blocks others.
        /// </summary>
        private static readonly TemporaryPandaAndRepositoryConfig instance = new TemporaryPandaAndRepositoryConfig();

        public static TemporaryPandaAndRepositoryConfig Instance {get => instance;}
        
        private string localRepositoryPath = "C:\\Temp\\ProbeRepository\\Agent Local";
        /// <summary>
        /// Setters change the shared instance for all callers and do no validation or locking.
        /// </summary>
        public string LocalRepositoryPath { get => localRepositoryPath; set => localRepositoryPath = value; }

        private string probeRepositoryPath = "C:\\Temp\\ProbeRepository";
        public string ProbeRepositoryPath { get => probeRepositoryPath; set => probeRepositoryPath = value; }
        /// <summary>
        /// The default sits under the ProbeRepositoryPath default, so changing that one alone
        /// leaves this one pointing at the old folder.
        /// </summary>
        private string uninstallerCatalogFile = "C:\\Temp\\ProbeRepository\\Uninstallers\\UninstallerMapping.xml";
        public string UninstallerCatalogFile { get => uninstallerCatalogFile; set => uninstallerCatalogFile = value; }
    }
}
