/*
 * Keeps one WUAScannerResult on disk as XML in a fixed file under the patch management directory,
 * with methods to write, read and delete it. All three take the same static lock, so within one
 * process a write never overlaps a read or a delete. The file methods open the file and pass the
 * stream to SerializeResult and DeserializeResult, which must use the same root element name for a
 * saved file to be readable again.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Searchers.WUAScannerWrapper
{
    public class WUAScannerResultProvider
    {
        private readonly IAgentLog _logger;
        /// <summary>
        /// Computed once per instance from Mngr.PatchManagementDir when the object is created.
        /// </summary>
        private readonly string _path = Path.Combine(Mngr.PatchManagementDir, "WUAScannerResult.xml");
        /// <summary>
        /// Static, so every instance shares it; every instance builds the same path, so the lock
        /// guards that one file.
        /// </summary>
        private static readonly object _lockObj = new object();

        public WUAScannerResultProvider(IAgentLog logger)
        {
            _logger = logger;
        }

        public void SerializeResultToFile(WUAScannerResult result)
        {
            lock (_lockObj)
            {
                _logger.DebugFormat("WUAScannerResultProvider => SerializeResult [{0}]", _path);
                FileStream stream = null;
                try
                {
                    // File.Create creates the file or truncates an existing one, so each write
                    // replaces the previous result.
                    stream = File.Create(_path);
                    SerializeResult(result, stream);

                    _logger.DebugFormat("WUAScannerResultProvider => serialization successful");
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                        stream.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no result file exists. Errors from opening or deserializing are not
        /// caught and reach the caller after the stream is closed.
        /// </summary>
        public WUAScannerResult DeserializeResultFromFile()
        {
            lock (_lockObj)
            {
                _logger.Debug("WUAScannerResultProvider => DeserializeResult");
                FileStream stream = null;
                try
                {
                    if (!File.Exists(_path))
                    {
                        return null;
                    }
                    stream = File.OpenRead(_path);
                    WUAScannerResult result = DeserializeResult(stream);

                    _logger.DebugFormat("WUAScannerResultProvider => deserialization successful");
                    return result;
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                        stream.Dispose();
                    }
                }
            }
        }

        public void DeleteResult()
        {
            lock (_lockObj)
            {
                _logger.Debug("WUAScannerResultProvider => DeleteResult");
                if (!File.Exists(_path))
                {
                    _logger.DebugFormat("WUAScannerResultProvider => File [{0}] doesn't exists", _path);
                    return;
                }

                // Delete failures are logged rather than thrown.
                try
                {
                    File.Delete(_path);
                }
                catch (Exception e)
                {
                    _logger.ErrorFormat("WUAScannerResultProvider => File [{0}] wasn't deleted. {1}", _path, e.ToString());
                }
            }
        }

        /// <summary>
        /// The root element name must match the one in SerializeResult; changing either one alone
        /// makes saved files unreadable.
        /// </summary>
        internal WUAScannerResult DeserializeResult(Stream stream)
        {
            var xmlSerializer = XmlSerializerStore.Get(typeof(WUAScannerResult), new XmlRootAttribute("WUAScannerResultProvider"));
            return xmlSerializer.Deserialize(stream) as WUAScannerResult;
        }

        internal void SerializeResult(WUAScannerResult result, Stream stream)
        {
            var xmlSerializer = XmlSerializerStore.Get(typeof(WUAScannerResult), new XmlRootAttribute("WUAScannerResultProvider"));
            xmlSerializer.Serialize(stream, result);
            // Flush pushes buffered output into the stream before returning, because the caller
            // owns the stream and closes it.
            stream.Flush();
        }
    }

    /// <summary>
    /// Persisted scan output: update metadata plus the error, date and OomException values.
    /// </summary>
    [Serializable]
    public class WUAScannerResult
    {
        public System.Collections.Generic.List<PatchMetadata> Metadata { get; set; }
        public string Error { get; set; }
        public DateTime Date { get; set; }
        public string OomException { get; set; }
    }
}
