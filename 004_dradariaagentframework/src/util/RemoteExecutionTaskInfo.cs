/*
 * Holds the result of one remote execution task. It reads an XML output file whose root element is
 * TaskOutput into fields: task id, stdout and stderr text, start and finish times, exit code and
 * an optional OutputParameters block. From those fields it builds a formatted text report and a
 * size-limited zipped byte array through RemoteExecutionTaskFileIOUtil. Callers hand over the file
 * through setProcessExecutionOutputFile or SetAutomationManagerTaskOutputFile, and both call
 * LoadExecutionOutputFile first, so every later step reads the fields that load filled. Building a
 * short stdout or stderr preview, cut by a character limit and a 20-line limit, also decides
 * whether the zipped file should be sent. The file ends with Json.NET data classes for a request
 * of global and per-target parameters and a response of per-target results.
 */
using System;
using System.Linq;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Security.AccessControl;

namespace dradaria.agent.framework.util
{
    //This is a container for Remote Execution Task results/data...
    public class RemoteExecutionTaskInfo
    {
        /// <summary>
        /// Most lines kept in the preview by getLimitedOutput when the text fits the character
        /// limit but has at least this many lines.
        /// </summary>
        private const int ResultsOutputLinesLimit = 20;

        /// <summary>
        /// Both times default to the moment the object is built. LoadExecutionOutputFile overwrites
        /// them only when the file's time text parses, so an unparsable time leaves the
        /// construction time in the report.
        /// </summary>
        private DateTime startTime = System.DateTime.Now;
        private DateTime finishTime = System.DateTime.Now;
        private int taskId;
        /// <summary>
        /// The public constructors overwrite this with int.MinValue, so -1 survives only on the
        /// private constructor. CreateTextOutputFile treats -1 as not read.
        /// </summary>
        private int returnCode = -1;
        private FileInfo outputFileInfo;
        private string targetIP;
        private string username;
        private string description;
        /// <summary>
        /// Zipped, size-limited copy of the report, filled by setProcessExecutionOutputFile,
        /// SetAutomationManagerTaskOutputFile or SetZippedOutputCaptureFile.
        /// </summary>
        private byte[] outputCaptureFile;
        private uint statusCode;
        private string statusString;
        /// <summary>
        /// Cached preview built by getLimitedOutput. It is kept between calls, so a later call with
        /// nothing to shorten returns the previous preview.
        /// </summary>
        private string limitedOutput;
        protected IAgentLog Logger;
        private RemoteExecutionTaskFileIOUtil fileIOUtil;
        /// <summary>
        /// Character limit for the preview. -1 means not set, and then no preview is computed.
        /// </summary>
        private int resultsOutputLimitSize;
        /// <summary>
        /// Limit handed to the zip and shrink helpers of fileIOUtil; -1 until a caller sets it.
        /// </summary>
        private int resultsOutputFileUncompressedLimitSize;
        private string processReturnedErrorString;
        private string processReturnedOutputString;
        /// <summary>
        /// Only ever set to true, by getLimitedOutput when the preview was cut or could not be
        /// built. Nothing in this class sets it back to false.
        /// </summary>
        private bool shouldWeSubmitZipFile;
        /// <summary>
        /// Switches LoadExecutionOutputFile between the two file layouts: whether the task id is
        /// read from the file, and which date format is parsed.
        /// </summary>
        private bool isAutomationResultsFile;
        private OutputParameters automationManagerOutputParameters;
        /// <summary>
        /// Set by LoadExecutionOutputFile when loading throws. setProcessExecutionOutputFile checks
        /// it to stop before building the report.
        /// </summary>
        private bool outputFileLoadFailed;

        /// <summary>
        /// Builds an instance for the plain execution path. The task id stays 0 until it is read
        /// from the output file or set by setTaskId, and both limits start at -1 (not set).
        /// </summary>
        public RemoteExecutionTaskInfo(IAgentLog IN_Logger)
        {
            this.Logger = IN_Logger;
            fileIOUtil = new RemoteExecutionTaskFileIOUtil(this.Logger);
            isAutomationResultsFile = false;
            resultsOutputLimitSize = -1;
            resultsOutputFileUncompressedLimitSize = -1;
            // int.MinValue marks the exit code as not yet read. It stays that way if the file has
            // no exit code text.
            returnCode = int.MinValue;
        }

        /// <summary>
        /// Builds an instance with a known task id. When IN_isAutomationResultsFile is true that id
        /// is kept, because LoadExecutionOutputFile then skips reading the id from the file.
        /// </summary>
        public RemoteExecutionTaskInfo(IAgentLog IN_Logger, int IN_taskId, bool IN_isAutomationResultsFile)
        {
            this.Logger = IN_Logger;
            taskId = IN_taskId;
            isAutomationResultsFile = IN_isAutomationResultsFile;
            fileIOUtil = new RemoteExecutionTaskFileIOUtil(this.Logger);
            resultsOutputLimitSize = -1;
            resultsOutputFileUncompressedLimitSize = -1;
            returnCode = int.MinValue;
        }

        /// <summary>
        /// Sets no fields, so Logger and fileIOUtil stay null, both limits stay 0 and returnCode
        /// keeps its -1 initializer.
        /// </summary>
        private RemoteExecutionTaskInfo()
        {
           
        }

        /// <summary>
        /// Reads the file in outputFileInfo into the fields. Each child element (task id unless
        /// automation, stderr, stdout, start time, finish time, exit code) is looked up by the
        /// element names held in fileIOUtil. A missing child gives a null node whose InnerText
        /// throws, and the outer catch turns that into outputFileLoadFailed. Exit code, times and
        /// output parameters are then handled one by one, and a failure in any of them is only
        /// logged.
        /// </summary>
        public void LoadExecutionOutputFile()
        {
            // Reset first so a failure from an earlier load does not stop the current caller. The
            // null-file branch at the end only logs and leaves the flag false.
            outputFileLoadFailed = false;
            if (outputFileInfo != null)
            {
                try
                {
                    //Parse xml...
                    XmlDocument doc = new XmlDocument();

                    doc.Load(outputFileInfo.FullName);

                    XmlElement root = doc.DocumentElement;

                    // An absolute path can match at most the single document element. The loop
                    // below therefore runs once, or, if the root has another name, not at all,
                    // leaving every value null.
                    XmlNodeList nodes = root.SelectNodes("/TaskOutput");
                    int exitCode = -1;

                    if (this.Logger.IsDebugEnabled)
                    {
                        this.Logger.DebugFormat("RemoteExecutionTaskInfo(loadExecutionOutputFile): Starting to load output file.");
                    }
                    if (this.Logger.IsDebugEnabled)
                    {
                        this.Logger.DebugFormat("RemoteExecutionTaskInfo: Loaded file: " + outputFileInfo.FullName);
                    }
                    string processStartTimeString = null;
                    string processFinishTimeString = null;
                    string processExitCode = null;
                    foreach (XmlNode node in nodes)
                    {
                        if (!isAutomationResultsFile)
                        {
                            // int.Parse throws on non-numeric text, which aborts the whole load
                            // and sets outputFileLoadFailed. Automation files keep the id given to
                            // the constructor.
                            taskId = int.Parse(node[fileIOUtil.TASK_ID].InnerText);
                        }

                        // The indexer returns the first child element with that name, or null when
                        // there is none.
                        processReturnedErrorString = node[fileIOUtil.STD_ERROR].InnerText;

                        processReturnedOutputString = node[fileIOUtil.STD_OUTPUT].InnerText;

                        processStartTimeString = node[fileIOUtil.START_TIME].InnerText;
                        processFinishTimeString = node[fileIOUtil.FINISH_TIME].InnerText;
                        processExitCode = node[fileIOUtil.EXIT_CODE].InnerText;
                    }

                    //do not rely on automation manager. 
                    if (!string.IsNullOrEmpty(processExitCode))
                    {
                        int.TryParse(processExitCode, out exitCode);
                        returnCode = exitCode;
                        if (this.Logger.IsDebugEnabled)
                        {
                            this.Logger.DebugFormat("RemoteExecutionTaskInfo: Return Code: {0}", returnCode);
                        }
                    }
                    else
                    if (this.Logger.IsErrorEnabled)
                    {
                        this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Return Code was not read from the output file");
                    }

                    if (!string.IsNullOrEmpty(processStartTimeString))
                    {
                        DateTime localProcessStartTime = new DateTime();
                        try
                        {
                            if (!isAutomationResultsFile)
                            {
                                // Plain files use an abbreviated month name. With a null provider,
                                // ParseExact uses the current culture's month names, so text
                                // written under another culture fails here and startTime keeps its
                                // default.
                                localProcessStartTime = DateTime.ParseExact(processStartTimeString, "yyyy-MMM-dd HH:mm:ss", null);
                            }
                            else
                            {
                                // Automation files use numeric months. ParseExact returns an
                                // Unspecified Kind, which ToLocalTime treats as UTC, so the value
                                // is shifted into the machine's local time zone.
                                localProcessStartTime = DateTime.ParseExact(processStartTimeString, "yyyy-MM-dd HH:mm:ss", null).ToLocalTime();
                            }
                            startTime = localProcessStartTime;
                            if (this.Logger.IsDebugEnabled)
                            {
                                this.Logger.DebugFormat("RemoteExecutionTaskInfo: Process start time: {0}", startTime);
                            }
                        }
                        catch (Exception e)
                        {
                            if (this.Logger.IsErrorEnabled)
                            {
                                this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Processing start time {0}, Exception:{1} ", processStartTimeString, e.Message);
                            }
                        }
                    }
                    else
                    {
                        if (this.Logger.IsErrorEnabled)
                        {
                            this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Process start time was not read from the output file");
                        }
                    }
                    if (!string.IsNullOrEmpty(processFinishTimeString))
                    {
                        DateTime localProcessFinishTime = new DateTime();
                        try
                        {
                            if (!isAutomationResultsFile)
                            {
                                localProcessFinishTime = DateTime.ParseExact(processFinishTimeString, "yyyy-MMM-dd HH:mm:ss", null);
                            }
                            else
                            {
                                localProcessFinishTime = DateTime.ParseExact(processFinishTimeString, "yyyy-MM-dd HH:mm:ss", null).ToLocalTime();
                                // A finish value on the day of DateTime.MinValue counts as not set
                                // and is replaced by the current time.
                                if (localProcessFinishTime.Year == 1 && localProcessFinishTime.Month == 1 && localProcessFinishTime.Day == 1)
                                {
                                    if (this.Logger.IsWarnEnabled)
                                    {
                                        this.Logger.WarnFormat("RemoteExecutionTaskInfo: *** WARN Process finish time was invalid:{0}; setting it to:{1}", localProcessFinishTime, DateTime.Now);
                                    }
                                    localProcessFinishTime = DateTime.Now;
                                }
                                // Start is parsed before finish, so this check sees the parsed
                                // start. A start on the DateTime.MinValue day is moved to the
                                // finish time, giving a zero-length run. If start parsing failed,
                                // startTime still holds the construction time and is left alone.
                                if (startTime.Year == 1 && startTime.Month == 1 && startTime.Day == 1)
                                {
                                    if (this.Logger.IsWarnEnabled)
                                    {
                                        this.Logger.WarnFormat("RemoteExecutionTaskInfo: *** WARN Process start time was invalid:{0}; setting it to:{1}", startTime, localProcessFinishTime);
                                    }
                                    startTime = localProcessFinishTime;
                                }
                            }
                            finishTime = localProcessFinishTime;
                            if (this.Logger.IsDebugEnabled)
                            {
                                this.Logger.DebugFormat("RemoteExecutionTaskInfo: Process finish time: {0}", finishTime);
                            }
                        }
                        catch (Exception e)
                        {
                            if (this.Logger.IsErrorEnabled)
                            {
                                this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Processing finish time {0}, Exception:{1} ", processFinishTimeString, e.Message);
                            }
                        }
                    }
                    else
                    {
                        if (this.Logger.IsErrorEnabled)
                        {
                            this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Process finish time was not read from the output file");
                        }
                    }

                    // Output parameters get their own try, so a bad block is logged without
                    // marking the whole load as failed.
                    try
                    {
                        if (doc != null)
                        {
                            // The // path searches the whole document. The block is used only when
                            // exactly one OutputParameters element exists; zero or several are
                            // ignored.
                            XmlNodeList outputParameterNodes = doc.SelectNodes("//OutputParameters");

                            if (outputParameterNodes != null && outputParameterNodes.Count == 1 && outputParameterNodes[0] != null)
                            {
                                string outputParametersXml = outputParameterNodes[0].OuterXml;

                                if (!string.IsNullOrEmpty(outputParametersXml))
                                {
                                    XmlSerializer deserializer = new XmlSerializer(typeof(OutputParameters));
                                    // XmlSerializer maps the element's outer XML onto the
                                    // OutputParameters type. The field is not cleared beforehand,
                                    // so when no block is found, a value from an earlier load or
                                    // from the property setter stays.
                                    automationManagerOutputParameters = (OutputParameters)deserializer.Deserialize(new StringReader(outputParametersXml));

                                    if (automationManagerOutputParameters != null && automationManagerOutputParameters.Items != null && automationManagerOutputParameters.Items.Length > 0)
                                    {
                                        if (this.Logger.IsInfoEnabled)
                                        {
                                            // Each parameter is logged only when info logging is
                                            // on; the loop has no other effect.
                                            foreach (OutputParametersParameter outputParameter in automationManagerOutputParameters.Items)
                                            {
                                                this.Logger.InfoFormat("RemoteExecutionTaskInfo: Automation Policy output parameter. Display Name: {0}  Value: {1}", outputParameter.DisplayName, outputParameter.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (this.Logger.IsErrorEnabled)
                            {
                                this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Failed to read automation manager output parameters. Xml document was null.");
                            }
                        }

                        // Logs at info level both when no block was found and when the block had
                        // no Items.
                        if (automationManagerOutputParameters == null || automationManagerOutputParameters.Items == null)
                        {
                            if (this.Logger.IsInfoEnabled)
                            {
                                this.Logger.InfoFormat("RemoteExecutionTaskInfo: Automation policy did not have any output parameters.");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (this.Logger.IsErrorEnabled)
                        {
                            this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Failed to read automation manager output parameters. Error Message: {0}  Error: {1}", e.Message, e.StackTrace);
                        }
                    }

                    if (this.Logger.IsDebugEnabled)
                    {
                        this.Logger.DebugFormat("RemoteExecutionTaskInfo: Finished loading output file.");
                    }
                }
                catch (Exception e)
                {
                    // Any exception from loading the XML, parsing the id or reading a missing
                    // child element lands here and marks the load as failed.
                    outputFileLoadFailed = true;
                    if (this.Logger.IsErrorEnabled)
                    {
                        this.Logger.ErrorFormat("RemoteExecutionTaskInfo: 101 loadExecutionOutputFile() *** ERROR Failed to load file: {0}", e.Message);
                    }
                }
            }
            else
            {
                if (this.Logger.IsErrorEnabled)
                {
                    this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Output file was not set for loading. It was null.");
                }
            }
        }

        /// <summary>
        /// Fills limitedOutput from one stream's text, and the character limit is checked before
        /// the line limit. With a limit of 100, a 250-character text becomes its first 100
        /// characters. With a limit of 1000, a 300-character text of 25 lines becomes its first 20
        /// lines. A shorter text is kept whole. Either cut sets shouldWeSubmitZipFile.
        /// </summary>
        private void getLimitedOutput(string processReturnedString, bool isError)
        {
            // -1 is the constructors' not-set value. In that case limitedOutput is left as it was.
            if (resultsOutputLimitSize != -1)
            {
                try
                {
                    // Lines are split on Environment.NewLine only, so text with a different line
                    // ending counts as a single line here.
                    string[] lineReturnString = processReturnedString.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    if (resultsOutputLimitSize < processReturnedString.Length)
                    {
                        limitedOutput = processReturnedString.Substring(0, resultsOutputLimitSize);
                        shouldWeSubmitZipFile = true;
                    }
                    else if (lineReturnString.LongLength >= ResultsOutputLinesLimit)
                    {
                        limitedOutput = string.Join(Environment.NewLine, System.Linq.Enumerable.Take(lineReturnString, ResultsOutputLinesLimit));

                        shouldWeSubmitZipFile = true;
                    }
                    else
                    {
                        limitedOutput = processReturnedString;
                    }
                }
                catch (Exception e)
                {
                    limitedOutput = processReturnedString;
                    shouldWeSubmitZipFile = true;
                    if (this.Logger.IsErrorEnabled)
                    {
                        this.Logger.ErrorFormat("RemoteExecutionTaskInfo: getLimitedOutput() *** ERROR Failed to set limited output string. Will return everything that was in {1} stream. Error: {0}", e.Message, isError ? "error" : "output");
                    }
                }
            }
            else
            {
                if (this.Logger.IsErrorEnabled)
                {
                    this.Logger.ErrorFormat("RemoteExecutionTaskInfo: getLimitedOutput() *** ERROR Results Output Limit Size was not set.");
                }
            }
        }

        /// <summary>
        /// Builds and returns the preview. Error text takes priority: when stderr has any text,
        /// stdout is not looked at. If neither has text, or the limit is -1, the preview from an
        /// earlier call is returned, or a fixed message when there was none.
        /// </summary>
        public string getLimitedOutput()
        {
            if (!string.IsNullOrEmpty(processReturnedErrorString))
            {
                //error
                getLimitedOutput(processReturnedErrorString, true);
            }
            else
            if (!string.IsNullOrEmpty(processReturnedOutputString))
            {
                getLimitedOutput(processReturnedOutputString, false);
            }

            if (string.IsNullOrEmpty(limitedOutput))
            {
                limitedOutput = "Task did not produce any output.";
            }

            return limitedOutput;
        }

        /// <summary>
        /// Plain-execution path. It loads the XML, writes the formatted text report next to it,
        /// zips that report within resultsOutputFileUncompressedLimitSize into outputCaptureFile,
        /// then deletes the XML. The report is built from the fields the load just filled. The XML
        /// is removed only after the zip step returns, so a throw anywhere leaves it on disk.
        /// accountWithDomain, when given, is granted full control of the report.
        /// </summary>
        public void setProcessExecutionOutputFile(FileInfo IN_outputFileInfo, string accountWithDomain)
        {
            try
            {
                outputFileInfo = IN_outputFileInfo;

                LoadExecutionOutputFile();

                if (outputFileLoadFailed)
                {
                    // A failed load stops here, leaving outputCaptureFile as it was and the XML
                    // file in place.
                    return;
                }

                // When formatting fails this returns the original XML file, so the zip then holds
                // the raw XML.
                FileInfo textOutputFile = CreateTextOutputFileForExecutionTask(outputFileInfo, accountWithDomain);

                outputCaptureFile = fileIOUtil.CreateZipedOutputFileAsLimitedByteArray(textOutputFile.FullName, resultsOutputFileUncompressedLimitSize);

                // The file deleted is the XML read above; the formatted report created next to it
                // is not removed here.
                File.Delete(outputFileInfo.FullName);

            }
            catch (Exception e)
            {
                if (this.Logger.IsErrorEnabled)
                {
                    this.Logger.ErrorFormat("RemoteExecutionTaskInfo: setProcessExecutionOutputFile() *** ERROR Failed to process execution output file: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Automation path. Here the element read as stdout holds a path to a file, and the stderr
        /// element holds a status text. The zip is built from that file. On status Success, the
        /// file is shrunk to the uncompressed limit and its text becomes the output, with no error
        /// text. On any other status, its text becomes the error text when collectOutputAndError is
        /// true. Otherwise both strings keep what the XML held.
        /// </summary>
        public void SetAutomationManagerTaskOutputFile(FileInfo IN_outputFileInfo, bool collectOutputAndError = true)
        {
            try
            {
                outputFileInfo = IN_outputFileInfo;

                LoadExecutionOutputFile();

                outputCaptureFile = fileIOUtil.CreateZipedOutputFileAsLimitedByteArray(processReturnedOutputString, resultsOutputFileUncompressedLimitSize);
                // String.Equals is ordinal and case-sensitive, so only the exact text Success
                // counts as success.
                if (processReturnedErrorString.Equals("Success"))
                {
                    // Reads the copy made by CreateSmallerFile with the uncompressed limit rather
                    // than the original file.
                    FileInfo smallerOutput = fileIOUtil.CreateSmallerFile(new FileInfo(processReturnedOutputString), resultsOutputFileUncompressedLimitSize);
                    processReturnedOutputString = File.ReadAllText(smallerOutput.FullName);
                    // Clearing the error string makes getLimitedOutput build its preview from the
                    // output text instead.
                    processReturnedErrorString = null;
                }
                else if (collectOutputAndError)
                {
                    FileInfo smallerOutput = fileIOUtil.CreateSmallerFile(new FileInfo(processReturnedOutputString), resultsOutputFileUncompressedLimitSize);
                    string errortext = File.ReadAllText(smallerOutput.FullName);
                    // Clearing the output string makes the preview come from this text as error
                    // output.
                    processReturnedOutputString = null;
                    processReturnedErrorString = errortext;
                }
            }
            catch (Exception e)
            {
                if (this.Logger.IsErrorEnabled)
                {
                    this.Logger.ErrorFormat("RemoteExecutionTaskInfo: setProcessExecutionOutputFile() *** ERROR Failed to process execution output file: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Writes a labelled report of the fields to fileName and returns its FileInfo, or null
        /// when the name is empty or writing throws. Task id 0 and exit code -1 count as not read
        /// and are skipped with an error log; empty output or error text is skipped the same way.
        /// Unlike CreateTextOutputFileForExecutionTask, it sets no permissions and always writes
        /// the output inline.
        /// </summary>
        public FileInfo CreateTextOutputFile(string fileName)
        {
            if (!String.IsNullOrEmpty(fileName))
            {
                try
                {
                    // File.CreateText creates the file, or overwrites an existing file at that
                    // path.
                    StreamWriter textFileWriter = File.CreateText(fileName);

                    if (taskId != 0)
                    {
                        textFileWriter.WriteLine("Task ID: " + taskId);
                        textFileWriter.Write(System.Environment.NewLine);
                        if (this.Logger.IsDebugEnabled)
                        {
                            this.Logger.DebugFormat("RemoteExecutionTaskInfo: Task ID: {0}", taskId);
                        }
                    }
                    else
                    {
                        if (this.Logger.IsErrorEnabled)
                        {
                            this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Task ID was not read from the output file");
                        }
                    }
                    // Only -1 is treated as missing here. An instance whose exit code was never
                    // read holds int.MinValue, and that number is written.
                    if (returnCode != -1)
                    {
                        textFileWriter.WriteLine("Exit Code: " + returnCode);
                        textFileWriter.Write(System.Environment.NewLine);
                        if (this.Logger.IsDebugEnabled)
                        {
                            this.Logger.DebugFormat("RemoteExecutionTaskInfo: Return Code: {0}", returnCode);
                        }
                    }
                    else
                    {
                        if (this.Logger.IsErrorEnabled)
                        {
                            this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Return Code was not read from the output file");
                        }
                    }

                    // DateTime.ToString does not return an empty string, so both time lines are
                    // written.
                    if (!string.IsNullOrEmpty(startTime.ToString()))
                    {
                        textFileWriter.WriteLine("Start Time: " + startTime.ToString());
                        textFileWriter.Write(System.Environment.NewLine);
                        if (this.Logger.IsDebugEnabled)
                        {
                            this.Logger.DebugFormat("RemoteExecutionTaskInfo: Process start time: {0}", startTime.ToString());
                        }
                    }
                    else
                    {
                        if (this.Logger.IsErrorEnabled)
                        {
                            this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Process start time was not read from the output file");
                        }
                    }
                    if (!string.IsNullOrEmpty(finishTime.ToString()))
                    {
                        textFileWriter.WriteLine("Finish Time: " + finishTime.ToString());
                        textFileWriter.Write(System.Environment.NewLine);
                        if (this.Logger.IsDebugEnabled)
                        {
                            this.Logger.DebugFormat("RemoteExecutionTaskInfo: Process finish time: {0}", finishTime.ToString());
                        }
                    }
                    else
                    {
                        if (this.Logger.IsErrorEnabled)
                        {
                            this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Process finish time was not read from the output file");
                        }
                    }

                    // Uses the properties, which read the same fields as the other methods.
                    if (!string.IsNullOrEmpty(ProcessReturnedOutputString))
                    {
                        textFileWriter.WriteLine("Console Output: " + ProcessReturnedOutputString);
                        textFileWriter.Write(System.Environment.NewLine);
                        if (this.Logger.IsDebugEnabled)
                        {
                            this.Logger.DebugFormat("RemoteExecutionTaskInfo: Process Returned Output length: {0}", ProcessReturnedOutputString.Length);
                        }
                    }
                    else
                    {
                        if (this.Logger.IsErrorEnabled)
                        {
                            this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Process\' Returned Output was not read from the output file");
                        }
                    }

                    if (!string.IsNullOrEmpty(ProcessReturnedErrorString))
                    {
                        textFileWriter.WriteLine("Error Output: " + ProcessReturnedErrorString);
                        textFileWriter.Write(System.Environment.NewLine);
                        if (this.Logger.IsDebugEnabled)
                        {
                            this.Logger.DebugFormat("RemoteExecutionTaskInfo: Process Returned Error Output length: {0}", ProcessReturnedErrorString.Length);
                        }
                    }
                    else
                    {
                        if (this.Logger.IsErrorEnabled)
                        {
                            this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Process\' Returned Error Output was not read from the output file");
                        }
                    }
                    // Closing flushes the writer before the file is handed back for compression.
                    textFileWriter.Close();

                    FileInfo outputFileReadyForCompression = new FileInfo(fileName);

                    if (this.Logger.IsDebugEnabled)
                    {
                        this.Logger.DebugFormat("RemoteExecutionTaskInfo: Finished loading output file.");
                    }

                    return outputFileReadyForCompression;
                }
                catch (Exception e)
                {
                    if (this.Logger.IsErrorEnabled)
                    {
                        this.Logger.ErrorFormat("RemoteExecutionTaskInfo: CreateTextOutputFile(string fileName) *** ERROR Failed to load file: {0}", e.Message);
                    }
                }
            }
            else
            {
                if (this.Logger.IsErrorEnabled)
                {
                    this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Output file was not set for loading. Parameter was null.");
                }
            }

            return null;
        }

        /// <summary>
        /// Overload that copies the console output from the task's stdout file when that file
        /// exists.
        /// </summary>
        public FileInfo CreateTextOutputFileForExecutionTask(FileInfo IN_outputFileInfo, string accountWithDomain)
        {
            return CreateTextOutputFileForExecutionTask(IN_outputFileInfo, accountWithDomain, true);
        }

        /// <summary>
        /// Writes the report beside the input as its directory plus its full name plus
        /// -Formatted.txt, so task.xml gives task.xml-Formatted.txt. The file is first created and
        /// closed empty so an access rule for accountWithDomain can be added before content is
        /// written. On any exception the input FileInfo is returned, so callers get the unformatted
        /// input back instead of null.
        /// </summary>
        public FileInfo CreateTextOutputFileForExecutionTask(FileInfo IN_outputFileInfo, string accountWithDomain, bool readOutputStringFromFile)
        {
            try
            {
                // This filename is not exactly the "use-case" we expect. It should be taken from the input file. 
                // We use this explicit filename here to make verification easier with the auto-upgrade procedure.
                this.Logger.DebugFormat("CreateTextOutputFileForExecutionTask: START");
                // A null input throws on these lines, lands in the catch, and that null is what
                // gets returned.
                this.Logger.DebugFormat("CreateTextOutputFileForExecutionTask: IN_outputFileInfo.DirectoryName: " + IN_outputFileInfo.DirectoryName);
                this.Logger.DebugFormat("CreateTextOutputFileForExecutionTask: IN_outputFileInfo.Name: " + IN_outputFileInfo.Name);
                this.Logger.DebugFormat("CreateTextOutputFileForExecutionTask: IN_outputFileInfo.Extension: " + IN_outputFileInfo.Extension);

                string fileName = IN_outputFileInfo.DirectoryName + "\\" + IN_outputFileInfo.Name + "-Formatted.txt";
              
                // The empty using block creates or truncates the file and releases the handle at
                // once, so the ACL calls and the StreamWriter below can open it.
                using (File.Create(fileName)) { }

                if (!String.IsNullOrEmpty(accountWithDomain))
                {
                    try
                    {
                        FileSecurity fileSecurity = File.GetAccessControl(fileName);
                        // Adds an Allow rule for FullControl to the file's existing ACL rather
                        // than replacing it. A failure here is logged, and the report is still
                        // written.
                        fileSecurity.AddAccessRule(new FileSystemAccessRule(accountWithDomain, FileSystemRights.FullControl, AccessControlType.Allow));
                        File.SetAccessControl(fileName, fileSecurity);

                        if (this.Logger.IsInfoEnabled)
                        {
                            this.Logger.InfoFormat("Created formatted outputfile: {0} ", fileName);
                            this.Logger.InfoFormat("Formatted output file has full control for user: {0} ", accountWithDomain);
                        }
                    }
                    catch (Exception e)
                    {
                        if (this.Logger.IsErrorEnabled)
                        {
                            this.Logger.DebugFormat("Failed to add full control to file. User name {0} Error: {1}", accountWithDomain, e.Message);
                        }
                    }
                }
                else
                {
                    if (this.Logger.IsInfoEnabled)
                    {
                        this.Logger.InfoFormat("Created formatted outputfile:{0}", fileName);
                    }
                }

                // This StreamWriter overwrites the empty file created above.
                StreamWriter textFileWriter = new StreamWriter(fileName);

                // An int's text is never empty, so the task id and exit code lines are always
                // written, including 0 or int.MinValue when nothing was read.
                if (!string.IsNullOrEmpty(taskId.ToString()))
                {
                    textFileWriter.WriteLine("Task ID: " + taskId);
                    textFileWriter.Write(System.Environment.NewLine);
                    if (this.Logger.IsDebugEnabled)
                    {
                        this.Logger.DebugFormat("RemoteExecutionTaskInfo: Task ID: {0}", taskId);
                    }
                }
                else
                {
                    if (this.Logger.IsErrorEnabled)
                    {
                        this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Task ID was not read from the output file");
                    }
                }
                if (!string.IsNullOrEmpty(returnCode.ToString()))
                {
                    textFileWriter.WriteLine("Exit Code: " + returnCode);
                    textFileWriter.Write(System.Environment.NewLine);
                    if (this.Logger.IsDebugEnabled)
                    {
                        this.Logger.DebugFormat("RemoteExecutionTaskInfo: Return Code: {0}", returnCode);
                    }
                }
                else
                {
                    if (this.Logger.IsErrorEnabled)
                    {
                        this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Return Code was not read from the output file");
                    }
                }

                if (!string.IsNullOrEmpty(startTime.ToString()))
                {
                    textFileWriter.WriteLine("Start Time: " + startTime.ToString());
                    textFileWriter.Write(System.Environment.NewLine);
                    if (this.Logger.IsDebugEnabled)
                    {
                        this.Logger.DebugFormat("RemoteExecutionTaskInfo: Process start time: {0}", startTime.ToString());
                    }
                }
                else
                {
                    if (this.Logger.IsErrorEnabled)
                    {
                        this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Process start time was not read from the output file");
                    }
                }
                if (!string.IsNullOrEmpty(finishTime.ToString()))
                {
                    textFileWriter.WriteLine("Finish Time: " + finishTime.ToString());
                    textFileWriter.Write(System.Environment.NewLine);
                    if (this.Logger.IsDebugEnabled)
                    {
                        this.Logger.DebugFormat("RemoteExecutionTaskInfo: Process finish time: {0}", finishTime.ToString());
                    }
                }
                else
                {
                    if (this.Logger.IsErrorEnabled)
                    {
                        this.Logger.ErrorFormat("RemoteExecutionTaskInfo: *** ERROR Process finish time was not read from the output file");
                    }
                }

                // The stdout file is consulted only when the XML also had output text; empty XML
                // output means no Console Output section at all.
                if (!string.IsNullOrEmpty(processReturnedOutputString))
                {
                    if (readOutputStringFromFile)
                    {
                        textFileWriter.WriteLine("Console Output: ");
                        textFileWriter.Write(System.Environment.NewLine);
                        // The stdout file is found in the script directory by a name derived from
                        // taskId, so the id must be set before this runs.
                        bool fileExists = File.Exists(RemoteExecutionTaskUtil.GetScriptDir() + "\\" + RemoteExecutionTaskUtil.GetRemoteExecutionStdOutputFileName(taskId));
                        if (fileExists)
                        {
                            try
                            {
                                using (StreamReader sr = new StreamReader(RemoteExecutionTaskUtil.GetScriptDir() + "\\" + RemoteExecutionTaskUtil.GetRemoteExecutionStdOutputFileName(taskId)))
                                {
                                    // Copies in blocks of 10,000 characters, so a large stdout
                                    // file is streamed into the report without being read into
                                    // memory whole.
                                    char[] block = new char[10000];
                                    int count;
                                    while ((count = sr.Read(block, 0, block.Length)) > 0)
                                    {
                                        textFileWriter.Write(block, 0, count);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                if (this.Logger.IsInfoEnabled)
                                {
                                    this.Logger.InfoFormat("RemoteExecutionTaskInfo: error loading stdoutput file: {0}", ex.Message);
                                }
                                // On a read error, as when the file is missing, the text read from
                                // the XML is written instead.
                                textFileWriter.Write(processReturnedOutputString);
                            }
                        }
                        else
                        {
                            if (this.Logger.IsInfoEnabled)
                            {
                                this.Logger.InfoFormat("RemoteExecutionTaskInfo: stdoutput file doesn't exist.");
                            }
                            textFileWriter.Write(processReturnedOutputString);
                        }
                    }
                    else
                    {
                        // Inline form used when reading from the file is turned off: a blank line,
                        // then the label and the XML text on one line.
                        textFileWriter.WriteLine("");
                        textFileWriter.WriteLine("Console Output: " + processReturnedOutputString);
                        textFileWriter.Write(System.Environment.NewLine);
                    }
                    if (this.Logger.IsDebugEnabled)
                    {
                        this.Logger.DebugFormat("RemoteExecutionTaskInfo: Process Returned Output length: {0}", processReturnedOutputString.Length);
                    }
                }
                else
                {
                    if (this.Logger.IsInfoEnabled)
                    {
                        this.Logger.InfoFormat("RemoteExecutionTaskInfo: Process Returned Output was not read from the output file");
                    }
                }

                if (!string.IsNullOrEmpty(processReturnedErrorString))
                {
                    textFileWriter.WriteLine("Error Output: " + processReturnedErrorString);
                    textFileWriter.Write(System.Environment.NewLine);
                    if (this.Logger.IsDebugEnabled)
                    {
                        this.Logger.DebugFormat("RemoteExecutionTaskInfo: Process Returned Error Output length: {0}", processReturnedErrorString.Length);
                    }
                }
                else
                {
                    if (this.Logger.IsInfoEnabled)
                    {
                        this.Logger.InfoFormat("RemoteExecutionTaskInfo: Process Returned Error Output was not read from the output file");
                    }
                }
                textFileWriter.Close();

                FileInfo outputFileReadyForCompression = new FileInfo(fileName);

                if (this.Logger.IsDebugEnabled)
                {
                    this.Logger.DebugFormat("RemoteExecutionTaskInfo: Finished loading output file.");
                }

                return outputFileReadyForCompression;
            }
            catch (Exception e)
            {
                if (this.Logger.IsErrorEnabled)
                {
                    this.Logger.ErrorFormat("RemoteExecutionTaskInfo: CreateTextOutputFileForExecutionTask(FileInfo IN_outputFileInfo) *** ERROR Failed to load file: {0}", e.Message);
                }
            }

            if (this.Logger.IsErrorEnabled)
            {
                this.Logger.ErrorFormat("RemoteExecutionTaskInfo: CreateTextOutputFileForExecutionTask(FileInfo IN_outputFileInfo) *** ERROR Failed to created formatted file. Returning original not formatted file.");
            }
            // Reached only after an exception above. Returning the input gives
            // setProcessExecutionOutputFile the raw file to zip.
            return IN_outputFileInfo;
        }
        public DateTime getStartTime()
        {
            return startTime;
        }

        public void setStartTime(DateTime IN_startTime)
        {
            startTime = IN_startTime;
        }

        public DateTime getFinishTime()
        {
            return finishTime;
        }

        public void setFinishTime(DateTime IN_finishTime)
        {
            finishTime = IN_finishTime;
        }

        public string getTargetIP()
        {
            return targetIP;
        }

        public void setTargetIP(string IN_targetIP)
        {
            targetIP = IN_targetIP;
        }

        public string getUserName()
        {
            return username;
        }

        public void setUserName(string IN_username)
        {
            username = IN_username;
        }

        public void setTaskId(int IN_taskId)
        {
            taskId = IN_taskId;
        }

        public int getTaskId()
        {
            return taskId;
        }

        public string getDescription()
        {
            return description;
        }

        public void setDescription(string IN_description)
        {
            description = IN_description;
        }

        /// <summary>
        /// Returns the array itself rather than a copy, so changes made by the caller show up here
        /// too.
        /// </summary>
        public byte[] getOutputCaptureFile()
        {
            return outputCaptureFile;
        }

        /// <summary>
        /// Stores the given array and returns it as the value of the assignment.
        /// </summary>
        public byte[] SetZippedOutputCaptureFile(byte[] IN_outputCaptureFile)
        {
            return outputCaptureFile = IN_outputCaptureFile;
        }

        public uint getStatusCode()
        {
            return statusCode;
        }

        public void setStatusCode(uint IN_statusCode)
        {
            statusCode = IN_statusCode;
        }

        public void setStatusString(string IN_statusString)
        {
            statusString = IN_statusString;
        }

        public string getStatusString()
        {
            return statusString;
        }

        /// <summary>
        /// Holds int.MinValue from the public constructors until an exit code is read from the file
        /// or set.
        /// </summary>
        public int getReturnCode()
        {
            return returnCode;
        }

        public void setReturnCode(int IN_returnCode)
        {
            returnCode = IN_returnCode;
        }

        public FileInfo getOutputFileInfo()
        {
            return outputFileInfo;
        }

        /// <summary>
        /// Only stores the file. LoadExecutionOutputFile must run afterwards to read it, as both
        /// Set...OutputFile methods do themselves.
        /// </summary>
        public void SetOutputFileInfo(FileInfo IN_outputFileInfo)
        {
            outputFileInfo = IN_outputFileInfo;
        }

        /// <summary>
        /// Character limit for the preview. It must be set to something other than -1 before
        /// getLimitedOutput or ShouldWeSubmitZipFile, or no preview is built.
        /// </summary>
        public int ResultsOutputLimitSize
        {
            get
            {
                return resultsOutputLimitSize;
            }
            set
            {
                resultsOutputLimitSize = value;
            }
        }

        /// <summary>
        /// Limit passed to fileIOUtil when zipping and shrinking. Set it before calling either
        /// Set...OutputFile method, since both read it right away.
        /// </summary>
        public int ResultsOutputFileUncompressedLimitSize
        {
            get
            {
                return resultsOutputFileUncompressedLimitSize;
            }
            set
            {
                resultsOutputFileUncompressedLimitSize = value;
            }
        }

        /// <summary>
        /// getLimitedOutput prefers this text over the output text whenever it is non-empty.
        /// </summary>
        public string ProcessReturnedErrorString
        {
            get 
            {
                return processReturnedErrorString;
            }
            set 
            {
                processReturnedErrorString = value;
            }
        }

        public string ProcessReturnedOutputString
        {
            get
            {
                return processReturnedOutputString;
            }
            set
            {
                processReturnedOutputString = value;
            }
        }

        /// <summary>
        /// Builds the preview first, because the flag is set only while a preview is built, so
        /// there is no need to call getLimitedOutput beforehand.
        /// </summary>
        public bool ShouldWeSubmitZipFile()
        {
            getLimitedOutput();

            return shouldWeSubmitZipFile;
        }

        /// <summary>
        /// Filled by LoadExecutionOutputFile when the file has exactly one OutputParameters block;
        /// otherwise null or the previous value.
        /// </summary>
        public OutputParameters AutomationManagerOutputParameters
        {
            get
            {
                return automationManagerOutputParameters;
            }
            set
            {
                automationManagerOutputParameters = value;
            }
        }
    }

    /// <summary>
    /// Json.NET maps these properties to the camelCase keys paramName and paramValue; both values
    /// are kept as strings.
    /// </summary>
    public class Parameter
    {
        [JsonProperty("paramName")]
        public string ParamName { get; set; }

        [JsonProperty("paramValue")]
        public string ParamValue { get; set; }
    }

    /// <summary>
    /// One target with its own parameter list, serialized under targetId and parameters.
    /// </summary>
    public class Target
    {
        [JsonProperty("targetId")]
        public string TargetId { get; set; }

        [JsonProperty("parameters")]
        public Parameter[] Parameters { get; set; }
    }

    /// <summary>
    /// Request body: parameters that apply to all targets, plus a per-target list.
    /// </summary>
    public class RequestJson
    {
        [JsonProperty("globalParameters")]
        public Parameter[] GlobalParameters { get; set; }

        [JsonProperty("targets")]
        public Target[] Targets { get; set; }
    }

    /// <summary>
    /// One per-target entry of a response; status and statusDetail are plain strings here.
    /// </summary>
    public class Result
    {
        [JsonProperty("target")]
        public string Target { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("statusDetail")]
        public string StatusDetail { get; set; }

        [JsonProperty("parameters")]
        public Parameter[] Parameters { get; set; }
    }

    /// <summary>
    /// Response wrapper whose result key holds the array of per-target entries.
    /// </summary>
    public class RTResponse
    {
        [JsonProperty("result")]
        public Result[] Result { get; set; }
    }
}
