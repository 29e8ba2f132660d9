/*
 * Saves product and patch metadata lists as XML files in the patch management folder, with one
 * class per list and matching Write and Read methods. Each class serializes itself, so the file's
 * root element is the class and the list items appear as repeated child elements. Read replaces
 * the in-memory list with the one loaded from disk. Errors in either direction are logged, not
 * thrown, so callers must check the list contents instead of catching exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.WindowsUpdate
{
    [Serializable]
    public class SerializeProductMetadata
    {
        /// <summary>
        /// Built for this class's own type, so Write and Read handle the whole wrapper object
        /// rather than just the list.
        /// </summary>
        readonly XmlSerializer _serializer;
        List<ProductMetadata> _productMetadata;
        /// <summary>
        /// The full path is fixed at construction, and both Write and Read use it, so a change to
        /// the folder after construction is not picked up.
        /// </summary>
        readonly string _file;
        private readonly AgentLog _logger = AgentLog.GetLogger(AgentLog.LoggerType.WindowsUpdate);

        public SerializeProductMetadata()
        {
            // XmlSerializer also calls this parameterless constructor for each object it
            // deserializes, so Read's temporary copy gets its own serializer and path.
            _serializer = new XmlSerializer(typeof (SerializeProductMetadata));
            _productMetadata = new List<ProductMetadata>();
            _file = Utility.GetPatchManagementFolder() + "\\productmetadata.xml";
        }

        /// <summary>
        /// Each item is written directly under the root as a ProductMetadata element, with no
        /// wrapper element. Private fields are not serialized, so only this list reaches the file.
        /// </summary>
        [XmlElement("ProductMetadata")]
        public List<ProductMetadata> ProductMetadata
        {
            get { return _productMetadata; }
            set { _productMetadata = value; }
        }

        public void Write()
        {
            TextWriter writer = null;
            try
            {
                try
                {
                    // CreateText overwrites any existing file, so each Write replaces the whole
                    // stored list.
                    writer = File.CreateText(_file);
                    _serializer.Serialize(writer, this);
                    writer.Flush();
                    writer.Close();
                }
                catch (Exception exception)
                {
                    // The exception is swallowed, so with error logging off a failed write leaves
                    // no trace.
                    if (_logger.IsErrorEnabled) _logger.ErrorFormat("SerializeProductMetadata.Write => {0}", exception);
                }
            }
            finally
            {
                // Runs even when Serialize threw, which releases a file handle opened before the
                // failure.
                if (writer != null)
                    writer.Dispose();
            }
        }

        public void Read()
        {
            // Cleared first, so a missing file or a failed read leaves an empty list instead of
            // the previous contents.
            _productMetadata.Clear();
            if (!File.Exists(_file))
                return;

            SerializeProductMetadata productMetadata = null;
            TextReader reader = null;
            try
            {
                try
                {
                    reader = new StreamReader(_file);
                    productMetadata = (SerializeProductMetadata) _serializer.Deserialize(reader);
                    reader.Close();
                }
                catch (Exception exception)
                {
                    if (_logger.IsErrorEnabled) _logger.ErrorFormat("SerializeProductMetadata.Read => {0}", exception);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
            }
            // The list is replaced only after a successful deserialize, by taking the loaded
            // object's list reference.
            if (productMetadata != null)
                ProductMetadata = productMetadata.ProductMetadata;
        }
    }

    [Serializable]
    public class SerializePatchMetadata
    {
        readonly XmlSerializer _serializer;
        List<PatchMetadata> _patchMetadata;
        readonly string _file;
        private readonly AgentLog _logger = AgentLog.GetLogger(AgentLog.LoggerType.WindowsUpdate);

        public SerializePatchMetadata()
        {
            _serializer = new XmlSerializer(typeof (SerializePatchMetadata));
            _patchMetadata = new List<PatchMetadata>();
            // A separate file in the same folder as productmetadata.xml, so the two lists are read
            // and written independently.
            _file = Utility.GetPatchManagementFolder() + "\\patchmetadata.xml";
        }

        [XmlElement("PatchMetadata")]
        public List<PatchMetadata> PatchMetadata
        {
            get { return _patchMetadata; }
            set { _patchMetadata = value; }
        }

        public void Write()
        {
            TextWriter writer = null;
            try
            {
                try
                {
                    writer = File.CreateText(_file);
                    _serializer.Serialize(writer, this);
                    writer.Flush();
                    writer.Close();
                }
                catch (Exception exception)
                {
                    if (_logger.IsErrorEnabled) _logger.ErrorFormat("SerializePatchMetadata.Write => {0}", exception);
                }
            }
            finally
            {
                if (writer != null)
                    writer.Dispose();
            }
        }

        public void Read()
        {
            // Same rules as the product class: the list is empty after a missing file or a parse
            // failure and is replaced only on success.
            _patchMetadata.Clear();
            if (!File.Exists(_file))
                return;

            SerializePatchMetadata patchMetadata = null;
            TextReader reader = null;
            try
            {
                try
                {
                    reader = new StreamReader(_file);
                    patchMetadata = (SerializePatchMetadata) _serializer.Deserialize(reader);
                    reader.Close();
                }
                catch (Exception exception)
                {
                    if (_logger.IsErrorEnabled) _logger.ErrorFormat("SerializePatchMetadata.Read => {0}", exception);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
            }
            if (patchMetadata != null)
                PatchMetadata = patchMetadata.PatchMetadata;
        }
    }
}
