/*
 * Provides three lookups by IP address, named after the commands NetServerTransportEnum,
 * NAGetMacFromNetbios and GetMacFromIpNetTable, each in two forms. The Internal methods call
 * NASafeInvokeProvider in this process. The others run NaSafeExec.exe with a command name, an
 * output file path and the quoted address, wait up to 60 seconds through
 * NaSafeInvokeProcessLauncher, then parse key=value lines from that file. Both forms of an
 * operation take the same static lock, so calls for one operation run one at a time, while
 * different operations can overlap. The temporary output file is deleted before each launch and
 * again in finally.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using NASafeInvoke;
using System.IO.Compression;
using System.Management;

namespace dradaria.agent.framework.util
{
    public class NASafeInvoke
    {
        /// <summary>
        /// In seconds. LaunchProcess turns it into 60000 ms and kills the child if it runs longer.
        /// </summary>
        const int timeout = 60;
        /// <summary>
        /// One lock per operation, shared by that operation's Internal and out-of-process forms.
        /// </summary>
        private static readonly object NETTransPortLock = new object();
        private static readonly object GetRealMacLock = new object();
        private static readonly object GetMacFromIpNetTableLock = new object();

        /// <summary>
        /// A new GUID per call gives each launch its own file, na&lt;guid&gt;.txt in the agent temp
        /// folder, so overlapping operations do not read each other's output.
        /// </summary>
        public static string GetTempFilePath()
        {
            return Path.Combine(Utility.GetTempFolder(), @"na" + Guid.NewGuid() + @".txt");
        }

        public static string GetSafeExecPath()
        {
            return Path.Combine(Utility.GetBinFolder(),  @"NaSafeExec.exe");
        }

        /// <summary>
        /// Swallows all errors, so cleanup inside a finally cannot replace the caller's result with
        /// an exception.
        /// </summary>
        public static void DeleteFile(string filename)
        {
            try
            {
                if(File.Exists(filename))
                    File.Delete(filename);
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// A null agent log yields an EmptyLogger, so callers can log unconditionally; otherwise a
        /// ProductLogger forwards to the given log.
        /// </summary>
        public static ILogger InitLogger(IAgentLog agentLogger)
        {
            ILogger logger = null;
            if (agentLogger == null)
            {
                logger = new EmptyLogger();
            }
            else
            {
                logger = new ProductLogger() { AgentLogger = agentLogger };
            }
            return logger;
        }

        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\') + "\"";
        }

        /// <summary>
        /// In-process form: a provider return code of 0 counts as success, and the ref values hold
        /// whatever the provider wrote.
        /// </summary>
        public static bool NETTransPortNewInternal(string ipaddr, ref string domain, ref string computerName, ref string macAddresses, ref uint exceptionCode)
        {
            uint result = 0;
            lock (NETTransPortLock)
            {
                result = NASafeInvokeProvider.NetServerTransportEnum(ipaddr, ref domain, ref computerName, ref macAddresses, ref exceptionCode);
            }
            return result == 0;
        }

        /// <summary>
        /// Overload without a log; messages go to an EmptyLogger.
        /// </summary>
        public static bool NETTransPortNew(string ipaddr, ref string domain, ref string computerName, ref string macAddresses, ref uint exceptionCode)
        {
            return NETTransPortNew(ipaddr, ref domain, ref computerName, ref macAddresses, ref exceptionCode, null);
        }

        public static bool NETTransPortNew(string ipaddr, ref string domain, ref string computerName, ref string macAddresses, ref uint exceptionCode, IAgentLog agentLogger)
        {
            // Outputs are cleared first, so on any failure the caller gets empty strings, false
            // and an exceptionCode of zero. This path never writes exceptionCode afterwards.
            bool result = false;
            exceptionCode = 0;

            lock (NETTransPortLock)
            {
                domain = String.Empty;
                computerName = String.Empty;
                macAddresses = String.Empty;

                ILogger logger = InitLogger(agentLogger);


                string tempfile = GetTempFilePath();

                try
                {
                    string exe = string.Format("\"{0}\"", GetSafeExecPath());
                    string args = string.Format(@"-c NetServerTransportEnum -o ""{0}"" {1}", tempfile, QuoteArgument(ipaddr));

                    var naLauncher = new NaSafeInvokeProcessLauncher();
                    logger.Log(@"exe:[{0}] args:[{1}", exe, args);
                    // Removes any file at that path before launch, so whatever is read afterwards
                    // came from this run.
                    DeleteFile(tempfile);
                    var processResult = naLauncher.LaunchProcess(exe, args, timeout, logger);

                    // Any non-zero exit, including the -1 the launcher reports when the child
                    // cannot be started, skips parsing and leaves result false.
                    if (processResult.ExitCode == 0)
                    {
                        if (File.Exists(tempfile))
                        {
                            string[] lines = File.ReadAllLines(tempfile);
                            if (lines != null && lines.Length > 0)
                            {
                                foreach (var line in lines)
                                {
                                    // Splits on every '=' and drops empty pieces. So "domain=CORP"
                                    // gives [domain, CORP], "domain=" gives one token and is
                                    // skipped, and "a=b=c" keeps only b as the value.
                                    var tokens = line.Split(new[] {'='}, StringSplitOptions.RemoveEmptyEntries);

                                    if (tokens != null && tokens.Length > 1)
                                    {
                                        // Keys compare case-insensitively and unknown keys are
                                        // ignored. A repeated key overwrites the earlier value,
                                        // and result turns true once any known key is found.
                                        if (String.Compare(tokens[0], "allmacs", true) == 0)
                                        {
                                            macAddresses = tokens[1].Trim();
                                            logger.Log("NetServerTransportEnum: found mac(s):{0}", macAddresses);
                                            result = true;
                                        }
                                        else if (String.Compare(tokens[0], "domain", true) == 0)
                                        {
                                            domain = tokens[1].Trim();
                                            logger.Log("NetServerTransportEnum: found domain:{0}", domain);
                                            result = true;
                                        }
                                        else if (String.Compare(tokens[0], "computername", true) == 0)
                                        {
                                            computerName = tokens[1].Trim();
                                            logger.Log("NetServerTransportEnum: found computername:{0}",
                                                       computerName);
                                            result = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        logger.Log("ExitCode:{0}", processResult.ExitCode);
                    }
                }
                catch (Exception ex1)
                {
                    // Exceptions are reported through the logger and not rethrown; outputs set
                    // before the exception stay set.
                    logger.Report("NetServerTransportEnum", ex1);
                }
                finally
                {
                    DeleteFile(tempfile);
                }
            }

            return result;
        }

        /// <summary>
        /// In-process form; the provider's boolean is returned unchanged.
        /// </summary>
        public static bool GetRealMacNEWInternal(string ipaddr, ref string macAddress, ref uint exceptionCode)
        {
            bool result = false;
            lock (GetRealMacLock)
            {
                result = NASafeInvokeProvider.NAGetMacFromNetbios(ipaddr, ref macAddress, ref exceptionCode);
            }
            return result;
        }


        /// <summary>
        /// Overload without a log; messages go to an EmptyLogger.
        /// </summary>
        public static bool GetRealMacNEW(string ipaddr, ref string macAddress, ref uint exceptionCode)
        {
            return GetRealMacNEW(ipaddr, ref macAddress, ref exceptionCode, null);
        }

        public static bool GetRealMacNEW(string ipaddr, ref string macAddress, ref uint exceptionCode, IAgentLog agentLogger)
        {
            bool result = false;
            exceptionCode = 0;
            // Outputs reset first, so a failed call returns an empty MAC and an exceptionCode of
            // zero.
            macAddress = String.Empty;

            lock (GetRealMacLock)
            {
                ILogger logger = InitLogger(agentLogger);
                string tempFile = GetTempFilePath();

                try
                {
                    string exe = GetSafeExecPath();
                    // Same launch-and-read sequence as NETTransPortNew, with the command
                    // NAGetMacFromNetbios.
                    string args = string.Format(@"-c NAGetMacFromNetbios -o ""{0}"" {1}", tempFile, QuoteArgument(ipaddr));

                    var naLauncher = new NaSafeInvokeProcessLauncher();
                    logger.Log(@"exe:[{0}] args:[{1}", exe, args);
                    DeleteFile(tempFile);
                    var processResult = naLauncher.LaunchProcess(exe, args, timeout, logger);

                    if (processResult.ExitCode == 0)
                    {
                        if (File.Exists(tempFile))
                        {
                            string[] lines = File.ReadAllLines(tempFile);
                            if (lines != null && lines.Length > 0)
                            {
                                foreach (var line in lines)
                                {
                                    var tokens = line.Split(new[] {'='}, StringSplitOptions.RemoveEmptyEntries);

                                    // Only the first line whose key is mac, in any case, counts;
                                    // the loop stops there, so later mac lines are ignored.
                                    if (tokens != null && tokens.Length > 1 &&
                                        String.Compare(tokens[0], "mac", true) == 0)
                                    {
                                        macAddress = tokens[1].Trim();
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        logger.Log("ExitCode:{0}", processResult.ExitCode);
                    }
                }
                catch (Exception ex1)
                {
                    logger.Report("NAGetMacFromNetbios", ex1);
                }
                finally
                {
                    DeleteFile(tempFile);
                }
            }

            return result;
        }

        /// <summary>
        /// In-process form, under the same lock as the out-of-process variant.
        /// </summary>
        public static bool GetMacFromIpNetTableNEWInternal(string ipaddr, ref string macAddress, ref uint exceptionCode)
        {
            bool result = false;
            lock (GetMacFromIpNetTableLock)
            {
                result = NASafeInvokeProvider.GetMacFromIpNetTable(ipaddr, ref macAddress, ref exceptionCode);
            }
            return result;
        }


        public static bool GetMacFromIpNetTableNEW(string ipaddr, ref string macAddress, ref uint exceptionCode)
        {
            return GetMacFromIpNetTableNEW(ipaddr, ref macAddress, ref exceptionCode, null);
        }

        public static bool GetMacFromIpNetTableNEW(string ipaddr, ref string macAddress, ref uint exceptionCode, IAgentLog agentLogger)
        {
            bool result = false;
            // Only macAddress is reset here; exceptionCode keeps the caller's value because this
            // path never writes it.
            macAddress = String.Empty;

            lock (GetMacFromIpNetTableLock)
            {
                ILogger logger = InitLogger(agentLogger);
                string tempFile = GetTempFilePath();

                try
                {
                    string exe = GetSafeExecPath();
                    // Command GetMacFromIpNetTable; the file is parsed as in GetRealMacNEW, taking
                    // the first mac line.
                    string args = string.Format(@"-c GetMacFromIpNetTable -o ""{0}"" {1}", tempFile, QuoteArgument(ipaddr));

                    var naLauncher = new NaSafeInvokeProcessLauncher();
                    logger.Log(@"exe:[{0}] args:[{1}", exe, args);
                    DeleteFile(tempFile);
                    var processResult = naLauncher.LaunchProcess(exe, args, timeout, logger);

                    if (processResult.ExitCode == 0)
                    {
                        if (File.Exists(tempFile))
                        {
                            string[] lines = File.ReadAllLines(tempFile);
                            if (lines != null && lines.Length > 0)
                            {
                                foreach (var line in lines)
                                {
                                    var tokens = line.Split(new[] {'='}, StringSplitOptions.RemoveEmptyEntries);

                                    if (tokens != null && tokens.Length > 1 &&
                                        String.Compare(tokens[0], "mac", true) == 0)
                                    {
                                        macAddress = tokens[1].Trim();
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        logger.Log("ExitCode:{0}", processResult.ExitCode);
                    }
                }
                catch (Exception ex1)
                {
                    logger.Report("GetMacFromIpNetTable", ex1);
                }
                finally
                {
                    // Deletes the output file whether or not the launch or the parse succeeded.
                    DeleteFile(tempFile);
                }
            }

            return result;
        }
    }
}
