/*
 * Plain data shapes that XmlSerializer maps to and from patch-engine XML: one action result, and a
 * scan result holding patches and CVEs.
 */
using dradaria.agent.framework.PatchManagement.Objects;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace dradaria.agent.framework.PatchManagement.PMEWrapper
{
	[XmlType("Action")]
	public class PMEAction
	{
		public string Guid { get; set; }

		public string Error { get; set; }

		public bool RecacheFiles { get; set; }

		public bool RebootRequired { get; set; }
	}

	[XmlType("ArrayOfPatchMetadata")]
	public class PMEScanResult
	{
		/// <summary>
		/// XmlElement makes each PatchMetadata a direct, repeated child, with no wrapping list
		/// element.
		/// </summary>
		[XmlElement("PatchMetadata")]
		public List<PatchMetadata> PatchMetadata { get; set; }

		/// <summary>
		/// The CVE items sit inside one CveList wrapper element.
		/// </summary>
		[XmlArray("CveList")]
		public List<Cve> CveList { get; set; }
	}
}
