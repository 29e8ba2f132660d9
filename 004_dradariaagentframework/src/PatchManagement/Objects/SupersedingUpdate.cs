/*
 * XML shape for superseding updates: a root holding Update elements, each carrying a guid
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    [Serializable]
    [XmlRoot("WSUSScanResult")]
    [XmlType("SupersedingUpdates")]
    public class SupersedingUpdateRoot
    {
        [XmlElement("Update")]
        public List<SupersedingUpdateNode> Updates { get; set; }
    }

    [Serializable]
    [XmlType("Update")]
    public class SupersedingUpdateNode
    {
        [XmlAttribute("guid")]
        public string Guid
        { get; set; }

        /// <summary>
        /// The same node type nests here, so each superseded entry can list its own superseded
        /// updates, forming a tree of any depth.
        /// </summary>
        [XmlElement("SupersededUpdate")]
        public List<SupersedingUpdateNode> SupersededUpdates
        { get; set; }
    }
}
