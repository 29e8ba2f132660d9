using System.IO;
using System.Xml.Serialization;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Persistence
{
    /// <summary>
    /// Keeps one T as XML in the patch management folder, in the file named after T
    /// (PatchDetectionError.xml, say).
    /// </summary>
    public abstract class PersistenceProvider<T> where T : class
    {
        protected readonly IAgentLog _logger;

        protected PersistenceProvider(IAgentLog logger)
        {
            _logger = logger;
        }

        public string StorePath
        {
            get { return Path.Combine(Utility.GetPatchManagementFolder(), typeof(T).Name + ".xml"); }
        }

        /// <summary>
        /// The stored T; null when nothing is stored.
        /// </summary>
        public T ReadConfiguration()
        {
            if (!File.Exists(StorePath))
            {
                return null;
            }
            using (var reader = new StreamReader(StorePath))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public void SaveConfiguration(T configuration)
        {
            using (var writer = new StreamWriter(StorePath))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, configuration);
            }
        }

        public void CleanStore()
        {
            File.Delete(StorePath);
        }
    }
}
