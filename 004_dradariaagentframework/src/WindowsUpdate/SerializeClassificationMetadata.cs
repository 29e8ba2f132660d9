/*
 * Saves a list of ClassificationMetadata entries to classificationmetadata.xml in the patch
 * management folder and reads it back, using an XmlSerializer built for this class itself. Write
 * serializes the current instance. Read first empties the in-memory list, then takes the list from
 * a newly deserialized instance. Serialization errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// The root XML element is this class, and each list entry is written as its own
    /// ClassificationMetadata element with no wrapper, because of the XmlElement attribute on the
    /// property.
    /// </summary>
    [Serializable]
    public class SerializeClassificationMetadata
    {
        private readonly XmlSerializer _serializer;
        private List<ClassificationMetadata> _classificationMetadata;
        private readonly string _file;
        private readonly AgentLog _logger = AgentLog.GetLogger(AgentLog.LoggerType.WindowsUpdate);

        public SerializeClassificationMetadata()
        {
            _serializer = new XmlSerializer(typeof(SerializeClassificationMetadata));
            _classificationMetadata = new List<ClassificationMetadata>();
            // Path is fixed per instance at construction from Utility.GetPatchManagementFolder().
            _file = Utility.GetPatchManagementFolder() + @"\classificationmetadata.xml";
        }

        [XmlElement("ClassificationMetadata")]
        public List<ClassificationMetadata> ClassificationMetadata
        {
            get { return _classificationMetadata; }
            set { _classificationMetadata = value; }
        }

        public void Write()
        {
            // CreateText creates the file or overwrites an existing one before serialization
            // starts.
            using (var stream = System.IO.File.CreateText(_file))
            {
                try
                {
                    _serializer.Serialize(stream, this);
                    stream.Flush();
                    stream.Close();
                }
                catch (Exception exception)
                {
                    if (_logger.IsErrorEnabled)
                    {
                        _logger.ErrorFormat("SerializeClassificationMetadata.Write => {0}", exception);
                    }                    
                }                
            }            
        }

        public void Read()
        {
            // Cleared before the existence check, so a missing file or a failed deserialization
            // leaves the list empty, not stale.
            _classificationMetadata.Clear();

            if(!System.IO.File.Exists(_file))
                return;

            SerializeClassificationMetadata newObject = null;

            using (var reader = new System.IO.StreamReader(_file))
            {
                try
                {
                    newObject = (SerializeClassificationMetadata)_serializer.Deserialize(reader);
                    reader.Close();
                }
                catch (Exception exception)
                {
                    if (_logger.IsErrorEnabled)
                    {
                        _logger.ErrorFormat("SerializeClassificationMetadata.Read => {0}", exception);
                    }
                }                
            }

            // Adopts the deserialized instance's list object instead of copying its entries.
            if (newObject != null) ClassificationMetadata = newObject.ClassificationMetadata;
        }
    }
}
