using System; //Console, EventArgs
using System.Collections; //Hashtable
using System.Runtime.Remoting.Channels.Ipc; //IpcChannel
using System.Runtime.Remoting.Channels; //ChannelServices
using System.Diagnostics;
using System.Threading;
using dradaria.agent.CommandPromptManagerInterface;

namespace dradaria.agent.framework.CommandPromptManager
{
    /// <summary>
    /// Client side of a hidden helper process that hosts a command console. All calls go over an
    /// IPC channel named after the sid. Members are instance-based, but the channel registration in
    /// Init is process-wide.
    /// </summary>
    public class CommandPromptManager : Object
    {
        private IpcClientChannel ipcChannel;
        private ICommandPromptManagerRemotingObject remotingObject = null;
        private Process CommandPromptManagerManagerProcess;
        private string sid;
        private string commandPromptManagerName = "";

        public CommandPromptManager(string sid)
        {
            // The helper is chosen by OS bitness, not by the bitness of this process. A 32-bit
            // agent on a 64-bit OS still starts the 64-bit helper.
            if (Environment.Is64BitOperatingSystem)
            {
                commandPromptManagerName = "DaldaLor64";
            }
            else
            {
                commandPromptManagerName = "DaldaLor32";
            }
            Init(sid);
        }

        private void Init(string _sid)
        {
            try
            {
                sid = _sid;
                // The channel is named by the sid. A second instance with the same sid in one
                // process makes RegisterChannel throw, and the constructor then fails.
                // The binary formatter is what a null provider stands for, and security is asked
                // for where the channel can give it: Mono's IPC channel takes no null provider and
                // is not securable.
                ipcChannel = new IpcClientChannel(sid, new BinaryClientFormatterSinkProvider());
                ChannelServices.RegisterChannel(ipcChannel, (object)ipcChannel is ISecurableChannel);
                // GetObject only builds a proxy and does not contact the helper. Every remote call
                // therefore fails until StartCommandPromptManager has a helper listening at this
                // URI.
                remotingObject = (ICommandPromptManagerRemotingObject)Activator.GetObject(typeof(ICommandPromptManagerRemotingObject), "ipc://CommandPromptIpcChannel" + sid + "/RemotingObject");
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged, so construction fails whenever the channel
                // cannot be registered.
                throw;
            }
        }

        public Hashtable GetConsoleParams(IAgentLog logger)
        {
            try
            {
                if (remotingObject != null)
                {
                    // Every remote method receives a fixed command string as its first argument.
                    // The helper is presumably routing on that string, so these literals must
                    // match its side exactly.
                    return remotingObject.GetConsoleParams("dradaria.agent.CommandPromptManager.ConsoleInfoInfoGet");
                }
            }
            catch (Exception ex)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("GetConsoleParams: Exception: " + ex.Message);
                }
            }
            // Any failure, including a missing proxy, returns a table with status "failed" instead
            // of null. Callers can therefore always index the result.
            return new Hashtable() { { "status", "failed" } };
        }

        public bool SetConsoleParams(Hashtable t, IAgentLog logger)
        {
            bool bRet = false;
            try
            {
                if (remotingObject != null)
                {
                    bRet = remotingObject.SetConsoleParams("dradaria.agent.CommandPromptManager.ConsoleInfoInfoSet", t);
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("SetConsoleParams: Exception: " + ex.Message);
                }
            }
            return bRet;
        }

        public bool SendSpecialKey(Hashtable t, IAgentLog logger)
        {
            bool bRet = false;
            try
            {
                if (remotingObject != null)
                {
                    // Special keys go through SetConsoleParams with a different command string
                    // rather than through a dedicated remote method.
                    bRet = remotingObject.SetConsoleParams("dradaria.agent.CommandPromptManager.SendSpecialKey", t);
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("SendSpecialKey: Exception: " + ex.Message);
                }
            }
            return bRet;
        }

        public bool GenerateConsoleCtrlEvent(uint ctrlKey, IAgentLog logger)
        {
            bool bRet = false;
            try
            {
                if (remotingObject != null)
                {
                    bRet = remotingObject.GenerateConsoleCtrlEvent("dradaria.agent.CommandPromptManager.GenerateConsoleCtrlEvent", ctrlKey);
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("SendCtrlKeyKey: Exception: " + ex.Message);
                }
            }
            return bRet;
        }

        public bool SendAltKey(Hashtable t, IAgentLog logger)
        {
            bool bRet = false;
            try
            {
                if (remotingObject != null)
                {
                    bRet = remotingObject.SetConsoleParams("dradaria.agent.CommandPromptManager.SendAltKey", t);
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("SendAltKey: Exception: " + ex.Message);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Returns the helper's process id, or -1 on failure. If nPinOther names a live process,
        /// that process is adopted. Only its existence is checked, not that it is the helper.
        /// </summary>
        public int StartCommandPromptManager(int nPinOther, IAgentLog logger, bool bTest)
        {
            int nStart = -1;
            try
            {
                Process processOtherCommandPromptManager = null;
                try
                {
                    processOtherCommandPromptManager = Process.GetProcessById(nPinOther);
                }
                catch { }

                if (processOtherCommandPromptManager == null)
                {
                    string startPathCommandPromptManager = AppDomain.CurrentDomain.BaseDirectory;
                    ProcessStartInfo startInfo = null;
                    if (Debugger.IsAttached || bTest)
                    {
                        string localFileAdd = " ";
                        if (bTest)
                        {
                            // In test runs the path is cut at the first "\Test" past index 0 and
                            // redirected to deploy\Release\bin. If there is no such segment, the
                            // base directory stays unchanged.
                            int a = startPathCommandPromptManager.IndexOf(@"\Test", 0, StringComparison.OrdinalIgnoreCase);
                            if (a > 0)
                            {
                                startPathCommandPromptManager = startPathCommandPromptManager.Substring(0, a);
                                startPathCommandPromptManager += @"\deploy\Release\bin";
                                localFileAdd += "Test";
                            }
                        }
                        // The two spaces before "Debug" are part of the argument string the helper
                        // receives.
                        startInfo = new ProcessStartInfo(startPathCommandPromptManager + @"\" + commandPromptManagerName + ".exe", sid + "  Debug" + localFileAdd);
                    }
                    else
                    {
                        startInfo = new ProcessStartInfo(startPathCommandPromptManager + @"\" + commandPromptManagerName + ".exe", sid);
                    }

                    if (Debugger.IsAttached)
                    {
                        // Console.WriteLine treats the first string as a format, so sid is passed
                        // but never printed.
                        Console.WriteLine("Executable path (framework): " + startPathCommandPromptManager + @"\" + commandPromptManagerName + ".exe", sid);
                    }
                    CommandPromptManagerManagerProcess = new Process();
                    startInfo.UseShellExecute = false;
                    startInfo.CreateNoWindow = true;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    CommandPromptManagerManagerProcess.StartInfo = startInfo;
                    CommandPromptManagerManagerProcess.Start();

                    // Fixed two-second wait so the helper can open its IPC server before the first
                    // call. A slower start leaves the first calls failing and logged, not retried.
                    Thread.Sleep(2000);
                }
                else
                {
                    CommandPromptManagerManagerProcess = processOtherCommandPromptManager;
                    if (Debugger.IsAttached)
                    {
                        Console.WriteLine("StartCommandPromptManager: already running");
                    }
                }
                // In both branches the pid is returned as it was started or found. It is not
                // checked that the helper is still running.
                nStart = CommandPromptManagerManagerProcess.Id;
            }
            catch (Exception ex)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("StartCommandPromptManager: Exception: " + ex.Message);
                }
                if (Debugger.IsAttached)
                {
                    Console.WriteLine("StartCommandPromptManager: Exception: " + ex.Message);
                }
            }
            return nStart;
        }

        public void StopAgentCommandPromptManager(IAgentLog logger)
        {
            try
            {
                if (remotingObject != null)
                {
                    // The helper is told to stop before the channel is unregistered. After
                    // unregistering, the proxy can no longer reach it.
                    remotingObject.Stop("dradaria.agent.CommandPromptManager.ProcessStop");
                }

                if (ipcChannel != null)
                {
                    // The proxy field is left set, so later calls fail and get logged. If Stop
                    // throws, the channel stays registered.
                    ChannelServices.UnregisterChannel(ipcChannel);
                }
            }
            catch (Exception ex)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("StopAgentCommandPromptManager: Exception: " + ex.Message);
                }
            }
        }

        public void SendText2CommandPromptManager(string txt, IAgentLog logger)
        {
            try
            {
                if (remotingObject != null)
                {
                    remotingObject.SendText2Console("dradaria.agent.CommandPromptManager.ConsoleSend", txt);
                }
            }
            catch (Exception ex)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("SendText2CommandPromptManager: Exception: " + ex.Message);
                }
            }
        }

        public byte[] GetBufferCommandPromptManager(bool bFromTop, IAgentLog logger)
        {
            try
            {
                if (remotingObject != null)
                {
                    return remotingObject.GetConsoleBuffer("dradaria.agent.CommandPromptManager.ConsoleReceive", bFromTop);
                }
            }
            catch (Exception ex)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("GetBufferCommandPromptManager: Exception: " + ex.Message);
                }
            }
            // Null means no proxy or a failed call. An empty buffer from the helper is passed
            // through as returned.
            return null;
        }

        public ushort[] GetAttributesCommandPromptManager(bool bFromTop, IAgentLog logger)
        {
            try
            {
                if (remotingObject != null)
                {
                    return remotingObject.GetConsoleAttributes("dradaria.agent.CommandPromptManager.ConsoleAttributes", bFromTop);
                }
            }
            catch (Exception ex)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("GetAttributesCommandPromptManager: Exception: " + ex.Message);
                }
            }
            return null;
        }

        public int StatusAgentCommandPromptManager(IAgentLog logger)
        {
            int nStatus = -1;
            try
            {
                // Throws NullReferenceException before StartCommandPromptManager has assigned the
                // process. That is caught here and reported as -1.
                if (!CommandPromptManagerManagerProcess.HasExited)
                {
                    nStatus = CommandPromptManagerManagerProcess.Id;
                }
            }
            catch (Exception ex)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("StatusAgentCommandPromptManager: Exception: " + ex.Message);
                }
            }
            return nStatus;
        }
    }
}
