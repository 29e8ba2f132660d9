/*
 * One approval record for a patch, kept in the XML list that ApprovalAdditionalInfoProvider reads
 * and writes.
 */
using System;
using System.Xml.Serialization;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    [Serializable]
    public class ApprovalAdditionalInfo
    {
        public string PatchGuid { get; set; }

        public string Approval { get; set; }

        [XmlElement("ApprovalDateTimeUtc", typeof(DateTime))]
        public DateTime ApprovalDateTimeUtc { get; set; }
    }
}
