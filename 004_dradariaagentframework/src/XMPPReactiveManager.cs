/*
 * Talks to a separate helper process through .NET Remoting over an IPC channel. The single
 * Instance registers a client channel and gets a proxy when it is built.
 * StartAgentXMPPReactiveManager then launches the helper or adopts a running one, and the other
 * public methods forward requests through the proxy. Each forwarding method sends a fixed
 * request-name string plus its argument and turns any exception into a logged error and a false or
 * default result, so callers never see remoting exceptions. The process handle kept by Start is
 * what Stop falls back to killing and what Status reads the Id from.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;

using log4net;

using dradaria.agent.XMPPReactiveInterface;

namespace dradaria.agent.framework
{
    namespace XMPPReactiveManager{
        public class XMPPReactiveManager
        {
            /// <summary>
            /// Process name without the .exe extension. It is used both to look for an already
            /// running helper and to build the path of the executable to launch.
            /// </summary>
            private const string xmppReactiveManagerName = "BrabeTo";
            IpcClientChannel ipcChannel = null;
            /// <summary>
            /// Proxy from Activator.GetObject. Creating it does not contact the helper, so an
            /// absent or unreachable helper shows up only as an exception from the first remote
            /// call, which each wrapper below catches.
            /// </summary>
            IXMPPReactiveInterface remotingObject = null;
            /// <summary>
            /// Set either to the process Start launched or to the first running process found by
            /// name. It stays null until StartAgentXMPPReactiveManager reaches one of those
            /// branches, and both Status and Stop depend on it.
            /// </summary>
            private Process XMPPReactiveManagerProcess;

            /// <summary>
            /// Private so that Instance is the only object; a failure in Init therefore fails the
            /// type initializer.
            /// </summary>
            private XMPPReactiveManager()
            {
                Init();
            }

            private void Init()
            {
                try
                {
                    // Registering a second channel with the same name throws, which is why
                    // construction happens only once through Instance.
                    // The binary formatter is the provider a null one stands for (Mono does not
                    // take null).
                    ipcChannel = new IpcClientChannel("reactive", new BinaryClientFormatterSinkProvider());
                    // The second argument asks for a secured channel, so the helper's server
                    // channel must also be secured or calls will fail. Mono's channel is not
                    // securable and refuses it (the type is tested at run time: the reference
                    // assembly's type is securable).
                    ChannelServices.RegisterChannel(ipcChannel, (object)ipcChannel is ISecurableChannel);
   
                    //Access remoting object
                    remotingObject = (IXMPPReactiveInterface)Activator.GetObject(
                        typeof(IXMPPReactiveInterface),
                        "ipc://XMPPReactiveManagerIpcChannel/RemotingObject"
                        );
                }
                catch (Exception)
                {
                    // Rethrows unchanged, so a channel registration failure propagates out of the
                    // constructor and out of the Instance initializer.
                    throw;
                }
            }

            /// <summary>
            /// Forwards obj to the helper's XMPPRequest. Returns false only when the remote call
            /// throws, and true both on success and when there is no proxy. A null logger only
            /// suppresses logging.
            /// </summary>
            public bool XMPPRequest(IAgentLog logger, object obj)
            {
                bool succ = true;

                try
                {              
                        if (remotingObject != null)
                        {
                            remotingObject.XMPPRequest("dradaria.agent.ReactiveManagement.XMPPRequest", obj);                   
                        }           
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("XMPPRequest: Exception: " + e.Message);
                    }
                    succ = false;
                }
                return succ;
            }

            /// <summary>
            /// Asks the helper to send its ongoing requests. StartAgentXMPPReactiveManager calls
            /// this only when it finds the helper already running, not after launching a new one.
            /// The debug line is written only if the remote call returned without throwing.
            /// </summary>
            public bool SendOngoingRequests(IAgentLog logger)
            {
                bool succ = true;

                try
                {
                    //****** SEND the message ******
                    if (remotingObject != null)
                    {
                        remotingObject.SendOngoingRequests("dradaria.agent.ReactiveManagement.TriggerSendOngoingRequests");
                        if (logger != null && logger.IsDebugEnabled)
                        {
                            logger.Debug("TriggerSendOngoingRequests started");
                        }
                    }
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("TriggerSendOngoingRequests: Exception: " + e.Message);
                    }
                    succ = false;
                }
                return succ;
            }

            /// <summary>
            /// Pushes the current user name from HttpBindClient.Instance to the helper. The value
            /// is read at call time, so calling this again after the name changes sends the new
            /// one.
            /// </summary>
            public bool XMPPUserName(IAgentLog logger)
            {
                bool succ = true;

                try
                {
                    //access the reactive remoting object and set the XMPP user name
                    if (remotingObject != null)
                    {
                        remotingObject.XMPPUserName("dradaria.agent.ReactiveManagement.XMPPUserName", framework.xmpp.HttpBindClient.Instance.XMPPUserName);
                        if (logger != null && logger.IsDebugEnabled)
                        {
                            logger.DebugFormat("XMPPUserName: {0}", framework.xmpp.HttpBindClient.Instance.XMPPUserName);
                        }
                    }
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("XMPPUserName: Exception: " + e.Message);
                    }
                    succ = false;
                }
                return succ;
            }

            /// <summary>
            /// Sends the helper the path of a "config" folder beside the agent's base directory;
            /// for example, a base directory of X\Agent\bin gives X\Agent\config. It is private and
            /// runs from StartAgentXMPPReactiveManager on each start that gets past the launch or
            /// adopt step.
            /// </summary>
            private bool AgentConfigPath(IAgentLog logger)
            {
                bool succ = true;

                try
                {
                    DirectoryInfo di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                    // If the base directory is a root, Parent is null and this throws; the catch
                    // turns that into a logged false.
                    string configPath = Path.Combine(di.Parent.FullName, "config");
                    
                    //access the reactive remoting object and set agent config folder path
                    if (remotingObject != null)
                    {                      
                        remotingObject.AgentConfigPath("dradaria.agent.ReactiveManagement.AgentConfigPath", configPath);
                        if (logger != null && logger.IsDebugEnabled)
                        {
                            logger.DebugFormat("AgentConfigPath: {0}",configPath);
                        }
                    }
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("AgentConfigPath: Exception: " + e.Message);
                    }
                    succ = false;
                }
                return succ;
            }


            /// <summary>
            /// The Update methods all share one shape: obj is passed to the helper as is, and the
            /// result is false only if the remote call throws.
            /// </summary>
            public bool UpdateLogLevel(IAgentLog logger, object obj)
            {
                bool succ = true;

                try
                {
                    //****** SEND the request ******
                    if (remotingObject != null)
                    {
                        remotingObject.UpdateLogLevel("dradaria.agent.ReactiveManagement.UpdateLogLevel", obj);
                    }
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("UpdateLogLevel: Exception: " + e.Message);
                    }
                    succ = false;
                }
                return succ;
            }

            /// <summary>
            /// Same pattern as UpdateLogLevel, under its own request name.
            /// </summary>
            public bool UpdateDirectSupportActionTimeout(IAgentLog logger, object obj)
            {
                bool succ = true;

                try
                {
                    //****** SEND the request ******
                    if (remotingObject != null)
                    {
                        remotingObject.UpdateDirectSupportActionTimeout("dradaria.agent.ReactiveManagement.UpdateDirectSupportActionTimeout", obj);
                    }
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("UpdateDirectSupportActionTimeout: Exception: " + e.Message);
                    }
                    succ = false;
                }
                return succ;
            }


            /// <summary>
            /// Same pattern as UpdateLogLevel, under its own request name.
            /// </summary>
            public bool UpdateWebsocketProtocol(IAgentLog logger, object obj)
            {
                bool succ = true;
                try
                {
                    //****** SEND the request ******
                    if (remotingObject != null)
                    {
                        remotingObject.UpdateWebsocketProtocol("dradaria.agent.ReactiveManagement.UpdateWebsocketProtocol", obj);
                    }
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("UpdateWebsocketProtocol: Exception: " + e.Message);
                    }
                    succ = false;
                }

                return succ;
            }

            public bool UpdateServerConfig(IAgentLog logger, object obj)
            {
                bool succ = true;

                try
                {
                    //****** SEND the request ******
                    if (remotingObject != null)
                    {
                        remotingObject.UpdateServerConfig("dradaria.agent.ReactiveManagement.UpdateServerConfig", obj);
                    }
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("UpdateServerConfig: Caught exception: " + e.Message);
                    }
                    succ = false;
                }

                return succ;
            }

            public bool UpdateCredentialConfig(IAgentLog logger, object obj)
            {
                bool succ = true;

                try
                {
                    //****** SEND the request ******
                    if (remotingObject != null)
                    {
                        remotingObject.UpdateCredentialConfig("dradaria.agent.ReactiveManagement.UpdateCredentialConfig", obj);
                    }
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("UpdateCredentialConfig: Caught exception: " + e.Message);
                    }
                    succ = false;
                }

                return succ;
            }


            /// <summary>
            /// Makes sure the helper is running, then hands it the config path and user name. If no
            /// process with the helper's name exists, it launches one and waits for it; otherwise
            /// it adopts the first match and asks it to resend ongoing requests. Any exception is
            /// logged and swallowed, and one thrown during launch skips the two follow-up sends,
            /// whose results are ignored.
            /// </summary>
            public void StartAgentXMPPReactiveManager(AgentLog logger)
            {
                if (logger != null && logger.IsDebugEnabled)
                {
                    logger.Debug("StartAgentXMPPReactiveManager: in");
                }
                try
                {
                    Process[] reactiveProcessArray;
                    // Matches by process name only, so any running process with this name counts
                    // as the helper, not just one this agent launched.
                    reactiveProcessArray = Process.GetProcessesByName(xmppReactiveManagerName);

                    if (reactiveProcessArray.Length == 0)
                    {
                        string reactiveArgs = "";
                        //arg for start in debug mode
                        if (System.Diagnostics.Debugger.IsAttached)
                        {
                            // Passes "Debug" to the helper only when a debugger is attached to
                            // this process; otherwise the argument string stays empty.
                            reactiveArgs = "Debug";
                        }

                        //Start the Reactive process...
                        string reactiveDirPath = dradaria.agent.framework.util.Utility.GetBinFolder();
                        DirectoryInfo di = new DirectoryInfo(reactiveDirPath);
                        DirectoryInfo di2 = di.Parent;
                        DirectoryInfo di3 = di2.Parent;
                        // Goes two levels up from the bin folder and then down into Reactive\bin;
                        // for example, a bin folder of X\Agent\bin yields X\Reactive\bin.
                        reactiveDirPath = Path.Combine(di3.FullName, @"Reactive\bin");

                        ProcessStartInfo reactiveProcessInfo =
                                    new ProcessStartInfo(reactiveDirPath + @"\" + xmppReactiveManagerName + ".exe",reactiveArgs);
                        XMPPReactiveManagerProcess = new Process();

                        // Redirecting standard output requires UseShellExecute to be false, and
                        // CreateNoWindow keeps the helper from opening a console.
                        reactiveProcessInfo.UseShellExecute = false;
                        reactiveProcessInfo.CreateNoWindow = true;
                        reactiveProcessInfo.RedirectStandardOutput = true;

                        XMPPReactiveManagerProcess.StartInfo = reactiveProcessInfo;

                        XMPPReactiveManagerProcess.Start();

                        //read off the first line of output from the reactive process
                        XMPPReactiveManagerProcess.StandardOutput.ReadLine();

                        // The ReadLine above blocks until the helper writes its first line or
                        // closes its output. With this 1500 ms pause, the config path and user
                        // name are sent only after that.
                        Thread.Sleep(1500);
                    }
                    else
                    {
                        // Only the first match is kept, and SendOngoingRequests runs on this path
                        // alone.
                        XMPPReactiveManagerProcess = reactiveProcessArray[0];
                        SendOngoingRequests(logger);
                    }
                    //set the config folder and the XMPP user name
                    AgentConfigPath(logger);
                    XMPPUserName(logger);
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("StartAgentXMPPReactiveManager: Exception: " + e.Message);
                    }
                }
            }

            /// <summary>
            /// Asks the helper to stop through the proxy. The process is killed only when that
            /// remote call throws, and nothing is done when the proxy is null. Errors from Kill,
            /// including one from a null process field, are ignored.
            /// </summary>
            public void StopAgentXMPPReactiveManager(AgentLog logger)
            {
                try
                {
                    //****** SEND the StopProcess request ******
                    if (remotingObject != null)
                    {
                        remotingObject.Stop("dradaria.agent.ReactiveManagement.ProcessStop");
                    }
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("StopAgentXMPPReactiveManager: Exception: " + e.Message);
                    }
                    try
                    {
                        XMPPReactiveManagerProcess.Kill();
                    }
                    catch
                    {
 
                    }
                }
            }


            //returns the process Id of the reactive process
            //returns -1 for no process started..
            public int StatusAgentXMPPReactiveManager(AgentLog logger)
            {
                // Stays -1 when no process was ever recorded (the null field throws and is caught)
                // or when reading Id fails.
                int ret = -1;
                try
                {
                   ret =  XMPPReactiveManagerProcess.Id;
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("StatusAgentXMPPReactiveManager: Exception: " + e.Message);
                    }
                }
                return ret;
            }

            /// <summary>
            /// Returns the helper's answer. False is also returned when there is no proxy or the
            /// call fails, so a false result does not tell those cases apart from an idle helper.
            /// </summary>
            public bool IsReactiveInProgress(IAgentLog logger)
            {
                bool inProgres = false;
                try
                {
                    //access the reactive remoting object and ask whether a reactive request is in progress
                    if (remotingObject != null)
                    {
                        inProgres = remotingObject.InProgress("dradaria.agent.ReactiveManagement.ReactiveInfo");
                    }
                }
                catch (Exception e)
                {
                    if (logger != null && logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("IsReactiveInProgress: Caught exception: " + e.Message);
                    }
                }

                return inProgres;
            }

            /// <summary>
            /// Created when the class is first used. An exception from Init surfaces here as a
            /// TypeInitializationException, and later accesses fail the same way.
            /// </summary>
            public static readonly XMPPReactiveManager Instance = new XMPPReactiveManager();
        }
    }
}
