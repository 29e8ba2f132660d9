/*
 * Stores a WUAInstallerResult as XML at a fixed path under the patch management directory, loads
 * it back, and deletes it. WUAInstallerWrapper loads it right after the installer process ends and
 * deletes it in its finally block, whether or not loading worked. Save, Load and Delete share one
 * static lock, so instances in one process never touch the file at the same time.
 */
using System.IO;
using System.Xml.Serialization;
using dradaria.agent.framework.PatchManagement.Managers;

namespace dradaria.agent.framework.PatchManagement.Installers.WUAInstallerWrapper
{
    public class WUAInstallerResultProvider
    {
        /// <summary>
        /// One fixed file name, so every instance sees the same result file.
        /// </summary>
        private readonly string _path = Path.Combine(Mngr.PatchManagementDir, "WUAInstallerResult.xml");
        private readonly IAgentLog _logger;

        private static readonly object _lockObj = new object();

        public WUAInstallerResultProvider(IAgentLog logger)
        {
            _logger = logger;
        }

        public void Save(WUAInstallerResult result)
        {
            lock (_lockObj)
            {
                _logger.DebugFormat("WUAInstallerResultProvider => SerializeResult [{0}]", _path);

                FileStream fileStream = null;
                try
                {
                    // An existing result file is truncated and overwritten. The stream is closed
                    // in finally even if serialization throws, and the exception still propagates.
                    fileStream = File.Create(_path);
                    SerializeResult(result, fileStream);
                    _logger.DebugFormat("WUAInstallerResultProvider => serialization successful");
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

        public WUAInstallerResult Load()
        {
            lock (_lockObj)
            {
                _logger.Debug("WUAInstallerResultProvider => DeserializeResult");

                FileStream fileStream = null;
                try
                {
                    if (!File.Exists(_path))
                    {
                        // Null here means no result file exists; the wrapper's Install turns that
                        // into an exception saying the installer gave no result.
                        return null;
                    }

                    fileStream = File.OpenRead(_path);
                    var result = DeserializeResult(fileStream);

                    _logger.DebugFormat("WUAInstallerResultProvider => deserialization successful");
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
                _logger.Debug("WUAInstallerResultProvider => DeleteResult");

                if (!File.Exists(_path))
                {
                    _logger.DebugFormat("WUAInstallerResultProvider => File [{0}] doesn't exists", _path);
                    return;
                }

                // Delete errors are logged, not thrown, so an exception here never escapes the
                // wrapper's finally block.
                try
                {
                    File.Delete(_path);
                }
                catch (System.Exception ex)
                {
                    _logger.ErrorFormat("WUAInstallerResultProvider => File [{0}] wasn't deleted. {1}", _path, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Internal rather than private, so other code in the assembly can serialize or read a
        /// result through any stream, not only the fixed file.
        /// </summary>
        internal WUAInstallerResult DeserializeResult(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(WUAInstallerResult));
            var deserialized = serializer.Deserialize(stream);
            return deserialized as WUAInstallerResult;
        }

        internal void SerializeResult(WUAInstallerResult result, Stream stream)
        {
            var serializer = new XmlSerializer(typeof(WUAInstallerResult));
            serializer.Serialize(stream, result);
            stream.Flush();
        }
    }
}
