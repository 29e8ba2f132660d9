/*
 * Plain data record pairing a Kbid with a product GUID and an architecture.
 */
using System.Xml.Serialization;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    public class FilterPatchDirective
    {
        public string Kbid { get; set; }

        public string ProductGuid { get; set; }

        public string Architecture { get; set; }
    }
}
