/*
 * Gathers diagnostic files from the machine in response to a server request, packs them into one
 * zip archive in memory and uploads it, or uploads a small error archive when gathering fails.
 * ProcessFileRetrieval parses the request XML and passes each "logtype" parameter to
 * CollectNoSubmit. CollectNoSubmit maps the type to one of the Get* collectors, each of which
 * returns file and folder paths. The results are merged without duplicates, and Submit then zips
 * and sends them through ServerProxy. Some collectors first run external tools or copy files into
 * temporary folders, and GetAVD's copies are recorded in a static list. After each request,
 * CleanUpLogData deletes those outputs, and ProcessFileRetrieval holds a static lock over the
 * whole sequence, so two requests that come through it run one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Ionic.Zip;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.util;
using Microsoft.Win32;
using System.Threading;


namespace dradaria.agent.framework.xmpp
{
    /// <summary>
    /// BDSupportLogs is the only instance member; every other member is static and is called
    /// without creating an instance.
    /// </summary>
    public class FileSubmit
    {
        /// <summary>
        /// Log type that ProcessFileRetrieval passes to Submit and submit_error. Because
        /// submit_error maps it case-insensitively, errors raised on the request path are uploaded
        /// as "logs_error".
        /// </summary>
        private const string _logs = "logs";
        /// <summary>
        /// Per-type logger wrapping log4net. Most calls are guarded by the IsXEnabled checks, so
        /// message formatting is skipped when that level is off.
        /// </summary>
        private static readonly AgentLog Logger = new AgentLog(
            log4net.LogManager.GetLogger(
                MethodBase.GetCurrentMethod().DeclaringType));

        /// <summary>
        /// The first expression selects every parameter element under any parameters element
        /// anywhere in the request. The other two are relative paths evaluated against each
        /// parameter node, and they read its child name and value elements.
        /// </summary>
        private static readonly XPathExpression XPathExpressionParameter;
        private static readonly XPathExpression XPathExpressionParameterName;
        private static readonly XPathExpression XPathExpressionParameterValue;

        /// <summary>
        /// Windows service whose registered executable location GetUfaLog uses to find the folders
        /// to collect.
        /// </summary>
        private const string MspAgentServiceName = "MspAgent";      // Note Windows only

        /// <summary>
        /// Runs once before the type is first used, so every request reuses the same compiled
        /// expressions instead of compiling them per message.
        /// </summary>
        static FileSubmit()
        {
            XPathExpressionParameter = XPathExpression.Compile("//parameters/parameter");
            XPathExpressionParameterName = XPathExpression.Compile("name");
            XPathExpressionParameterValue = XPathExpression.Compile("value");

        }

        #region Log Types
        /// <summary>
        /// The first three values are the whole-word log types that CollectNoSubmit accepts
        /// case-insensitively. The _error values are what mapLogTypeToErrorType substitutes when a
        /// failure report is uploaded; for example, "Config" becomes "config_error".
        /// </summary>
        private const string LogTypeAll = "all";
        private const string LogTypeConfig = "config";
        private const string LogTypeLogs = "logs";
        private const string LogTypeAllError = "all_error";
        private const string LogTypeConfigError = "config_error";
        private const string LogTypeLogsError = "logs_error";
        #endregion

        /// <summary>
        /// msg is turned into text with ToString and parsed as XML. Each parameter named logtype
        /// adds its collected paths to one shared list, and the list is uploaded as a single
        /// archive. For example, a request with logtype=config and logtype=logs yields one archive
        /// holding the config folder, the Temp *.json files and all log locations.
        /// </summary>
        public static void ProcessFileRetrieval(object msg)
        {           
            if (Logger.IsDebugEnabled) {
                Logger.Debug("Process file retrieval: START");
            }

            // Accumulates paths across all logtype parameters in document order; aggregateResults
            // keeps only the first occurrence of each path.
            List<string> logDirs = new List<string>();
            // The lock covers collection, upload and cleanup, so the static temp-file list filled
            // by GetAVD and emptied by RemoveTempAVDFilesAndDirs is not shared by two requests
            // running through here at once.
            lock (cleanupLock) {
                try {
                    string messageBody = msg.ToString();
                    StringReader sr = new StringReader(messageBody);
                    // DTD processing is prohibited and no resolver is set, so the request cannot
                    // pull in entities or external documents. A message that carries a DTD throws,
                    // and the catch below reports it through submit_error.
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    XPathDocument doc = new XPathDocument(XmlReader.Create(sr, readerSettings));
                    XPathNavigator navigator = doc.CreateNavigator();
                    XPathNodeIterator paramIterator = navigator.Select(XPathExpressionParameter);
                    string value = string.Empty;
                    while (paramIterator.MoveNext()) {
                        XPathNavigator item = paramIterator.Current;
                        string name = string.Empty;
                        {
                            // If the parameter has a name element whose trimmed text is empty, the
                            // parameter is skipped. If it has no name element at all, name stays
                            // empty and the logtype test below ignores it.
                            XPathNodeIterator it = item.Select(XPathExpressionParameterName);
                            if (it.MoveNext()) {
                                name = it.Current.Value.Trim();
                                if (string.IsNullOrEmpty(name)) {
                                    continue;
                                }
                            }
                        }
                        {
                            // A value element whose trimmed text is empty also skips the whole
                            // parameter, so no collection runs for it.
                            XPathNodeIterator it = item.Select(XPathExpressionParameterValue);
                            if (it.MoveNext()) {
                                value = it.Current.Value.Trim();
                                if (string.IsNullOrEmpty(value)) {
                                    continue;
                                }
                            }
                        }

                        // Only a name of exactly "logtype" triggers collection, because this
                        // comparison is case-sensitive. Other parameter names are read and
                        // ignored.
                        if (name.Equals("logtype")) {
                            List<string> typeDirs = new List<string>();
                            // The empty list created on the line above is replaced by
                            // CollectNoSubmit's result, which may itself be empty when nothing
                            // matched.
                            typeDirs = CollectNoSubmit(value);
                            aggregateResults(logDirs,name,typeDirs);
                        }
                    }

                    // Whatever log types were requested, the archive is uploaded under the single
                    // "logs" type. When no paths were gathered at all, an error report is uploaded
                    // instead of an empty archive.
                    if (logDirs != null && logDirs.Count > 0) {
                        Submit(logDirs, _logs);
                    } else {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("ProcessFileRetrieval: no log data available.");
                        }
                        FileSubmit.submit_error(_logs, "ProcessFileRetrieval: no log data available.");
                    }
                    
                } catch (Exception ex) {
                    // Any failure while parsing, collecting or submitting ends here. The full
                    // exception text, stack trace included, goes into the uploaded error report.
                    if (Logger.IsErrorEnabled) {
                        Logger.ErrorFormat("ProcessFileRetrieval: Unexpected error: {0}", ex.ToString());
                    }
                    FileSubmit.submit_error(_logs, "ProcessFileRetrieval: Unexpected error: " + ex.ToString());
                } finally {
                    // Cleanup runs in finally, after Submit has read every file into the in-memory
                    // archive. Temporary copies and generated event files are therefore deleted
                    // whether the request succeeded or failed.
                    CleanUpLogData();
                }
            }

            // END is logged outside the lock, so its timing can interleave with another request's
            // START.
            if (Logger.IsDebugEnabled) {
                Logger.Debug("Process file retrieval: END");
            }
        }

        /// <summary>
        /// used when collecting multiple log files... will add the log dirs to the input parameter logDirs in a aggregated mode
        /// </summary>
        /// <param name="logDirs"></param>
        /// <param name="name"></param>
        /// <param name="typeDirs"></param>
        public static void aggregateResults(List<string> logDirs, string name, List<string> typeDirs)
        {
            // Appends each entry of typeDirs to logDirs unless an equal string is already present,
            // using case-sensitive ordinal comparison, so order of first appearance is kept.
            // Duplicates inside typeDirs are dropped too, because each added item is seen by the
            // later Contains checks. For example, logDirs [A] and typeDirs [B, A, B] give [A, B].
            // name is used only in the warning logged when typeDirs is null or empty.
            if (typeDirs != null && typeDirs.Count > 0)
            {
                foreach (string typeDir in typeDirs)
                {
                    if (!logDirs.Contains(typeDir))
                    {
                        logDirs.Add(typeDir);
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("aggregateResults: Adding entry [{0}] to manifest for collection",typeDir);
                        }
                    }
                    else
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("aggregateResults: Entry already exists for [{0}] in collection manifest.", typeDir);
                        }
                    }
                }
            }
            else
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.WarnFormat("ProcessFileRetrieval: no entries added to manifest for logtype: [{0}]", name);
                }
            }
        }

        /// <summary>
        /// Turns one log type string into a list of file and folder paths without uploading them;
        /// only error reports are sent from here. The returned paths are not all checked for
        /// existence, and Submit reports each one it cannot find.
        /// </summary>
        public static List<string> CollectNoSubmit(string logType)
        {
            // Known log base names, used only by the fallback branch for an unrecognized
            // hyphenated type to decide whether to search the log folder.
            string[] arrLogFiles = {"agent","AgentMaint","APCSIS","AutomationManagerInterface","AutomationManagerTasks","AutomationManagerTasksPersistence",
                "AVDefenderEventsDataCollector","AVDefenderEventsService","AVDefenderEventsServiceBehavioralScan","AVDefenderEventsServiceManaged",
                "AVDefenderMaintenance","AVDefenderProfile","AVDefenderQuarantineTask","AVDefenderScanTask","AVDefenderSecurityEvents","AVDefenderStatusService",
                "AVDefenderTasksManager","BackupManagerTasks","BackupModule","BitsAdminConfiguration","Configuration","CAReplicationEvents","CAReplicationScenario",
                "Exchange2007Module","GLFMModule","GlobalTrace","LicensoInfo","LocalResourceModule","NAAssetDiscovery","NAAssetProbes","NWorkerThread","ODBCModule",
                "PatchModule","Persist","RemediationModule","RemoteControl","RemoteExecutionModule","RemoteTaskHandler","Repository","SCOMModule","Soap","StateEvaluation",
                "SyslogModule","TCPModule","Tunneling","UpdatesAdministrationManager","UpdatesCommunicationManager","UpdatesManager","UpgradeModule","VMware","vmwarePoolScheduler",
                "WinEventLogModule","WMIModule","workscheduler","WSPMaint","XMPP","XMPPRequestResponse"};

            if (Logger.IsDebugEnabled) {
                Logger.DebugFormat("FileSubmit: Starting collecting log data. Log retrieval type: {0}", logType);
            }
            List<string> logdirs = new List<string>();

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Log Retrieval for logType {0} - START", logType);
            }

            // The collection root is a sibling of the appliance base directory. With a base of
            // C:\P\X, DeployType 0 yields C:\P\Windows Agent and any other value yields
            // C:\P\Windows Software Probe.
            DirectoryInfo parentDir = new DirectoryInfo(Utility.ApplianceBaseDirectory);
            try {
                DirectoryInfo parent = parentDir.Parent;
                if ((int)ApplianceConfig.Instance.DeployType == 0) {
                    parentDir = new DirectoryInfo(Path.Combine(parent.FullName, "Windows Agent"));
                } else {
                    parentDir = new DirectoryInfo(Path.Combine(parent.FullName, "Windows Software Probe"));
                }
            } catch (Exception ex) {
                // If resolving the sibling fails, parentDir keeps the appliance base directory
                // itself, and collection continues from there after the error is reported.
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("FileSubmit: Error: {0}", ex.Message);
                }
                submit_error(logType, "FileSubmit: Error: " + ex.Message);
            }
            if (parentDir == null) {
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("FileSubmit: Failed to get directory info for {0}", AppDomain.CurrentDomain.BaseDirectory);
                }
                return logdirs;
            }
           
            try {
                if ((int)ApplianceConfig.Instance.DeployType == 0) {
                    Utility.GetReactiveFolder();
                }

                // The three whole-word types are matched first, ignoring case. Anything else must
                // contain a hyphen and is routed by its second segment. A type with no hyphen that
                // matches none of the three returns an empty list without any error report from
                // this method.
                if (logType.Equals(LogTypeAll, StringComparison.OrdinalIgnoreCase)) {               // Everything
                    logdirs = GetAll(parentDir);
                } else if (logType.Equals(LogTypeConfig, StringComparison.OrdinalIgnoreCase)) {     // Configuration only
                    logdirs = GetConfig(parentDir);
                } else if (logType.Equals(LogTypeLogs, StringComparison.OrdinalIgnoreCase)) {       // Logs only
                    logdirs = GetLog(parentDir);
                } else if (logType.Contains("-")) {
                    // For example, "agent-WUA" splits into ["agent","WUA"] and routes to GetWua,
                    // and "agent-wua" does the same because the comparisons ignore case. The first
                    // segment is never read.
                    string[] core_type = logType.Split('-');
                    if (core_type[1].Equals("AutomationManager", StringComparison.OrdinalIgnoreCase)) {     // Automation Manager
#pragma warning disable CS0618 // Type or member is obsolete
                        // Builds the vendor folder under CommonApplicationData that
                        // GetAutomationManager uses as its fourth location.
                        String branovikProgramData = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "BranoVik Technologies");
#pragma warning restore CS0618 // Type or member is obsolete
                        logdirs = GetAutomationManager(parentDir, branovikProgramData);
                    } else if (core_type[1].Equals("Upgrade", StringComparison.OrdinalIgnoreCase)) {    // Upgade logs
                        logdirs = GetUpgrade(parentDir);
                    } else if (core_type[1].Equals("WUA", StringComparison.OrdinalIgnoreCase)) {        // Windows Update Logs
                        logdirs = GetWua();
                    } else if (core_type[1].Equals("D2D", StringComparison.OrdinalIgnoreCase)) {        // D2D Logs
                        logdirs = GetD2D();
                    } else if (core_type[1].Equals("AVDefender", StringComparison.OrdinalIgnoreCase)) { // AVD Logs
                        // Passing true also makes GetAVD run the support-tool capture, but only
                        // when the events folder exists.
                        logdirs = GetAVD(true);         // Include AV Support Tool: AV_Support_Tool.log
                    } else if (core_type[1].Equals("pm", StringComparison.OrdinalIgnoreCase)) {         // Patch Management Metadata
                        logdirs = GetPMMetaData(parentDir);
                    } else if (core_type[1].Equals("pmcache", StringComparison.OrdinalIgnoreCase)) {    // Patch Management  Cache
                        logdirs = GetPMCache(parentDir);
                    } else if (core_type[1].Equals("wevt", StringComparison.OrdinalIgnoreCase)) {       // Windows Events
                        logdirs = GetWinEvt(parentDir);
                    } else if (core_type[1].Equals("MspBackup", StringComparison.OrdinalIgnoreCase)) {  // Msp Backup Logs
                        logdirs = GetMspBackup();
                    } else if (core_type[1].Equals("snmpwalk", StringComparison.OrdinalIgnoreCase)) {   // snmpwalk
                        if (core_type.Count() > 2) {
                            if (Logger.IsDebugEnabled) {
                                Logger.DebugFormat("snmpwalk ip address [{0}] ", core_type[2]);
                            }
                            logdirs = GetSnmpWalk(parentDir, core_type[2], core_type[3]);
                        } else {
                            if (Logger.IsDebugEnabled) {
                                Logger.DebugFormat("snmpwalk ip address [{0}] ", "localhost");
                            }
                            logdirs = GetSnmpWalk(parentDir);
                        }
                    } else {    // unknow core_type, try to get it from logname. for example,  AgentMaint, Persist, XMPP, Tunnelling
                       // Each known name that contains the segment, ignoring case, triggers
                       // GetSelectedLog with the segment in lower case. Every matching call gets
                       // the same arguments, so the result equals a single call. For example,
                       // "x-Xmpp" matches both "XMPP" and "XMPPRequestResponse", and both calls
                       // search for "xmpp". A segment such as "Tunnel" matches "Tunneling".
                       foreach (string strLogName in arrLogFiles){
                            if (strLogName.IndexOf(core_type[1], StringComparison.OrdinalIgnoreCase) >= 0){
                                if (Logger.IsDebugEnabled) {
                                    Logger.DebugFormat("Retrieving this logName by name[{0}]", core_type[1]);
                                }
                                logdirs = GetSelectedLog(parentDir, core_type[1].ToLower());
                            }
                        } //End foreach
                    }

                    // An empty result for a hyphenated type is reported under the bare second
                    // segment, which mapLogTypeToErrorType leaves unchanged; "x-foo" is reported
                    // as "foo". ProcessFileRetrieval may then also send its own "no log data"
                    // report.
                    if (logdirs.Count() <= 0) {
                        submit_error(core_type[1], "FileSubmit: Unrecognized log type: " + core_type[1]);
                    }
                }
            } catch (Exception e) {
                // A throw during collection, such as GetFiles on a missing Temp folder in GetAll,
                // is reported. The method then falls back to the folder named "logs" under the
                // root, so Submit still has one path to try.
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("FileSubmit: Error: {0}", e.Message);
                }
                submit_error(logType, "FileSubmit: Error: " + e.Message);
                logdirs.Add(Path.Combine(parentDir.FullName, "logs"));
            }

            return logdirs;
        }

        /// <summary>
        /// Each of the four steps catches its own exceptions, so a failure in one does not stop the
        /// later ones.
        /// </summary>
        private static void CleanUpLogData()
        {
            // Same folder that GetD2D hands to GatherD2DLogs, so the output that step produced is
            // removed after upload.
            string d2dSupportLogs = Utility.ApplianceBaseDirectory + "\\log\\D2DSupportLogs";
            CleanLogInfo(d2dSupportLogs);
            CleanAVDInstallLogDir();
            RemoveTempAVDFilesAndDirs();
            CleanWindowsEventGeneratedFiles();
        }

        /// <summary>
        /// Zips every existing file and folder in dirs into memory and uploads the bytes under
        /// logType. Problems are reported through submit_error rather than thrown, except for save
        /// failures other than running out of memory, which reach the caller.
        /// </summary>
        private static void Submit(ICollection<string> dirs, string logType)
        {
            // An empty list produces neither an upload nor an error report.
            if (dirs.Count == 0)
            {
                return;
            }
            MemoryStream outputStream = new MemoryStream();

            // Prepare the zip file to upload
            ZipFile zipBuilder = new ZipFile();
            try {
                foreach (string item in dirs) {
                    if (Logger.IsDebugEnabled) {
                        Logger.DebugFormat("FileSubmit: Attempting to zip directory: {0}",item);
                    }

                    // A folder is added with its contents under an archive path made from the
                    // parent directory's text and the folder name.
                    if (Directory.Exists(item)) {
                        DirectoryInfo dInfo = new DirectoryInfo(item);
                        if (Logger.IsDebugEnabled) {
                            Logger.DebugFormat("FileSubmit: Parent: {0}, Name {1}", dInfo.Parent, dInfo.Name);
                        }
                        zipBuilder.AddDirectory(item, dInfo.Parent + "\\" + dInfo.Name);
                    } else if (File.Exists(item)) {
                        FileInfo dInfo = new FileInfo(item);
                        // Files whose names start with "BDST_" and end in ".zip", and the support
                        // tool's error file, go to the archive root. Every other file is added
                        // with its directory path kept as the entry path.
                        if (dInfo.Name.StartsWith("BDST_") && dInfo.Name.EndsWith(".zip") ) {
                            zipBuilder.AddFile(item, "");
                        } else if(dInfo.Name.Equals(AVDLogGatherer.ERROR_FILE_NAME)) {
                            zipBuilder.AddFile(item, "");
                        } else {
                            zipBuilder.AddFile(item);
                        }
                    } else {
                        // A path that is neither a folder nor a file gets its own error report,
                        // and the remaining paths are still processed.
                        if (Logger.IsWarnEnabled) {
                            Logger.WarnFormat("FileSubmit: failed to add content: {0}", item);
                        }
                        FileSubmit.submit_error(logType, "FileSubmit: failed to add content: " + item);
                    }
                }
            } catch (Exception ex) {
                // An exception while adding stops the loop, but everything added so far is still
                // saved and uploaded below.
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("FileSubmit: Error compressing files: {0}", ex.ToString());
                }
                FileSubmit.submit_error(logType, "FileSubmit: Error compressing files: " + ex.ToString());
            }

            try {
                // A value of -1 turns off DotNetZip's parallel compression, so the archive is
                // compressed on the calling thread.
                zipBuilder.ParallelDeflateThreshold = -1;
                zipBuilder.Save(outputStream);
                if (Logger.IsDebugEnabled) {
                    Logger.DebugFormat("FileSubmit: Stream size: {0}", outputStream.Length);
                }
            } catch (OutOfMemoryException e) {
                // Only OutOfMemoryException is caught here; any other save failure propagates to
                // ProcessFileRetrieval's catch.
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("FileSubmit: Caught Exception: {0}", e.Message);
                }
                string error = "FileSubmit: CaughtException: \n" + e.Message;
                FileSubmit.submit_error(logType, error);
                return;
            }
            // The limit equals Int32.MaxValue. A stream that reaches it is reported instead of
            // being converted to a byte array.
            if (outputStream.Length >= 2147483647L) {
                if (Logger.IsErrorEnabled) {
                    Logger.Error("FileSubmit: Output Stream exceeds maximum capacity.");
                }
                string error = "FileSubmit: Output Stream exceeds maximum capacity.";
                FileSubmit.submit_error(logType, error);
                return;
            }

            // A zero-length result is neither uploaded nor reported.
            byte[] data = outputStream.ToArray();
            if (data.Length > 0) {
                try {
                    // An upload failure is reported through submit_error, which tries a second
                    // upload carrying the error text.
                    ServerProxy.Instance.submitLog(logType, data);
                } catch (Exception e) {
                    if (Logger.IsErrorEnabled) {
                        Logger.ErrorFormat("FileSubmit: Error submitting compressed files: {0}", e.ToString());
                    }
                    
                    string error = "FileSubmit: Error submitting compressed files: " + e.ToString();
                    FileSubmit.submit_error(logType, error);
                }
            }
        }

        /// <summary>
        /// Uploads an archive holding retrieval_error.txt with errMessage and the runNCLI.log file.
        /// If building or sending that archive throws, it retries with the text entry only.
        /// Exceptions from both attempts are caught and logged, so callers can report errors
        /// without their own try blocks.
        /// </summary>
        public static void submit_error(string logType, String errMessage) {
          
            try {
                MemoryStream outputStream = new MemoryStream();
                ZipFile zipBuilder = new ZipFile();

#pragma warning disable CS0618 // Type or member is obsolete
                DirectoryInfo parentDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent;
#pragma warning restore CS0618 // Type or member is obsolete
                // For a base directory of C:\P\Windows Agent\bin\, the first Parent is
                // C:\P\Windows Agent and the second is C:\P. The file read is therefore
                // C:\P\Windows Agent\log\runNCLI.log.
                DirectoryInfo parentDir2 = parentDir.Parent;
                String logDirectory = Path.Combine(parentDir2.FullName, "Windows Agent\\log");
                String runnable = Path.Combine(logDirectory, "runNCLI.log");
                // The archive entry is created from the message string itself, so no file is
                // written on disk for it.
                zipBuilder.AddEntry("retrieval_error.txt", errMessage);
                zipBuilder.AddFile(runnable, "");

                zipBuilder.ParallelDeflateThreshold = -1;
                zipBuilder.Save(outputStream);

                byte[] data = outputStream.ToArray();

                // The type is mapped only after the archive is built, so the retry below maps it
                // again. Mapping an already mapped value leaves it unchanged; for example,
                // "logs_error" stays "logs_error".
                logType = mapLogTypeToErrorType(logType);

                ServerProxy.Instance.submitLog(logType, data);
            } catch (Exception e) {
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("FileSubmit: Error submitting submission error: {0}", e.ToString());
                }
                // The second attempt drops the log file, so a missing or locked runNCLI.log still
                // lets the error text reach the server.
                try {
                    MemoryStream outputStream = new MemoryStream();
                    ZipFile zipBuilder = new ZipFile();
                    zipBuilder.AddEntry("retrieval_error.txt", errMessage);
                    zipBuilder.ParallelDeflateThreshold = -1;
                    zipBuilder.Save(outputStream);
                    byte[] data = outputStream.ToArray();
                    logType = mapLogTypeToErrorType(logType);

                    ServerProxy.Instance.submitLog(logType, data);
                } catch (Exception ee) {
                    if (Logger.IsErrorEnabled) {
                        Logger.ErrorFormat("FileSubmit: Error submitting the error in original submission error - giving up: {0}", ee.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Comparison ignores case, so "ALL" maps to "all_error". Any other value passes through
        /// unchanged; for example, "WUA" is submitted as "WUA".
        /// </summary>
        private static string mapLogTypeToErrorType(string logType) {
            if (string.Compare(logType, LogTypeAll, true) == 0) {
                return LogTypeAllError;
            } else if (string.Compare(logType, LogTypeConfig, true) == 0) {
                return LogTypeConfigError;
            } else if (string.Compare(logType, LogTypeLogs, true) == 0) {
                return LogTypeLogsError;
            }

            return logType;
        }

        #region Logs
        /// <summary>
        /// Order: the config folder, every *.json file at the top level of Temp, everything GetLog
        /// gathers, then the Reactive config and log folders. GetLog has already added the Reactive
        /// log folder, so it appears twice here, and aggregateResults keeps one copy. A missing
        /// Temp folder throws and is handled by CollectNoSubmit.
        /// </summary>
        private static List<string> GetAll(DirectoryInfo parentDir)
        {
            List<string> logdirs = new List<string>() {
                Path.Combine(parentDir.FullName, LogTypeConfig)
            };
            List<string> tempconfigfiles = Directory.GetFiles(Path.Combine(parentDir.FullName, "Temp"), "*.json").ToList();
            logdirs.AddRange(tempconfigfiles);

            List<string> templist = GetLog(parentDir);

            logdirs.AddRange(templist);

            AddReactiveDirsIfPresent(parentDir, logdirs,true,true);

            return logdirs;
        }

		/// <summary>
		/// Reactive is a sibling of startDir. With a startDir of C:\P\Windows Agent,
		/// C:\P\Reactive\config and C:\P\Reactive\log are added when C:\P\Reactive exists, though
		/// the subfolders themselves are not checked. Errors are reported under the "logs" type.
		/// </summary>
		private static void AddReactiveDirsIfPresent(DirectoryInfo startDir, List<string> listToUpdate
            , bool logs, bool config)
        {
            try {
                DirectoryInfo parent = startDir.Parent;
                string reactiveDir = Path.Combine(parent.FullName, "Reactive");
                DirectoryInfo reactiveFolder = new DirectoryInfo(reactiveDir);
                if (reactiveFolder.Exists) {
                    if (config) {
                        string reactiveConfig = Path.Combine(reactiveFolder.FullName, LogTypeConfig);
                        listToUpdate.Add(reactiveConfig);
                    }
                    if (logs) {
                        string reactiveLogs = Path.Combine(reactiveFolder.FullName, "log");
                        listToUpdate.Add(reactiveLogs);
                    }
                }
            } catch (Exception e) {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("FileSubmit: Error collecting Reactive files: {0}", e.ToString());
                }
                string error = "FileSubmit: Error collecting Reactive files: " + e.ToString();
                FileSubmit.submit_error(_logs, error);
            }
        }

		/// <summary>
		/// Same configuration part as GetAll, with only the Reactive config folder added.
		/// </summary>
		private static List<string> GetConfig(DirectoryInfo parentDir)
        {
            List<string> logdirs = new List<string>() {
                Path.Combine(parentDir.FullName, LogTypeConfig)
            };
            List<string> tempconfigfiles = Directory.GetFiles(Path.Combine(parentDir.FullName, "Temp"), "*.json").ToList();
            logdirs.AddRange(tempconfigfiles);

            AddReactiveDirsIfPresent(parentDir, logdirs,false,true);

            return logdirs;
        }

        /// <summary>
        /// The log folder is added unconditionally, and the other sources follow in a fixed order.
        /// Several steps run external processes: the diagnostics tool waits up to three minutes,
        /// and each of the seven event queries is followed by a five-second pause. A logs request
        /// therefore takes at least 35 seconds when the queries start.
        /// </summary>
        private static List<string> GetLog(DirectoryInfo parentDir)
        {
            List<string> logdirs = new List<string>() {
                Path.Combine(parentDir.FullName, "log")
            };

            // Unlike the main log folder, Temp\logs is added only if it exists.
            string reportDir = Path.Combine(parentDir.FullName, "Temp\\logs");
            if (Directory.Exists(reportDir)) {
                logdirs.Add(reportDir);
            }

            IEnumerable<string> patchMgmt = GetPatchManagement();
            logdirs.AddRange(patchMgmt);

            // AVD
            List<string> avdlogdir = GetAVD();
            logdirs.AddRange(avdlogdir);

            // Windows Event Info
            List<string> winEvt = GetWinEvt(parentDir);
            logdirs.AddRange(winEvt);

            IEnumerable<string> mspaLogs = GetMSPALogs();
            logdirs.AddRange(mspaLogs);

            List<string> ecosystemInfo = GetEcosystemInfo();
            logdirs.AddRange(ecosystemInfo);

            List<string> mspDirs = GetMSPDirs();
            logdirs.AddRange(mspDirs);

            logdirs.AddRange(GetUfaLog());
            AddReactiveDirsIfPresent(parentDir, logdirs, true, false);

            return logdirs;
        }

        /// <summary>
        /// Collects the top-level files of two folders returned by Utility. If reading the first
        /// folder throws, the second is skipped and an empty list is returned.
        /// </summary>
        private static IEnumerable<string> GetMSPALogs() {
            List<string> result = new List<string>();
            try {
                result = Directory.GetFiles(Utility.GetMSPALogFolder()).ToList();
                result.AddRange(Directory.GetFiles(Utility.GetMSPAConfigFolder()));
            } catch (Exception ex) {
                Logger.Error("Error during reading log files from MSPA agent", ex);
            }
            return result;
        }

        /// <summary>
        /// The service configuration file is added first without any check. Its
        /// Configuration/CacheLocation text names the cache folder. If that node is absent, the
        /// resulting exception is swallowed and only the configuration file is returned.
        /// </summary>
        private static List<string> GetPMCache(DirectoryInfo parentDir) {
            List<string> logdirs = new List<string>();
            String cacheCfg = Path.Combine(parentDir.FullName, "config\\BranovikUpdateService.xml");
            logdirs.Add(cacheCfg);
            String xPath = "//";
            try {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(cacheCfg);
                XmlNode cachLocationNode = doc.SelectSingleNode(xPath + "Configuration/CacheLocation");
                String cacheLocation = cachLocationNode.InnerText;
                if (string.IsNullOrEmpty(cacheLocation)) {
                    return logdirs;
                }
                String cacheMetadata = cacheLocation + "\\CacheMetaData.xml";
                logdirs.Add(cacheMetadata);

                // List Cache folder dir info
                StringBuilder sb = new StringBuilder();
                // GetFiles yields full paths, so Path.Combine returns info unchanged. Each line
                // reads "path,last write time" for one top-level file of the cache folder.
                foreach (string info in Directory.GetFiles(cacheLocation)) {
                    sb.Append(info);
                    sb.Append(",");
                    sb.Append(Directory.GetLastWriteTime(Path.Combine(cacheLocation, info)));
                    sb.AppendLine();
                }
                string dirInfoFile = Path.Combine(cacheLocation, "DirInfo.txt");
                // The listing is written into the cache folder itself and then collected from
                // there.
                File.WriteAllText(dirInfoFile, sb.ToString());

                logdirs.Add(dirInfoFile);
            } catch (Exception) { }

            return logdirs;
        }

        private static List<string> GetPMMetaData(DirectoryInfo parentDir) {
            List<string> logdirs = new List<string>();
            string pmeTempLog;
            try {
                // The client log in the process temp folder is included only if it exists; a
                // failure here is logged and collection continues.
                pmeTempLog = Path.Combine(Path.GetTempPath(), "NUSClientPublic.log");
                if (File.Exists(pmeTempLog)) {
                    logdirs.Add(pmeTempLog);
                }
            } catch (Exception e) {
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("FileSubmit: Getting NUSClientPublic.log failed: {0}", e.Message);
                }
            }

            // This can block for up to three minutes while the diagnostics tool runs.
            string diagFile = GetPmeDiagnostics();
            if (!string.IsNullOrEmpty(diagFile)) {
                logdirs.Add(diagFile);
            }

            // Without a patch folder, the result holds at most the temp log and the diagnostics
            // zip. Otherwise, each of the four XML files and the metadata folder is added only if
            // it exists.
            String pmFolder = Utility.GetPatchManagementFolder();
            if (string.IsNullOrEmpty(pmFolder)) {
                return logdirs;
            }

            String approvalFile = Path.Combine(pmFolder, "approvals.xml");
            if (File.Exists(approvalFile)) {
                logdirs.Add(approvalFile);
            }

            String classificationmetadataFile = Path.Combine(pmFolder, "classificationmetadata.xml");
            if (File.Exists(classificationmetadataFile)) {
                logdirs.Add(classificationmetadataFile);
            }

            String pmMetadataFile = Path.Combine(pmFolder, "patchmetadata.xml");
            if (File.Exists(pmMetadataFile)) {
                logdirs.Add(pmMetadataFile);
            }

            String productmetadataFile = Path.Combine(pmFolder, "productmetadata.xml");
            if (File.Exists(productmetadataFile)) {
                logdirs.Add(productmetadataFile);
            }

            String metadataFolder = Path.Combine(pmFolder, "metadata");
            if (Directory.Exists(metadataFolder)) {
                logdirs.Add(metadataFolder);
            }

            return logdirs;
        }

        private static List<string> GetAutomationManager(DirectoryInfo parentDir, String branovikProgramData)
        {
            // The four locations are not checked for existence, and Submit reports each missing
            // one separately. parentDir.Parent is the folder shared with the engine; with
            // C:\P\Windows Agent as root, the second entry is C:\P\AutomationManagerEngine\log.
            List<string> logdirs = new List<string>() {
                Path.Combine(parentDir.FullName,"Temp\\Script\\AutomationManager"),
                Path.Combine(parentDir.Parent.FullName, "AutomationManagerEngine\\log"),
                Path.Combine(parentDir.Parent.FullName, "AutomationManager"),
                Path.Combine(branovikProgramData, "AutomationManager")
            };

            return logdirs;
        }

        private static List<string> GetMSPDirs()
        {
            // The ecosystem folder under CommonApplicationData is added whole. Under the platform
            // folder, every subfolder at any depth named exactly "logs" or "config" is added; for
            // example, ...\X\logs and ...\X\Y\config are included but ...\X\log is not.
            List<String> logDirs = new List<String>();
            try {
                DirectoryInfo parentDir = new DirectoryInfo(Utility.ApplianceBaseDirectory).Parent;
                String mspPlatformDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MspPlatform");
                String mspEcoDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MSPEcosystem");
                if (Directory.Exists(mspEcoDir)) {
                    logDirs.Add(mspEcoDir);
                }
                if (Directory.Exists(mspPlatformDir)) {
                    logDirs.AddRange(Directory.GetDirectories(mspPlatformDir, LogTypeLogs, SearchOption.AllDirectories));
                    logDirs.AddRange(Directory.GetDirectories(mspPlatformDir, LogTypeConfig, SearchOption.AllDirectories));
                }
            } catch (Exception e) {
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("FileSubmit: Error while collecting MSP directories: {0}", e.Message);
                }
            }
            return logDirs;
        }

        private static List<string> GetUpgrade(DirectoryInfo parentDir)
        {
            // Three entries are added without existence checks: the log.bak folder beside the log
            // folder, and two trace files from the process temp folder.
            List<string> logdirs = new List<string>();
            string logsDir = Path.Combine(parentDir.FullName, "log.bak");

            logdirs.Add(logsDir);

            logsDir = Path.Combine(Path.GetTempPath(), "BranovikTrace.log");
            logdirs.Add(logsDir);

            logsDir = Path.Combine(Path.GetTempPath(), "BranovikUpgrade.log");
            logdirs.Add(logsDir);

            return logdirs;
        }
        
        private static List<string> GetWua()
        {
            /*Added to handle issue with WMIC.exe being deprecated in
             * Windows10 - look to getWUALog10() that will now override for Windows10.*/
            bool isWindows10 = new PatchHelper().Windows10UpdateLog(Logger);
            // The result holds at most the exported log on the branch chosen above, or at most the
            // two fixed-name logs on the other branch.
            List<string> logdirs = new List<string>();

            if (isWindows10) {
                string output = string.Empty;
                if(GetWUALog10(out output)) {
                    logdirs.Add(output);
                }
            } else {
                // With SystemDrive set to C:, the path expands to C:\Windows\WindowsUpdate.log.
                // The same is done for the "WindowsUpdate (1).log" variant.
                string wuLogFileName = Path.Combine("%SystemDrive%" + "\\Windows", "WindowsUpdate.log");
                wuLogFileName = Environment.ExpandEnvironmentVariables(wuLogFileName);
                if (File.Exists(wuLogFileName)) {
                    if (Logger.IsDebugEnabled) {
                        Logger.DebugFormat("FileSubmit: Getting logs from: {0}", wuLogFileName);
                    }
                    logdirs.Add(wuLogFileName);
                } else {
                    Logger.DebugFormat("FileSubmit: File does not exist [{0}].  Not adding to files to collect",wuLogFileName);
                }
                wuLogFileName = Path.Combine("%SystemDrive%" + "\\Windows", "WindowsUpdate (1).log");
                wuLogFileName = Environment.ExpandEnvironmentVariables(wuLogFileName);
                if (File.Exists(wuLogFileName)) {
                    if (Logger.IsDebugEnabled) {
                        Logger.DebugFormat("FileSubmit: Getting logs from: {0}", wuLogFileName);
                    }
                    logdirs.Add(wuLogFileName);
                } else {
                    Logger.DebugFormat("FileSubmit: File does not exist [{0}].  Not adding to files to collect", wuLogFileName);
                }
            }
            return logdirs;
        }

        public static bool GetWUALog10(out string wua10log)
        {
            // Returns true only when nothing threw and the output file exists afterwards. wua10log
            // is set to the temp-folder path even when false is returned.
            bool returnValue = true;
            wua10log = string.Empty;

            try {

                Logger.Debug("getWUALog10(): Device is Windows 10, need to launch Powershell command to get WindowsUpdate.log");
                wua10log = Path.Combine(Path.GetTempPath(), "WindowsUpdate.log");
                Logger.DebugFormat("getWUALog10(): Saving Windows Update log to [{0}]", wua10log);

                string command = "powershell.exe";
                // On 64-bit machines the Sysnative alias lets a 32-bit process start the 64-bit
                // PowerShell instead of being redirected to the SysWOW64 copy.
                if (ApplianceConfig.Instance.Is64Bit) {
                    string winPath = Environment.GetEnvironmentVariable("windir");
                    command = winPath + "\\Sysnative\\WindowsPowershell\\v1.0\\powershell.exe";
                }

                // Get-WindowsUpdateLog writes a readable update log to LogPath, and
                // -Confirm:$false suppresses a prompt that a hidden process could not answer.
                string args = "Get-WindowsUpdateLog -LogPath " + wua10log + " -ForceFlush -InformationAction SilentlyContinue -Confirm:$false";
                // Set timeout to 15 mins
                int timeoutSeconds = 15 * 60;
                // LaunchProcess receives the timeout as 900 seconds.
                Logger.DebugFormat("getWUALog10(): LaunchingProcess Command [{0}] Args [{1}] Timeout in Mins [{2}]", command, args, timeoutSeconds);
                DateTime start = DateTime.UtcNow;

                ProcessLauncher pl = new ProcessLauncher();
                ProcessLauncher.ProcessExecutionResult result = pl.LaunchProcess(command, args, timeoutSeconds, Logger);
                DateTime end = DateTime.UtcNow;
                TimeSpan duration = end.Subtract(start);
                // The exit code is only logged; the return value depends on the file check below.
                Logger.DebugFormat("getWUALog10(): Process completed in [{0:hh\\:mm\\:ss}] with exit code [{1}]", duration, result.ExitCode);

            } catch(Exception ex) {
                Logger.Error("getWUALog10(): Exception occured", ex);
                returnValue = false;
            }

            if (!File.Exists(wua10log)) {
                Logger.ErrorFormat("getWUALog10(): [{0}] doesn't exist, returning false.",wua10log);
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Currently this only returns the PME diagnostics debug file.  PME itself does not write debug logs.
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<string> GetPatchManagement()
        {
            // Returns zero or one entry: the diagnostics zip path when GetPmeDiagnostics produced
            // one.
            List<String> logsDirs = new List<String>();

            // Get PME diagnostics package
            string diagPath = GetPmeDiagnostics();
            if (diagPath != null)
            {
                logsDirs.Add(diagPath);
            }

            return logsDirs;
        }

        /// <returns></returns>
        private static string GetPmeInstallationFolder()
        {
            // The Wow6432Node uninstall entry is tried first and the native path second. The
            // folder comes from the entry's InstallLocation value. If neither key exists, null is
            // returned. If the value is absent, GetValue returns null and ToString throws, which
            // GetPmeDiagnostics catches.
            const String pmeInstallationKeyProductCode = "{1DE39C5D-B9EF-4412-BC4F-6BEF694E4DD5}_is1";
            const String pmeInstallationKeyPath64bits = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + pmeInstallationKeyProductCode;
            const string pmeInstallationKeyPath32bits = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + pmeInstallationKeyProductCode;

            RegistryKey patchManagementProductCode = Registry.LocalMachine.OpenSubKey(pmeInstallationKeyPath64bits) ??
                                                     Registry.LocalMachine.OpenSubKey(pmeInstallationKeyPath32bits);
            if (patchManagementProductCode != null)
            {
                {
                    return patchManagementProductCode.GetValue("InstallLocation").ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// start PME diagnostics. takes a minute to finish
        /// </summary>
        /// <returns></returns>
        private static string GetPmeDiagnostics()
        {
            // diagnosticTimeout is how long this process waits, in minutes. patchingTimeout is
            // passed to the tool as its second argument.
            int diagnosticTimeout = 3; // in minutes
            int patchingTimeout = 10;
            
            try
            {
                string pmeInstallFolder = GetPmeInstallationFolder();
                if (string.IsNullOrEmpty(pmeInstallFolder))
                {
                    Logger.Warn("GetPmeDiagnostics: Cannot find PME installation folder");
                    return null;
                }

                string diagnosticFolder = Path.Combine(pmeInstallFolder, "Diagnostics");
                /* Either PME.Diagnostics.exe or ValtemexDiagnostics.exe is expected in this folder,
                 * depending on the installed version. PME.Diagnostics.exe is tried first and
                 * ValtemexDiagnostics.exe is used when it is not present. */
                string diagnosticExe = Path.Combine(diagnosticFolder, "PME.Diagnostics.exe");

                if (!File.Exists(diagnosticExe)) {
                    diagnosticExe = Path.Combine(diagnosticFolder, "ValtemexDiagnostics.exe");
                }

                // If neither executable exists, no diagnostics are run and null is returned.
                if (!File.Exists(diagnosticExe))
                {
                    Logger.Warn("GetPmeDiagnostics: PME Diagnostics not present");
                    return null;
                }

                // The output zip lives in the temp folder, and any file already there is deleted
                // first. A failed delete is only warned about, and the tool is still started.
                string target = Path.Combine(Path.GetTempPath(), "PmeDiagnostics.zip");
                if (File.Exists(target))
                {
                    try
                    {
                        Logger.DebugFormat("GetPmeDiagnostics: found old PME diagnostics file, deleting {0}", target);
                        File.Delete(target);
                    }
                    catch (Exception ex)
                    {
                        Logger.WarnFormat("GetPmeDiagnostics: deleting old PME diagnostics file failed. {0}", ex.Message);
                    }
                }

                ProcessStartInfo pmeDiagnosticStartInfo = new ProcessStartInfo();
                pmeDiagnosticStartInfo.CreateNoWindow = true;
                pmeDiagnosticStartInfo.UseShellExecute = false;
                pmeDiagnosticStartInfo.RedirectStandardOutput = false;
                pmeDiagnosticStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                pmeDiagnosticStartInfo.WorkingDirectory = diagnosticFolder;
                pmeDiagnosticStartInfo.FileName = diagnosticExe;
                // With a temp folder of C:\T\, the arguments read "C:\T\PmeDiagnostics.zip" 10
                // -noncagent. The quotes keep a path with spaces as one argument.
                pmeDiagnosticStartInfo.Arguments = string.Format("\"{0}\" {1} -noncagent", target, patchingTimeout);

                /* note: timeout 3 minutes locking process execution. If we need more time, add a new file
                 * status and process it in later process request */
                Logger.DebugFormat("GetPmeDiagnostics: start process [{0}] with timeout {1} minutes...", diagnosticExe,
                                   diagnosticTimeout);
                using (Process pmeDiagnosticProcess = Process.Start(pmeDiagnosticStartInfo))
                {
                    // The wait is 3 × 60 × 1000 = 180000 ms. On timeout the process is killed and
                    // null is returned. On exit, the output size is logged. If the tool wrote no
                    // file, FileInfo.Length throws FileNotFoundException, the catch below handles
                    // it, and null is returned.
                    if (!pmeDiagnosticProcess.WaitForExit(diagnosticTimeout * 60 * 1000))
                    {
                        Logger.ErrorFormat("GetPmeDiagnostics: {0} min time out.", diagnosticTimeout);

                        pmeDiagnosticProcess.Kill();
                    }
                    else
                    {
                        FileInfo fileInfo = new FileInfo(target);
                        Logger.DebugFormat("GetPmeDiagnostics: process finished, result file {0}, size : {1} MB",
                                           target, ToSizeInMB(fileInfo.Length));

                        return target;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("GetPmeDiagnostics: Exception occured, skip PME diagnostics", e);
            }

            return null;
        }

        private static String ToSizeInMB(long sizeInB)
        {
            // Divides by 1,048,576 and formats with two decimals; for example, 5,767,168 bytes
            // gives "5.50".
            return (sizeInB / (1024.0 * 1024.0)).ToString("0.00");
        }


        private static List<string> GetD2D()
        {
            // GatherD2DLogs fills and returns entries for this folder under the appliance log
            // directory. CleanUpLogData later deletes the folder's top-level files and then the
            // folder.
            string d2dSupportLogs = Utility.ApplianceBaseDirectory + "\\log\\D2DSupportLogs";
            return GatherD2DLogs.Execute(d2dSupportLogs,Logger);
        }

        private static List<string> GetMspBackup()
        {
            // Adds only the backup manager log folder under CommonApplicationData, and only if it
            // exists. Failures are logged and yield an empty list.
            List<string> logDirs = new List<string>();
            try {
                string mspBackupLogDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MXB\\Backup Manager\\logs");

                if (Directory.Exists(mspBackupLogDir)) {
                    logDirs.Add(mspBackupLogDir);
                }
            } catch (Exception e) {
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("GetMspBackup=> Caught exception: {0}", e.ToString());
                }
            }

            return logDirs;
        }
        #endregion

        #region AVD
        /// <summary>
        /// Temporary folders created while collecting AV logs, kept so that
        /// RemoveTempAVDFilesAndDirs can delete them after upload. GetAVD clears the list at the
        /// start of each call, and every entry is a string path.
        /// </summary>
        private static ArrayList tempAVDFilesAndDirs = new ArrayList();

        private static List<string> GetAVD(bool includeAvSupportTool = false)
        {

            // Collects AV logs from several fixed locations. Some are copied first and some are
            // added in place, and each step depends only on its own folder existing.
            List<String> logDirs = new List<String>();
            if (tempAVDFilesAndDirs == null) {
                tempAVDFilesAndDirs = new ArrayList();
            } else {
                tempAVDFilesAndDirs.Clear();
            }
            try {
                DirectoryInfo parentDir = new DirectoryInfo(Utility.ApplianceBaseDirectory).Parent;
                String toolsDirectory = Path.Combine(parentDir.FullName, "Tools");
                String eventsDir = Path.Combine(toolsDirectory, "AVDefenderEvents");

                // The events and policies folders are not zipped in place. Their top-level files
                // are copied into sibling temp folders, and those copies are what gets collected.
                if (Directory.Exists(eventsDir) && Directory.GetFiles(eventsDir) != null) {
                    CopyFilesToNewTempFolder(logDirs, eventsDir);
                    if (includeAvSupportTool) {
                        AVDLogGatherer avdLogGatherer = new AVDLogGatherer();
                        // The support-tool output folder is also recorded for later deletion,
                        // alongside the temp copies.
                        string tempDir = avdLogGatherer.CollectAVSupportToolLogs(Logger);
                        if (!string.IsNullOrEmpty(tempDir)) {
                            logDirs.Add(tempDir);
                            tempAVDFilesAndDirs.Add(tempDir);
                        }
                    }
                }
                String policiesDir = Path.Combine(toolsDirectory, "AVDefenderPolicies");
                if (Directory.Exists(policiesDir) && Directory.GetFiles(policiesDir) != null) {
                    CopyFilesToNewTempFolder(logDirs, policiesDir);
                }

                // Tools\log is added in place without copying.
                String logDir = Path.Combine(toolsDirectory, "log");
                if (Directory.Exists(logDir) && Directory.GetFiles(logDir) != null) {
                    logDirs.Add(logDir); // add avdefender logs from Tools/log
                }

                // Only *.bin files at the top level of CommonApplicationData are gathered.
                String commonAppDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                if (Directory.Exists(commonAppDataDir)) {
                    // Only *.bin files at the top level of CommonApplicationData are gathered.
                    // They are copied into the folder that CleanAVDInstallLogDir has just deleted
                    // and this code recreates, with overwrite on. That folder is not in the
                    // tracking list; CleanUpLogData removes it by calling CleanAVDInstallLogDir
                    // again.
                    List<string> avdefenderInstallLogs = new List<String>(Directory.GetFiles(commonAppDataDir, "*.bin"));
                    if (avdefenderInstallLogs != null && avdefenderInstallLogs.Count > 0) {
                        String tempDir = CleanAVDInstallLogDir();
                        if (tempDir != null) {
                            Directory.CreateDirectory(tempDir);
                            foreach (String sourcePath in avdefenderInstallLogs) {
                                String fileName = Path.GetFileName(sourcePath);
                                String destFile = Path.Combine(tempDir, fileName);
                                System.IO.File.Copy(sourcePath, destFile, /*overwrite*/ true);
                            }
                            logDirs.Add(tempDir);
                        }
                    }
                }

                // The trace folder under CommonApplicationData is added in place.
                String traceLogDir = Path.Combine(commonAppDataDir, "Branovik Technologies\\AVDefender\\Logs");
                if (Directory.Exists(traceLogDir) && Directory.GetFiles(traceLogDir) != null) {
                    logDirs.Add(traceLogDir); // add avdefender traces
                }


            } catch (Exception e) {
                // Any failure stops the remaining steps, and the entries gathered so far are
                // returned.
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("Fail to get AVDefender log. Exception: {0}", e.ToString());
                }
            }
            return logDirs;
        }

        // Copying all the files from the given dir to a temp dir next to it (same path with "Temp" appended)
        private static void CopyFilesToNewTempFolder(List<string> files, string eventsDirPath)
        {
            // For example, C:\x\Tools\Events is copied into C:\x\Tools\EventsTemp. If the temp
            // folder already exists, its top-level files are deleted and its subfolders are left;
            // otherwise it is created.
            try {
                DirectoryInfo parentDir = new DirectoryInfo(eventsDirPath);

                if (parentDir.Exists) {
                    string newTempDirPath = eventsDirPath+"Temp";
                
                    DirectoryInfo newTempDir = new DirectoryInfo(newTempDirPath);
                    if (newTempDir.Exists) {
                        newTempDir.EnumerateFiles().ToList().ForEach(f => f.Delete());
                        if (Logger.IsDebugEnabled) {
                            Logger.DebugFormat("Temp AVD dir was present. All files have been removed. Path: {0}", newTempDirPath);
                        }
                    } else {
                        newTempDir.Create();
                        if (Logger.IsDebugEnabled) {
                            Logger.DebugFormat("Created temp AVD dir. Path: {0}", newTempDirPath);
                        }
                    }
                    // Copy all the Files:
                    foreach (FileInfo fi in parentDir.GetFiles()) {
                        // Try-Catch to handle the exception that may occur when changing the 
                        // version of product and a non-updated DLL or anyother file is in use
                        try {
                            fi.CopyTo(Path.Combine(newTempDir.ToString(), fi.Name), true);
                        } catch (Exception) {

                        }
                    }
                    // The temp folder is added both to the caller's list and to the tracking list,
                    // even if some copies failed. A missing source folder adds nothing.
                    files.Add(newTempDir.FullName);
                    tempAVDFilesAndDirs.Add(newTempDir.FullName);
                }
            } catch (Exception e) {                
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat(" *** ERROR *** Failed to copy files. Exception: {0}", e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Recursively deletes the bin-file folder under Tools and returns its path so that GetAVD
        /// can recreate it. The path is returned even if the delete fails; null comes back only
        /// when the path itself cannot be built.
        /// </summary>
        private static string CleanAVDInstallLogDir()
        {
            string dir = null;
            try {
                DirectoryInfo parentDir = new DirectoryInfo(Utility.ApplianceBaseDirectory).Parent;
                String toolsDirectory = Path.Combine(parentDir.FullName, "Tools");
                dir = Path.Combine(toolsDirectory, "AVDefenderBinfiles");
                if (Directory.Exists(dir)) {
                    Directory.Delete(dir, true);
                }
            } catch (Exception e) {
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("Fail to clean AVDInstallLog directory. Exception: {0}", e.ToString());
                }
            }

            return dir;
        }

        /// <summary>
        /// Lock taken by ProcessFileRetrieval around collection, upload and cleanup. Static field
        /// initializers run in textual order before the static constructor, so the lock exists
        /// before any method runs.
        /// </summary>
        static private object cleanupLock = new object();

        private static void RemoveTempAVDFilesAndDirs()
        {
            // Each tracked path is deleted recursively if it is a folder, or as a single file
            // otherwise, and missing paths are skipped. If a delete throws, the loop stops and the
            // list is not cleared here; GetAVD clears it at its next start.
            try {
                if (tempAVDFilesAndDirs != null) {
                    foreach (String fileOrDir in tempAVDFilesAndDirs) {
                        if (!string.IsNullOrEmpty(fileOrDir)) {
                            if (Directory.Exists(fileOrDir)) {
                                Directory.Delete(fileOrDir, true);
                                if (Logger.IsDebugEnabled) {
                                    Logger.DebugFormat("Removed temp AVD directory. Path: {0}",fileOrDir);
                                }
                            } else if (File.Exists(fileOrDir)) {
                                File.Delete(fileOrDir);
                                if (Logger.IsDebugEnabled) {
                                    Logger.DebugFormat("Removed temp AVD file. Path: {0}", fileOrDir);
                                }
                            }                        
                        }
                    }
                    tempAVDFilesAndDirs.Clear();                   
                }
            } catch (Exception e) {                
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat(" *** ERROR *** Failed to remove temp ADV directory. Error: {0}", e.StackTrace);
                }
            }
        }

        #endregion

        #region EcosystemInfo
        /// <summary>
        /// Path parts combined under CommonApplicationData by GetEcosystemInfo.
        /// </summary>
        private static string _branovik = "Branovik Technologies";
        private static string _ecosystemAgent = "Ecosystem Agent";
        private static string _config = "config";
        private static string _log = "log";
        /// <summary>
        /// The agent's log and config folders are each added only if they contain at least one
        /// top-level file.
        /// </summary>
        private static List<string> GetEcosystemInfo() {
            List<string> ecosystemInfo = new List<string>();
            try {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _branovik, _ecosystemAgent);
                string logDir = Path.Combine(path, _log);
                if (Directory.Exists(logDir) && Directory.GetFiles(logDir).Length>0) {
                    ecosystemInfo.Add(logDir);
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Adding Ecosystem Agent logs: [ {0} ]", logDir);
                    }
                }
                string configDir = Path.Combine(path, _config);
                if (Directory.Exists(configDir) && Directory.GetFiles(configDir).Length > 0) {
                    ecosystemInfo.Add(configDir);
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Adding Ecosystem Agent Configs: [ {0} ]", configDir);
                    }
                }
            } catch (Exception e) {
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("Fail to get Ecosystem Agent info. Exception: {0}", e.ToString());
                }
            }
            return ecosystemInfo;
        }

        private static List<string> GetUfaLog() {
            List<string> logInfo = new List<string>();
            try {
                // If the service is not registered, an empty list is returned without reading any
                // folders.
                if (!ServiceUtil.ServiceExists(MspAgentServiceName)) {
                    return logInfo;
                }
                string command = ServiceUtil.GetServiceImagePath(MspAgentServiceName);
                if (!string.IsNullOrEmpty(command)) {
                    // Command will be something like: "C:\Windows\System32\bat64\mspagent.exe" service component
                    // The quotes around the path content ensure it can handle white spaces in the full path name

                    string executableFullPath = command;
                    // The quotes are removed only when the whole value starts and ends with one.
                    // For example, "C:\p q\agent.exe" becomes C:\p q\agent.exe, whose parent is
                    // C:\p q.
                    if (command.StartsWith("\"") && command.EndsWith("\""))
                    {
                        string tmpCommand = command.TrimStart(new[] { '\"' });
                        executableFullPath = tmpCommand.TrimEnd(new[] { '\"' });
                    }
                    string currentDir = System.IO.Directory.GetParent(executableFullPath).FullName;

                    // The logs and config folders beside the executable are added if they contain
                    // top-level files. Under components, every subfolder at any depth named
                    // exactly "logs" or "config" is added without checking its contents.
                    string logDir = Path.Combine(currentDir, LogTypeLogs);
                    string configDir = Path.Combine(currentDir, LogTypeConfig);
                    string componentsDir = Path.Combine(currentDir, "components");
                    
                    if (Directory.Exists(logDir) && Directory.GetFiles(logDir).Length > 0)
                    {
                        logInfo.Add(logDir);
                        if (Logger != null && Logger.IsDebugEnabled) {
                            Logger.DebugFormat("Adding UFA Agent logs: [ {0} ]", logDir);
                        }
                    }
                    if (Directory.Exists(configDir) && Directory.GetFiles(configDir).Length > 0) {
                        logInfo.Add(configDir);
                        Logger.DebugFormat("Adding UFA Agent Configs: [ {0} ]", configDir);
                    }
                    if (Directory.Exists(componentsDir)) {
                        logInfo.AddRange(Directory.GetDirectories(componentsDir, LogTypeLogs, SearchOption.AllDirectories));
                        logInfo.AddRange(Directory.GetDirectories(componentsDir, LogTypeConfig, SearchOption.AllDirectories));
                        Logger.DebugFormat("Adding UFA Agent components: [ {0} ]", componentsDir);
                    }
                }
            } catch (Exception e) {
                if (Logger != null && Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("Failed to get UFA Agent log info. Exception: {0}", e.ToString());
                }
            }
            return logInfo;
        }

        #endregion

        #region Logs Cleanup

		private static void CleanLogInfo(string dir)
        {
            // Deletes the top-level files and then the folder, non-recursively. If the folder
            // still holds subfolders, Directory.Delete throws IOException, which is logged and
            // leaves the folder in place. A missing folder is a no-op.
            try {
                if (!Directory.Exists(dir)) {
                    return;
                }

                string[] files = Directory.GetFiles(dir);
                foreach (string file in files) {
                    File.Delete(file);
                }

                Directory.Delete(dir);

            } catch (Exception e) {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("Fail to delete D2D log file. Exception: {0}", e.ToString());
                }
            }
        }

        #endregion

        #region Windows-Events
        /// <summary>
        /// Runs seven wevtutil queries and returns every output path, even for a query that failed.
        /// parentDir is only passed through to the runner.
        /// </summary>
        private static List<string> GetWinEvt(DirectoryInfo parentDir) {           
            string wevtutilparam = "qe Application";
            // With a base of C:\P\Windows Agent\bin\, parentDir2 is C:\P\Windows Agent, so the
            // outputs land in C:\P\Windows Agent\log. That is the same folder
            // CleanWindowsEventGeneratedFiles empties.
            DirectoryInfo parentDir2 = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent;
            string outputfile = "WinEvt.log";
            List<string> logdir = new List<string>();
            
            Logger.DebugFormat("FileSubmit: Get directory info for {0}", AppDomain.CurrentDomain.BaseDirectory);

            //Windows Agent Events
            if (Logger.IsDebugEnabled) {
                Logger.Debug("FileSubmit :  Windows Application Event for Windows Agent Service and Windows Agent Maintenance Service ");
            }
            // /rd:true reads newest events first and /c:3000 caps the output at 3000 events. The
            // quoted /q XPath keeps only events whose provider is one of the two named services,
            // and the quotes keep the filter with spaces as one argument.
            wevtutilparam = "qe Application /rd:true  /c:3000 \"/q:*[System[Provider[@Name='Windows Agent Service' or @Name='Windows Agent Maintenance Service']]]\" ";
            outputfile = parentDir2.FullName + "\\log\\WinEvtApp_AgentAndMaintenance.log";
            GetAgentAndMaintenanceWinEvt(parentDir, wevtutilparam, outputfile);
            logdir.Add(outputfile);
 
            if (Logger.IsDebugEnabled) {
                Logger.Debug("FileSubmit :  Windows System  Event for Windows Agent Service and Windows Agent Maintenance Service ");
            }
            wevtutilparam = "qe System /rd:true  /c:3000 \"/q:*[System[Provider[@Name='Windows Agent Service' or @Name='Windows Agent Maintenance Service']]]\" " ;
            outputfile = parentDir2.FullName + "\\log\\WinEvtSys_AgentAndMaintenance.log";
            GetAgentAndMaintenanceWinEvt(parentDir, wevtutilparam, outputfile);
            logdir.Add(outputfile);

            //All Windows Events
            if (Logger.IsDebugEnabled) {
                Logger.Debug("FileSubmit :  Windows Application Event.");
            }
            // Unfiltered query: the latest 3000 events of the whole Application log.
            wevtutilparam = "qe Application /rd:true  /c:3000 ";
            outputfile = parentDir2.FullName + "\\log\\WinEvtApp_all.log";
            GetAgentAndMaintenanceWinEvt(parentDir, wevtutilparam, outputfile);
            logdir.Add(outputfile);

            if (Logger.IsDebugEnabled) {
                Logger.Debug("FileSubmit :  Windows System Event.");
            }
            wevtutilparam = "qe System /rd:true  /c:3000 ";
            outputfile = parentDir2.FullName + "\\log\\WinEvtSys_all.log";
            GetAgentAndMaintenanceWinEvt(parentDir, wevtutilparam, outputfile);
            logdir.Add(outputfile);

            //Windows Software Probe Events
            if (Logger.IsDebugEnabled) {
                Logger.Debug("FileSubmit :  Windows Application Event for Windows Software Probe Service and Windows Software Probe Maintenance Service ");
            }
            wevtutilparam = "qe Application /rd:true  /c:3000 \"/q:*[System[Provider[@Name='Windows Software Probe Service' or @Name='Windows Software Probe Maintenance Service']]]\" ";
            outputfile = parentDir2.FullName + "\\log\\WinEvtApp_ProbeAndMaintenance.log";
            GetAgentAndMaintenanceWinEvt(parentDir, wevtutilparam, outputfile);
            logdir.Add(outputfile);

            if (Logger.IsDebugEnabled) {
                Logger.Debug("FileSubmit :  Windows Sytem Event for Windows Software Probe Service and Windows Software Probe Maintenance Service ");
            }
            wevtutilparam = "qe System /rd:true  /c:3000 \"/q:*[System[Provider[@Name='Windows Software Probe Service' or @Name='Windows Software Probe Maintenance Service']]]\" ";
            outputfile = parentDir2.FullName + "\\log\\WinEvtSys_ProbeAndMaintenance.log";
            GetAgentAndMaintenanceWinEvt(parentDir, wevtutilparam, outputfile);
            logdir.Add(outputfile);

            //Windows Patch Events
            if (Logger.IsDebugEnabled) {
                Logger.Debug("FileSubmit : Windows Application Event fro nablepatchrepositoryservice");
            }
            wevtutilparam = "qe Application /rd:true  /c:3000 \"/q:*[System[Provider[@Name='nablepatchrepositoryservice']]]\" ";
            outputfile = parentDir2.FullName + "\\log\\WinEvtApp_nablepatch.log";
            GetAgentAndMaintenanceWinEvt(parentDir, wevtutilparam, outputfile);
            logdir.Add(outputfile);

            return logdir;

        }

        /// <summary>
        /// Runs wevtutil with the given arguments and writes its standard output to outputfile,
        /// replacing any earlier file.
        /// </summary>
        private static void GetAgentAndMaintenanceWinEvt(DirectoryInfo parentDir, String wevtutilparam, String outputfile) {
            try {
                ProcessStartInfo agentAndMaintenanceWinEvtProcInfo = new ProcessStartInfo();
                agentAndMaintenanceWinEvtProcInfo.CreateNoWindow = true;
                agentAndMaintenanceWinEvtProcInfo.UseShellExecute = false;
                agentAndMaintenanceWinEvtProcInfo.RedirectStandardOutput = true;
                agentAndMaintenanceWinEvtProcInfo.FileName = "wevtutil";
                agentAndMaintenanceWinEvtProcInfo.Arguments = wevtutilparam;

                if (Logger.IsDebugEnabled) {
                    Logger.Debug("ProcessFileRetrieval: wevtutil ");
                }
                using (Process process = Process.Start(agentAndMaintenanceWinEvtProcInfo)) {
                    if (Logger.IsDebugEnabled) {
                        Logger.Debug("ProcessFileRetrieval: wevtutil PID " + process.Id);
                    }
                    try {
                        // All output is read before WaitForExit, so the child cannot block on a
                        // full pipe while this thread waits.
                        using (StreamReader reader = process.StandardOutput) {
                            string result = reader.ReadToEnd();

                            File.WriteAllText(outputfile, result);
                        }
                        // The wait is 180000 ms, or three minutes. On timeout the code only logs a
                        // message.
                        if (!process.WaitForExit(180000)) {
                            if (Logger.IsDebugEnabled) {
                                Logger.Debug("ProcessFileRetrieval: wevtutil 3 min time out.");
                            }
                        }
                    } catch (Exception e) {
                        if (Logger.IsErrorEnabled) 
                        {
                            Logger.ErrorFormat("ProcessFileRetrieval: Collecting Windows event logs. Unexpected error: {0}", e.ToString());
                        }

                    }
                }
                // Five-second pause after each run; the seven runs in GetWinEvt add 35 seconds in
                // all. The pause is skipped when Process.Start throws.
                Thread.Sleep(5000);
            } catch (Exception e) {
                if (Logger.IsErrorEnabled) 
                {
                    Logger.ErrorFormat("ProcessFileRetrieval: Unexpected error: {0}", e.ToString());
                }
            }
        }

        private static string CleanWindowsEventGeneratedFiles()
        {
            string dir = null;
            // Deletes the seven files GetWinEvt writes. File.Delete does not throw for a missing
            // file, but a locked file or a missing log folder throws, stops the remaining deletes
            // and is logged.
            try {
                DirectoryInfo parentDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent;
                string logDir = parentDir.FullName + "\\log";
                File.Delete(logDir + "\\WinEvtApp_AgentAndMaintenance.log");
                File.Delete(logDir + "\\WinEvtSys_AgentAndMaintenance.log");
                File.Delete(logDir + "\\WinEvtApp_all.log");
                File.Delete(logDir + "\\WinEvtSys_all.log");
                File.Delete(logDir + "\\WinEvtApp_ProbeAndMaintenance.log");
                File.Delete(logDir + "\\WinEvtSys_ProbeAndMaintenance.log");
                File.Delete(logDir + "\\WinEvtApp_nablepatch.log");
            }
            catch (Exception e) {
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("Fail to clean Windows Event generated files. Exception: {0}", e.ToString());
                }
            }
            return dir;
        }

        #endregion

        #region SelectedLog
        private static List<string> GetSelectedLog(DirectoryInfo parentDir, String logName) {
            List<string> logFiles = new List<string>();

            // The pattern logName.* matches, for example, xmpp.log and xmpp.log.1 but not
            // xmpprequestresponse.log. A missing log folder throws, which CollectNoSubmit catches.
            string[] files = Directory.GetFiles(parentDir.FullName + "\\log", logName + ".*");
            Logger.DebugFormat("Found number of files [{0}] with logName [{1}]",files.Length, logName);

            foreach (string item in files)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("GetSelectedLog File [{0}]", item);
                }
                logFiles.Add(item);
            }

            return logFiles;
        }

        #endregion

        #region snmpwalk

        private static List<string> GetSnmpWalk(DirectoryInfo parentDir)
        {
            // Defaults used when the request names no address: the local machine and the community
            // "public".
            string ipaddress = "localhost";
            string communityString = "public";

            return FileSubmit.GetSnmpWalk(parentDir, ipaddress, communityString);
        }

        private static List<string> GetSnmpWalk(DirectoryInfo parentDir, string ipaddress, string communityString)
        {
            List<string> logFiles = new List<string>();
            // Without the walk executable under bin, an empty list is returned, and
            // CollectNoSubmit reports the type as unrecognized.
            if (!File.Exists(Path.Combine(parentDir.FullName, "bin\\BranovikSnmpWalk.exe"))) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug("ProcessFileRetrieval: BranovikSnmpWalk.exe does not exist.");
                }
                return logFiles;
            }

            string snmpoutput = Path.Combine(parentDir.FullName, "log\\snmpoutput.log");

            try {
                ProcessStartInfo snmpProcInfo = new ProcessStartInfo();
                snmpProcInfo.CreateNoWindow = true;
                snmpProcInfo.UseShellExecute = false;
                snmpProcInfo.RedirectStandardOutput = true;
                snmpProcInfo.FileName = Path.Combine(parentDir.FullName, "bin\\BranovikSnmpWalk.exe");
                // Both values pass through QuoteArgument, so each reaches the tool as exactly one
                // argument.
                snmpProcInfo.Arguments = QuoteArgument(ipaddress) + " " + QuoteArgument(communityString);

                if (Logger.IsDebugEnabled) {
                    Logger.DebugFormat("ProcessFileRetrieval: snmpwalk [{0}]", ipaddress);
                }
                using (Process process = Process.Start(snmpProcInfo)) {
                    if (Logger.IsDebugEnabled) {
                        Logger.Debug("ProcessFileRetrieval: snmpwalk PID " + process.Id);
                    }
                    // Standard output is read fully and saved before waiting, so the child cannot
                    // stall on a full pipe.
                    using (StreamReader reader = process.StandardOutput) {
                        string result = reader.ReadToEnd();
                        File.WriteAllText(snmpoutput, result);
                    }

                    // NAAssetDiscoveryPerfCounter.doHealthInfoCollection_v2() waits for the snmp result file
                    // for at most 30 minutes.  If the timeout is different from 30 minutes, update the wait time
                    // in NAAssetDiscoveryPerfCounter.doHealthInfoCollection_v2()
                    if (!process.WaitForExit(1800000)) {
                        if (Logger.IsDebugEnabled) {
                            Logger.Debug("ProcessFileRetrieval: snmpwalk 30 min time out.");
                        }
                    }
                }

                try {
                    // Both paths are added without checking that the files exist, and Submit
                    // reports any that are absent.
                    logFiles.Add(snmpoutput);
                    logFiles.Add(Path.Combine(parentDir.FullName, "log\\snmpwalk.xml"));
                } catch (Exception e) {
                    if (Logger.IsErrorEnabled) {
                        Logger.ErrorFormat("ProcessFileRetrieval: Unexpected error: {0}", e.ToString());
                    }
                }

            } catch (Exception e) {
                if (Logger.IsErrorEnabled) {
                    Logger.ErrorFormat("ProcessFileRetrieval: Unexpected error: {0}", e.ToString());
                }
            }

            return logFiles;
        }

        private static string QuoteArgument(string value)
        {
            string cleaned = (value ?? string.Empty).Replace("\"", string.Empty);
            if (cleaned.EndsWith("\\")) {
                cleaned += "\\";
            }
            return "\"" + cleaned + "\"";
        }

        #endregion

        #region BDSupportLogs
		public ProcessLauncher.ProcessExecutionResult BDSupportLogs(string installProgram, string strSwitches, AgentLog logger) {
            // Runs installProgram with strSwitches through ProcessLauncher with a one-hour limit.
            // The exit code is logged at warning level and the launcher's result is returned
            // unchanged.
            int timeoutSeconds = 3600; // 1 hour
            ProcessLauncher bdproc = new ProcessLauncher();
            ProcessLauncher.ProcessExecutionResult result = bdproc.LaunchProcess(installProgram,strSwitches,timeoutSeconds,logger);

            if (logger.IsWarnEnabled) {
                logger.WarnFormat("Installer exited with return code: [{0}]", result.ExitCode);
            }
				        
            return result;
        }
        #endregion
    }
}
