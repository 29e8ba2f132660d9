using dradaria.agent.framework.util;
using System;
using System.Collections.Generic;
using System.IO;

namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// Reboot Handler
    /// </summary>
    public class WindowsUpdateLogMonitorRebootHandler
    {
        /// <summary>
        /// Delegate
        /// </summary>
        public delegate void WUALogMonitorRebootEventHandler();

        /// <summary>
        /// Instance of the event handler
        /// </summary>
        private static WUALogMonitorRebootEventHandler _rebootNeeded;

        /// <summary>
        /// Exposed method so other clients can subscibed to reboot details
        /// </summary>
        public static event WUALogMonitorRebootEventHandler RebootNeeded
        {
            add
            {
                // Lock-free add: combine against a snapshot and publish only if no other thread
                // replaced the field meanwhile, otherwise retry with the value CompareExchange
                // returned.
                WUALogMonitorRebootEventHandler setRebootEvent = _rebootNeeded;
                WUALogMonitorRebootEventHandler compareWith;
                do
                {
                    compareWith = setRebootEvent;
                    WUALogMonitorRebootEventHandler newHandler = (WUALogMonitorRebootEventHandler)Delegate.Combine(compareWith, value);
                    setRebootEvent = System.Threading.Interlocked.CompareExchange(ref _rebootNeeded, newHandler, compareWith);
                } while ((object)setRebootEvent != (object)compareWith);
            }
            remove
            {
                // Mirror of add; Delegate.Remove yields null once the last subscriber leaves,
                // which OnRebootNeeded treats as no subscribers.
                WUALogMonitorRebootEventHandler setRebootEvent = _rebootNeeded;
                WUALogMonitorRebootEventHandler compareWith;
                do
                {
                    compareWith = setRebootEvent;
                    WUALogMonitorRebootEventHandler newHandler = (WUALogMonitorRebootEventHandler)Delegate.Remove(compareWith, value);
                    setRebootEvent = System.Threading.Interlocked.CompareExchange(ref _rebootNeeded, newHandler, compareWith);
                } while ((object)setRebootEvent != (object)compareWith);
            }
        }
        /// <summary>
        /// Raises the reboot event if there are subscribers.
        /// </summary>
        internal void OnRebootNeeded()
        {
            // The field is read twice, so a subscriber removed between the check and the call can
            // leave a null invocation on another thread.
            if (_rebootNeeded != null)
                _rebootNeeded();
        }
    }
    /// <summary>
    /// This class is responsible to parse Windows Update Agent log file and notify clients about the updates being installed in Windows.
    /// This notification mechanism allows the caller to handle any alert that a new windows update has been installed and a system reboot or 
    /// shut down is needed. The caller may not require to re install the windows updates as long as it gets notification everytime an 
    /// update is installed.
    /// </summary>
    public class WindowsUpdateLogMonitor
    {
        /// <summary>
        /// These four texts are both the keys of the detected-changes dictionary and the selector
        /// in GetTokenValue, so they must stay distinct and match exactly.
        /// </summary>
        private const string InstallUpdateAu = @"Installing update";
        private const string InstallAllCompleteAu = @"Install complete";
        private const string InstallUpdateHandler = @"Command Line Install";
        private const string InstallCompleteComapi = @"Reboot required";

        /// <summary>
        /// Tells the caller to restart snap shot for log comparison.
        /// </summary>
        public event EventHandler<EventArgs> InternalDirty;

        /// <summary>
        /// Tells the caller how many windows updates were installed.
        /// </summary>
        public event EventHandler<InstalledUpdateEventArgs> InternalInstalledUpdates;

        /// <summary>
        /// Tells the caller if a reboot or shut down is required.
        /// </summary>
        public event EventHandler<InstallCompleteEventArgs> InternalInstallComplete;

        private IAgentLog _logger;
        private FileSystemWatcher _watcher;
        private string _path;
        private string _filter;
        private int _lastContentCount;
        private bool _logAllContent;
        private bool _logFilteredContent;
        private bool _logDetectedChanges;
        private bool _logBasic;
        private List<string> _filterLine;
        /// <summary>
        /// Component names must equal column 4 of a tab-split log line exactly; the substring test
        /// below is only a cheap pre-check.
        /// </summary>
        private string[] _filterComponent = { @"AU", @"Handler", @"COMAPI" };
        WindowsUpdateLogMonitorRebootHandler _rebootHandler;


        /// <summary>
        /// Constructor. Create Log monitoring with messages logged under subsystem.
        /// </summary>
        public WindowsUpdateLogMonitor(IAgentLog logger)
        {
            _logger = logger;
            _path = Utility.GetWindowsDirectory();
            // With no Windows folder no watcher is created, so Monitoring throws on a null
            // watcher.
            if (String.IsNullOrEmpty(_path))
            {
                _logger.GlobalTrace(@"WULM::WindowsUpdateLogMonitor: **error** cannot find Windows folder - Windows Update will not function");
            }
            _filter = @"WindowsUpdate.log";
            // -1 means no baseline yet: the next change event only counts lines and raises the
            // dirty event instead of reporting updates.
            _lastContentCount = -1;
            LogDetectedChanges = false;
            LogFilteredContent = false;
            LogAllContent = false;
            LogBasic = false;
            _filterLine = new List<string>();
            _filterLine.Add(InstallUpdateAu);
            _filterLine.Add(InstallAllCompleteAu);
            _filterLine.Add(InstallUpdateHandler);
            _filterLine.Add(InstallCompleteComapi);
            if (!String.IsNullOrEmpty(_path))
            {
                _watcher = new FileSystemWatcher
                {
                    Path = _path,
                    Filter = _filter,
                    NotifyFilter = NotifyFilters.Size,
                    IncludeSubdirectories = false
                };

                _watcher.Changed += new FileSystemEventHandler(OnChanged);
                _watcher.Error += new ErrorEventHandler(OnError);
            }
            // Subscribe to the reboot event - be the middle man. Response to reboot request is agent specific
            _rebootHandler = new WindowsUpdateLogMonitorRebootHandler();
        }

        /// <summary>
        /// Check to see if a reboot is required. 
        /// Note: GetRebootFromRegistry returns a valid value for the Patch framework, but is not used by PM.
        /// IsRebootAfterLastInstall() returns what is in the log file
        /// </summary>
        public bool IsRebootAfterLastInstall()
        {
            bool ret = GetRebootFromRegistry();
            _logger.TraceFormat("WULM::IsRebootAfterLastInstall => From registry. Reboot[{0}]", ret);
            // The registry key wins; the log is read only when the key is absent.
            if (!ret)
            {
                DateTime systemStartTime;
                // Without a boot time there is no cutoff for the backward scan, so no reboot is
                // reported.
                if (!GetSystemStartTime(out systemStartTime))
                {
                    return false;
                }

                FileStream fs;
                ReverseStreamReader sr;
                if (false == OpenMonitoredFileReverse(out fs, out sr))
                {
                    return false;
                }

                // read from the last line
                ret = GetRebootFromLog(sr, systemStartTime);

                // Not in a using block, so an exception from GetRebootFromLog's caller path would
                // leave both open; GetRebootFromLog itself catches everything.
                fs.Dispose();
                sr.Dispose();
                _logger.TraceFormat("WULM::IsRebootAfterLastInstall => From windows update. Reboot[{0}] SystemStartTime[{1}]", ret, systemStartTime);
            }

            if (ret)
            {
                _logger.Trace(@"WULM::IsRebootAfterLastInstall => Raising Event for PatchManager to Register Reboot.");
                // Raised for every true result, so repeated calls notify subscribers repeatedly.
                _rebootHandler.OnRebootNeeded();
                CheckApplianceConfigAfterRebootTrue();
            }
            return ret;
        }

        /// <summary>
        /// Enables FileSystemWatcher to monitor the Windows Update log file.
        /// </summary>
        public bool Monitoring
        {
            get
            {
                return _watcher.EnableRaisingEvents;
            }
            set
            {
                _watcher.EnableRaisingEvents = value;
                if (_logger.IsDebugEnabled)
                {
                    _logger.DebugFormat(@"WULM::Monitoring => {0}", _watcher.EnableRaisingEvents ? "Started" : "Stopped");
                }
            }
        }

        /// <summary>
        /// [For debugging purposes only] Causes all lines read in the file to be logged to debug subsystem
        /// </summary>
        public bool LogAllContent
        {
            get
            {
                return _logAllContent;
            }
            set
            {
                _logAllContent = value;
            }
        }

        /// <summary>
        /// [For debugging purposes only] Causes detected changes to be logged to debug subsystem
        /// </summary>
        public bool LogDetectedChanges
        {
            get
            {
                return _logDetectedChanges;
            }
            set
            {
                _logDetectedChanges = value;
            }
        }

        /// <summary>
        /// [For debugging purposes only] Causes filtered lines to be logged to debug subsystem
        /// </summary>
        public bool LogFilteredContent
        {
            get
            {
                return _logFilteredContent;
            }
            set
            {
                _logFilteredContent = value;
            }
        }

        /// <summary>
        /// [For debugging purposes only] Causes basic usage to be logged to debug subsystem
        /// </summary>
        public bool LogBasic
        {
            get
            {
                return _logBasic;
            }
            set
            {
                _logBasic = value;
            }
        }

        /// <summary>
        /// Triggered if the log file has changed - and Filesystem has raised an event.
        /// This function will see if the changes have been for software updates and will raise internal events.
        /// </summary>
        public void OnChanged(object source, FileSystemEventArgs args)
        {
            FileStream fs;
            StreamReader sr;
            if (false == OpenMonitoredFile(out fs, out sr))
            {
                return;
            }
            using (fs)
            {
                using (sr)
                {
                    if (_logger.IsDebugEnabled)
                    {
                        // Raised on a thread-pool thread by FileSystemWatcher; _lastContentCount
                        // is not synchronized, so overlapping events can race.
                        _logger.DebugFormat("WULM::OnChanged => _lastContentCount count {0}", _lastContentCount);
                    }
                    // First event after start or a reset: take the current line count as baseline
                    // and ask the caller to restart its snapshot.
                    if (_lastContentCount == -1)
                    {
                        // restart 
                        if (_logger.IsDebugEnabled)
                        {
                            _logger.Debug("WULM::OnChanged => _lastContentCount == -1");
                        }

                        int lineCount = GetFileLineCount(sr);
                        if (_logger.IsDebugEnabled)
                        {
                            _logger.DebugFormat("WULM::OnChanged => File count {0}", lineCount);
                        }
                        // A read failure stores -1 here, which keeps the monitor in the baseline
                        // state for the next event.
                        _lastContentCount = lineCount;
                        SendEventDirty();
                    }
                    else
                    {
                        try
                        {
                            ProcessOnChanged(sr);
                        }
                        catch (Exception ex)
                        {
                            if (_logger.IsErrorEnabled)
                            {
                                _logger.ErrorFormat("WULM::OnChanged : Failure in ProcessOnChanged Method: {0}", ex.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of lines in the file.
        /// </summary>
        public int GetFileLineCount(StreamReader sr)
        {
            try
            {
                int linesRead = 0;
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    linesRead++;
                }
                return linesRead;
            }
            catch (Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("WULM::OnChanged : Failure in ProcessOnChanged Method: {0}", ex.Message);
                }
                // -1 doubles as the "no baseline" marker for callers that store this count.
                return -1;
            }
        }
        /// <summary>
        /// This method reads the file for any logged windows updates that have been installed to the system. Updates meeting the specification are used to 
        /// raise events to notify the caller.
        /// </summary>
        public void ProcessOnChanged(StreamReader sr)
        {
            int linesSeen = 0;
            Dictionary<string, List<string>> detectedChanges = new Dictionary<string, List<string>>();

            bool textFoundToCheck = false;
            string text;
            while ((text = sr.ReadLine()) != null)
            {
                linesSeen++;
                if (LogAllContent && _logger.IsDebugEnabled)
                {
                    _logger.DebugFormat("WULM::OnChanged: line({0} contents[{1}]", linesSeen, text);
                }

                // Lines are counted by position only; if the file was replaced by a different one
                // with more lines, old lines are skipped by count, not by content.
                if (linesSeen <= _lastContentCount)
                {
                    if (LogAllContent && _logger.IsDebugEnabled)
                    {
                        _logger.DebugFormat("WULM::OnChanged: linesSeen <= _lastContentCount so moving to next line.");
                    }
                    continue;
                }
                textFoundToCheck = true;
                // Component names overlap as substrings in the same line, so one line can be
                // matched once per outer iteration and its values added more than once.
                for (int idx = 0; idx < _filterComponent.Length; idx++)
                {
                    if (text.Contains(_filterComponent[idx]))
                    {
                        string[] columns = text.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
                        // Expected layout: date, time, two id columns, component in column 4,
                        // message in column 5; shorter lines are ignored.
                        if (columns.Length >= 6)
                        {
                            for (int idxFilter = 0; idxFilter < _filterComponent.Length; idxFilter++)
                            {
                                if (columns[4] == _filterComponent[idxFilter])
                                {
                                    if (LogFilteredContent && _logger.IsDebugEnabled)
                                    {
                                        _logger.DebugFormat("WULM::OnChanged: line({0} found filtered contents[{1}]", linesSeen, text);
                                    }

                                    if (columns.Length >= 6)
                                    {
                                        string column = columns[5];
                                        foreach (string filterText in _filterLine)
                                        {
                                            //check if the log is about installing and number of windows update installed
                                            string value;
                                            if (column.Contains(filterText) && GetTokenValue(column, filterText, out value))
                                            {
                                                if (detectedChanges.ContainsKey(filterText))
                                                {
                                                    _logger.InfoFormat("WULM::OnChanged: add to filter[{0}] value[{1}] from line[{2}]", filterText, value, text);
                                                    detectedChanges[filterText].Add(value);
                                                }
                                                else
                                                {
                                                    List<string> values = new List<string>() { value };
                                                    _logger.InfoFormat("WULM::OnChanged: add to filter[{0}] value[{1}] from line[{2}]", filterText, value, text);
                                                    detectedChanges.Add(filterText, values);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            int previousContentCount = _lastContentCount;
            // The baseline moves to the current line count even when nothing matched, so each line
            // is reported at most once unless the file shrinks.
            _lastContentCount = linesSeen;

            InternalLogDetectedChanges(ref detectedChanges);
            ProcessDetectedChanges(ref detectedChanges);

            if (!textFoundToCheck)
            {
                // Nothing new and fewer lines than before means the log was truncated or replaced;
                // the dirty event lets the caller restart from the new size.
                if (linesSeen < previousContentCount)
                {
                    if (_logger.IsWarnEnabled)
                    {
                        _logger.WarnFormat("WULM::GetIndexes => failed. Message: endIndex {0} < startIndex {1}", linesSeen, previousContentCount);
                    }
                    SendEventDirty();
                    return;
                }
                else
                {
                    _logger.Debug("WULM::OnChanged: no changes detected");
                }
            }
        }

        /// <summary>
        /// Error. Windows Update log file has exceeds threshold and Filesystem is unable to monitor anymore.
        /// </summary>
        private void OnError(object source, System.IO.ErrorEventArgs args)
        {
            // Buffer overflow means change events were lost; lines are still found on the next
            // event because reading restarts from the counted position.
            if (args.GetException().GetType() == typeof(InternalBufferOverflowException))
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(@"WULM::OnError => The FileSystemWatcher InternalBufferOverflowException");
                }
            }
            if (_logger.IsErrorEnabled)
            {
                _logger.ErrorFormat("WULM::OnError => {0}", args.GetException().Message);
            }
        }
        /// <summary>
        /// Open the Windows Update log file. Add a filestream to read it in reverse.
        /// </summary>
        /// <param name="fs">Output: file stream.</param>
        /// <param name="sr">Output: stream reader.</param>
        /// <returns>Success: true, Fail: false</returns>
        private bool OpenMonitoredFileReverse(out FileStream fs, out ReverseStreamReader sr)
        {
            string filepath = _path + @"\" + _filter;
            fs = null;
            sr = null;
            try
            {
                // ReadWrite sharing lets Windows Update keep writing while the log is read.
                fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                sr = new ReverseStreamReader(fs);

                FileInfo info = new FileInfo(filepath);
                long length = info.Length;

                _logger.TraceFormat("WULM::OpenMonitoredFile => {0} file size is {1}", filepath, length);

            }
            catch (Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("WULM::OpenMonitoredFile => {0}", ex.Message);
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Open the Windows Update log file. 
        /// </summary>
        /// <param name="fs">Output: file stream.</param>
        /// <param name="sr">Output: stream reader.</param>
        /// <returns>Success: true, Fail: false</returns>
        private bool OpenMonitoredFile(out FileStream fs, out StreamReader sr)
        {
            string filepath = _path + @"\" + _filter;
            fs = null;
            sr = null;
            try
            {
                fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // Ownership passes to the caller, which must dispose both on success; on failure a
                // created stream is not closed here.
                sr = new StreamReader(fs);
            }
            catch (Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("WULM::OpenMonitoredFile => {0}", ex.Message);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calculates the line count to snapshot the log file at.
        /// </summary>
        /// <param name="sr">In:  stream reader</param>
        /// <param name="startIndex">Out: current line</param>
        /// <param name="endIndex">Out: changed line</param>
        /// <param name="content">Out: content changed</param>
        /// <returns>Success: true, Fail: false</returns>
        private bool GetIndexes(ref StreamReader sr, out int startIndex, out int endIndex, out List<string> content)
        {
            startIndex = -1;
            endIndex = -1;
            content = new List<string>();
            string text = "";
            while ((text = sr.ReadLine()) != null)
            {
                try
                {
                    content.Add(text);
                }
                catch (OutOfMemoryException ex)
                {
                    if (_logger.IsErrorEnabled)
                    {
                        _logger.ErrorFormat("WULM::GetIndexes => Cannot save entire file content. {0}", ex.ToString());
                    }
                    // Resetting the baseline makes the next pass count lines again instead of
                    // diffing against a partial list.
                    _lastContentCount = -1;
                    return false;
                }
            }

            if (_lastContentCount == -1)
            {
                _lastContentCount = content.Count;
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug("WULM::GetIndexes => _lastContentCount == -1");
                }
                SendEventDirty();
                return false;
            }
            // Example: baseline 120 and 135 lines now give startIndex 120, endIndex 135, so
            // content[120..134] are the new lines.
            startIndex = _lastContentCount;
            _lastContentCount = content.Count;
            endIndex = _lastContentCount;
            if (endIndex < startIndex)
            {
                if (_logger.IsWarnEnabled)
                {
                    _logger.WarnFormat("WULM::GetIndexes => failed. Message: endIndex {0} < startIndex {1}", endIndex, startIndex);
                }
                SendEventDirty();
                return false;
            }
            if (LogBasic && _logger.IsDebugEnabled)
            {
                _logger.DebugFormat("WULM::GetIndexes => startIndex:{0} endIndex:{1}"
                    , startIndex
                    , endIndex);
            }
            return true;
        }

        /// <summary>
        /// Saves a collection of lines with that match the filter specification.
        /// </summary>
        /// <param name="startIndex">Current line</param>
        /// <param name="endIndex">Changed line</param>
        /// <param name="content">Out: Save content to this collection</param>
        /// <param name="filteredContent">Out: Save only relevant filtered content to this collection</param>
        private void GetFilteredContent(int startIndex, int endIndex, ref List<string> content, out List<string> filteredContent)
        {
            List<string> searchData = new List<string>();

            int idx;
            int idxFilter;

            for (idx = startIndex; idx < endIndex; idx++)
            {
                for (idxFilter = 0; idxFilter < _filterComponent.Length; idxFilter++)
                {
                    // A line containing more than one component name is added once per name, so
                    // duplicates reach the filtered list.
                    if (content[idx].Contains(_filterComponent[idxFilter]))
                    {
                        searchData.Add(content[idx]);
                    }
                }
            }
            filteredContent = new List<string>();
            foreach (string text in searchData)
            {
                string[] columns = text.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length >= 6)
                {
                    for (idxFilter = 0; idxFilter < _filterComponent.Length; idxFilter++)
                    {
                        if (columns[4] == _filterComponent[idxFilter])
                        {
                            filteredContent.Add(text);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Detects any lines with that match a collection of updates.
        /// Saves the changes detected in a dictionary with the key equal to the update and a list containing the values.
        /// </summary>
        /// <param name="filteredContent">In:  filtered content - must be reference to prevent huge memory footprint</param>
        /// <param name="found">Out: records any detected changes.</param>
        private void DetectChanges(ref List<string> filteredContent, out Dictionary<string, List<string>> found)
        {
            found = new Dictionary<string, List<string>>();
            foreach (string text in filteredContent)
            {
                string[] columns = text.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length >= 6)
                {
                    string column = columns[5];
                    foreach (string filterText in _filterLine)
                    {
                        string value;
                        if (column.Contains(filterText) && GetTokenValue(column, filterText, out value))
                        {
                            if (found.ContainsKey(filterText))
                            {
                                found[filterText].Add(value);
                            }
                            else
                            {
                                List<string> values = new List<string>();
                                values.Add(value);
                                found.Add(filterText, values);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Given a filter criteria searchs the text for an event that matches the filter.
        /// </summary>
        /// <param name="text">Text to search</param>
        /// <param name="filter">filter used for this usage</param>
        /// <param name="value">Out: value of the search</param>
        /// <returns>Success: true, Fail: false</returns>
        private bool GetTokenValue(string text, string filter, out string value)
        {
            bool ret;
            value = "";
            if (filter == InstallUpdateAu)
            {
                ret = GetInstallUpdateAu(text, out value);
            }
            else if (filter == InstallAllCompleteAu)
            {
                ret = GetInstallCompleteAu(text, out value);
            }
            else if (filter == InstallUpdateHandler)
            {
                ret = GetInstallUpdateHandler(text, out value);
            }
            else if (filter == InstallCompleteComapi)
            {
                ret = GetInstallCompleteComapi(text, out value);
            }
            else
            {
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Given a log text that matches a security update add update id to a string array
        /// </summary>
        /// <param name="text">Text to search</param>
        /// <param name="value">Out: value of the search</param>
        /// <returns>Success: true, Fail: false</returns>
        private bool GetInstallUpdateAu(string text, out string value)
        {
            value = "";
            // Accepted only when "RESUMED", "AU: Installing update" and "UpdateId = " appear in
            // that order.
            int resumeIdx = text.IndexOf("RESUMED");
            if (resumeIdx == -1)
            {
                return false;
            }

            int installIdx = text.IndexOf("AU: Installing update");
            if (installIdx == -1)
            {
                return false;
            }

            string lookFor = "UpdateId = ";
            int updateIdIdx = text.IndexOf(lookFor);
            if (updateIdIdx == -1)
            {
                return false;
            }

            if ((resumeIdx >= installIdx) || (installIdx >= updateIdIdx))
            {
                return false;
            }

            // First token drops one leading and two trailing characters, later tokens drop one
            // trailing character; tokens are joined with tabs. A token too short for this throws,
            // which OnChanged logs.
            string updateIdText = text.Substring(updateIdIdx + lookFor.Length);
            string[] updatedId = updateIdText.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            for (int idx = 0; idx < updatedId.Length; idx++)
            {
                if (idx == 0)
                {
                    value = value + updatedId[idx].Substring(1, updatedId[idx].Length - 3);
                }
                else
                {
                    value = value + "\t";
                    value = value + updatedId[idx].Substring(0, updatedId[idx].Length - 1);
                }
            }
            return true;
        }

        /// <summary>
        /// This function is called when a software update is being installed. It could be a security update, non security update or update rollup.
        /// Only filters it for installation and leaves value empty.
        /// </summary>
        /// <param name="text">Text to search</param>
        /// <param name="value">Out: value of the search</param>
        /// <returns>Success: true, Fail: false</returns>
        private bool GetInstallUpdateHandler(string text, out string value)
        {
            value = "";
            // Accepted only when "END", "Handler:" and "Command Line Install" appear in that
            // order; value stays empty, so only the count of such lines is reported.
            int endIdx = text.IndexOf("END");
            if (endIdx == -1)
            {
                return false;
            }

            int handlerIdx = text.IndexOf("Handler:");
            if (handlerIdx == -1)
            {
                return false;
            }

            int commandlineIdx = text.IndexOf(InstallUpdateHandler);
            if (commandlineIdx == -1)
            {
                return false;
            }

            if ((endIdx >= handlerIdx) || (handlerIdx >= commandlineIdx))
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Given a log text that matches a install complete update from update agent, 
        /// tests for valid line for reboot from log and encode the result to value.
        /// </summary>
        /// <param name="text">Text to search</param>
        /// <param name="value">Out: value of the search</param>
        /// <returns>Success: true, Fail: false</returns>
        private bool GetInstallCompleteAu(string text, out string value)
        {
            value = "";
            // The line reports that the install completed
            int installCompleteIdx = text.IndexOf("Install complete for all calls");
            if (installCompleteIdx == -1)
            {
                return false;
            }
            // "reboot is required", "no reboot required"
            int rebootIdx = text.IndexOf("reboot");
            if (rebootIdx == -1)
            {
                return false;
            }

            // "NOT" (any case) in one of the two words after "reboot", or "no" just before it,
            // means no reboot; anything else means reboot.
            string fromReboot = text.Substring(rebootIdx);
            string[] wordsFromReboot = fromReboot.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (wordsFromReboot.Length < 2)
            {
                return false;
            }
            string[] beforeReboot = text.Substring(0, rebootIdx).Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            bool notRequired = String.Equals(wordsFromReboot[1], "NOT", StringComparison.OrdinalIgnoreCase)
                || (wordsFromReboot.Length > 2 && String.Equals(wordsFromReboot[2], "NOT", StringComparison.OrdinalIgnoreCase))
                || (beforeReboot.Length > 0 && String.Equals(beforeReboot[beforeReboot.Length - 1], "no", StringComparison.OrdinalIgnoreCase));
            value = notRequired ? "no reboot" : "reboot";
            return true;
        }

        /// <summary>
        /// Given a log text that matches a install complete update from com api, 
        /// will encode the reboot status and return it to value
        /// </summary>
        /// <param name="text">Text to search</param>
        /// <param name="value">Out: value of the search</param>
        /// <returns>Success: true, Fail: false</returns>
        private bool GetInstallCompleteComapi(string text, out string value)
        {
            value = "";

            string filterby = "- Reboot required = ";

            // check for "- Reboot required = " first. the format for Win2012 and Win7 is different
            int findRebootReq = text.IndexOf(filterby);
            if (findRebootReq == -1)
            {
                return false;
            }

            string rebootreq = text.Substring(findRebootReq + filterby.Length);
            value = rebootreq.Equals("No", StringComparison.OrdinalIgnoreCase) ? "no reboot" : "reboot";
            return true;
        }
        /// <summary>
        /// Using filtered information found from the log will use the information to raise events that updates were installed.
        /// Reboot events are with the Complete events. Some are Os dependent events.
        /// </summary>
        /// <param name="found">In: Dictionary contains filtered data mapped to name</param>
        private void ProcessDetectedChanges(ref Dictionary<string, List<string>> found)
        {
            // Installed updates
            if (found.ContainsKey(InstallUpdateAu) && InternalInstalledUpdates != null)
            {
                // Both install sources raise separate events, so one pass can notify subscribers
                // twice.
                InternalInstalledUpdates(this, new InstalledUpdateEventArgs(found[InstallUpdateAu]));
            }
            if (found.ContainsKey(InstallUpdateHandler) && InternalInstalledUpdates != null)
            {
                InternalInstalledUpdates(this, new InstalledUpdateEventArgs(found[InstallUpdateHandler]));
            }

            // Shutdown or reboot.
            if (found.ContainsKey(InstallAllCompleteAu) && InternalInstallComplete != null)
            {
                List<string> events = found[InstallAllCompleteAu];
                if (events.Count >= 1)
                {
                    // Only the first completion line of the pass is reported; later ones in the
                    // same batch are dropped.
                    InternalInstallComplete(this, new InstallCompleteEventArgs(events[0]));
                }
            }

            if (found.ContainsKey(InstallCompleteComapi) && InternalInstallComplete != null)
            {
                List<string> events = found[InstallCompleteComapi];
                if (events.Count >= 1)
                {
                    InternalInstallComplete(this, new InstallCompleteEventArgs(events[0]));
                }
            }
        }
        /// <summary>
        /// Log all lines read in the file to debug.
        /// </summary>
        private void InternalLogAllContent(ref List<string> content)
        {
            if (!LogAllContent)
            {
                return;
            }
            if (!_logger.IsDebugEnabled)
            {
                return;
            }
            foreach (string logText in content)
            {
                // Logged at warn level although gated on debug.
                _logger.Warn(@"WULM::InternalLogAllContent =>" + logText);
            }
        }

        /// <summary>
        /// Log any lines read in the file after the filter has been applied to debug.
        /// </summary>
        private void InternalLogFilteredContent(ref List<string> filteredContent)
        {
            if (!LogFilteredContent)
            {
                return;
            }
            if (!_logger.IsDebugEnabled)
            {
                return;
            }
            foreach (string logText in filteredContent)
            {
                _logger.Debug(@"WULM::InternalLogFilteredContent => " + logText);
            }
        }

        /// <summary>
        /// Log any lines detected in the file after more filters have been applied for reboots and updates to debug.
        /// </summary>
        private void InternalLogDetectedChanges(ref Dictionary<string, List<string>> found)
        {
            if (!LogDetectedChanges)
            {
                return;
            }
            if (!_logger.IsDebugEnabled)
            {
                return;
            }
            foreach (KeyValuePair<string, List<string>> kvp in found)
            {
                string displayTable;
                if (kvp.Value.Count > 1)
                {
                    _logger.DebugFormat("WULM::InternalLogDetectedChanges => {0}: Count={1}", kvp.Key, kvp.Value.Count);
                    displayTable = "\t";
                }
                else
                {
                    _logger.DebugFormat("WULM::InternalLogDetectedChanges => {0}: ", kvp.Key);
                    displayTable = "";
                }
                foreach (string updated in kvp.Value)
                {
                    _logger.DebugFormat("WULM::InternalLogDetectedChanges => {0}{1}", displayTable, updated);
                }
            }
        }

        /// <summary>
        /// Raises the dirty event so the caller restarts its snapshot of the log.
        /// </summary>
        private void SendEventDirty()
        {
            if (InternalDirty != null)
            {
                InternalDirty(this, new EventArgs());
            }
        }

        /// <summary>
        /// Get OS start time.
        /// </summary>
        /// <param name="startTime">OS start time.</param>
        /// <returns>Success: true, Fail: false</returns>
        private bool GetSystemStartTime(out DateTime startTime)
        {
            bool ret = false;
            try
            {
                // On failure the out value is today's midnight, but the false result makes the
                // caller ignore it.
                startTime = SystemTicks.GetSystemStartupTime();
                ret = true;
            }
            catch (Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("WULM::GetSystemStartTime => SystemTicks.GetSystemStartupTime() failed. {0}", ex.ToString());
                }
                startTime = DateTime.Today;
            }
            return ret;
        }

        /// <summary>
        /// Get reboot from log file.
        /// </summary>
        /// <returns>Success: true, Fail: false</returns>
        public bool GetRebootFromLog(ReverseStreamReader sr, DateTime systemStartTime)
        {
            bool reboot = false;
            try
            {
                string text;
                while ((text = sr.ReadLine()) != null)
                {
                    string[] columns = text.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime dateTime;
                    if (columns.Length >= 6
                        && GetRebootDateTimeHelper(columns[0], columns[1], out dateTime)
                        && (DateTime.Compare(dateTime, systemStartTime) < 0 || GetRebootHelper(ref columns, out reboot))
                        )
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("WULM:GetRebootFromLog: failed with Error: {0}", ex.ToString());
                }
            }
            return reboot;
        }

        /// <summary>
        /// Get a datetime given date and time in string.
        /// </summary>
        /// <param name="date">In: date</param>
        /// <param name="time">In: time</param>
        /// <param name="dateTime">Out: DateTime</param>
        /// <returns>Success: true, Fail: false</returns>
        private bool GetRebootDateTimeHelper(string date, string time, out DateTime dateTime)
        {
            bool ret = false;
            dateTime = DateTime.Today;

            string dateTimeWithMs = String.Format("{0} {1}", date, time);
            // The part after the last colon is cut before parsing, e.g. "2015-01-02 10:11:12:345"
            // becomes "2015-01-02 10:11:12".
            int idx = dateTimeWithMs.LastIndexOf(":");
            if (-1 == idx)
            {
                return ret;
            }

            string dateTimeFormatted = dateTimeWithMs.Substring(0, idx);

            try
            {
                // Parsed with the current culture, so the date layout the log uses must be
                // readable under the machine's culture.
                dateTime = DateTime.Parse(dateTimeFormatted);
                ret = true;
            }
            catch (FormatException ex)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("WULM::GetRebootDateTimeHelper => {0}", ex.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// Given a collection of column details from the log file a reboot is determined. 
        /// Raise a message if reboot detected.
        /// </summary>
        /// <param name="columns">In: column details represented by a line from the log</param>
        /// <param name="reboot">Out: Is system to be rebooted?</param>
        /// <returns>Success: Found line with filter. Fail: not found or error</returns>
        private bool GetRebootHelper(ref string[] columns, out bool reboot)
        {
            reboot = false;
            bool hitFilter = false;
            if (columns.Length < 6)
            {
                return hitFilter;
            }

            if (columns[4] == "AU")
            {
                string ret;
                // line contains information about AU and installion
                if (!GetInstallCompleteAu(columns[5], out ret))
                {
                    return hitFilter;
                }
                reboot = String.Equals(ret, "reboot", StringComparison.OrdinalIgnoreCase);
                hitFilter = true;
            }
            else if (columns[4] == "COMAPI")
            {
                string ret;
                if (!GetInstallCompleteComapi(columns[5], out ret))
                {
                    return hitFilter;
                }
                reboot = String.Equals(ret, "reboot", StringComparison.OrdinalIgnoreCase);
                hitFilter = true;
            }
            if (hitFilter)
            {
                _logger.Debug("WULM [GetRebootHelper] returns pending reboot. calling UpdateApplianceConfigAfterRebootTrue ");
                // Runs for a matched line even when reboot is false; it only writes the stored
                // reboot settings to the debug log.
                CheckApplianceConfigAfterRebootTrue();
            }
            return hitFilter;
        }

        /// <summary>
        /// Returns get registry key value to see if reboot is required. PM does not use it. 
        /// </summary>
        /// <returns>Success: true, Fail: false</returns>
        private bool GetRebootFromRegistry()
        {
            // Only the key's presence matters; its values are not read.
            return RegistryUtil.RegistryKeyExists(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired");
        }

        /// <summary>
        /// Debug information about the System Reboot configurations
        /// </summary>
        private void CheckApplianceConfigAfterRebootTrue()
        {
            try
            {
                string currentRebootStatus = ApplianceConfig.Instance.GetPendingReboots();
                int currentRebootDelayValue = ApplianceConfig.Instance.GetRebootDelay();
                long currentRebootTS = ApplianceConfig.Instance.GetPendingRebootTS();

                _logger.DebugFormat("WULM:: => CheckApplianceConfigAfterRebootTrue");
                _logger.DebugFormat("WULM: The current values GetPendingReboots[{0}] GetRebootDelay [{1}] GetPendingRebootTS[{2}]", currentRebootStatus, currentRebootDelayValue, currentRebootTS);
            }
            catch (Exception)
            {
                // Failure is logged and swallowed so the reboot result still reaches the caller.
                _logger.ErrorFormat("Failed checking ApplianceConfig after Reboot is true");
                return;
            }
        }

        /// <summary>
        /// Calls PatchHelper.Windows10UpdateLog()
        /// </summary>
        internal bool Windows10UpdateLog()
        {
            PatchHelper helper = new PatchHelper();

            return helper.Windows10UpdateLog(_logger);
        }
    }
}
