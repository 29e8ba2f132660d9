/*
 * Persists WUAInstallerParameters as XML at a fixed path under the patch management directory,
 * loads them back, and deletes the file. Save, Load and Delete all take one lock shared across
 * instances. Each opens and closes its own stream, so no file handle outlives a call.
 */
using System.IO;
using System.Xml.Serialization;
using dradaria.agent.framework.PatchManagement.Managers;

namespace dradaria.agent.framework.PatchManagement.Installers.WUAInstallerWrapper
{
    public class WUAInstallerParametersProvider
    {
        /// <summary>
        /// The file name is fixed, so every instance reads and writes the same file, and each Save
        /// replaces what was there.
        /// </summary>
        private readonly string _path = Path.Combine(Mngr.PatchManagementDir, "WUAInstallerParameters.xml");
        private readonly IAgentLog _logger;

        /// <summary>
        /// The lock is static, so separate provider instances in this process still serialize their
        /// access to the one file. It gives no protection against other processes.
        /// </summary>
        private static readonly object _lockObj = new object();

        public WUAInstallerParametersProvider(IAgentLog logger)
        {
            _logger = logger;
        }

        #region Properties

        /// <summary>
        /// Exposed so the caller can hand this path to the installer process it launches.
        /// </summary>
        public string FilePath { get { return _path; } }

        #endregion

        public void Save(WUAInstallerParameters parameters)
        {
            lock (_lockObj)
            {
                _logger.DebugFormat("WUAInstallerParametersProvider => Save [{0}]", _path);

                FileStream fileStream = null;
                try
                {
                    // File.Create truncates an existing file. The finally block closes the stream
                    // even when serialization throws, and the exception still reaches the caller.
                    fileStream = File.Create(_path);
                    Serialize(parameters, fileStream);
                    _logger.DebugFormat("WUAInstallerParametersProvider => serialization successful");
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                    }
                }
            }
        }

        public WUAInstallerParameters Load()
        {
            lock (_lockObj)
            {
                _logger.Debug("WUAInstallerParametersProvider => Load");

                FileStream fileStream = null;
                try
                {
                    if (!File.Exists(_path))
                    {
                        // A missing file gives null rather than an exception; a file that can't be
                        // deserialized still throws.
                        return null;
                    }

                    fileStream = File.OpenRead(_path);
                    var result = Deserialize(fileStream);

                    _logger.DebugFormat("WUAInstallerParametersProvider => deserialization successful");
                    return result;
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                    }
                }
            }
        }

        public void Delete()
        {
            lock (_lockObj)
            {
                _logger.Debug("WUAInstallerParametersProvider => Delete");

                if (!File.Exists(_path))
                {
                    _logger.DebugFormat("WUAInstallerParametersProvider => File [{0}] doesn't exists", _path);
                    return;
                }

                // A failed delete is only logged, so the caller carries on with the old file left
                // in place.
                try
                {
                    File.Delete(_path);
                }
                catch (System.Exception ex)
                {
                    _logger.ErrorFormat("WUAInstallerParametersProvider => File [{0}] wasn't deleted. {1}", _path, ex.ToString());
                }
            }
        }

        private WUAInstallerParameters Deserialize(Stream stream)
        {
            // A new serializer per call keeps these helpers free of shared state. Flush in
            // Serialize pushes the XML out before Save closes the stream.
            var serializer   = new XmlSerializer(typeof(WUAInstallerParameters));
            var deserialized = serializer.Deserialize(stream);
            return deserialized as WUAInstallerParameters;
        }

        private void Serialize(WUAInstallerParameters result, Stream stream)
        {
            var serializer = new XmlSerializer(typeof(WUAInstallerParameters));
            serializer.Serialize(stream, result);
            stream.Flush();
        }
    }
}
