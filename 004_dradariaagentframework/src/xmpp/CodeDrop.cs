/*
 * Handles code-drop messages and reports their outcomes. ProcessCodeDrop reads a download name
 * from an XML message and clears a temp folder under the appliance base directory. It then
 * downloads the named zip from the server's /download/ path into that folder, extracts it there,
 * and signals a maintenance process by briefly creating a trigger file. CollectCodeDropResults
 * reads applied code-drop status files, keeps the newest result per code-drop name, and
 * SubmitCodeDropResults sends that list to the server as a CIM table inside asset data.
 * ProcessCodeDrop logs every failure instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Ionic.Zip;
using System.Xml.Serialization;
using System.Text;
using System.Linq;

using dradaria.agent.framework.util;
using dradaria.agent.framework.AssetDiscovery;
using dradaria.agent.framework.xmpp;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.serverproxy;

namespace dradaria.agent.framework.xmpp
{
    public class CodeDrop
    {
        /// <summary>
        /// Used by the static methods that take no logger of their own; its log category is the
        /// HttpBindClient type.
        /// </summary>
        private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(HttpBindClient)), null, null);

        /// <summary>
        /// msg's ToString must give the XML message text; malformed text makes LoadXml throw, which
        /// the outer catch logs, and nothing else happens.
        /// </summary>
        public static void ProcessCodeDrop(object msg)
        {

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("CodeDrop.ProcessCodeDrop: Started");
            }

            try
            {
                String downloadURL = "";
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(msg.ToString());

                XmlNodeList parameters = doc.GetElementsByTagName(CodeDropConstants.parameterNode);
                foreach (XmlNode xn in parameters)
                {
                    XmlNodeList parameterChildNodes = xn.ChildNodes;
                    if (parameterChildNodes.Count > 1 && string.Compare(parameterChildNodes[0].InnerText, CodeDropConstants.parameterName, true) == 0)
                    {
                        downloadURL = parameterChildNodes[1].InnerText;
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("CodeDrop.ProcessCodeDrop: Download URL {0} found", downloadURL);
                        }
                        break;
                    }

                }
                // An empty name means no parameter qualified, so nothing is downloaded and the
                // else branch logs an error.
                if (downloadURL.Length > 0)
                {
                    //Create floder for temp file.
                    string downloadTempDirectory = Utility.ApplianceBaseDirectory + "\\" + CodeDropConstants.codeDropTempDir + "\\";
                    
                    if (!System.IO.Directory.Exists(downloadTempDirectory))
                    {
                        System.IO.Directory.CreateDirectory(downloadTempDirectory);
                    }
                    // Clearing is best-effort: only top-level files are deleted, subfolders stay,
                    // and a failure is logged while processing goes on.
                    try
                    {
                        //Cleanup temp directory
                        String[] files = System.IO.Directory.GetFiles(downloadTempDirectory);
                        foreach (string file in files)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("CodeDrop Clean up Temp folder: deleting: {0}", file);
                            }
                            System.IO.File.Delete(file);
                        }
                    }
                    catch (Exception e)
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.ErrorFormat("CodeDrop Clean up Temp folder: Caught exception cleaning up {0} directory. Exception: {1}", downloadTempDirectory, e.Message);
                        }
                    }

                    //1. download the file to ./Temp/CodeDropTmp
                    var zipTempFileName = downloadTempDirectory + downloadURL;
                    // The name comes from the message, so the combined path is resolved and must
                    // stay under the temp folder; a name such as ..\x.zip resolves to the parent,
                    // and the exception reaches the outer catch before anything is downloaded.
                    if (!IsPathInsideDirectory(zipTempFileName, downloadTempDirectory))
                    {
                        throw new ArgumentException("Download name " + downloadURL + " resolves outside of " + downloadTempDirectory);
                    }
                    //become download location /download/Codedrop20150510.zip
                    downloadURL = "/download/" + downloadURL;
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("CodeDrop.ProcessCodeDrop: Full path of download URL {0} found", downloadURL);
                    }
                    // The server path is /download/ plus the same name, e.g.
                    // /download/Codedrop20150510.zip, and the file is saved under that name in the
                    // temp folder.
                    FileDownloader.DownloadFromServer(downloadURL, zipTempFileName);

                    //2. Extract the zip file to ./Temp/CodeDropTmp
                    if (ZipFile.IsZipFile(zipTempFileName))
                    {
                        // Each entry is extracted into the temp folder itself; a download that is
                        // not a zip is only logged, and the trigger below still fires.
                        using (ZipFile zip = ZipFile.Read(zipTempFileName))
                        {
                            foreach (ZipEntry zipFile in zip)
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.DebugFormat("CodeDrop.ProcessCodeDrop: Extract File {0} to {1}", zipFile.FileName, downloadTempDirectory);
                                }
                                FileIOHelper.ExtractFileToDirectory(zip, zipFile.FileName, downloadTempDirectory, true, Logger);
                            }
                        }
                    }
                    else
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("CodeDrop.ProcessCodeDrop: " + zipTempFileName + " is not a valid ZIP file!");
                        }
                    }

                    // trigger the codedrop
                    string triggerFileName = downloadTempDirectory + CodeDropConstants.agentCodeDropTriggerFile;
                    // A base directory path containing Windows Software Probe selects
                    // probe.codedrop; any other path keeps agent.codedrop.
                    if (Utility.ApplianceBaseDirectory.Contains(CodeDropConstants.WSPServiceDir))
                    {
                        triggerFileName = downloadTempDirectory + CodeDropConstants.probeCodeDropTriggerFile;
                    }
                    TriggerCodeDropOnMaintenanceService(triggerFileName, Logger);

                }
                else
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.Error("CodeDrop.ProcessCodeDrop: cannot get download url");
                    }
                }
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("CodeDrop.ProcessCodeDrop: Exception: {0}", e.ToString());
                }
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("CodeDrop.ProcessCodeDrop: Ended");
            }

        }


        /// <summary>
        /// Path.GetFullPath collapses relative and .. segments in both paths before the prefix
        /// test, which ignores case.
        /// </summary>
        private static bool IsPathInsideDirectory(string path, string directory)
        {
            string fullDirectory = Path.GetFullPath(directory);
            // The trailing separator stops a sibling such as CodeDropTmp2 from passing as a path
            // inside CodeDropTmp.
            if (!fullDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullDirectory += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullDirectory, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The signal is the creation of an empty file, which is closed and then deleted at once,
        /// so no trigger file stays on disk; errors are logged, not thrown.
        /// </summary>
        private static void TriggerCodeDropOnMaintenanceService(
            string triggerFile,
            AgentLog Logger)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("CodeDrop.TriggerCodeDropOnMaintenanceService: started. Trigger file {0}", triggerFile);
            }
            try
            {
                FileStream writer = File.Create(triggerFile);
                writer.Close();
                if (File.Exists(triggerFile))
                {
                    File.Delete(triggerFile);
                }
                else
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("CodeDrop.TriggerCodeDropOnMaintenanceService: File {0} not found: ", triggerFile);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("CodeDrop.TriggerCodeDropOnMaintenanceService: Trigger File: {0}, Exception: {1}", triggerFile, ex.Message);
                }
            }
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("CodeDrop.TriggerCodeDropOnMaintenanceService: stopped");
            }
        }


        /// <summary>
        /// Looks in Config\AppliedCodeDrops under the parent of the application base directory,
        /// e.g. C:\App\bin gives C:\App\Config\AppliedCodeDrops, and lists files matching
        /// Codedrop*.xml.
        /// </summary>
        public static List<string> CollectCodeDropFileList(AgentLog logger)
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("CollectCodeDropFileList start");
            }

            List<string> codeDropResultFileList = null;

            try
            {
                DirectoryInfo currentDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                DirectoryInfo currentParentDir = currentDir.Parent;

                var configDir = System.IO.Path.Combine(currentParentDir.FullName, "Config", "AppliedCodeDrops");

                var allCodedropXMLFiles = System.IO.Directory.GetFiles(configDir, "Codedrop*.xml");

                codeDropResultFileList = new List<string>(allCodedropXMLFiles);
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("CollectCodeDropFileList: caught exception: {0}", e.Message);
                }
            }
            // Null rather than an empty list when any step threw, such as a missing folder;
            // CollectCodeDropResults treats null as no files.
            return codeDropResultFileList;
        }
        
        ///<summary>Reads status XML files for completed code drops.</summary>
        public static List<Dictionary<string, string>> CollectCodeDropResults(AgentLog logger)
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("CollectCodeDropResults start");
            }
            // Exceptions from reading a status file are not caught in this method and end the
            // whole call.
            var codeDropFileList = CodeDrop.CollectCodeDropFileList(logger);
                
            var codeDropResultList = new List<Dictionary<string, string>>();
            if (codeDropFileList == null)
            {
                return codeDropResultList;
            }
            foreach(string fileName in codeDropFileList)
            {
                
                Dictionary<string, string> entry = new Dictionary<string, string>();

                var codedropStats = new dradaria.agent.UpdateClient.CodeDropStats(logger.ILog);
                codedropStats = codedropStats.ReadXML(fileName);

                // Files with no final status are skipped, so only drops with a recorded outcome
                // are reported.
                if(! string.IsNullOrEmpty(codedropStats.finalStatus))
                {
                    CimHelper.AddDataValue(entry, "applianceid", ApplianceConfig.Instance.ApplianceID.ToString());
                    // The drop is named by its CodeDropID, falling back to the file name stored in
                    // the stats when the ID is empty.
                    if (! string.IsNullOrEmpty(codedropStats.CodeDropID))
                    {
                        CimHelper.AddDataValue(entry, "codedrop_name", codedropStats.CodeDropID);
                    }
                    else
                    {
                        CimHelper.AddDataValue(entry, "codedrop_name", codedropStats.CodeDropFileName);
                    }
                    CimHelper.AddDataValue(entry, "codedrop_status", codedropStats.FinalStatus);
                    CimHelper.AddDataValue(entry, "codedrop_time", codedropStats.ApplyTime);

                    // The whole stats object is serialized to XML text and stored as
                    // codedrop_desc.
                    var serializer = new XmlSerializer(typeof(dradaria.agent.UpdateClient.CodeDropStats));
                    var sb = new StringBuilder();
                    var schemaWriter = new StringWriter(sb);
                    serializer.Serialize(schemaWriter, codedropStats);
                    CimHelper.AddDataValue(entry, "codedrop_desc", sb.ToString());

                    // This is the only place rows are added, so each codedrop_name appears at most
                    // once in the result.
                    AddOrReplaceIfNewer(ref codeDropResultList, entry, logger);
                }
            }
            
            return codeDropResultList;
        }

        /// <summary>
        /// Finds the row with the same codedrop_name; if a key lookup throws, the error is logged
        /// and the new entry is not added.
        /// </summary>
        private static void AddOrReplaceIfNewer(ref List<Dictionary<string, string>> resultSet, Dictionary<string, string> entryToCheck, AgentLog logger)
        {
            try
            {

                foreach(var row in resultSet)
                {
                    if(row["codedrop_name"] == entryToCheck["codedrop_name"])
                    {
                        // Times compare as strings: the existing row is kept only if its time
                        // sorts strictly after the new one, e.g. existing 2015-05-11 against new
                        // 2015-05-10; equal times replace it.
                        if(string.Compare(row["codedrop_time"], entryToCheck["codedrop_time"]) > 0)
                        {
                            return;
                        }
                        else
                        {
                            // Removing inside the foreach is only valid because the method returns
                            // right after, before the enumerator moves again.
                            resultSet.Remove(row);
                            resultSet.Add(entryToCheck);
                            return;
                        }
                    }
                }
                // If we didn't find a match, just add it.
                resultSet.Add(entryToCheck);

            }
            catch(Exception e)
            {
                if(logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("AddOrReplaceIfNewer: caught exception: {0}", e.Message);
                }
            }
        }
        
        /// <summary>
        /// Builds a codedropresults table from the dictionaries using the CodeDropStatusKeys field
        /// and key lists, and wraps it as local asset data for this appliance.
        /// </summary>
        public static void SubmitCodeDropResults(List<Dictionary<string, string>> codeDropResultList, AgentLog Logger)
        {       
            var result = new List<T_CimData>();

            //Send CimData to Server
            CimHelper.AddCimDataTable(result, "codedropresults", CodeDropStatusKeys.FIELDS, CodeDropStatusKeys.KEYS, codeDropResultList.ToArray(), false);

            int count = 0;
            // The task is submitted for maintenance only, with a zero count, an empty error
            // message and the run-once scheduler key.
            bool onlyMaintenance = true;
                                
            var Asset = CimHelper.CreateLocalAssetData(result.ToArray(), null);
            var assetList = new T_AssetData[] { Asset };
            string errormessage = "";

            int applianceid = ApplianceConfig.Instance.ApplianceID;

            bool result2;
            ServerProxy.Instance.submitAssetDiscoTask(assetList, applianceid, count, onlyMaintenance, errormessage, true, util.Keys.SCHEDULER_RUN_ONCE, out result2);            
        }


    }
}
