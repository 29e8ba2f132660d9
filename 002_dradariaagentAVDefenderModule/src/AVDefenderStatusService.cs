/*
 * Builds a periodic status report for an antivirus agent on the local machine. Execute waits until
 * ten minutes after system startup, then fills the shared scanDetails collection with defaults and
 * checks that every required Windows service is running. Only when that check marks the product
 * installed does it gather the server connection, module status, last update result, last scan
 * summary and signature age into the same collection. Each collector catches its own exceptions,
 * so a failing source leaves its defaults or placeholders while the others still report. Later
 * collectors can overwrite keys written earlier, so the call order inside Execute matters.
 */
using System;
using System.Globalization;
using dradaria.agent.AVDefenderMaintenance;
using dradaria.agent.AVDefenderUtil;
using dradaria.agent.AVDefenderUtil.NOVAProductStatus;
using dradaria.agent.AVDefenderUtil.NOVAUpdateEvent;
using dradaria.agent.AVDefenderMaintenance.ScanManagement;
using dradaria.agent.framework;
using dradaria.agent.framework.util;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.IO;

using System.ServiceProcess;
using System.Xml;
using System.Text;
using dradaria.agent.framework.serverproxy;


namespace dradaria.agent.AVDefenderModule
{
    /// <summary>
    /// Reports status through the base class's scanDetails collection, which is keyed by the nested
    /// enum; taskID and requiredServices are also shared state that the private helpers below read
    /// and write during one Execute call.
    /// </summary>
    public class AVDefenderStatusService : AVDefenderAbstractStatusService<AVDefenderStatusService.BitDefenderStatusServiceScanDetails>
    {
        /// <summary>
        /// Logger for this service; every log call is guarded by an Is...Enabled check, so
        /// formatting work only happens when that level is on.
        /// </summary>
        private AgentLog logger;

        /// <summary>
        /// Creates the logger for the runtime type, so entries are attributed to this class or to a
        /// subclass.
        /// </summary>
        public AVDefenderStatusService()
        {
            // Wraps the log4net logger obtained for this type; the last two constructor arguments
            // are passed as null.
            logger = new AgentLog(
                LogManager.GetLogger(GetType()),
                null,
                null);
        }

        /// <summary>
        /// Entry point for one status task: returns a response carrying the collection's data, or
        /// an error response whose text starts with 205 when the services cannot be confirmed or an
        /// exception escapes the main block.
        /// </summary>
        public override DTOResponse Execute(DTORequest taskParameter)
        {
            // The cutoff is startup time plus ten minutes; for example, a machine started at 09:00
            // is not checked before 09:10.
            DateTime systemTime = SystemTicks.GetSystemStartupTime();
            DateTime systemTime10 = systemTime.AddMinutes(10);

            // Runs inside the first ten minutes after startup return early, before any defaults or
            // service checks, so services that are still starting are not reported as failures.
            if (DateTime.Now < systemTime10)
            {
                if (logger != null && logger.IsInfoEnabled)
                {
                    logger.InfoFormat("Skipping Scan :(current time:{0})it is not 10 min. since reboot {1}", DateTime.Now, systemTime10);
                }
                // The early response comes from a new collection that holds only the task id, with
                // none of the defaults set below.
                scanDetails = new ScanDetailCollection<BitDefenderStatusServiceScanDetails>(taskParameter.TaskID);
                return new DTOResponse(new T_Data[] {scanDetails.GenerateTData()});
            }

            // A fresh collection on each run keeps values from an earlier run out of this report.
            scanDetails = new ScanDetailCollection<BitDefenderStatusServiceScanDetails>(taskParameter.TaskID);
            // Defaults assume the product is not installed and protection is normal;
            // CheckWindowsServiceAvailability overwrites the install state and status only when it
            // confirms the services or finds one not running.
            scanDetails[BitDefenderStatusServiceScanDetails.BT_INSTALL_STATE] = 2;//Installation state is "NotInstalled"
            scanDetails[BitDefenderStatusServiceScanDetails.BT_INSTALL_STATUS] = null;
            scanDetails[BitDefenderStatusServiceScanDetails.BT_INSTALLATION_STATUS_MSG] = null;
            scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS] = 0;//0="Normal"
            scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS_MSG] = "Normal";
            scanDetails[BitDefenderStatusServiceScanDetails.BT_AGENT_VERSION] = null;
            // Error count starts at 0 and its message at null; the null message is replaced with a
            // default text after collection.
            scanDetails[BitDefenderStatusServiceScanDetails.BT_DETECTED_ERRORS] = 0;//Number of errors found in the last scan or update
            scanDetails[BitDefenderStatusServiceScanDetails.BT_DETECTED_ERROR_MSG] = null;//detected errors value string No errors detected or actual errors
            DTOResponse responseDTO = null;
            // Must run before CheckWindowsServiceAvailability, because that method iterates the
            // keys this call fills.
            PopulateRequiredServerices();	//Populating the Dictionaries to check whether the windows services and service status
            try
            {
                // Stored in the shared field so that every helper's log lines carry this task's
                // id.
                taskID = taskParameter.TaskID.ToString();
                // Starts the tasks manager when its server is not running, because the connection
                // and status queries below go through that singleton.
                if (!AVDefenderTasksManager.Instance.IsBitDefenderServerRunning())
                {
                    AVDefenderTasksManager.Instance.Start(false);
                }
                // Clears the first-scan flag so later runs of the same task are not treated as the
                // first.
                if (taskParameter.isFirstScan())
                {
                    taskParameter.setFirstScan(false);
                }
                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat("TaskID : {0}, Started", taskID);
                }
                // A false result means a service is missing, stopped or could not be queried; the
                // reason is already in the protection status message, and the task answers with a
                // 205 error instead of data.
                if (CheckWindowsServiceAvailability())
                {
                    DateTime scanTime = System.DateTime.Now;
                    TimeSpan timetoSkipFirstScan = scanTime.Subtract(taskParameter.LastUTCScanTime.ToLocalTime());
                    taskParameter.getTaskParameter();
                    if (logger.IsDebugEnabled)
                    {
                        logger.DebugFormat("TaskID : {0}, Execute() , BD_INSTALLSTATE: {1}",taskID, scanDetails[BitDefenderStatusServiceScanDetails.BT_INSTALL_STATE]);
                    }
                    // Install state 0 is written only by CheckWindowsServiceAvailability when
                    // every required service is running; any other state skips all product
                    // queries.
                    if (scanDetails.ScanDetailEquals(BitDefenderStatusServiceScanDetails.BT_INSTALL_STATE, 0))
                    {
                        // Order matters: product status may set a definitions placeholder and a
                        // reboot alert that the last-update step then overwrites, and on the
                        // IsFreya path product status supplies the signature age that
                        // ComputeSignatureAge skips.
                        CheckIfConnectedToServer();
                        CollectInformationForProductStatus();
                        CollectInformationAboutLastUpdate();
                        GetInformationAboutLastScanAndDaysSinceLastScan();
                        ComputeSignatureAge();
                    }
                    // When no collector reported an error message, the report shows a fixed
                    // no-errors text instead of null.
                    if (scanDetails[BitDefenderStatusServiceScanDetails.BT_DETECTED_ERROR_MSG] == null)
                    {
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_DETECTED_ERROR_MSG] = "No errors detected";
                    }
                    else
                    {
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_DETECTED_ERROR_MSG] = scanDetails[BitDefenderStatusServiceScanDetails.BT_DETECTED_ERROR_MSG];
                    }
                    // The success response wraps the collection's data, built after every
                    // collector has written its keys.
                    responseDTO = new DTOResponse(new T_Data[] { scanDetails.GenerateTData() });
                    PrintLogs();
                }
                else
                {
                    // Failed service check: the response carries only the 205 message, so the
                    // protection status details gathered so far are not sent in this branch.
                    responseDTO = new DTOResponse(taskID, Utility.GetCurrentTimeString(), "205 not able to get the Installation status for AV Defender");
                    if (logger.IsWarnEnabled)
                    {
                        logger.WarnFormat("TaskID : {0}, {1}", taskParameter.TaskID.ToString(), "Not able to get the Installation status for AV Defender");
                    }
                }
            }
            catch(Exception e)
            {
                // Any exception from the steps above turns into a 205 response that carries the
                // exception message.
                responseDTO = new DTOResponse(taskID, Utility.GetCurrentTimeString(), "205 Exception: " + e.Message);
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("TaskID : {0}, exception : {1}", taskParameter.TaskID.ToString(), e);
                }
            }

            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("TaskID : {0}, Completed", taskID);
            }
            return responseDTO;
        }

        /// <summary>
        /// Returns the days since the product was installed, rounded to one decimal, or 0 when the
        /// date is missing, unreadable or falls on today; it stands in for days since last scan
        /// whenever no scan time is usable.
        /// </summary>
        private double ComputeDaysSinceAVDefenderInstolation()
        {
            try
            {
                // Looks up the Uninstall registry entries by DisplayName to read an InstallDate
                // value, first for one product display name and then for another.
                string installDate = RegistryUtil.GetDataBy_KeyValueNameAndValueData64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", "DisplayName", "Security Manager AV Defender", "InstallDate");

                if (string.IsNullOrEmpty(installDate))
                {
                    var installDateRaw = RegistryUtil.GetDataBy_KeyValueNameAndValueData64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", "DisplayName", "Endpoint Security by Branovik", "InstallDate");

                    if (!string.IsNullOrEmpty(installDateRaw)) {
                        // The fallback entry's raw value is parsed as eight digits of year, month
                        // and day, then turned back into a current-culture string so both lookups
                        // give text that Convert.ToDateTime can read below.
                        installDate = DateTime.ParseExact(installDateRaw, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture).ToString ();
                    }
                }


                // Neither entry gave a date, so the result is 0 and an error is logged.
                if (string.IsNullOrEmpty(installDate))
                {
                    logger.Error(" *** ERROR *** Unable to retrieve AV Defender Install Date");
                    return 0;
                }

                // Convert.ToDateTime parses with the current culture; text it cannot parse throws
                // and ends in the catch, which also yields 0.
                DateTime avInstallDate = Convert.ToDateTime(installDate);
                DateTime todayDate = DateTime.Now;

                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat("ComputeDaysSinceAVDefenderInstolation() Installed Date: " + avInstallDate.ToString("yyyy-MM-dd HH:mm:ss"));
                    logger.DebugFormat("ComputeDaysSinceAVDefenderInstolation() Current Date: " + todayDate.ToString("yyyy-MM-dd HH:mm:ss"));
                }

                // Same calendar date gives 0 even if hours have passed, while a date one day
                // earlier gives a nonzero result: installed yesterday at 23:00 and checked today
                // at 01:00 is two hours, or about 0.083 days, rounded to 0.1.
                if (avInstallDate.Day == todayDate.Day && avInstallDate.Month == todayDate.Month && avInstallDate.Year == todayDate.Year)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("ComputeDaysSinceAVDefenderInstolation() : Installed date is the same as current date. Returning 0");
                    }
                    return 0;
                }

                TimeSpan span = todayDate - avInstallDate;
                // Rounded to one decimal; for example, three days and twelve hours gives 3.5.
                double days = Math.Round(span.TotalDays, 1);

                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat("ComputeDaysSinceAVDefenderInstolation() Difference is days between AV Defender install date and current date is: {0}", days);
                }
                return days;
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat(" *** ERROR *** Failed to compute days since AV Defender instolation. Error: {0}", ex.Message);
                }
            }
            return 0;
        }

        /// <summary>
        /// Scan details for the IsFreya case: the saved scan event is JSON naming a log file and a
        /// start time, and the summary counts come from parsing that log file.
        /// </summary>
        private void getInformationAboutLastScanAndDaysSinceLastScanUnmanagedFreya(string scanEventSaved)
        {
            // With no saved event, nothing is written, so the days-from-last-scan key keeps
            // whatever it had.
            if (string.IsNullOrEmpty(scanEventSaved))
            {
                return;
            }

            // The event supplies Logfilepath for the log parser and Starttime for the finish-time
            // calculation.
            ScanLogEvent scanLogEvent = JsonConvert.DeserializeObject<ScanLogEvent>(scanEventSaved);
            string log = "";
            // The processor is disposed when this block ends, after both the summary and the times
            // are read.
            using (ScanLogProcessor scanLogProcessor = new ScanLogProcessor())
            {
                ShortSummary shortSummary = null;
                // A failure while parsing the log is logged at debug level only, leaving the
                // summary null.
                try
                {
                    shortSummary = scanLogProcessor.GetScanResults(scanLogEvent.Logfilepath, ref log, false);
                }
                catch (Exception ex)
                {
                    if (logger != null && logger.IsDebugEnabled)
                    {
                        logger.DebugFormat("getInformationAboutLastScanAndDaysSinceLastScanUnmanagedFreya: Exception caught", ex.Message);
                    }
                }
                // Only counts this summary has are filled in; the other categories are shown as
                // "-"; lines are joined with HTML line breaks for display.
                if (shortSummary != null)
                {
                        string scanDetail =
                        @"Delete Reboot: -" + "<br>" +
                        @"Deleted: " + Utility.GetFormattedFloat(shortSummary.deleted, 0) + "<br>" +
                        @"Disinfected: " + Utility.GetFormattedFloat(shortSummary.disinfected, 0) + "<br>" +
                        @"Hidden: -" + "<br>" +
                        @"Infected: " + Utility.GetFormattedFloat(shortSummary.infected, 0) + "<br>" +
                        @"Moved: -" + "<br>" +
                        @"Moved Reboot: -" + "<br>" +
                        @"Renamed: -" + "<br>" +
                        @"Scanned: " + Utility.GetFormattedFloat(shortSummary.scanned, 0) + "<br>" +
                        @"Suspicious: " + Utility.GetFormattedFloat(shortSummary.suspicious, 0) + "<br>" +
                        @"For Specific details on items detected consult the reports tab of the AV Defender Events service";

                    scanDetails[BitDefenderStatusServiceScanDetails.BT_LAST_SEC_SCAN_STATUS] = scanDetail;
                }

                // set scan time and days since scan
                try
                {
                    // TimeTaken is read as milliseconds; for example, 90000 adds a minute and a
                    // half to the start time.
                    TimeSpan timespan = TimeSpan.FromMilliseconds(shortSummary.TimeTaken);            // this value from ScanLogProcessor.GetScanResults()
                    // Starttime is text holding a Unix timestamp; it is converted to a double,
                    // turned into a date and then shown in local time.
                    DateTime scanStartTime = AVDefenderUtil.AVDefenderUtil.ConvertFromUnixTimestamp(Convert.ToDouble(scanLogEvent.Starttime)).ToLocalTime();
                    DateTime finishTime = scanStartTime.Add(timespan);

                    // If successfull set scan time in UI
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_LAST_SEC_SCAN_DATE_TIME] = finishTime.ToString("yyyy-MM-dd HH:mm:ss");

                    // compute days from last scan
                    TimeSpan span = (DateTime.Now - finishTime);
                    // Days since the scan finished, rounded to one decimal, then formatted with no
                    // decimals for the report.
                    double days = Math.Round(span.TotalDays, 1);
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_DAYS_FROM_LAST_SCAN] = Utility.GetFormattedDouble(days, 0);
                }
                catch (Exception ex)
                {
                    // The fallback uses the current time as the scan time and days since install
                    // as the age, so the report still has both values.
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat(" *** ERROR *** Failed to compute finish time for scan. Setting finish time for scan to DateTime.Now. Error: {0}",
                            ex.Message);
                    }
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_LAST_SEC_SCAN_DATE_TIME] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // this is for failed scans return days since this AV product was installed
                    double days = ComputeDaysSinceAVDefenderInstolation();
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_DAYS_FROM_LAST_SCAN] = Utility.GetFormattedDouble(days, 0);
                }
            }
        }


        /// <summary>
        /// Fills the last-scan status text, the scan finish time and the days since it, choosing
        /// the JSON event path when IsFreya reports true and the XML session path otherwise.
        /// </summary>
        private void GetInformationAboutLastScanAndDaysSinceLastScan()
        {
            try
            {
                // On the IsFreya path this string is handed on as the JSON scan event; otherwise
                // it is parsed as XML.
                string scanSessionAsXmlString = AVDefenderTasksManager.Instance.GetScanSessionAsXmlString();

                // The IsFreya path returns right after its own handling and never reaches the XML
                // parsing below.
                if (SecurityManagerRegUtil.IsFreya(logger))
                {
                    getInformationAboutLastScanAndDaysSinceLastScanUnmanagedFreya(scanSessionAsXmlString);
                    return;
                }

                if (!String.IsNullOrEmpty(scanSessionAsXmlString))
                {
                    // The session text is encoded as ASCII bytes so XmlDocument can load it from a
                    // stream.
                    byte[] bytes = Encoding.ASCII.GetBytes(scanSessionAsXmlString);
                    MemoryStream memoryStream = new MemoryStream(bytes);
                    XmlDocument xDocument = new XmlDocument();
                    // With no resolver set, the document does not fetch external DTDs or entities
                    // while loading.
                    xDocument.XmlResolver = null;
                    xDocument.Load(memoryStream);

                    // The start time and duration stay 0 unless exactly one ScanSummary element
                    // carries them.
                    int ScanSummaryStartTime = 0;
                    int ScanSummaryDuration = 0;

                    XmlNodeList nodes = xDocument.GetElementsByTagName("ScanSummary");
                    int ScanSummaryDeleteReboot = 0;
                    int ScanSummaryDeleted = 0;
                    int ScanSummaryDisinfected = 0;
                    int ScanSummaryHidden = 0;
                    int ScanSummaryInfected = 0;
                    int ScanSummaryMoved = 0;
                    int ScanSummaryMovedReboot = 0;
                    int ScanSummaryRenamed = 0;
                    int ScanSummaryScanned = 0;
                    int ScanSummarySuspicious = 0;

                    // Only a single ScanSummary is read; with none or several, all counters stay 0
                    // and the status text still reports zeros.
                    if (nodes.Count == 1)
                    {
                        XmlNode node = nodes[0];
                        foreach (XmlAttribute attribute in node.Attributes)
                        {
                            if (attribute.LocalName.Equals("startTime"))
                            {
                                // startTime is read as Unix seconds and duration as milliseconds;
                                // a non-numeric value throws, skipping the status text and dates
                                // through the outer catch.
                                ScanSummaryStartTime = Convert.ToInt32(attribute.Value);
                            }
                            if (attribute.LocalName.Equals("duration"))
                            {
                                ScanSummaryDuration = Convert.ToInt32(attribute.Value);
                            }
                        }
                        // Counts are summed over every child element: for example, children with
                        // infected="2" and infected="3" give Infected: 5.
                        foreach (XmlNode item in node.ChildNodes)
                        {
                            foreach (XmlAttribute attribute in item.Attributes)
                            {
                                if (attribute.LocalName.Equals("delete_reboot"))
                                {
                                    ScanSummaryDeleteReboot += Convert.ToInt32(attribute.Value);
                                }
                                if (attribute.LocalName.Equals("deleted"))
                                {
                                    ScanSummaryDeleted += Convert.ToInt32(attribute.Value);
                                }
                                if (attribute.LocalName.Equals("disinfected"))
                                {
                                    ScanSummaryDisinfected += Convert.ToInt32(attribute.Value);
                                }
                                if (attribute.LocalName.Equals("hidden"))
                                {
                                    ScanSummaryHidden += Convert.ToInt32(attribute.Value);
                                }
                                if (attribute.LocalName.Equals("infected"))
                                {
                                    ScanSummaryInfected += Convert.ToInt32(attribute.Value);
                                }
                                if (attribute.LocalName.Equals("moved"))
                                {
                                    ScanSummaryMoved += Convert.ToInt32(attribute.Value);
                                }
                                if (attribute.LocalName.Equals("moved_reboot"))
                                {
                                    ScanSummaryMovedReboot += Convert.ToInt32(attribute.Value);
                                }
                                if (attribute.LocalName.Equals("renamed"))
                                {
                                    ScanSummaryRenamed += Convert.ToInt32(attribute.Value);
                                }
                                if (attribute.LocalName.Equals("scanned"))
                                {
                                    ScanSummaryScanned += Convert.ToInt32(attribute.Value);
                                }
                                if (attribute.LocalName.Equals("suspicious"))
                                {
                                    ScanSummarySuspicious += Convert.ToInt32(attribute.Value);
                                }
                            }
                        }
                    }

                    // Every category is written here, including zeros, unlike the IsFreya path,
                    // which shows "-" for the categories its summary lacks.
                    String scanDetail =
                     "Delete Reboot: " + ScanSummaryDeleteReboot + "<br>" +
                     "Deleted: " + ScanSummaryDeleted + "<br>" +
                     "Disinfected: " + ScanSummaryDisinfected + "<br>" +
                     "Hidden: " + ScanSummaryHidden + "<br>" +
                     "Infected: " + ScanSummaryInfected + "<br>" +
                     "Moved: " + ScanSummaryMoved + "<br>" +
                     "Moved Reboot: " + ScanSummaryMovedReboot + "<br>" +
                     "Renamed: " + ScanSummaryRenamed + "<br>" +
                     "Scanned: " + ScanSummaryScanned + "<br>" +
                     "Suspicious: " + ScanSummarySuspicious + "<br>" +
                     "For Specific details on items detected consult the reports tab of the AV Defender Events service";
                     
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_LAST_SEC_SCAN_STATUS] = scanDetail;
                    try
                    {
                        // Finish time is the start plus the duration: a duration of 600000 ms adds
                        // ten minutes to the start time.
                        TimeSpan timespan = TimeSpan.FromMilliseconds(ScanSummaryDuration);
                        DateTime scanStartTime = AVDefenderUtil.AVDefenderUtil.ConvertFromUnixTimestamp(ScanSummaryStartTime).ToLocalTime();

                        DateTime finishTime = scanStartTime.Add(timespan);

                        scanDetails[BitDefenderStatusServiceScanDetails.BT_LAST_SEC_SCAN_DATE_TIME] = finishTime.ToString("yyyy-MM-dd HH:mm:ss");
                        TimeSpan span = (DateTime.Now - finishTime);
                        double days = Math.Round(span.TotalDays, 1);
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_DAYS_FROM_LAST_SCAN] = Utility.GetFormattedDouble(days, 0);
                    }
                    catch (Exception ex)
                    {
                        // The same fallback as the IsFreya path: the current time stands in for
                        // the scan time and days since install stands in for the scan age.
                        if (logger != null && logger.IsErrorEnabled)
                        {
                            logger.ErrorFormat(" *** ERROR *** Failed to compute finish time for scan. Setting finish time for scan to DateTime.Now. Error: {0}",
                                ex.Message);
                        }
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_LAST_SEC_SCAN_DATE_TIME] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        double days = ComputeDaysSinceAVDefenderInstolation();
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_DAYS_FROM_LAST_SCAN] =  Utility.GetFormattedDouble(days, 0);
                    }
                }
                else
                {
                    // No session text means no scan record; only the days key is written, taken
                    // from the install date.
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(" *** NOTE *** Scan Session data was not available. Not a single scan has been performed or error has occurred.");
                        logger.Debug("Setting value for days since last scan to days since AV Defender was installed.");
                    }
                    double days = ComputeDaysSinceAVDefenderInstolation();
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_DAYS_FROM_LAST_SCAN] = Utility.GetFormattedDouble(days, 0);
                }
            }
            catch (Exception ex)
            {
                // Parse errors land here and are logged with the task id; any keys written before
                // the failure stay in the collection.
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("TaskID : {0}, GetScanDetails: Not able to parse the lastscandate {1}", taskID, ex);
                }
            }
        }

        /// <summary>
        /// Returns the text with its first character in uppercase and the rest unchanged; null or
        /// empty input gives an empty string.
        /// </summary>
        private string UppercaseFirstLetter(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            // char.ToUpper uses the current culture, so "firewall" becomes "Firewall".
            return char.ToUpper(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// Waits for the tasks manager's client to connect before the product queries run; any
        /// failure is only logged.
        /// </summary>
        private void CheckIfConnectedToServer()
        {
            try
            {
                if (!AVDefenderTasksManager.Instance.ClientConnectedToServer)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("Client is not connected to the server. Waiting for the client to connect to the server.");
                    }
                    // A new helper instance is created just for this wait; what WaitForConnection
                    // does is up to that class.
                    AVDefenderServiceCommon avDefenderServiceCommon = new AVDefenderServiceCommon();
                    avDefenderServiceCommon.WaitForConnection(logger);
                }
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat(" *** ERROR *** Failed to check server connection. Error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads the product status from the tasks manager and maps it onto the component, license,
        /// update and reboot keys, writing "-" placeholders when no status is available.
        /// </summary>
        private void CollectInformationForProductStatus()
        {
            try
            {
                NovaProductStatus novaProductStatus = null;
                // check whether client is connected to the server.
                if (!AVDefenderTasksManager.Instance.ClientConnectedToServer)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("Client is not connected to the server. Waiting for the client to connect to the server.");
                    }
                    AVDefenderServiceCommon avDefenderServiceCommon = new AVDefenderServiceCommon();
                    avDefenderServiceCommon.WaitForConnection(logger);
                }
                // The status is requested only while connected; otherwise it stays null and the
                // placeholder branch below runs.
                if (AVDefenderTasksManager.Instance.ClientConnectedToServer)
                {
                    novaProductStatus = AVDefenderTasksManager.Instance.GetNovaProductStatus();
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error(" *** ERROR *** Client not connected to server.");
                    }
                }

                if (novaProductStatus != null)
                {
                    string componentsEnabled = string.Empty;
                    string componentsInstalled = string.Empty;

                    NovaProductStatusModules modules = novaProductStatus.Modules;
                    // Any nonzero reboot flag raises protection status 1 with a warning; a later
                    // update event may write the same warning again.
                    if (novaProductStatus.RebootRequired != 0)
                    {
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS] = 1; //Alert
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS_MSG] = "Warning - Reboot is required.";
                    }
                    // Each module adds its display name to the enabled or installed list when its
                    // flag is exactly 1; an installed module stores its numeric flag, otherwise
                    // the text "0".
                    NovaProductStatusAph aph = modules.Aph;
                    if (aph != null)
                    {
                        if (aph.Enabled == 1)
                        {
                            componentsEnabled = BuildResponseString(componentsEnabled, "Privacy Control");
                        }

                        if (aph.Installed == 1)
                        {
                            componentsInstalled = BuildResponseString(componentsInstalled, "Privacy Control");
                            scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_PRIVACY_CONTROL] =
                                aph.Installed;
                        }
                        else
                        {
                            scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_PRIVACY_CONTROL] = "0";
                        }
                    }
                    // This entry is read from the status object itself, not from Modules, and only
                    // feeds the two name lists, with no key of its own.
                    NovaProductStatusAspy aspy = novaProductStatus.Aspy;
                    if (aspy != null)
                    {
                        if (aspy.Enabled == 1)
                        {
                            componentsEnabled = BuildResponseString(componentsEnabled, "ASPY");
                        }

                        if (aspy.Installed == 1)
                        {
                            componentsInstalled = BuildResponseString(componentsInstalled, "ASPY");
                        }
                    }
                    // With Anti-Virus and Firewall both enabled, the enabled list becomes
                    // "Anti-Virus, Firewall", in the order the modules are checked here.
                    NovaProductStatusAv av = modules.Av;
                    if (av != null)
                    {
                        if (av.Enabled == 1)
                        {
                            componentsEnabled = BuildResponseString(componentsEnabled, "Anti-Virus");
                        }

                        if (av.Installed == 1)
                        {
                            componentsInstalled = BuildResponseString(componentsInstalled, "Anti-Virus");
                            scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_ANTI_VISURS_ANTIMALWARE] =
                                av.Installed;
                        }
                        else
                        {
                            scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_ANTI_VISURS_ANTIMALWARE] = "0";
                        }
                    }
                    NovaProductStatusFw fw = modules.Fw;
                    if (fw != null)
                    {
                        if (fw.Enabled == 1)
                        {
                            componentsEnabled = BuildResponseString(componentsEnabled, "Firewall");
                        }

                        if (fw.Installed == 1)
                        {
                            componentsInstalled = BuildResponseString(componentsInstalled, "Firewall");
                            scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_FIREWALL] = fw.Installed;
                        }
                        else
                        {
                            scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_FIREWALL] = "0";
                        }
                    }
                    NovaProductStatusUc uc = modules.Uc;
                    if (uc != null)
                    {
                        if (uc.Enabled == 1)
                        {
                            componentsEnabled = BuildResponseString(componentsEnabled, "User Control");
                        }

                        if (uc.Installed == 1)
                        {
                            componentsInstalled = BuildResponseString(componentsInstalled, "User Control");
                            scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_USER_CONTROL] = uc.Installed;
                        }
                        else
                        {
                            scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_USER_CONTROL] = "0";
                        }
                    }
                    // An empty list is shown as "-" so the report never carries a blank value.
                    scanDetails[BitDefenderStatusServiceScanDetails.ENABLED_COMPONENTS] = string.IsNullOrEmpty(componentsEnabled) ? "-" : componentsEnabled;
                    scanDetails[BitDefenderStatusServiceScanDetails.INSTALLED_COMPONENTS] = string.IsNullOrEmpty(componentsInstalled) ? "-" : componentsInstalled;

                    NovaProductStatusLicense license = modules.License;
                    if (license != null)
                    {
                        // The raw license flag is kept, and its Yes, No or "-" form is written as
                        // the scanning-enabled value.
                        scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_LICENSE_ENABLED] = license.Enabled;
                        string productStatusLicenseEnabled = MapStatusToString(license.Enabled);
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_SCANNING_ENABLED] = productStatusLicenseEnabled;
                    }
                    else
                    {
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_SCANNING_ENABLED] = "-";
                    }
                    NovaProductStatusUpdate update = modules.Update;
                    if (update != null)
                    {
                        try
                        {
                            // Lastupdate is taken as a Unix timestamp and shown as local time in
                            // invariant format, so the text does not depend on the machine
                            // culture.
                            DateTime productStatusUpdateLastupdate = AVDefenderUtil.AVDefenderUtil.ConvertFromUnixTimestamp(Convert.ToDouble(update.Lastupdate));
                            string productStatusUpdateLastUpdateFormat = productStatusUpdateLastupdate.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                            scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_UPDATE_LASTUPDATE] = productStatusUpdateLastUpdateFormat;
                        }
                        catch
                        {
                            // When conversion fails, the raw value is passed through unchanged and
                            // a warning is logged.
                            scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_UPDATE_LASTUPDATE] = update.Lastupdate;
                            if (logger.IsWarnEnabled)
                            {
                                logger.WarnFormat("Failed to convert last update value from long to DateTime object. Passed raw data {0}", update.Lastupdate);
                            }
                        }
                        scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_UPDATE_ENABLED] = MapStatusToString(update.Enabled);
                        scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_UPDATE_UPDATESIGAM] = update.Updatesigam;
                    }
                    else
                    {
                        scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_UPDATE_ENABLED] = "-";
                        scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_UPDATE_LASTUPDATE] = "-";
                        scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_UPDATE_UPDATESIGAM] = "-";
                    }

                    // On the IsFreya path the signature age and version come from the product
                    // status, because ComputeSignatureAge returns early in that case.
                    if (SecurityManagerRegUtil.IsFreya(logger))
                    {
                        scanDetails[BitDefenderStatusServiceScanDetails.SIGNATURE_AGE] = Utility.GetFormattedDouble(novaProductStatus.SignatureAge, 0);
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_AGENT_VERSION] = novaProductStatus.Version;
                    }
                }
                else
                {
                    // Placeholders for a missing product status; BT_DEFINITIONS_UP_TO_DATE can
                    // still be overwritten by CollectInformationAboutLastUpdate, which runs next.
                    scanDetails[BitDefenderStatusServiceScanDetails.ENABLED_COMPONENTS] = "-";
                    scanDetails[BitDefenderStatusServiceScanDetails.INSTALLED_COMPONENTS] = "-";
                    scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_UPDATE_ENABLED] = "-";
                    scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_UPDATE_LASTUPDATE] = "-";
                    scanDetails[BitDefenderStatusServiceScanDetails.PRODUCT_STATUS_UPDATE_UPDATESIGAM] = "-";
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_SCANNING_ENABLED] = "-";
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_DEFINITIONS_UP_TO_DATE] = "-";
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged, so keys written before it stay and the rest keep
                // their defaults.
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat(" *** ERROR *** Failed to collect information for product status. Error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Treats the value as seconds since 1970-01-01 UTC and returns it in local time; for
        /// example, 86400 is one day after that point.
        /// </summary>
        private DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // The base date has an unspecified kind, which ToLocalTime treats as UTC.
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        /// <summary>
        /// Computes how many days old the antivirus signatures are from the last successful update
        /// time in a statistics file next to the epag service executable; it skips the IsFreya
        /// case.
        /// </summary>
        public void ComputeSignatureAge()
        {
            try
            {
                if (SecurityManagerRegUtil.IsFreya(logger))
                {
                    return; 
                }
                RegistryKey localMachine = Registry.LocalMachine;
                // The service's ImagePath is read from ControlSet001 and its quotes are stripped
                // so FileInfo can parse it; a missing key or value throws and ends in the catch.
                RegistryKey epaService = localMachine.OpenSubKey("SYSTEM\\ControlSet001\\services\\epag");
                string epaPath = ((string)epaService.GetValue("ImagePath")).Replace("\"", "");
                FileInfo fi = new FileInfo(epaPath);
                string directoryName = fi.Directory.FullName;
                // The statistics file must sit in the same directory as the service executable.
                string update_stats_file = directoryName + "\\update_statistics.xml";
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(update_stats_file);
                // Only the children of the document's first node are searched for an Antivirus
                // element.
                XmlNodeList childNodes = xmldoc.FirstChild.ChildNodes;
                foreach (XmlNode node in childNodes)
                {
                    if (node.Name.Equals("Antivirus", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlNodeList list = node.ChildNodes;
                        foreach (XmlNode innerNode in list)
                        {
                            if (innerNode.Name.Equals("Update", StringComparison.OrdinalIgnoreCase))
                            {
                                XmlAttributeCollection attributesCollection = innerNode.Attributes;
                                foreach (XmlAttribute attribute in attributesCollection)
                                {
                                    // Each succtime attribute found under Antivirus/Update
                                    // overwrites the age, so the last one in document order wins.
                                    if (attribute.Name.Equals("succtime", StringComparison.OrdinalIgnoreCase))
                                    {
                                        string value = attribute.Value;
                                        DateTime updateDate = UnixTimeStampToDateTime(Convert.ToDouble(value));
                                        DateTime dt_current = DateTime.Now;
                                        TimeSpan span = dt_current - updateDate;
                                        // Rounded to one decimal: an update 36 hours ago gives
                                        // 1.5, which is then formatted with no decimals for the
                                        // report.
                                        double days = Math.Round(span.TotalDays, 1);
                                        scanDetails[BitDefenderStatusServiceScanDetails.SIGNATURE_AGE] = Utility.GetFormattedDouble(days, 0);
                                        if (logger.IsDebugEnabled)
                                        {
                                            logger.DebugFormat("ComputeSignatureAge() Signature Update Date: " + updateDate.ToString("yyyy-MM-dd HH:mm:ss"));
                                            logger.DebugFormat("ComputeSignatureAge() Current Date: " + dt_current.ToString("yyyy-MM-dd HH:mm:ss"));
                                            logger.DebugFormat("ComputeSignatureAge() Difference is days between current date and signature update date is: {0}", days);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing file, key or non-numeric succtime is only logged, and SIGNATURE_AGE
                // keeps its earlier value.
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat(" *** ERROR *** Failed to compute signature age. Error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Appends a component name to a comma-separated list: "" plus "Firewall" gives "Firewall",
        /// and that plus "User Control" gives "Firewall, User Control".
        /// </summary>
        private string BuildResponseString(string responseString, string componentName)
        {
            try
            {
                // A null list throws here, and the catch then returns it unchanged; callers start
                // from string.Empty.
                if (responseString.Length > 0)
                {
                    responseString += ", ";
                }
                responseString += componentName;
                return responseString;
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat(" *** ERROR *** Failed to build response string. Error: {0}", ex.Message);
                }
            }
            return responseString;
        }

        /// <summary>
        /// Maps a flag to text: 0 gives "No", 1 gives "Yes", and any other value gives "-".
        /// </summary>
        private string MapStatusToString(int status)
        {
            if (status == 0)
            {
                return "No";
            }
            else if (status == 1)
            {
                return "Yes";
            }
            return "-";
        }

        /// <summary>
        /// Reads the last update event and records its error code and text, whether the definitions
        /// are current, and a reboot alert when the text asks for one.
        /// </summary>
        private void CollectInformationAboutLastUpdate()
        {
            try
            {
                NovaUpdateEvent novaUpdateEvent = AVDefenderTasksManager.Instance.GetLastNovaUpdateStatus();

                if (novaUpdateEvent != null)
                {
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_UPDATE_ERROR_CODE] = novaUpdateEvent.ErrorCode;
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_UPDATE_ERROR_TEXT] = novaUpdateEvent.ErrorText;

                    // Only error code 0 counts as up to date; any other code, negative or
                    // positive, gives "No".
                    if (novaUpdateEvent.ErrorCode == 0)
                    {
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_DEFINITIONS_UP_TO_DATE] = "Yes";
                    }
                    else
                    {
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_DEFINITIONS_UP_TO_DATE] = "No";
                    }

                    // The text is compared case-insensitively and must match the whole reboot
                    // message to raise protection status 1.
                    if (!string.IsNullOrEmpty(novaUpdateEvent.ErrorText) && novaUpdateEvent.ErrorText.Equals("Reboot is needed in order to complete the updating", StringComparison.OrdinalIgnoreCase))
                    {
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS] = 1; //Alert
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS_MSG] = "Warning - Reboot is required.";
                    }
                }
                else
                {
                    // No event means nothing is known, so all three keys get "-".
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_UPDATE_ERROR_CODE] = "-";
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_UPDATE_ERROR_TEXT] = "-";
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_DEFINITIONS_UP_TO_DATE] = "-";
                }
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat(" *** ERROR *** Failed to collect information about last update. Error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Checks every service named in requiredServices; returns true and marks the product
        /// installed only when all of them are running, and otherwise records why in the protection
        /// status keys.
        /// </summary>
        private bool CheckWindowsServiceAvailability()
        {
            bool isAvailable = true;
            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("TaskID : {0} CheckWindowsserviceAvailability", taskID);
            }
            try
            {
                // Only the dictionary keys, the service names, are used; the values are not read
                // here.
                foreach (string serviceName in requiredServices.Keys)
                {
                    ServiceController serviceController = new ServiceController(serviceName);
                    try
                    {
                        // Reading Status is what queries the service, so a missing service throws
                        // InvalidOperationException here and not at construction.
                        ServiceControllerStatus currentSvcStatus = serviceController.Status;
                        if (logger.IsDebugEnabled)
                        {
                            logger.DebugFormat("TaskID : {0}, BitDefender_WindowsServiceName: {1}, CurrentSvcStatus: {2}",
                                taskID, serviceName, currentSvcStatus);
                        }
                        // A service in any state other than Running, including a pending start,
                        // sets protection status 2 but lets the loop check the rest.
                        if (!(currentSvcStatus == ServiceControllerStatus.Running))
                        {
                            string message = "SERVICE NAME: " + serviceName + " STATUS: " + GetServiceStatus(currentSvcStatus);
                            scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS] = 2;
                            // The message is appended after the existing text with a $$$$$
                            // separator; with the default "Normal" it reads "Normal$$$$$SERVICE
                            // NAME: epag STATUS: " followed by the status text.
                            scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS_MSG] = scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS_MSG] + ((scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS_MSG] != null) ? "$$$$$" + message : message);
                            if (logger.IsWarnEnabled)
                            {
                                logger.WarnFormat("TaskID : {0}, WindowsserviceAvailability : {1}",
                                    taskID, message);
                            }
                            isAvailable = false;
                        }
                    }
                    catch (System.InvalidOperationException ex)
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.ErrorFormat("TaskID : {0}, WindowsserviceAvailability : Service Not available Exception :{1}",
                                 taskID, ex.Message);
                        }
                        // Avoids repeating the word: "epag" gives "epag Service is not found on
                        // this computer", while a name already ending in Service is used as is.
                        string message = serviceName.EndsWith("Service", StringComparison.CurrentCultureIgnoreCase) ? serviceName + " is not found on this computer" : serviceName + " Service is not found on this computer";
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS] = 2;
                        scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS_MSG] = scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS_MSG] + ((scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS_MSG] != null) ? "$$$$$" + message : message);
                        // A missing service ends the check at once, so services after it in the
                        // loop are not checked.
                        return false;
                    }
                }

                // Only a fully running set switches the install state to 0, which is the gate for
                // the product queries in Execute.
                if (isAvailable)
                {
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_INSTALL_STATUS] = "Installed";
                    scanDetails[BitDefenderStatusServiceScanDetails.BT_INSTALL_STATE] = 0;
                }
                return isAvailable;
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("TaskID : {0}, WindowsserviceAvailability : Exception :{1}",
                         taskID, ex.Message);
                }
                // Rewrites the local-machine wording of the service error into "on this computer"
                // before appending it.
                string message = ex.Message.Replace("on computer '.'.", "on this computer");
                scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS] = 2;
                scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS_MSG] = scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS_MSG] + ((scanDetails[BitDefenderStatusServiceScanDetails.BT_PROTECTION_STATUS_MSG] != null) ? "$$$$$" + message : message);
                return false;
            }
        }

        /// <summary>
        /// Resets the required-service set to its single entry each run, so a repeated Execute
        /// starts from the same content instead of adding to last run's entries.
        /// </summary>
        private void PopulateRequiredServerices()
        {
            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat("TaskID : {0}, IntitialiseDictionaries ", taskID);
            }
            try
            {
                requiredServices.Clear();
                requiredServices.Add("epag", "Endpoint Agent by Branovik Technologies");
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("TaskID : {0}, IntitialiseDictionaries : {1} ", taskID, ex);
                }
            }
        }

        /// <summary>
        /// Joins a status and a detail with the $$$$$ separator, for example "Stopped" and "x" give
        /// "Stopped$$$$$x"; an empty or null detail returns the status alone.
        /// </summary>
        private string ConcatStateInfo(string STATUS, string DETAIL)
        {
            return (!string.IsNullOrEmpty(DETAIL)) ? STATUS + "$$$$$" + DETAIL : STATUS;
        }

        /// <summary>
        /// Keys for the scan detail collection; members take the values 0 upward in declaration
        /// order, so inserting or reordering members changes those values.
        /// </summary>
        public enum BitDefenderStatusServiceScanDetails
        {
            BT_INSTALL_STATE,
            BT_INSTALL_STATUS,
            BT_INSTALLATION_STATUS_MSG,
            BT_PROTECTION_STATUS,
            BT_PROTECTION_STATUS_MSG,
            BT_AGENT_VERSION,
            BT_DETECTED_ERRORS,
            BT_DETECTED_ERROR_MSG,
            BT_LAST_SEC_SCAN_STATUS,
            BT_DAYS_FROM_LAST_SCAN,
            BT_LAST_SEC_SCAN_DATE_TIME,
            ENABLED_COMPONENTS,
            INSTALLED_COMPONENTS,
            PRODUCT_STATUS_LICENSE_ENABLED,
            PRODUCT_STATUS_UPDATE_ENABLED,
            PRODUCT_STATUS_UPDATE_LASTUPDATE,
            PRODUCT_STATUS_UPDATE_UPDATESIGAM,
            BT_UPDATE_ERROR_CODE,
            BT_UPDATE_ERROR_TEXT,
            BT_DEFINITIONS_UP_TO_DATE,
            BT_SCANNING_ENABLED,
            SIGNATURE_AGE,
            PRODUCT_STATUS_ANTI_VISURS_ANTIMALWARE,
            PRODUCT_STATUS_FIREWALL,
            PRODUCT_STATUS_USER_CONTROL,
            PRODUCT_STATUS_PRIVACY_CONTROL
        }
    }
}
