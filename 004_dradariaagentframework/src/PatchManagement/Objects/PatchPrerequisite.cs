/*
 * Describes one prerequisite update: its target OS and architecture, installer files, commands,
 * exit codes, KB number and version. DeserializeFromFile loads a list of these from an XML file
 * whose root element is WindowsUpdateAgents. Each property maps to a named XML element, and the
 * two lists map to wrapper elements holding InstallerFile and Command items. DeserializeFromFile
 * reads the whole file into memory and passes it to the shared serializer from XmlSerializerStore.
 * On any error it logs and returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using dradaria.agent.framework.util;
using System.IO;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    [Serializable]
    public class PatchPrerequisite
    {
        protected string _osName;
        protected string _guid;
        protected string _title;
        protected string _infoURL;
        protected bool _restartBehaviour;
        protected string _languagesSupported;
        protected DateTime _releaseDate;
        protected string _description;
        /// <summary>
        /// Both lists start empty, so a newly constructed object can take added items without a
        /// null check first.
        /// </summary>
        protected List<InstallerFile> _installerFiles = new List<InstallerFile>();
        protected List<Command> _commands = new List<Command>();
        /// <summary>
        /// These start as string.Empty rather than null. An element missing from the XML leaves
        /// these values in place, while the string fields declared above stay null.
        /// </summary>
        protected string _successExitCodes = string.Empty;
        protected string _rebootExitCodes = string.Empty;
        protected string _architecture = string.Empty;
        protected string _kbNumber = string.Empty;
        protected string _version = string.Empty;

        [XmlElement("OSName")]
        public string OSName
        {
            get { return _osName; }
            set { _osName = value; }
        }
        [XmlElement("Architecture")]
        public string Architecture
        {
            get { return _architecture; }
            set { _architecture = value; }
        }
        /// <summary>
        /// XmlArray names the wrapper element InstallerFile, and each entry inside it is serialized
        /// as an InstallerFile element.
        /// </summary>
        [XmlArray("InstallerFile")]
        [XmlArrayItem(typeof(InstallerFile))]
        public List<InstallerFile> InstallerFile
        {
            get { return _installerFiles; }
            set { _installerFiles = value; }
        }
        [XmlArray("Command")]
        [XmlArrayItem(typeof(Command))]
        public List<Command> Command
        {
            get { return _commands; }
            set { _commands = value; }
        }
        [XmlElement("GUID")]
        public string GUID
        {
            get { return _guid; }
            set { _guid = value; }
        }
        [XmlElement("Title")]
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        [XmlElement("InfoURL")]
        public string InfoURL
        {
            get { return _infoURL; }
            set { _infoURL = value; }
        }
        /// <summary>
        /// A bool, so the XML must hold true, false, 1 or 0. Any other text makes deserialization
        /// of the whole file fail.
        /// </summary>
        [XmlElement("RestartBehaviour")]
        public bool RestartBehaviour
        {
            get { return _restartBehaviour; }
            set { _restartBehaviour = value; }
        }
        [XmlElement("LanguagesSupported")]
        public string LanguagesSupported
        {
            get { return _languagesSupported; }
            set { _languagesSupported = value; }
        }
        [XmlElement("ReleaseDate")]
        public DateTime ReleaseDate
        {
            get { return _releaseDate; }
            set { _releaseDate = value; }
        }
        [XmlElement("Description")]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [XmlElement("SuccessExitCodes")]
        public string SuccessExitCodes
        {
            get { return _successExitCodes; }
            set { _successExitCodes = value; }
        }

        [XmlElement("RebootExitCodes")]
        public string RebootExitCodes
        {
            get { return _rebootExitCodes; }
            set { _rebootExitCodes = value; }
        }

        [XmlElement("KBNumber")]
        public string KBNumber
        {
            get { return _kbNumber; }
            set { _kbNumber = value; }
        }

        [XmlElement("Version")]
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
        
        /// <summary>
        /// Any error discards the whole file, such as a missing file, malformed XML or a bad value
        /// in one entry. The method logs the error and returns an empty list rather than a partial
        /// one.
        /// </summary>
        public static List<PatchPrerequisite> DeserializeFromFile(string file, IAgentLog logger)
        {
            try
            {
                // Must match the file's top element; otherwise deserialization fails and the empty
                // list is returned.
                var root = new XmlRootAttribute("WindowsUpdateAgents");
                string fileAsString = File.ReadAllText(file);
                StringReader reader = new StringReader(fileAsString);
                var serializer = XmlSerializerStore.Get(typeof(List<PatchPrerequisite>), root);
                return serializer.Deserialize(reader) as List<PatchPrerequisite>;
            }
            catch (Exception ex)
            {
                logger.Error("Couldn't deserialize 'PatchPrerequisites'. ", ex);
            }
            return new List<PatchPrerequisite>();
        }

    }
}
