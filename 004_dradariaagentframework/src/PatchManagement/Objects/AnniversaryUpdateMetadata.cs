using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    /// <summary>
    /// The package that installs one feature update (ReleaseId, "1709" say) on one edition
    /// (EditionID or Combined/CombinedN), licence type (Retail/Volume), language ("en-us") and
    /// architecture (x86/x64): its files, and the EULA the converter finds for it.
    /// </summary>
    [Serializable]
    [XmlType("AnniversaryUpdate")]
    public class AnniversaryUpdateMetadata
    {
        public string ReleaseId { get; set; }
        public string Edition { get; set; }
        public string LicenseType { get; set; }
        public string LanguageCode { get; set; }
        public string Architecture { get; set; }

        [XmlArray("IndexedFileInfo")]
        [XmlArrayItem(typeof(IndexedFileInfo))]
        public List<IndexedFileInfo> IndexedFileInfo { get; set; }

        [XmlIgnore]
        public string EulaText { get; set; }
    }

    /// <summary>
    /// A regular expression matching the titles of feature updates that are installed from these
    /// packages.
    /// </summary>
    [Serializable]
    [XmlType("Pattern")]
    public class AnniversaryUpdatePatternsMetadata
    {
        public string TitlePattern { get; set; }
    }
}
