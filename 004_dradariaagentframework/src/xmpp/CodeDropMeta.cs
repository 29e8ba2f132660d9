/*
 * Maps code-drop metadata XML to objects for XmlSerializer. The root holds the drop ID, backup
 * locations and shutdown flags for the agent and the probe, and temporary-file handling. It also
 * holds a Files list of items with Name and CheckRevision attributes and their own Locations list,
 * and a Bugs list. Properties without an attribute are written as elements named after the
 * property.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Serialization;

namespace dradaria.agent.framework.xmpp
{
	[Serializable()]
	public class CodeDropMeta
	{

		[XmlElement(ElementName = "CodeDropID")]
		public string CodeDropID
		{
			get;
			set;
		}

		/// <summary>
		/// The property name has a trailing underscore, but the XML element is named
		/// BackupLocation.
		/// </summary>
		[XmlElement(ElementName = "BackupLocation")]
		public BackupLocation BackupLocation_
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Shutdown")]
		public Shutdown Shutdown_
		{
			get;
			set;
		}

		/// <summary>
		/// XmlArray adds a wrapper element: &lt;Files&gt;&lt;File Name="..."
		/// CheckRevision="true"&gt;&lt;Locations&gt;&lt;Location&gt;...&lt;/Location&gt;&lt;/Locations&gt;&lt;/File&gt;&lt;/Files&gt;.
		/// </summary>
		[XmlArray("Files"), XmlArrayItem("File")]
		public FileElement[] FileElements
		{
			get;
			set;
		}

		[XmlElement(ElementName = "TemporaryFiles")]
		public TemporaryFiles TemporaryFiles_
		{
			get;
			set;
		}

		[XmlArray("Bugs"), XmlArrayItem("Bug")]
		public Bug[] Bugs
		{
			get;
			set;
		}

	}

	[Serializable]
	public class BackupLocation
	{

		public string Agent
		{
			get;
			set;
		}

		public string Probe
		{
			get;
			set;
		}
	}

	[Serializable]
	public class Shutdown
	{
		public bool Agent
		{
			get;
			set;
		}

		public bool Probe
		{
			get;
			set;
		}
	}

	[Serializable]
	public class TemporaryFiles
	{
		public string CopyTo
		{
			get;
			set;
		}

		public bool Delete
		{
			get;
			set;
		}
	}

	[Serializable]
	public class FileElement
	{
		[XmlAttribute("Name")]
		public string Name
		{
			get;
			set;
		}

		[XmlAttribute("CheckRevision")]
		public bool CheckRevision
		{
			get;
			set;
		}

		[XmlArray("Locations"), XmlArrayItem("Location")]
		public string[] Locations
		{
			get;
			set;
		}
	}

	[Serializable]
	public class Bug
	{
		/// <summary>
		/// Number is a string attribute, so values are kept exactly as written rather than parsed.
		/// </summary>
		[XmlAttribute("Number")]
		public string Number
		{
			get;
			set;
		}

		[XmlAttribute("Description")]
		public string Description
		{
			get;
			set;
		}

	}

}
