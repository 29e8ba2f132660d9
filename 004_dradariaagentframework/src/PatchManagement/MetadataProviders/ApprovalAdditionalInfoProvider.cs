/*
 * Saves and loads a list of ApprovalAdditionalInfo records as one XML file,
 * approvalsadditionalinfo.xml, in the patch management folder. Both methods use the same
 * ApprovalAdditionalInfos root element and the serializer from XmlSerializerStore, so a file
 * written by SerializeToFile reads back through DeserializeFromFile. Errors are logged, not
 * thrown.
 */
using System.Collections.Generic;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    public class ApprovalAdditionalInfoProvider
    {
        private static readonly string FilePath = System.IO.Path.Combine(Utility.GetPatchManagementFolder(), "approvalsadditionalinfo.xml");
        private readonly IAgentLog _logger;

        public ApprovalAdditionalInfoProvider(IAgentLog logger)
        {
            _logger = logger;
        }

        public void SerializeToFile(List<ApprovalAdditionalInfo> data)
        {
            try
            {
                var root = new System.Xml.Serialization.XmlRootAttribute("ApprovalAdditionalInfos");
                var serializer = XmlSerializerStore.Get(typeof(List<ApprovalAdditionalInfo>), root);
                // StreamWriter creates the file or overwrites it completely, so each call replaces
                // all earlier records instead of appending to them.
                using (System.IO.TextWriter writer = new System.IO.StreamWriter(FilePath))
                {
                    serializer.Serialize(writer, data);
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error($"ApprovalAdditionalInfo => Could not write file {FilePath}", ex);
            }

        }

        public List<ApprovalAdditionalInfo> DeserializeFromFile()
        {
            try
            {
                var root = new System.Xml.Serialization.XmlRootAttribute("ApprovalAdditionalInfos");
                string fileAsString = System.IO.File.ReadAllText(FilePath);
                using (var reader = new System.IO.StringReader(fileAsString))
                {
                    var serializer = XmlSerializerStore.Get(typeof(List<ApprovalAdditionalInfo>), root);
                    return serializer.Deserialize(reader) as List<ApprovalAdditionalInfo>;
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error($"ApprovalAdditionalInfo => Could not read file {FilePath}", ex);

            }

            // Reached after any read or parse error, including a missing file. Callers get an
            // empty list rather than an exception, so they cannot tell an absent file from one
            // that held no records.
            return new List<ApprovalAdditionalInfo>();
        }
    }
}
