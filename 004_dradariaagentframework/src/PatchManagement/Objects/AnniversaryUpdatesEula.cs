/*
 * XML record serialized under the element name EulaRecord; each property maps to a child element
 * of the same name, keyed by release, language, edition and license type.
 */
using System;
using System.Xml.Serialization;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    [Serializable]
    [XmlType("EulaRecord")]
    public class AnniversaryUpdatesEula
    {
        public string ReleaseId { get; set; }
        public string LanguageCode { get; set; }
        public string Edition { get; set; }
        public string LicenseType { get; set; }
        public string EulaText { get; set; }
    }
}
