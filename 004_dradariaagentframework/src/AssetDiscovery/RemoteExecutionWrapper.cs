/*
 * Collects operating-system, hostname and network-adapter details from a remote Windows host by
 * writing a small batch script into a per-target folder, running it there through the native
 * RunRemoteCmd export, and parsing the text file it writes back. Each remote method builds the
 * same folder from the target name, empties it, calls GetOutputData, parses the output, and then
 * deletes the files and the folder. If UseExternalOSDiscovery is off, each remote method returns
 * false at once. OS discovery tries a wmic CSV query first and falls back to `ver` only when no
 * ReportedOS was found. The two Local methods fill the same dictionary shapes from the machine
 * running this code, using .NET APIs instead of a remote script.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.AssetDiscovery
{
    /// <summary>
    /// All members are static, so nothing is kept between calls except the files on disk in the
    /// per-target folder. The OS, hostname and network methods all use that one folder for a given
    /// target.
    /// </summary>
    public class RemoteExecutionWrapper
    {
        #region Constants

        /// <summary>
        /// Written into the rc out value by MonitorInvokeStatus when the watched process is still
        /// running past its timeout. It is only read, never reassigned.
        /// </summary>
        private static int TIMEOUT_ERROR_CODE = 0x102;      // Error codes defined by Remote Execution Service WrapperLibrary 

        /// <summary>
        /// With /format:csv, wmic prints a header line of property names and then a line of values.
        /// ExecuteOSDiscoveryScript pairs these by comma position. The trailing `timeout 10` makes
        /// the script wait before it exits.
        /// </summary>
        private const string batchFileStringWMI = "@echo off\r\nREM  Copyright (C) 2000-2006, Branovik Technologies.\r\nREM  This is a generated file. DO NOT CHANGE\r\nwmic path Win32_OperatingSystem get OSType, Caption, Version, SerialNumber, ServicePackMajorVersion, ServicePackMinorVersion, CSDVersion, LastBootUpTime, InstallDate, LocalDateTime, OSProductSuite, OtherTypeDescription/format:csv\r\ntimeout 10 > nul\r\n";
        /// <summary>
        /// `ver` prints one line with the version inside square brackets. The fallback branch of
        /// ExecuteOSDiscoveryScript cuts that line apart.
        /// </summary>
        private const string batchFileStringVer     = "@echo off\r\nREM  Copyright (C) 2000-2006, Branovik Technologies.\r\nREM  This is a generated file. DO NOT CHANGE\r\nver\r\ntimeout 10 > nul\r\n";
        /// <summary>
        /// The output of `hostname` is read line by line into the "Hostname" key.
        /// </summary>
        private const string batchFileStringHostName = "@echo off\r\nREM  Copyright (C) 2000-2006, Branovik Technologies.\r\nREM  This is a generated file. DO NOT CHANGE\r\nhostname\r\ntimeout 10 > nul\r\n";
        /// <summary>
        /// Unlike the other three scripts, the command here runs before the REM lines. Its
        /// `ipconfig /all` listing is parsed section by section in ExecuteNetworkDiscoveryScript.
        /// </summary>
        private const string batchFileStringNetwork = "@echo off\r\nipconfig /all\r\nREM  Copyright (C) 2000-2006, Branovik Technologies.\r\nREM  This is a generated file. DO NOT CHANGE\r\ntimeout 10 > nul\r\n";

        private const string DOUBLE_QUOTE = "\"";
        private const string SPACE = " ";

        /// <summary>
        /// Both the WMI and the ver scripts are written to this one name, so the second write
        /// overwrites the first. The name is also passed bare to cmd.exe inside args.
        /// </summary>
        private const string batchfileOS = "takeos.bat";
        private const string batchfileHostname = "takehostname.bat";
        private const string batchfileNetwork = "takenetwork.bat";

        /// <summary>
        /// {0} receives the target with dots turned into underscores, so "a.b.c" gives
        /// \temp\RemoteScript-a_b_c\ under Utility.ApplianceBaseDirectory. The trailing backslash
        /// lets file names be appended directly.
        /// </summary>
        private const string outputDirRelativeFormat = @"\temp\RemoteScript-{0}\";

        /// <summary>
        /// An adapter section starts only when this text begins at column 0 of the raw line. The
        /// keys below are matched, ignoring case, at the start of trimmed lines.
        /// </summary>
        private const string ethernetAdaptorSection = "Ethernet adapter";
        /// <summary>
        /// This also serves as the dictionary key under which the adapter description is stored.
        /// </summary>
        private const string description = "Description";
        private const string physicalAddress = "Physical Address";
        private const string ipv4 = "IPv4 Address";
        private const string dnsServer = "DNS Servers";
        private const string dhcpServer = "DHCP Server";

        #endregion

        #region Imports

        /// <summary>
        /// Remote Service Wrapper import
        /// </summary>
        /// <param name="pwcServer"></param>
        /// <param name="pLocalExeFile"></param>
        /// <param name="pwcArguments"></param>
        /// <param name="pwcAdminUsername"></param>
        /// <param name="pwcAdminPassword"></param>
        /// <param name="pwcEndUsername"></param>
        /// <param name="pwcEndPassword"></param>
        /// <param name="pExtraFiles"></param>
        /// <param name="outputFile"> [Out] command prompt output file</param>
        /// <param name="exitCodeFile">[Out] file with command prompt status code</param>
        /// <param name="remoteNetworkDir"></param>
        /// <param name="remoteNativeDir"></param>
        /// <param name="iLogOptions"></param>
        /// <param name="iTimeout"></param>
        /// <param name="flags"></param>
        /// <param name="exceptionCode"></param>
        /// <returns> [Out] command prompt execution status code</returns>
        [DllImport("RemoteServiceInterface.dll", EntryPoint = "RunRemoteCmd", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int RunRemoteCmd(
            string pwcServer,
            string pLocalExeFile,
            string pwcArguments,
            string pwcAdminUsername,
            string pwcAdminPassword,
            string pwcEndUsername,
            string pwcEndPassword,
            string pExtraFiles,
            string outputFile,
            string exitCodeFile,
            string remoteNetworkDir,
            string remoteNativeDir,
            int iLogOptions,
            int iTimeout,
            uint flags,
            ref uint exceptionCode
            );

        /// <summary>
        /// Fills two caller-allocated unmanaged buffers with the native and network forms of a
        /// remote working directory. GetOutputData allocates 512 bytes for each and reads them back
        /// as strings.
        /// </summary>
        [DllImport("RemoteServiceInterface.dll", EntryPoint = "GetRemoteDirs", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetRemoteDirs(
            string pwcServer,
            string pwcAdminUsername,
            string pwcAdminPassword,
            int iLogOptions,
            IntPtr remoteDirectoryNativePath,
            IntPtr remoteDirectoryNetworkPath,
            ref uint exceptionCode);
        #endregion

        #region	Operating System

        /// <summary>
        /// Returns true when either the WMI run or the ver run makes GetOutputData return 0, even
        /// if parsing then yields nothing. In that case a generic ReportedOS is stored. theOSData
        /// is cleared before each parse, so only the last successful branch's values remain.
        /// </summary>
        public static bool ExecuteOSDiscoveryScript(Dictionary<string, string> theOSData, string target, string domain_and_user, string password, AgentLog logger)
        {
            // Returns false without touching theOSData or the file system.
            if (!DiscoveryConfig.Instance.UseExternalOSDiscovery)
            {
                if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteOSDiscoveryScript ** NOT RUN **. To turn this off set UseExternalOSDiscovery to true in DiscoveryConfig.xml");
                return false;
            }

            if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteOSDiscoveryScript: start");

            bool rc = false;

            // Dots are replaced so that the target fits into a single folder name.
            string strippedTarget1 = target.Replace('.', '_');
            string outputSubDir = string.Format(outputDirRelativeFormat, strippedTarget1);

            string dir = Utility.ApplianceBaseDirectory + outputSubDir;
            string batchFile = dir + batchfileOS;
            string outputFile = dir + "output.txt";
            string exitCode = dir + "exitcode.txt";

            // The result is `/C ""takeos.bat" "`. cmd.exe /C strips the outermost quote pair,
            // leaving the quoted script name as the command. The script is named bare, not by the
            // local path in batchFile.
            string args = "/C ";
            args += "\"\"" + batchfileOS + "\" \"";

            // If the folder cannot be created, the method returns false before any remote call is
            // made.
            if (!System.IO.Directory.Exists(dir))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(dir);
                }
                catch (Exception e)
                {
                    if (logger.IsErrorEnabled)
                        logger.ErrorFormat("RemoteExecutionWrapper.ExecuteOSDiscoveryScript: Unable to create {0} directory. Exception: {1}", dir, e.Message);
                    return rc;
                }
            }
            
            if (logger.IsDebugEnabled) logger.DebugFormat("ExecuteOSDiscoveryScript ip:{0} outputFolder:{1}", target, outputSubDir);

            // Removes files left from an earlier run for this target, so an old output.txt cannot
            // be read as this run's result.
            DeleteTemporaryFiles(dir, "No batch file, initial delete (OS discovery)", logger);

            // try WMI
            if (GetOutputData(target, domain_and_user, password, batchFileStringWMI, batchFile, args, outputFile, exitCode, logger) == 0)
            {
                // Success is recorded as soon as the remote run returns 0, before and regardless
                // of parsing.
                rc = true;

                try
                {
                    System.IO.StreamReader reader;
                    string[] parameterNames;
                    string[] parameterValues;

                    string line;
                    // Counts the non-empty lines kept: 1 after the header and 2 after the values.
                    int lineNo = 0;
                    theOSData.Clear();
                    string parameterNamesString = string.Empty;
                    string parameterValuesString = string.Empty;

                    reader = new System.IO.StreamReader(outputFile);

                    // Blank lines are skipped. For example, a blank line, a header line and a
                    // values line give lineNo 2, and the loop breaks before reading further.
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length > 0)
                        {
                            if (parameterNamesString.Length == 0) // first not empty line should contain parameter names
                            {
                                lineNo++;
                                parameterNamesString = line;
                            }
                            else
                            {
                                parameterValuesString = line;
                                lineNo++;
                            }
                        }
                        if (lineNo >= 2) // first not empty line should contain parameter names, second - values
                        {
                            break;
                        }
                    }
                    // Closed before parsing so the file can be deleted later. An exception thrown
                    // in the loop goes to the catch without reaching this line.
                    reader.Close();

                    // With fewer than two non-empty lines nothing is added, and theOSData stays
                    // empty after the Clear, so the ver fallback runs.
                    if (lineNo == 2)
                    {
                        // The split is plain, with no quote handling. A value containing a comma
                        // yields more values than names, and the length check below rejects the
                        // whole result.
                        parameterNames = parameterNamesString.Split(',');
                        parameterValues = parameterValuesString.Split(',');

                        // On a mismatch only an error is logged. theOSData stays empty, which lets
                        // the ver branch try next.
                        if (parameterNames.Length != parameterValues.Length)
                        {
                            if (logger.IsErrorEnabled)
                                logger.ErrorFormat("RemoteExecutionWrapper.ExecuteOSDiscoveryScript: Wrong Win32_OperatingSystem query results from {0}.", target);
                        }
                        else
                        {
                            // Names and values are paired purely by position in the two arrays.
                            int index = 0;
                            foreach (string name in parameterNames)
                            {
                                // Caption is stored as ReportedOS, and InstallDate as
                                // InstallationDate after Utility.FormatTimeString. LocalDateTime
                                // and LastBootUpTime keep their names but are also formatted.
                                // Every other column is copied unchanged under its header name.
                                switch (name)
                                {
                                    case "Caption":
                                        CimHelper.AddDataValue(theOSData, "ReportedOS", parameterValues[index]);
                                        break;
                                    case "Manufacturer":
                                        CimHelper.AddDataValue(theOSData, "Publisher", parameterValues[index]);
                                        break;
                                    case "InstallDate":
                                        CimHelper.AddDataValue(theOSData, "InstallationDate", Utility.FormatTimeString(parameterValues[index]));
                                        break;
                                    case "LocalDateTime":
                                        CimHelper.AddDataValue(theOSData, name, Utility.FormatTimeString(parameterValues[index]));
                                        break;
                                    case "LastBootUpTime":
                                        CimHelper.AddDataValue(theOSData, name, Utility.FormatTimeString(parameterValues[index]));
                                        break;
                                    default:
                                        CimHelper.AddDataValue(theOSData, name, parameterValues[index]);
                                        break;
                                }
                                ++index;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (logger.IsErrorEnabled)
                        logger.ErrorFormat("RemoteExecutionWrapper.ExecuteOSDiscoveryScript: Unable to process {0} file. Exception: {1}", outputFile, e.Message);
                }
            }

            // Removes takeos.bat, output.txt and exitcode.txt, so the ver run writes fresh files
            // and cannot read the WMI output by mistake.
            DeleteTemporaryFiles(dir, "WMI batchfile", logger);
            
            // in case of no result, try ver
            if (!theOSData.ContainsKey("ReportedOS") && GetOutputData(target, domain_and_user, password, batchFileStringVer, batchFile, args, outputFile, exitCode, logger) == 0)
            {
                // This branch is reached only when the WMI step failed remotely, failed to parse,
                // or produced no Caption.
                rc = true;
                
                try
                {
                    string line = "";
                    // Discards any partial WMI values, such as Version, stored under other keys.
                    theOSData.Clear();

                    System.IO.StreamReader reader = new System.IO.StreamReader(outputFile);
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        // Worked example: for "Some OS [Version 1.2.3]", '[' is at 8, so
                        // ReportedOS becomes "Some OS". The rest is "Version 1.2.3]", and its
                        // space at 7 leaves "1.2.3]". The ']' at 5 then gives Version "1.2.3".
                        int pos = line.IndexOf('[');
                        // pos > 0 skips lines with no '[' and lines that start with it. The pos -
                        // 1 drops the character just before the bracket.
                        if (line.Length > 0 && pos > 0)
                        {
                            CimHelper.AddDataValue(theOSData, "ReportedOS", line.Substring(0, pos - 1).Trim());
                            line = line.Substring(pos + 1).Trim();
                            pos = line.IndexOf(' ');
                            if (pos > 0)
                            {
                                line = line.Substring(pos + 1).Trim();
                                pos = line.IndexOf(']');
                                if (pos > 0)
                                    CimHelper.AddDataValue(theOSData, "Version", line.Substring(0, pos).Trim());
                            }
                        }
                    }
                    reader.Close();
                }
                catch (Exception e)
                {
                    if (logger.IsErrorEnabled)
                        logger.ErrorFormat("RemoteExecutionWrapper.ExecuteOSDiscoveryScript: Unable to process {0} file. Exception: {1}", outputFile, e.Message);
                }
            }

            // Leaves the folder empty so that DeleteTemporaryDirectory's non-recursive delete can
            // succeed.
            DeleteTemporaryFiles(dir, "Ver batchfile", logger);

            // creates default information about target OS
            if (rc && !theOSData.ContainsKey("ReportedOS"))
            {
                theOSData.Clear();
                CimHelper.AddDataValue(theOSData, "ReportedOS", "Microsoft Windows");
            }

            if (logger.IsDebugEnabled)
            {
                foreach (KeyValuePair<string, string> pair in theOSData)
                {
                    logger.DebugFormat("RemoteExecutionWrapper.ExecuteOSDiscoveryScript result: {0}:{1}", pair.Key, pair.Value);
                }
            }

            // Runs after the file deletes because the folder delete is not recursive.
            DeleteTemporaryDirectory(dir, logger);
            
            if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteOSDiscoveryScript finished");

            return rc;
        }

        #endregion

        #region Hostname

        /// <summary>
        /// Every output line is trimmed and passed to CimHelper.AddDataValue under "Hostname". rc
        /// becomes true as soon as any line is read, blank or not. hostnameResult keeps the last
        /// line, for logging only.
        /// </summary>
        public static bool ExecuteHostnameDiscoveryScript(Dictionary<string, string> dictHostName, string target, string domain_and_user, string password, AgentLog logger)
        {
            if (!DiscoveryConfig.Instance.UseExternalOSDiscovery)
            {
                if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteHostnameDiscoveryScript ** NOT RUN **. To turn this off set UseExternalOSDiscovery to true in DiscoveryConfig.xml");
                return false;
            }

            bool rc = false;

            string strippedTarget1 = target.Replace('.', '_');
            string outputSubDir = string.Format(outputDirRelativeFormat, strippedTarget1);

            string dir = Utility.ApplianceBaseDirectory + outputSubDir;
            string batchFile = dir + batchfileHostname;
            // These file names differ from OS discovery's output.txt and exitcode.txt, although
            // the folder is the same.
            string outputFile = dir + "hostnameOutput.txt";
            string exitCode = dir + "hostnameExitcode.txt";

            string args = "/C ";
            args += "\"\"" + batchfileHostname + "\" \"";

            if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteHostnameDiscoveryScript: start");

            if (!System.IO.Directory.Exists(dir))
            {
                try { System.IO.Directory.CreateDirectory(dir); }
                catch (Exception e)
                {
                    if (logger.IsErrorEnabled)
                        logger.ErrorFormat("RemoteExecutionWrapper.ExecuteHostnameDiscoveryScript: Unable to create {0} directory. Exception: {1}", dir, e.Message);
                    return rc;
                }
            }
            
            if (logger.IsDebugEnabled) logger.DebugFormat("ExecuteHostnameDiscoveryScript ip: {0} outputFolder:{1}", target, outputSubDir);

            // Removes leftovers in the shared per-target folder before the script is written.
            DeleteTemporaryFiles(dir, "No batch file, initial delete (Hostname discovery)", logger);

            string hostnameResult = string.Empty;

            // The outer catch handles exceptions from GetOutputData itself, such as the native
            // library failing to load. The inner catch covers reading the output file.
            try
            {
                if (GetOutputData(target, domain_and_user, password, batchFileStringHostName, batchFile, args, outputFile, exitCode, logger) == 0)
                {
                    try
                    {
                        string line = "";
                        // Cleared only after a successful remote run. On failure the caller's
                        // dictionary is left as it was.
                        dictHostName.Clear();

                        var reader = new StreamReader(outputFile);
                        while ((line = reader.ReadLine()) != null)
                        {
                            line = line.Trim();
                            CimHelper.AddDataValue(dictHostName, "Hostname", line);
                            rc = true;
                            hostnameResult = line;
                        }
                        reader.Close();
                    }
                    catch (Exception e)
                    {
                        // A read failure turns the result back to false even though some lines may
                        // already be in dictHostName.
                        rc = false;
                        if (logger.IsErrorEnabled)
                            logger.ErrorFormat("RemoteExecutionWrapper.ExecuteHostnameDiscoveryScript: Unable to process {0} file. Exception: {1}", outputFile, e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                    logger.ErrorFormat("RemoteExecutionWrapper.ExecuteHostnameDiscoveryScript: Failed to GetOutPutData: Exception: {0}", e.Message);
            }

            // Cleanup runs on every path after the folder exists, including failures. Deletion is
            // skipped only at log level 5.
            DeleteTemporaryFiles(dir, "Hostname batchfile", logger);

            DeleteTemporaryDirectory(dir, logger);

            if (logger.IsDebugEnabled && hostnameResult != string.Empty)
            {
                logger.DebugFormat("RemoteExecutionWrapper.ExecuteHostnameDiscoveryScript result: {0}", hostnameResult);
            }

            if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteHostnameDiscoveryScript finished");

            return rc;
        }

        #endregion

        #region Network

        /// <summary>
        /// Each "Ethernet adapter" section of ipconfig /all becomes one nac dictionary and one
        /// netAdap dictionary. nac holds Description, MACAddress, IPAddresses, DNSServer and
        /// DHCPServer; netAdap holds Description and MACAddress. Both are appended to the caller's
        /// lists, which are not cleared first. rc is true once the whole file has been read, even
        /// if no Ethernet section was found.
        /// </summary>
        public static bool ExecuteNetworkDiscoveryScript(
            List<Dictionary<string, string>> alNACs,
            List<Dictionary<string, string>> alNetAdapters,
            string target,
            string domain_and_user, 
            string password,
            AgentLog logger)
        {
            if (!DiscoveryConfig.Instance.UseExternalOSDiscovery)
            {
                if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteNetworkDiscoveryScript ** NOT RUN **. To turn this off set UseExternalOSDiscovery to true in DiscoveryConfig.xml");
                return false;
            }

            if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteNetworkDiscoveryScript: start");

            bool rc = false;

            string strippedTarget1 = target.Replace('.', '_');
            string outputSubDir = string.Format(outputDirRelativeFormat, strippedTarget1);

            string dir = Utility.ApplianceBaseDirectory + outputSubDir;
            string batchFile = dir + batchfileNetwork;
            string outputFile = dir + "outputNetWork.txt";
            string exitCode = dir + "exitcodeNetWork.txt";

            try
            {
                // These hold the section being parsed and are replaced at each new header. Values
                // seen before the first header are never recorded, because isParsing is still
                // false.
                Dictionary<string, string> netAdap = new Dictionary<string, string>();
                Dictionary<string, string> nac = new Dictionary<string, string>();

                string args = "/C ";
                args += "\"\"" + batchfileNetwork + "\" \"";

                if (!System.IO.Directory.Exists(dir))
                {
                    try { System.IO.Directory.CreateDirectory(dir); }
                    catch (Exception e)
                    {
                        if (logger.IsErrorEnabled)
                            logger.ErrorFormat("RemoteExecutionWrapper.ExecuteNetworkDiscoveryScript: Unable to create {0} directory. Exception: {1}", dir, e.Message);
                        return rc;
                    }
                }

                DeleteTemporaryFiles(dir, "No batch file initial delete (Network discovery)", logger);

                if (GetOutputData(target, domain_and_user, password, batchFileStringNetwork, batchFile, args, outputFile, exitCode, logger) == 0)
                {
                    string line = "";
                    // isParsing is true while inside an Ethernet section. Each of the other flags
                    // marks a key whose value may continue on later indented lines without a
                    // colon, as ipconfig does for extra DNS servers.
                    bool isParsing = false;
                    bool isParsingIPAddress = false;
                    bool isParsingDHCPServer = false;
                    bool isParsingDNSServer = false;

                    try
                    {
                        var reader = new StreamReader(outputFile);
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Any non-empty line starting at column 0 that is not an Ethernet
                            // header ends the section. This covers a different adapter type or the
                            // global block, so those adapters are skipped. The test uses the
                            // untrimmed line.
                            if (line.Length > 0 && line[0] != ' ' && line[0] != '\t' && line.IndexOf(ethernetAdaptorSection, StringComparison.OrdinalIgnoreCase) == -1)
                                isParsing = false;
                            // A header flushes the previous section's dictionaries, but only if
                            // they are non-empty, and then starts new ones. An empty section
                            // therefore adds nothing to either list.
                            if (line.IndexOf(ethernetAdaptorSection, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                isParsing = true;
                                if (nac.Count > 0) alNACs.Add(nac);
                                nac = new Dictionary<string, string>();
                                if (netAdap.Count > 0) alNetAdapters.Add(netAdap);
                                netAdap = new Dictionary<string, string>();
                            }
                            if (isParsing)
                            {
                                // The line is trimmed only after the column-0 tests, so the key
                                // prefixes below can match at index 0.
                                line = line.Trim();
                                // A blank line, or a line with a colon after index 0, ends any
                                // continuation. This includes a new key line and an IPv6 value
                                // line such as "fe80::1".
                                if (line.Length == 0 || line.IndexOf(':') > 0)
                                {
                                    isParsingIPAddress = false;
                                    isParsingDHCPServer = false;
                                    isParsingDNSServer = false;
                                }
                                // A continuation value is appended only when the first value is
                                // non-empty. Trace: "DNS Servers . : A" followed by the line "B"
                                // gives "A, B". If ClearIP turned the first value into "" (an IPv6
                                // first entry), later lines are not appended.
                                if (isParsingIPAddress && nac["IPAddresses"].Length > 0) 
                                    nac["IPAddresses"] = nac["IPAddresses"] + ", " + ClearIP(line);
                                if (isParsingDNSServer && nac["DNSServer"].Length > 0) 
                                    nac["DNSServer"] = nac["DNSServer"] + ", " + ClearIP(line);
                                if (isParsingDHCPServer && nac["DHCPServer"].Length > 0) 
                                    nac["DHCPServer"] = nac["DHCPServer"] + ", " + ClearIP(line);

                                // The text after the first colon is stored in both dictionaries,
                                // so each adapter's nac and netAdap share the same Description.
                                if (line.IndexOf(description, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    string value = ReturnParameterValue(line);
                                    CimHelper.AddDataValue(nac, description, value);
                                    CimHelper.AddDataValue(netAdap, description, value);
                                }
                                if (line.IndexOf(physicalAddress, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    string value = ReturnParameterValue(line);
                                    // Hyphens become colons, so "AA-BB-CC-DD-EE-FF" becomes
                                    // "AA:BB:CC:DD:EE:FF", the same separator used by
                                    // ExecuteNetworkDiscoveryLocal.
                                    value = value.Replace('-', ':');
                                    CimHelper.AddDataValue(nac, "MACAddress", value);
                                    CimHelper.AddDataValue(netAdap, "MACAddress", value);
                                }
                                if (line.IndexOf(ipv4, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    // ClearIP keeps only the leading digits and dots, so a
                                    // trailing "(Preferred)" after the address is dropped.
                                    string value = ReturnParameterValue(line);
                                    CimHelper.AddDataValue(nac, "IPAddresses", ClearIP(value));
                                    // Set after the key line itself has been handled. That line
                                    // has a colon, so the reset above fires before this flag is
                                    // set, never after it.
                                    isParsingIPAddress = true;
                                }
                                if (line.IndexOf(dnsServer, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    string value = ReturnParameterValue(line);
                                    CimHelper.AddDataValue(nac, "DNSServer", ClearIP(value));
                                    isParsingDNSServer = true;
                                }
                                if (line.IndexOf(dhcpServer, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    string value = ReturnParameterValue(line);
                                    CimHelper.AddDataValue(nac, "DHCPServer", ClearIP(value));
                                    isParsingDHCPServer = true;
                                }                                
                            }
                        }
                        // The last section has no following header to flush it, so it is added
                        // here.
                        reader.Close();

                        if (nac.Count > 0) alNACs.Add(nac);
                        if (netAdap.Count > 0) alNetAdapters.Add(netAdap);

                        // Reached only if the whole file was read without an exception.
                        rc = true;
                    }
                    catch (Exception e)
                    {
                        if (logger.IsErrorEnabled)
                            logger.ErrorFormat("RemoteExecutionWrapper.ExecuteNetworkDiscoveryScript output file parsing. Exception: {0}", e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                    logger.ErrorFormat("RemoteExecutionWrapper.ExecuteNetworkDiscoveryScript: Exception: {0}", e.Message);
            }

            // Runs even when an exception was caught above. The return at 431, reached when the
            // folder cannot be created, skips this cleanup.
            DeleteTemporaryFiles(dir, "Network discovery batchfile", logger);

            DeleteTemporaryDirectory(dir, logger);

            if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteNetworkDiscoveryScript finished");

            return rc;
        }

        #endregion

        #region methods

        /// <summary>
        /// Waits until a process exits or a timeout occurs. If a timeout occurs the process will be killed and all descendants.
        /// </summary>
        /// <param name="process">Process which status should be monitored.</param>
        /// <param name="timeoutInSeconds">Maximum amount of time it is allowed for the process to run.</param>
        /// <param name="rc">[Out] return code from RunRemoteCommand</param>
        /// <param name="logger">Logger</param>
        /// <returns>true if monitored process times out</returns>
        static private bool MonitorInvokeStatus(Process process, int timeoutInSeconds, ref int rc, AgentLog logger)
        {
            // The process is polled every 5 seconds, and the elapsed-time counter grows before
            // each check. With timeoutInSeconds 12 (12000 ms), the checks at 5000 and 10000 pass
            // and the check at 15000 kills the process, after 10 seconds of sleeping.
            bool timeOutOccured = false;
            int currentSleepTime = 0;
            int monitorTimeout = timeoutInSeconds * 1000;
            if (logger != null) logger.Debug("MonitorInvokeStatus: begin");
            try
            {
                // The loop ends early when the agent status becomes Stop. In that case rc is left
                // unchanged and false is returned.
                while (StatusMachine.Instance.Status != AgentStatus.Stop)
                {
                    if (logger != null) logger.DebugFormat("MonitorInvokeStatus: Evaluating process status");

                    currentSleepTime += 5000;
                    // A null process ends the loop with rc untouched and no timeout reported.
                    if (process == null)
                    {
                        if (logger != null) logger.DebugFormat("MonitorInvokeStatus: Process was null when queried");
                        break;
                    }
                    // Refresh discards cached process state, so HasExited and ExitCode reflect the
                    // live process.
                    process.Refresh();
                    if (process.HasExited)
                    {
                        rc = process.ExitCode;
                        if (logger != null) logger.DebugFormat("MonitorInvokeStatus: process HasExited with code: {0}", rc);
                        break;
                    }
                    else if (currentSleepTime > monitorTimeout)
                    {
                        if (logger != null) logger.DebugFormat("MonitorInvokeStatus: Process has timed out. Will attempt to kill");
                        timeOutOccured = true;
                        try
                        {
                            KillInvokeProcess(process, logger);
                        }
                        catch (Exception e)
                        {
                            if (logger != null) logger.WarnFormat("Exception occur during process kill:{0}", e.Message);
                        }
                        // The timeout code is set whether or not the kill succeeded.
                        rc = TIMEOUT_ERROR_CODE;
                        break;
                    }
                    System.Threading.Thread.Sleep(5000);
                }
                if (logger != null) logger.Debug("MonitorInvokeStatus: done");
            }
            catch (Exception e)
            {
                if (logger != null) logger.Error("MonitorInvokeStatus: an exception occurred:" + e.Message);

                // An exception forces rc to 1. The return value still reports whether a timeout
                // had already been flagged.
                rc = 1;
            }
            return timeOutOccured;
        }

        /// <summary>
        /// Ends the process and its child processes by running taskkill with /F /T on the PID. It
        /// then waits up to 6 rounds of 10 seconds for the process to disappear.
        /// Process.GetProcessById throws ArgumentException once no process has that ID, so leaving
        /// through the first catch means the process is gone.
        /// </summary>
        static private void KillInvokeProcess(Process process, AgentLog logger)
        {
            try
            {
                int processID = process.Id;

                Process.Start(new ProcessStartInfo()
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    FileName = "taskkill.exe",
                    Arguments = "/F /PID " + processID + " /T"
                });

                // The longest wait is six sleeps of 10 seconds after taskkill is started. The
                // taskkill process itself is not awaited.
                int retry = 6;
                while (Process.GetProcessById(processID) != null && retry > 0)
                {
                    try
                    {
                        System.Threading.Thread.Sleep(10000);
                    }
                    catch (System.Exception)
                    {
                    }
                    retry--;
                    if (logger != null)
                        logger.InfoFormat("KillInvokeProcess: {0} process has not exited after retry {1}", processID, retry);
                }
                Process checkResult = Process.GetProcessById(processID);
                if (checkResult != null)
                {
                    if (logger != null)
                        logger.Info("KillInvokeProcess: Unable to kill process");
                }
            }
            catch (ArgumentException)
            {
                //process not running ? this exception is expected
                if (logger != null)
                    logger.Debug("KillInvokeProcess: result:success");
            }
            catch (Exception e)
            {
                if (logger != null)
                    logger.Info("KillInvokeProcess: an exception has occured" + e.Message);
            }
        }

        /// <summary>
        /// Invokes Remote Execution Service Wrapper Library to collect remote data
        /// </summary>
        /// <param name="target">IP address of the target</param>
        /// <param name="domain_and_user">username to connect to the target</param>
        /// <param name="password">username password</param>
        /// <param name="batchFileString">content of batch file</param>
        /// <param name="extraFiles">batch file content, overwrites existing file</param>
        /// <param name="argument">initial parameters for the opened command prompt</param>
        /// <param name="outputFile">command prompt output</param>
        /// <param name="exitCodeFile">file with command prompt status code</param>
        /// <param name="logger"></param>
        /// <returns>integer return value of last function executed</returns>
        private static int GetOutputData(string target, string domain_and_user, string password, string batchFileString, 
                                               string extraFiles, string argument,  string outputFile, string exitCodeFile, 
                                               AgentLog logger)
        {
            // -1 is returned when the batch file cannot be written. Otherwise the native call's
            // return code is returned.
            int rc = -1;
            uint exceptionCode;

            // Creation of the bat file
            try
            {
                // Creates or overwrites the local script at extraFiles. The same path is then
                // handed to RunRemoteCmd as the extra file to run.
                System.IO.StreamWriter batchFile = System.IO.File.CreateText(extraFiles);
                batchFile.Write(batchFileString);
                batchFile.Close();
            }
            catch(Exception e)
            {
                if (logger.IsErrorEnabled)
                    logger.ErrorFormat("RemoteExecutionWrapper.GetOutputData: Unable to create {0} file. Exception: {1}", extraFiles, e.Message);
                return rc;
            }

            // Both buffers are 512 bytes and are freed right after being read, before rc is
            // checked, so neither return path leaks them. On Windows, PtrToStringAuto reads
            // UTF-16, which matches the Unicode character set of the imports.
            var pNativePath = Marshal.AllocHGlobal(512);
            var pNetworkPath = Marshal.AllocHGlobal(512);
            exceptionCode = 0;
            rc = GetRemoteDirs(target, domain_and_user, password, 3, pNativePath, pNetworkPath, ref exceptionCode);

            string networkPath = Marshal.PtrToStringAuto(pNetworkPath);
            string nativePath = Marshal.PtrToStringAuto(pNativePath);

            Marshal.FreeHGlobal(pNativePath);
            Marshal.FreeHGlobal(pNetworkPath);

            // A failing directory lookup stops here before any remote command runs.
            if (rc != 0 || exceptionCode != 0)
            {
                if (logger.IsErrorEnabled)
                    logger.ErrorFormat("RemoteExecutionWrapper.GetOutputData: GetRemoteDirs failed, error code:{0} exceptionCode:{1}", rc, exceptionCode);
                return rc;
            }

            // remote dirs are forming
            var remoteNetworkDir = networkPath;
            // Both directory strings are brought to a form that ends in exactly one added
            // backslash before they go to RunRemoteCmd.
            if (!remoteNetworkDir.EndsWith("\\")) remoteNetworkDir += "\\";
            var remoteNativeDir = nativePath;
            if (!remoteNativeDir.EndsWith("\\")) remoteNativeDir += "\\";

            // access to remote services: dirs forming, executes command prompt on remote machine, data are passed to the asset, 
            // when complete temporary remote dirs are deleted by the remote service.
            exceptionCode = 0;
            const int logOptions = 1 | 2;
            int iTimeout = 180000;
            // This runs cmd.exe on the target with the /C argument built by the caller. The same
            // credentials fill both the admin slots and the end-user slots. The output and
            // exit-code paths are local files that the callers read after a zero result.
            rc = RunRemoteCmd(
                target,
                "cmd.exe",
                argument,
                domain_and_user,
                password,
                domain_and_user,
                password,
                extraFiles,
                outputFile,
                exitCodeFile,
                remoteNetworkDir,
                remoteNativeDir,
                logOptions,
                iTimeout,
                1u,
                ref exceptionCode);

            // Both branches return the native code; the callers treat 0 as success.
            if (rc != 0 || exceptionCode != 0)
            {
                if (logger.IsErrorEnabled)
                    logger.ErrorFormat("RemoteExecutionWrapper.GetOutputData: RunRemoteCmd failed, error code:{0} exception code:{1}", rc, exceptionCode);
                return rc;
            }
            return rc;
        }


        /// <summary>
        /// Clears directory where remote running scripts are stored (default - Appliance/temp/RemoteScript-{IP} )
        /// </summary>
        /// <param name="currentTmp"></param>
        /// <param name="batchFileType"></param>
        /// <param name="logger"></param>
        static private void DeleteTemporaryFiles(string currentTmp, string batchFileType, AgentLog logger)
        {
            // At log level 5 nothing is deleted, so the script and output files stay on disk.
            // DeleteTemporaryDirectory applies the same rule.
            if (logger.LogLevel == 5)
            {
                if (logger.IsDebugEnabled)
                    logger.Debug("RemoteExecutionWrapper.DeleteTemporaryFiles: Log level 5, temporary files are not deleted");
                return;
            }

            // delete /w ipaddres/temp/RemoteScript-{IP} content
            if (logger.IsWarnEnabled)
                logger.WarnFormat("RemoteExecutionWrapper.DeleteTemporaryFiles: Clean-up {0} directory {1}.", batchFileType, currentTmp);

            try
            {
                // Only files directly in the folder are removed. An exception stops the loop,
                // leaving the remaining files, and is only logged.
                string[] files = System.IO.Directory.GetFiles(currentTmp);
                foreach (string file in files)
                {
                    if (logger.IsDebugEnabled) logger.DebugFormat("RemoteExecutionWrapper.DeleteTemporaryFiles: deleting: {0}", file);
                    System.IO.File.Delete(file);
                }
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                    logger.ErrorFormat("RemoteExecutionWrapper.DeleteTemporaryFiles: Unable to clean-up {0} directory. Exception: {1}", currentTmp, e.Message);
            }
        }

        /// <summary>
        /// Removes directory used for bat-file scripts processing
        /// </summary>
        /// <param name="currentTmp"></param>
        /// <param name="logger"></param>
        private static void DeleteTemporaryDirectory(string currentTmp, AgentLog logger)
        {
            // The folder is kept at log level 5, matching DeleteTemporaryFiles, whose files would
            // still be inside it.
            if (logger.LogLevel == 5)
            {
                if (logger.IsDebugEnabled)
                    logger.DebugFormat("RemoteExecutionWrapper.DeleteTemporaryDirectory: Log level 5, The directory {0} is not deleted", currentTmp);
                return;
            }

            // delete /w ipaddres/temp/RemoteScript-{IP}
            if (logger.IsWarnEnabled) logger.WarnFormat("RemoteExecutionWrapper.DeleteTemporaryDirectory: Delete directory {0}.", currentTmp);
            try
            {
                // Directory.Delete without the recursive flag throws if any file remains, for
                // example when the file cleanup failed. That exception is caught and logged.
                if (System.IO.Directory.Exists(currentTmp))
                    System.IO.Directory.Delete(currentTmp);
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                    logger.ErrorFormat("RemoteExecutionWrapper.DeleteTemporaryDirectory: Unable to delete {0} directory. Exception: {1}", currentTmp, e.Message);
            }
        }

        /// <summary>
        /// Gets value of command prompt output, line: "name: value"
        /// </summary>
        /// <param name="fullString"></param>
        /// <returns></returns>
        private static string ReturnParameterValue(string fullString)
        {
            // Returns the trimmed text after the first colon, or "" when there is none or the
            // colon is first. Example: "Description . . : Foo" gives "Foo", and "Key : a:b" gives
            // "a:b".
            string value = "";
            int index = fullString.IndexOf(':');
            if (index > 0 && fullString.Length > index)
            {
                value = fullString.Substring(index + 1).Trim();
            }
            return value;
        }

        private static string ClearIP(string value)
        {
            // Truncates at the first character that is neither a digit nor a dot. "1.2(Preferred)"
            // becomes "1.2", an IPv6 value starting with a letter becomes "", and an empty input
            // returns "".
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != '.' && (value[i] < '0' || value[i] > '9'))
                {
                    value = value.Substring(0, i); // ignore IPv6
                    break;
                }
            }
            return value;
        }

        #endregion

        #region ExecuteOSDiscoveryLocal, ExecuteNetworkDiscoveryLocal
        /// <summary>
        /// Executes discovery and repack the results in case of old discovery system is used with the system discovery.
        /// </summary>
        /// <param name="theOSData">The property bag to receive any native OS discovery results.</param>
        public static bool ExecuteOSDiscoveryLocal(Dictionary<string, string> theOSData, AgentLog logger)
        {
            // The values describe the machine running this code, not a remote target. theOSData is
            // not cleared first, and ReportedOS is fixed.
            if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteOSDiscoveryLocal started");

            bool rc = false;
            try
            {
                // No infomation about OSType (win NT, win2000, etc) can be found
                CimHelper.AddDataValue(theOSData, "ReportedOS", "Microsoft Windows");
                CimHelper.AddDataValue(theOSData, "Version", Environment.OSVersion.Version.ToString());
                rc = true;
            }
            catch (Exception e)
            {
                // ReportedOS is still supplied on failure, but false is returned.
                CimHelper.AddDataValue(theOSData, "ReportedOS", "Microsoft Windows");
                if (logger.IsErrorEnabled)
                    logger.ErrorFormat("RemoteExecutionWrapper.ExecuteOSDiscoveryLocal: cannot get OS info. Exception: {0}", e.Message);
            }

            if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteOSDiscoveryLocal finished");

            return rc;
        }

        /// <summary>
        /// Executes discovery NetworkInfo and repack the results in case of old discovery system is used with the system discovery.
        /// </summary>
        /// <param name="alNACs">The property bag to receive NAC property bags.</param>
        /// <param name="alNetAdapters">The property bag to receive network adapters property bags.</param>
        public static bool ExecuteNetworkDiscoveryLocal(List<Dictionary<string, string>> alNACs, List<Dictionary<string, string>> alNetAdapters, AgentLog logger)
        {
            // Adds one nac dictionary and one netAdap dictionary per adapter, appended in the same
            // iteration. Entries at the same index in the two lists therefore describe the same
            // adapter.
            bool rc = false;

            if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteNetworkDiscoveryLocal started");

            try
            {
                // These are placeholders that are replaced for each adapter that passes the type
                // filter.
                Dictionary<string, string> nacBagProperties = new Dictionary<string, string>();
                Dictionary<string, string> netAdapBagProperties = new Dictionary<string, string>();

                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

                //Default Filter out Loopback, Tunnel and Unknown adapters. 
                foreach (NetworkInterface netadapter in adapters)
                {
                    // Loopback, Tunnel and Unknown interfaces are skipped. Every other type is
                    // reported, whether or not it is up.
                    if (netadapter.NetworkInterfaceType != NetworkInterfaceType.Loopback
                        && netadapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                        && netadapter.NetworkInterfaceType != NetworkInterfaceType.Unknown)
                    {
                        nacBagProperties = new Dictionary<string, string>();
                        netAdapBagProperties = new Dictionary<string, string>();
                        // Braces are stripped from the interface Id, so "{ABC}" becomes "ABC".
                        CimHelper.AddDataValue(netAdapBagProperties, "AdapterID", Regex.Replace(netadapter.Id, "[\\{\\}]", ""));  // indexed name for netadapters

                        // AdapterType is always present but left empty.
                        CimHelper.AddDataValue(nacBagProperties, "AdapterType", "");

                        IPInterfaceProperties ipProperties = netadapter.GetIPProperties();

                        PhysicalAddress address = netadapter.GetPhysicalAddress();
                        byte[] bytes = address.GetAddressBytes();
                        // Each byte becomes two uppercase hex digits joined by colons, so bytes
                        // 0x0A and 0x1B give "0A:1B". An adapter with no hardware address yields
                        // "".
                        string macAddress = string.Join(":", bytes.Select(x => x.ToString("X2")));

                        CimHelper.AddDataValue(nacBagProperties, "MACAddress", macAddress);
                        CimHelper.AddDataValue(netAdapBagProperties, "MACAddress", macAddress);
                        CimHelper.AddDataValue(nacBagProperties, "Description", netadapter.Description);
                        CimHelper.AddDataValue(netAdapBagProperties, "Description", netadapter.Description);

                        // get network parameters
                        IPAddressCollection ipdnsaddrCol = ipProperties.DnsAddresses;
                        // IPv6 link-local, multicast, site-local and Teredo addresses are dropped.
                        // IPv4 and other IPv6 addresses are kept, joined with ", ".
                        string ipdnsaddrColResult = string.Join<IPAddress>(", ", ipdnsaddrCol.Where(addr => !addr.IsIPv6LinkLocal && !addr.IsIPv6Multicast && !addr.IsIPv6SiteLocal && !addr.IsIPv6Teredo));
                        CimHelper.AddDataValue(nacBagProperties, "DNSServer", ipdnsaddrColResult);

                        IPAddressCollection ipdhcpaddrCol = ipProperties.DhcpServerAddresses;
                        string ipdhcpaddrColResult = string.Join<IPAddress>(", ", ipdhcpaddrCol.Where(addr => !addr.IsIPv6LinkLocal && !addr.IsIPv6Multicast && !addr.IsIPv6SiteLocal && !addr.IsIPv6Teredo)); 
                        // ignore other types of addresses
                        CimHelper.AddDataValue(nacBagProperties, "DHCPServer", ipdhcpaddrColResult);

                        // This applies the same IPv6 filter to the adapter's unicast addresses,
                        // joined with ", ".
                        string ipUnicastColResult = string.Join<IPAddress>(", ", ipProperties.UnicastAddresses.Where(addr => !addr.Address.IsIPv6LinkLocal && !addr.Address.IsIPv6Multicast && !addr.Address.IsIPv6SiteLocal && !addr.Address.IsIPv6Teredo)
                                .Select(x => x.Address));
                        if (ipUnicastColResult != null) ipUnicastColResult = ipUnicastColResult.Trim();

                        CimHelper.AddDataValue(nacBagProperties, "IPAddresses", ipUnicastColResult);

                        // Gateway is filled only by this local path. The ipconfig parser never
                        // sets it.
                        string gatewayListResult = string.Join<IPAddress>(", ", ipProperties.GatewayAddresses.Where(addr => !addr.Address.IsIPv6LinkLocal && !addr.Address.IsIPv6Multicast && !addr.Address.IsIPv6SiteLocal && !addr.Address.IsIPv6Teredo)
                                .Select(x => x.Address));
                        CimHelper.AddDataValue(nacBagProperties, "Gateway", gatewayListResult);

                        alNACs.Add(nacBagProperties);
                        alNetAdapters.Add(netAdapBagProperties);
                    }
                }

                // The lists are not cleared on entry, so entries the caller already had also make
                // this true.
                if (alNACs.Count > 0 || alNetAdapters.Count > 0)
                    rc = true;
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                    logger.ErrorFormat("RemoteExecutionWrapper.ExecuteNetworkDiscoveryLocal: cannot get network info. Exception: {0}", e.Message);
            }

            if (logger.IsDebugEnabled) logger.Debug("RemoteExecutionWrapper.ExecuteNetworkDiscoveryLocal finished");

            return rc;
        }

        #endregion
    }
}
