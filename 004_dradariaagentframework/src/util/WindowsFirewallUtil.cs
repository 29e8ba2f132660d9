/*
 * Manages Windows Firewall inbound rules for TCP ports and for program executables by building
 * netsh.exe argument strings and running them as child processes. Each public operation checks its
 * input, then issues the same change in both the advfirewall context and the older firewall
 * context. Each form sits in its own try block, so a failure in one does not stop the other.
 * Adding a port or a program first runs the matching delete, so the new rule replaces any old one
 * instead of sitting beside it. Commands run through one of two launchers: impersonation with the
 * stored account when both user name and password are set, otherwise a hidden direct process.
 */
using System;
using System.Linq;
using dradaria.agent.framework.Communication.APC;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Holds optional credentials for the life of the instance. The single-argument constructor
    /// leaves them null, so every command from such an instance takes the direct, non-impersonated
    /// path.
    /// </summary>
    public class WindowsFirewallUtil
    {

        private const string SPACE = " ";
        /// <summary>
        /// Stripped from every caller-supplied name and program path before they are wrapped in
        /// quotes. A value like My"App becomes MyApp and cannot close the quoted netsh argument
        /// early.
        /// </summary>
        private const string DOUBLEQUOTE = "\"";
        /// <summary>
        /// Only the executable name goes here. The netsh context, advfirewall or firewall, travels
        /// at the start of each argument string.
        /// </summary>
        private const string COMMAND = "netsh.exe";
        private string m_userName;
        /// <summary>
        /// Set by SeparateDomainAndUserName and left empty when the account has no backslash; the
        /// failure log uses that emptiness to choose its message format.
        /// </summary>
        private string m_domain;
        /// <summary>
        /// Together with m_userName, this decides the launch path: impersonation needs both
        /// non-empty, and a null or empty value in either sends every command to the direct
        /// launcher.
        /// </summary>
        private string m_password;
        private AgentLog logger;
        /// <summary>
        /// 1 × 60 × 1000 = 60,000 ms, the wait limit passed to WaitForExit and to
        /// Impersonator.Launch for each netsh run.
        /// </summary>
        private int oneMinutesInMilliseconds = 1 * 60 * 1000;

        public WindowsFirewallUtil(string IN_domainAndUserName, string IN_password, AgentLog IN_logger)
        {
            SeparateDomainAndUserName(IN_domainAndUserName);
            m_password = IN_password;
            logger = IN_logger;
        }

        /// <summary>
        /// Credential-free instance: m_userName and m_password stay null, so every netsh command
        /// runs under the current process account.
        /// </summary>
        public WindowsFirewallUtil(AgentLog IN_logger)
        {
            logger = IN_logger;
        }

        /// <summary>
        /// Examples: CORP\alice gives domain CORP and user alice. A bare alice skips the split and
        /// keeps domain empty. \alice splits into an empty first element, so the domain is empty
        /// and the user is alice. A\B\C keeps A as domain and B as user, and the remaining parts
        /// are dropped.
        /// </summary>
        private void SeparateDomainAndUserName(string domainAndUserName)
        {
            try
            {
                // These defaults are already the result for input without a backslash, so only the
                // backslash case needs to overwrite them.
                m_userName = domainAndUserName;
                m_domain = "";
                string separatorString = @"\";
                if (domainAndUserName.Contains(separatorString))
                {
                    char separator = '\\';
                    string[] userArray = domainAndUserName.Split(separator);

                    if (userArray.Length > 1)
                    {
                        m_domain = userArray[0];
                        m_userName = userArray[1];
                    }
                }
            }
            catch (Exception exception)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat(" *** ERROR: Failed to separate domain and user name. Error: {0} ", exception.Message);
                }
            }
        }

        /// <summary>
        /// Ports 0 through 65535 inclusive and a non-empty name are accepted; anything else is only
        /// logged. Example: port 8080 and name My"App produce advfirewall firewall add rule
        /// name="MyApp" dir=in protocol=TCP localport=8080 action=allow. This is followed by
        /// firewall add portopening TCP 8080 "MyApp" enable all.
        /// </summary>
        public void OpenTCPPortOnFirewall(int port, string name)
        {
            try
            {
                if (port >= 0 && port <= 65535 && !string.IsNullOrEmpty(name))
                {
                    // Clearing first keeps repeated calls from leaving two rules with the same
                    // name and port. DeleteTCPPortOnFirewall repeats the range and name check
                    // itself.
                    DeleteTCPPortOnFirewall(port, name);

                    //New
                    try
                    {
                        //"advfirewall firewall add rule name="WSP" dir=in protocol=TCP localport=7100 action=allow",
                        string NEW_COMMAND_LINE =
                            string.Format(@"advfirewall firewall add rule name=""{0}"" dir=in protocol=TCP localport={1} action=allow",
                            name.Replace(DOUBLEQUOTE, string.Empty), port.ToString());

                        if (logger.IsInfoEnabled)
                            logger.InfoFormat(" Executing new firewall command to add rule:  {0} {1}", COMMAND, NEW_COMMAND_LINE);

                        // Both values non-empty selects impersonation. The launchers catch and log
                        // their own exceptions, so the surrounding catch mostly sees failures
                        // while building the string or logging.
                        if (!string.IsNullOrEmpty(m_userName) && !string.IsNullOrEmpty(m_password))
                            //Open port With Credentials
                            LaunchProcessWithCredentials(COMMAND, NEW_COMMAND_LINE);
                        else
                            //Open port Without Credentials
                            LaunchProcessWithoutCredentials(COMMAND, NEW_COMMAND_LINE);
                    }
                    catch (Exception ex)
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.ErrorFormat("Failed to create firewall rule using new command. Error: {0}", ex.Message);
                        }
                    }

                    //Old
                    try
                    {
                        // deprecated command 
                        //netsh firewall add portopening TCP 7100 "WSP" enable all
                        string OLD_COMMAND_LINE = string.Format(@"firewall add portopening TCP {0} ""{1}"" enable all", port.ToString(), name.Replace(DOUBLEQUOTE, string.Empty));

                        // The older-context form runs whether or not the advfirewall form above
                        // succeeded, because each is tried independently.
                        if (logger.IsInfoEnabled)
                            logger.InfoFormat(" Executing old firewall command to add rule:  {0} {1}", COMMAND, OLD_COMMAND_LINE);

                        if (!string.IsNullOrEmpty(m_userName) && !string.IsNullOrEmpty(m_password))
                            //Open port With Credentials
                            LaunchProcessWithCredentials(COMMAND, OLD_COMMAND_LINE);
                        else
                            //Open port Without Credentials
                            LaunchProcessWithoutCredentials(COMMAND, OLD_COMMAND_LINE);
                    }
                    catch (Exception ex)
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.ErrorFormat("Failed to create firewall rule using old command. Error: {0}", ex.Message);
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        // Also reached for a null name. The port is logged as given, for example
                        // -1 or 70000.
                        logger.ErrorFormat("Failed to create firewall rule for port: {0} and name: {1}, because port or name was invalid.", port, name);
                    }
                }
            }
            catch (Exception exception)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("Failed to create firewall rule for port: {0} and name: {1} Error: {2}", port, name, exception.Message);
                }
            }
        }

        /// <summary>
        /// Issues three deletions for the port, each in its own try block. The first removes the
        /// advfirewall rule matching both the caller's name and the port. The second removes an
        /// advfirewall rule literally named TCP on that port. The third removes the older-context
        /// port opening on that port.
        /// </summary>
        public void DeleteTCPPortOnFirewall(int port, string name)
        {
            if (port >= 0 && port <= 65535 && !string.IsNullOrEmpty(name))
            {
                //New
                try
                {
                    //advfirewall firewall delete rule name=WSP protocol=TCP localport=7100

                    string NEW_COMMAND_LINE = string.Format(@"advfirewall firewall delete rule name=""{0}"" protocol=TCP localport={1}",
                        name.Replace(DOUBLEQUOTE, string.Empty), port.ToString());

                    if (logger.IsInfoEnabled)
                        logger.InfoFormat(" Executing new firewall command to delete rule:  {0} {1}", COMMAND, NEW_COMMAND_LINE);

                    if (!string.IsNullOrEmpty(m_userName) && !string.IsNullOrEmpty(m_password))
                        //Delete rule With Credentials
                        LaunchProcessWithCredentials(COMMAND, NEW_COMMAND_LINE);
                    else
                        //Delete rule Without Credentials
                        LaunchProcessWithoutCredentials(COMMAND, NEW_COMMAND_LINE);
                }
                catch (Exception ex)
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("Failed to delete firewall rule using new command: {0}", ex.Message);
                    }
                }

                //New2
                try
                {
                    // The rule name here is the fixed text TCP, not the caller's name. For port
                    // 8080 this yields advfirewall firewall delete rule name=TCP protocol=TCP
                    // localport=8080.
                    string NEW_COMMAND_LINE = @"advfirewall firewall delete rule name=TCP protocol=TCP localport=" + port;
                    if (logger.IsInfoEnabled)
                        logger.InfoFormat(" Executing new firewall command to delete rule (cleanup old):  {0} {1}", COMMAND, NEW_COMMAND_LINE);

                    if (!string.IsNullOrEmpty(m_userName) && !string.IsNullOrEmpty(m_password))
                        //Delete rule With Credentials
                        LaunchProcessWithCredentials(COMMAND, NEW_COMMAND_LINE);
                    else
                        //Delete rule Without Credentials
                        LaunchProcessWithoutCredentials(COMMAND, NEW_COMMAND_LINE);
                }
                catch (Exception ex)
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("Failed to delete firewall rule using new command: {0}", ex.Message);
                    }
                }

                //Old
                try
                {
                    //firewall delete portopening protocol=TCP port=7100
                    string OLD_COMMAND_LINE = @"firewall delete portopening protocol=TCP port=" + port;

                    // The older context is addressed by protocol and port only, so the port
                    // opening on that port is removed whatever name it was created with.
                    if (logger.IsInfoEnabled)
                        logger.InfoFormat(" Executing old firewall command to delete rule:  {0} {1}", COMMAND, OLD_COMMAND_LINE);

                    if (!string.IsNullOrEmpty(m_userName) && !string.IsNullOrEmpty(m_password))
                        //Delete rule With Credentials
                        LaunchProcessWithCredentials(COMMAND, OLD_COMMAND_LINE);
                    else
                        //Delete rule Without Credentials
                        LaunchProcessWithoutCredentials(COMMAND, OLD_COMMAND_LINE);
                }
                catch (Exception ex)
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("Failed to delete firewall rule using old command: {0}", ex.Message);
                    }
                }
            }
            else
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("Failed to delete firewall rule for port: {0} and name: {1}, because port or name was invalid.", port, name);
                }
            }

        }

        /// <summary>
        /// The older command removes the entry by program path, while the advfirewall command
        /// removes by rule name alone. That second command deletes rules carrying that name even if
        /// they point at another executable. Example: program C:\Apps\svc.exe gives firewall delete
        /// allowedprogram program="C:\Apps\svc.exe". Both arguments must be non-empty or nothing
        /// runs.
        /// </summary>
        public void DeleteProgram(string program, string name)
        {
            try
            {
                if (!string.IsNullOrEmpty(program) && !string.IsNullOrEmpty(name))
                {
                    //Old
                    try
                    {
                        // netsh firewall delete allowedprogram program="%programpath%" 
                        string OLD_COMMAND_LINE = @"firewall delete allowedprogram program=""" + program.Replace(DOUBLEQUOTE, string.Empty) + @"""";

                        // Here the older form runs before the advfirewall form, the reverse of the
                        // add methods. Each runs regardless of the other's outcome.
                        if (logger.IsInfoEnabled)
                            logger.InfoFormat(" Executing old firewall command to delete rule:  {0} {1}", COMMAND, OLD_COMMAND_LINE);

                        if (!string.IsNullOrEmpty(m_userName) && !string.IsNullOrEmpty(m_password))
                            //Delete rule With Credentials
                            LaunchProcessWithCredentials(COMMAND, OLD_COMMAND_LINE);
                        else
                            //Delete rule Without Credentials
                            LaunchProcessWithoutCredentials(COMMAND, OLD_COMMAND_LINE);
                    }
                    catch (Exception ex)
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.ErrorFormat("Failed to delete firewall rule using old command: {0}", ex.Message);
                        }
                    }

                    //New
                    try
                    {
                        // netsh advfirewall firewall delete rule name="%programname%" 
                        string NEW_COMMAND_LINE = @"advfirewall firewall delete rule name=""" + name.Replace(DOUBLEQUOTE, string.Empty) + @"""";

                        // Only the name is sent, with quotes stripped and then re-added around it.
                        if (logger.IsInfoEnabled)
                            logger.InfoFormat(" Executing new firewall command to delete rule:  {0} {1}", COMMAND, NEW_COMMAND_LINE);

                        if (!string.IsNullOrEmpty(m_userName) && !string.IsNullOrEmpty(m_password))
                            //Delete rule With Credentials
                            LaunchProcessWithCredentials(COMMAND, NEW_COMMAND_LINE);
                        else
                            //Delete rule Without Credentials
                            LaunchProcessWithoutCredentials(COMMAND, NEW_COMMAND_LINE);
                    }
                    catch (Exception ex)
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.ErrorFormat("Failed to delete firewall rule using new command: {0}", ex.Message);
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("Failed to delete firewall rule for program: {0} and name: {1}, because program or name was invalid.", program, name);
                    }
                }
            }
            catch (Exception exception)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("Failed to delete firewall rule for program: {0} and name: {1} Error: {2}", program, name, exception.Message);
                }
            }
        }

        /// <summary>
        /// Calls DeleteProgram first so the add below replaces any existing rule of that name or
        /// path; that call repeats the non-empty checks. Example: name Svc and program
        /// C:\Apps\svc.exe give advfirewall firewall add rule name="Svc" dir=in action=allow
        /// program="C:\Apps\svc.exe". This is followed by firewall add allowedprogram
        /// program="C:\Apps\svc.exe" name="Svc" mode=ENABLE profile=all.
        /// </summary>
        public void EnableProgram(string program, string name)
        {
            try
            {
                if (!string.IsNullOrEmpty(program) && !string.IsNullOrEmpty(name))
                {
                    //delete any existing firewall rules
                    DeleteProgram(program, name);

                    //New
                    try
                    {
                        //netsh.exe advfirewall firewall add rule name="WSP Remote Control " dir=in action=allow program="%30%\bin\_Remoting.exe"
                        string NEW_COMMAND_LINE = @"advfirewall firewall add rule name=""" + name.Replace(DOUBLEQUOTE, string.Empty) + @""" dir=in action=allow program=""" + program.Replace(DOUBLEQUOTE, string.Empty) + @"""";

                        // The advfirewall rule is inbound only and not tied to a port. It allows
                        // whatever the named executable listens on.
                        if (logger.IsInfoEnabled)
                            logger.InfoFormat(" Executing new firewall command to add rule:  {0} {1}", COMMAND, NEW_COMMAND_LINE);

                        if (!string.IsNullOrEmpty(m_userName) && !string.IsNullOrEmpty(m_password))
                            //Allow program With Credentials
                            LaunchProcessWithCredentials(COMMAND, NEW_COMMAND_LINE);
                        else
                            //Allow program Without Credentials
                            LaunchProcessWithoutCredentials(COMMAND, NEW_COMMAND_LINE);
                    }
                    catch (Exception ex)
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.ErrorFormat("Failed to create firewall rule using new command. Error: {0}", ex.Message);
                        }
                    }

                    //Old
                    try
                    {
                        // netsh firewall add allowedprogram program="%programpath%" name="%programname%" mode=ENABLE profile=all
                        string OLD_COMMAND_LINE = @"firewall add allowedprogram program=""" + program.Replace(DOUBLEQUOTE, string.Empty) + @""" name=""" + name.Replace(DOUBLEQUOTE, string.Empty) + @""" mode=ENABLE profile=all";

                        // The older form enables the program for all profiles and runs after the
                        // advfirewall form, whatever that form's outcome.
                        if (logger.IsInfoEnabled)
                            logger.InfoFormat(" Executing old firewall command to add rule:  {0} {1}", COMMAND, OLD_COMMAND_LINE);

                        if (!string.IsNullOrEmpty(m_userName) && !string.IsNullOrEmpty(m_password))
                            //Allow program With Credentials
                            LaunchProcessWithCredentials(COMMAND, OLD_COMMAND_LINE);
                        else
                            //Allow program Without Credentials
                            LaunchProcessWithoutCredentials(COMMAND, OLD_COMMAND_LINE);
                    }
                    catch (Exception ex)
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.ErrorFormat("Failed to create firewall rule using old command. Error: {0}", ex.Message);
                        }
                    }
                }
                else
                {
                    if (logger.IsErrorEnabled)
                    {
                        // Also reached when either argument is null, since IsNullOrEmpty covers
                        // both cases.
                        logger.ErrorFormat("Failed to create firewall rule for program: {0} and name: {1}, because program or name was invalid.", program, name);
                    }
                }
            }
            catch (Exception exception)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("Failed to create firewall rule for program: {0} and name: {1} Error: {2}", program, name, exception.Message);
                }
            }

        }

        /// <summary>
        /// Runs netsh directly under the current process account, hidden, without the shell. A
        /// start failure, such as netsh.exe not being found, is logged and swallowed, so the caller
        /// moves on to its next command.
        /// </summary>
        private void LaunchProcessWithoutCredentials(string cmd, string cmdLine)
        {
            try
            {
                string output = string.Empty;

                //Created the process start information
                System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo(cmd);
                processStartInfo.Arguments = cmdLine;
                // Shell execution must be off for RedirectStandardError to be allowed.
                processStartInfo.UseShellExecute = false;
                // Only standard error is redirected; standard output is left attached to this
                // process.
                processStartInfo.RedirectStandardError = true;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                //Started the process
                System.Diagnostics.Process process = System.Diagnostics.Process.Start(processStartInfo);

                //allow the process to run
                output = process.StandardError.ReadToEnd();
                bool ended = false;
                // WaitForExit returns false if the process is still running after 60,000 ms. The
                // branches below depend only on that result, and netsh's exit code is not read
                // here.
                ended = process.WaitForExit(oneMinutesInMilliseconds);

                if (!ended)
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat(" *** ERROR LaunchProcessWithoutCredentials() process timed out.");

                    }
                }
                else
                {
                    if (logger.IsInfoEnabled)
                    {
                        logger.Info("LaunchProcessWithoutCredentials() Process execution finished successfully.");
                    }
                }

            }
            catch (Exception exp)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("LaunchProcessWithoutCredentials().. Process start Error: {0}", exp.Message);
                }
            }
        }

        /// <summary>
        /// Impersonates the stored account, then hands the command to Impersonator.Launch with the
        /// one-minute limit, an empty working directory, an empty variable name and the logger. The
        /// return value is logged as the command's return code. If impersonation fails, nothing is
        /// launched and only the failure is logged. Exceptions are logged and swallowed, as in the
        /// direct launcher.
        /// </summary>
        private void LaunchProcessWithCredentials(string cmd, string cmdLine)
        {
            try
            {
                // Holds -1 until Launch assigns its result. It is logged only on the path where
                // Launch actually ran.
                int returnValue = -1;
                string COMMAND_OUTPUT = string.Empty;
                string CURRENT_DIRECTORY = string.Empty;
                string ENV_VARIABLE_NAME = string.Empty;
                int CMD_SHOW_MODE = 1;

                // The using block disposes the Impersonator whether Launch returns normally or
                // throws.
                using (Impersonator impersonator = new Impersonator())
                {
                    // Receives the user and domain parts split by the constructor, not the
                    // combined account string.
                    if (impersonator.ImpersonateValidUser(m_userName, m_domain, m_password))
                    {
                        returnValue = impersonator.Launch(CMD_SHOW_MODE, ENV_VARIABLE_NAME, cmd, cmdLine, CURRENT_DIRECTORY, oneMinutesInMilliseconds, ref COMMAND_OUTPUT, logger);

                        if (logger.IsInfoEnabled)
                        {
                            logger.InfoFormat(" After executing firewall command return code was: {0}", returnValue);
                        }
                    }
                    else
                    {
                        if (logger.IsErrorEnabled)
                        {
                            // An empty domain means the account was given without a backslash, so
                            // only the user name is shown.
                            if (string.IsNullOrEmpty(m_domain))
                            {
                                logger.ErrorFormat(" *** ERROR: Failed to impersonate with user: " + m_userName);
                            }
                            else
                            {
                                logger.ErrorFormat(" *** ERROR: Failed to impersonate with user: {0}\\{1} ", m_domain, m_userName);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("LaunchProcessWithCredentials()..  Process start Error: {0}", exp.Message);
                }
            }
        }

        /// <summary>
        /// Opens the port reported by APCRemotingChannel.Instance under the rule name WSP. It uses
        /// a credential-free instance, so the netsh commands run as whatever account starts this
        /// process.
        /// </summary>
        public static void Main(string[] args)
        {
            // Wraps a log4net logger for this type; the two further constructor arguments are
            // passed as null.
            AgentLog iLogger = new AgentLog(log4net.LogManager.GetLogger(typeof(WindowsFirewallUtil)),null,null);
            WindowsFirewallUtil client     = new WindowsFirewallUtil(iLogger);

            // OpenTCPPortOnFirewall logs its own failures, so Main returns normally whether or not
            // the rule was created.
            client.OpenTCPPortOnFirewall(APCRemotingChannel.Instance.Port, "WSP");
        }

    }
}
