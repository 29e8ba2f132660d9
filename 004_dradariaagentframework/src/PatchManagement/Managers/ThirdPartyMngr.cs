/*
 * Keeps the agent's patch metadata on disk and reads the third-party catalogue. Patch metadata is
 * stored as one serialized file per patch in the metadata folder. WritePatchMetadata copies those
 * files into the previous subfolder, deletes them, then writes the new set; the two Read methods
 * deserialize either folder back into lists keyed by Guid. These three methods share one static
 * lock, so a read never sees a half-rewritten folder. Separately, the catalogue XML is parsed into
 * ThirdPartyPatch objects, which the public catalogue queries turn into metadata and split by
 * installed state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;
using log4net;
using log4net.Layout;

namespace dradaria.agent.framework.PatchManagement.Managers
{
    public class ThirdPartyMngr
    {
        /// <summary>
        /// Static, so it serializes metadata reads and writes for every caller of the shared
        /// instance; the catalogue reader does not take it.
        /// </summary>
        private static readonly object _metaDataLock = new object();

        #region Singleton

        public static ThirdPartyMngr Instance { get { return _instance; } }

        public AgentLog Logger { get { return _logger; } }

        #endregion

        #region Members

        private static readonly string PatchManagementDir = Utility.GetPatchManagementFolder();
        private static readonly string PatchMetadataDir = PatchManagementDir + @"\metadata\";
        /// <summary>
        /// previous is a subfolder of the metadata folder. Directory.GetFiles lists only files, so
        /// previous is never read with, copied into or deleted with the current metadata.
        /// </summary>
        private static readonly string PatchMetadataPreviousDir = PatchManagementDir + @"\metadata\previous";
        /// <summary>
        /// The third-party catalogue, as the third-party patch engine writes it.
        /// </summary>
        private static readonly string ThirdPartySourceFile = PatchManagementDir + @"\ThirdPartyApplications.xml";
        private readonly AgentLog _logger;

        #endregion

        #region Constructor

        private ThirdPartyMngr()
        {
            _logger = new AgentLog(LogManager.GetLogger(typeof(ThirdPartyMngr)), null, null);
            // Regular and trace entries get separate patterns; trace lines show <<*>> where
            // regular lines show the level.
            _logger.SetRegularLayout(new PatternLayout("[%thread] %d %-5p %m%n"));
            _logger.SetTraceLayout(new PatternLayout("[%thread] %d <<*>> %m%n"));
            _logger.Trace("<---------------------------- ThirdPartyManager Started ------------------------->");
        }
        #endregion

        #region Patch Metadata

        /// <summary>
        /// Static initializers run in textual order, so the folder paths above are set before this
        /// instance is built, though the constructor does not use them.
        /// </summary>
        private static readonly ThirdPartyMngr _instance = new ThirdPartyMngr();

        /// <summary>
        /// Reads the metadata folder under the lock and keeps only third-party entries that are not
        /// installed, in the Guid order of the sorted list.
        /// </summary>
        public List<PatchMetadata> GetAvailablePatchesForReactive()
        {
            return ReadPatchMetadata().Where(p => p.Value.IsThirdParty && !p.Value.IsInstalled).Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Returns a Guid-sorted list of every metadata file that deserializes; a file that fails
        /// is logged and skipped. When two files carry the same Guid, the one deserialized first is
        /// kept. The metadata folder must exist: GetFiles sits outside the per-file try, so a
        /// missing folder throws to the caller.
        /// </summary>
        public SortedList<string, PatchMetadata> ReadPatchMetadata()
        {
            lock (_metaDataLock)
            {
                var patches = new SortedList<string, PatchMetadata>();
                var dirInfo = new DirectoryInfo(PatchMetadataDir);
                var fileInfos = dirInfo.GetFiles();

                foreach (FileInfo file in fileInfos)
                {
                    try
                    {
                        PatchMetadata patch = PatchMetadata.DeserializeFromFile(file.FullName);

                        if (!patches.ContainsKey(patch.Guid))
                        {
                            patches.Add(patch.Guid, patch);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (_logger.IsErrorEnabled)
                            InstallMngr.Instance.Logger.ErrorFormat("{0}", ex);
                    }
                }
                _logger.TraceFormat("Deserialized Patches [{0}]", patches.Count);
                return patches;
            }
        }

        public SortedList<string, PatchMetadata> ReadPatchMetadataPrevious()
        {
            lock (_metaDataLock)
            {
                var patches = new SortedList<string, PatchMetadata>();

                // Unlike ReadPatchMetadata, a missing previous folder is an ordinary case, as
                // before the first backup, and yields an empty list.
                if (!Directory.Exists(PatchMetadataPreviousDir))
                    return patches;

                var dirInfo = new DirectoryInfo(PatchMetadataPreviousDir);
                var fileInfos = dirInfo.GetFiles();

                foreach (FileInfo file in fileInfos)
                {
                    try
                    {
                        PatchMetadata patch = PatchMetadata.DeserializeFromFile(file.FullName);

                        if (!patches.ContainsKey(patch.Guid))
                        {
                            patches.Add(patch.Guid, patch);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (_logger.IsErrorEnabled)
                            InstallMngr.Instance.Logger.ErrorFormat("{0}", ex);
                    }
                }
                _logger.TraceFormat("Deserialized Patches [{0}] from previous", patches.Count);
                return patches;
            }
        }

        /// <summary>
        /// Replaces the stored set. A null or empty dictionary changes nothing on disk, so the last
        /// stored set is never wiped by an empty update. Otherwise existing files are copied over
        /// same-named files in previous, the current files are deleted, and each patch is written
        /// to a file named by its Guid. A failed write is logged and left out of the count, so the
        /// trace can read ReceivedPatches[5] SerializedPatches[4].
        /// </summary>
        public void WritePatchMetadata(Dictionary<string, PatchMetadata> patches)
        {
            lock (_metaDataLock)
            {
                if (patches == null || patches.Count == 0)
                {
                    if (_logger.IsWarnEnabled)
                        _logger.Warn("Received null or empty patch list to serialize");
                    return;
                }

                //backup current metadata to previous
                if (Directory.Exists(PatchMetadataDir))
                {
                    try
                    {
                        // Taken once, so the copy loop and the delete loop work on the same set of
                        // names.
                        string[] files = Directory.GetFiles(PatchMetadataDir);

                        try
                        {
                            //backup current meta-files to 'previous' folder
                            if (!Directory.Exists(PatchMetadataPreviousDir))
                            {
                                Directory.CreateDirectory(PatchMetadataPreviousDir);
                            }

                            foreach (string filePath in files)
                            {
                                try
                                {
                                    // Overwrites any backup of the same name. previous is never
                                    // cleared, so it holds the latest copy of each name plus older
                                    // names that are no longer current.
                                    File.Copy(filePath, Path.Combine(PatchMetadataPreviousDir, Path.GetFileName(filePath)), true);
                                }
                                catch (Exception ex)
                                {
                                    if (_logger.IsWarnEnabled)
                                        _logger.WarnFormat("{0}", ex);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (_logger.IsWarnEnabled)
                                _logger.WarnFormat("{0}", ex);
                        }

                        //delete current meta-files
                        foreach (string filePath in files)
                        {
                            // A delete that throws ends this loop and falls to the outer catch;
                            // the new files are still written below.
                            File.Delete(filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (_logger.IsErrorEnabled)
                            _logger.ErrorFormat("{0}", ex);
                    }
                }
                int serializedCnt = 0;

                foreach (PatchMetadata patch in patches.Values)
                {
                    try
                    {
                        // The file name is the patch Guid, the same key ReadPatchMetadata uses to
                        // index what it reads back.
                        PatchMetadata.SerializeToFile(string.Format(@"{0}\{1}", PatchMetadataDir, patch.Guid), patch);
                        serializedCnt++;
                    }
                    catch (Exception ex)
                    {
                        if (_logger.IsErrorEnabled)
                            _logger.ErrorFormat("Patch (title:{0} guid:{1}) metadata write failed {2}", patch.Title, patch.Guid, ex.ToString());
                    }
                }
                _logger.TraceFormat("ReceivedPatches[{0}] SerializedPatches[{1}]", patches.Count, serializedCnt);
            }
        }

        /// <summary>
        /// The catalogue's patches as metadata, split by whether the latest version is installed
        /// and keyed by Guid; both empty when there is no catalogue.
        /// </summary>
        public void GetThirdPartyMetadata(out Dictionary<string, PatchMetadata> installedPatches, out Dictionary<string, PatchMetadata> availablePatches)
        {
            installedPatches = new Dictionary<string, PatchMetadata>();
            availablePatches = new Dictionary<string, PatchMetadata>();
            // Each call parses the catalogue file again; nothing is cached between calls.
            foreach (ThirdPartyPatch patch in ReadThirdPartyPatches())
            {
                // A later patch with the same Guid overwrites an earlier one in whichever
                // dictionary its installed state selects.
                PatchMetadata metadata = patch.GetPatchMetadata();
                (metadata.IsInstalled ? installedPatches : availablePatches)[metadata.Guid] = metadata;
            }
        }

        /// <summary>
        /// The catalogue's patches whose latest version is not installed; none when there is no
        /// catalogue.
        /// </summary>
        public IEnumerable<ThirdPartyPatch> GetAvailablePatches()
        {
            // ToList runs the read now, so the file is parsed once per call rather than once per
            // enumeration. Each patch builds its metadata only to test IsInstalled.
            return ReadThirdPartyPatches().Where(p => !p.GetPatchMetadata().IsInstalled).ToList();
        }

        /// <summary>
        /// One patch per Application element of the catalogue, the vendor's name taken from the
        /// element around it: &lt;Applications dateFormat="invariant"&gt;&lt;Vendor Name=""&gt;
        /// &lt;Application Vendor="" Product_Name="" ... /&gt;. An element that makes no patch is
        /// logged and skipped.
        /// </summary>
        private List<ThirdPartyPatch> ReadThirdPartyPatches()
        {
            var patches = new List<ThirdPartyPatch>();
            if (!File.Exists(ThirdPartySourceFile))
            {
                _logger.TraceFormat("No third party catalogue [{0}]", ThirdPartySourceFile);
                return patches;
            }

            // A null XmlResolver stops loading from fetching external entities or DTDs.
            var doc = new XmlDocument { XmlResolver = null };
            // Load sits outside the per-element try, so a malformed catalogue throws to the caller
            // instead of being skipped.
            doc.Load(ThirdPartySourceFile);
            // The descendant step matches Application elements at any depth under the root, not
            // only those directly under Vendor.
            foreach (XmlElement application in doc.SelectNodes("/Applications//Application"))
            {
                try
                {
                    // The vendor comes from the direct parent's Name attribute; a parent without
                    // that attribute gives null.
                    XmlAttribute vendor = application.ParentNode.Attributes["Name"];
                    patches.Add(new ThirdPartyPatch(application.Attributes, vendor == null ? null : vendor.Value));
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormat("Third party application [{0}] skipped. {1}", application.OuterXml, ex);
                }
            }
            _logger.TraceFormat("Third party catalogue patches [{0}]", patches.Count);
            return patches;
        }
        #endregion
    }
}
