/*
 * A plain serializable pair of ReleaseId and Key; the XmlType attribute maps it to EsdFileKey
 * elements.
 */
using System;
using System.Xml.Serialization;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    [Serializable]
    [XmlType("EsdFileKey")]
    public class AnniversaryUpdateEsdFileKey
    {
        public String ReleaseId { get; set; }
        public String Key { get; set; }
    }
}
