/*
 * Reads a local XML file of version ranges and takes the PatchIt entry's URL, version, size and
 * checksum from every range that contains the appliance version. The constructor parses the
 * appliance version and, if the file exists, calls Process. Process filters the Range nodes,
 * ProcessNode finds the child whose FileID is PatchIt, and ProcessPatchIt copies that child's
 * attributes into fields that the read-only properties expose. Parsing errors are swallowed, so a
 * malformed file leaves the properties null or only partly filled.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    // Represent the entry point to access Software Information Service functionality.
    internal class SisClient 
    {
        private readonly string _sisGenericFile;
        private readonly string _localGenericFile;
        /// <summary>
        /// Only ProcessPatchIt sets these. Each later matching range overwrites values from earlier
        /// ones, so the last PatchIt entry in document order wins for each attribute.
        /// </summary>
        private string _patchItUrl;
        private string _patchItChecksum;
        private string _patchItSizeInBytes;
        private readonly Version _applianceVersion;
        private Version _patchItVersion;
     
        public SisClient(string RepoLocation, string applianceVersion)
        {
            _localGenericFile = RepoLocation;
            // Version's constructor throws on a malformed string, and no catch covers this line,
            // so a bad appliance version makes construction fail.
            _applianceVersion = new Version(applianceVersion);
            if (File.Exists(_localGenericFile))
            {
                Process(); 
            }
        }

        public string PatchItUrl
        {
            get
            {
                return _patchItUrl;
            }
        }

        public Version PatchItVersion
        {
            get
            {
                return _patchItVersion;
            }
        }

        public string PatchItChecksum
        {
            get
            {
                return _patchItChecksum;
            }
        }

        public string PatchItSizeInBytes
        {
            get
            {
                return _patchItSizeInBytes;
            }
        }

        /// <summary>
        /// Deletes the local file and downloads it again.
        /// </summary>
        /// <returns> True if file downloaded </returns>
        private bool Read()
        {
            try
            {
                if (File.Exists(_localGenericFile))
                {
                    File.Delete(_localGenericFile);
                }
            }
            catch (Exception)
            {
                //Do Nothing
            }

            try
            {
                var wc = new WebClient();
                wc.DownloadFile(_sisGenericFile, _localGenericFile);
                return true;
            }
            catch (Exception)
            {
                //Do Nothing
            }
            return false;
        }

        private void Process()
        {
            try
            {
                // A null XmlResolver stops external references such as DTDs from being fetched,
                // and whitespace-only nodes are dropped.
                XmlTextReader reader = new XmlTextReader(_localGenericFile) {WhitespaceHandling = WhitespaceHandling.None, XmlResolver = null};
                reader.Read();

                var xmlDoc = new XmlDocument();
                xmlDoc.Load(reader);

                XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/GenericFiles/Range");

                if (xmlNodeList != null)
                {
                    foreach (XmlNode xmlNode in xmlNodeList)
                    {
                        if (xmlNode.Attributes == null)
                        {
                            continue;
                        }

                        // A Range without Minimum or Maximum, or with a value that cannot be
                        // parsed, throws here; the outer catch then ends the loop, and values set
                        // by earlier ranges are kept.
                        var minVersion = new Version(xmlNode.Attributes["Minimum"].Value);
                        var maxVersion = new Version(xmlNode.Attributes["Maximum"].Value);
                        // Both bounds are inclusive. Version compares component by component and
                        // counts a missing component below 0, so an appliance version of "2.5"
                        // falls below a Minimum of "2.5.0" and that range is skipped, while
                        // "2.5.1" inside 2.0 to 3.0 is used.
                        if (_applianceVersion < minVersion || _applianceVersion > maxVersion)
                        {
                            continue;
                        }

                        ProcessNode(xmlNode);
                    }
                }
                reader.Close();
            }
            catch (Exception)
            {
                //Do Nothing
            }
        }

        private void ProcessNode(XmlNode xmlNode)
        {
            // Errors are swallowed here, so Process goes on to the next range, but the remaining
            // children of this range are skipped.
            try
            {
                // Only a child whose FileID equals "PatchIt", ignoring case, is passed to
                // ProcessPatchIt.
                XmlNodeList xmlNodeList = xmlNode.ChildNodes;
                foreach (XmlNode node in xmlNodeList)
                {
                    if (node.Attributes == null)
                    {
                        continue;
                    }
                    foreach (XmlAttribute xmlattr in node.Attributes)
                    {
                        if (!xmlattr.Name.Equals("FileID", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        var generic = node.Attributes["FileID"].Value;
                        if (string.Compare(generic, "PatchIt", StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            continue;
                        }

                        ProcessPatchIt(node);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                //Do Nothing
            }
        }

        private void ProcessPatchIt(XmlNode xmlNode)
        {
            if (xmlNode.Attributes == null)
            {
                return;
            }

            // Attributes are copied in document order. If Version fails to parse, the exception
            // leaves the attributes after it unset, while earlier ones keep their new values. A
            // missing attribute leaves the previous value in place.
            foreach (XmlAttribute xmlattr in xmlNode.Attributes)
            {
                if (xmlattr.Name.Equals("Name", StringComparison.OrdinalIgnoreCase))
                {
                    _patchItUrl = xmlNode.Attributes["Name"].Value;
                }
                if (xmlattr.Name.Equals("Version", StringComparison.OrdinalIgnoreCase))
                {
                    _patchItVersion = new Version(xmlNode.Attributes["Version"].Value);
                }
                if (xmlattr.Name.Equals("Size", StringComparison.OrdinalIgnoreCase))
                {
                    _patchItSizeInBytes = xmlNode.Attributes["Size"].Value;
                }
                if (xmlattr.Name.Equals("Checksum", StringComparison.OrdinalIgnoreCase))
                {
                    _patchItChecksum = xmlNode.Attributes["Checksum"].Value;
                }
            }
        }
    }
}
