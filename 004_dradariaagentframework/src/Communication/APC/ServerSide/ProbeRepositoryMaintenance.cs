/*
 * Keeps the agent's probe-facing remoting channel running through a singleton built with the
 * class's static state. Constructing it does four things: it enables the channel if the host has a
 * non-loopback IPv4 address, subscribes to network availability and address changes, and starts a
 * ten-minute timer. Network events switch the channel on or off to match availability. The timer
 * connects to the channel from a throwaway AppDomain and restarts the channel when that test
 * fails. The server side lives in its own AppDomain, created by InitializeAgentProbeCommunication
 * and unloaded by FinalizeAgentProbeCommunication, and the enabled flag records which state is
 * active.
 */
using System;
using dradaria.agent.framework.Configuration;
using log4net;
using log4net.Layout;
using dradaria.agent.framework.util;
using System.Net.NetworkInformation;
using dradaria.agent.framework.Communication.APC.ClientSide;
using System.Reflection;
using System.Net;
using System.Net.Sockets;

namespace dradaria.agent.framework.Communication.APC.ServerSide
{
    public class ProbeRepositoryMaintenance
    {
        private static AgentLog logger = new AgentLog(LogManager.GetLogger(typeof(ProbeRepositoryMaintenance)), null, null);
        /// <summary>
        /// Created during static initialization, so reaching Instance, for example to call the
        /// empty Init, is what runs the private constructor and starts monitoring.
        /// </summary>
        private static readonly ProbeRepositoryMaintenance instance = new ProbeRepositoryMaintenance();

        /// <summary>
        /// Held by testRemoting and both network handlers so that a test, a restart and an
        /// event-driven enable or disable never overlap.
        /// </summary>
        private object lockObject = new object();
        /// <summary>
        /// Handle to the AppDomain hosting ProbeRepositoryServerCalls; null or unloaded means the
        /// server side is not running.
        /// </summary>
        private AppDomainFactory.IAppDomainHandle tcpRemotingAppDomainHandle;
        private TimerReplacement timer;
        /// <summary>
        /// Becomes true only after InitializeAgentProbeCommunication returns, and false again only
        /// after FinalizeAgentProbeCommunication returns.
        /// </summary>
        private bool enabled;

        public static ProbeRepositoryMaintenance Instance
        {
            get { return instance; }
        }
        public void Init()
        {
            //dummy init so as not to save to intialize class
        }

        private ProbeRepositoryMaintenance()
        {  
            // Runs before the event handlers and timer are attached, so it cannot race them.
            EnableCommunicationChannel(IsNetworkAvailable());

            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);

            // 600000 ms is ten minutes between remoting tests, and AutoReset keeps the timer
            // repeating.
            timer = new TimerReplacement("ProbeRepositoryMaintenance", logger, 600000);
            timer.AutoReset = true;
            timer.Elapsed += new IntervalElapsedEventHandler(testRemoting);
            timer.Enabled = true;
        }

        /// <summary>
        /// Does nothing when no network address is available. Otherwise it enables the channel if
        /// needed, then has a client in a separate AppDomain connect back to this machine's channel
        /// to show that it answers.
        /// </summary>
        private void testRemoting()
        {
            lock (lockObject)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("testRemoting:in");
                }

                if (IsNetworkAvailable())
                {
                    // If for some reason network is avaialble but the channel is not ready, enable the channel
                    if (!enabled)
                    {
                        EnableCommunicationChannel(true);
                    }

                    if (enabled)
                    {
                        Type type = typeof(ProbeRepositoryClientCalls);
                        // A new AppDomain is created for each test and unloaded after it, keeping
                        // the client-side remoting setup out of the agent's own domain.
                        AppDomainFactory.IAppDomainHandle appHandle = AppDomainFactory.LoadInNewDomain(Utility.GetDllPath(type), type.FullName);
                        bool success = false;
                        try
                        {
                            try
                            {
                                appHandle.Execute("AllowBranovikChannel", APCRemotingChannel.Instance.Port, 10000, ApplianceConfig.Instance.ApplianceID.ToString());
                                appHandle.Execute("Test", "127.0.0.1", APCRemotingChannel.Instance.Port, APCRemotingChannel.Instance.ContractName);
                                success = true;
                            }
                            catch (TargetInvocationException e)
                            {
                                // When the failure arrives as a TargetInvocationException,
                                // rethrowing its inner exception lets the outer catch blocks match
                                // the real type, such as ConnectionLimitReachedException.
                                if (e.InnerException != null)
                                {
                                    throw e.InnerException;
                                }
                                else
                                {
                                    throw e;
                                }
                            }
                        }
                        catch (ConnectionLimitReachedException)
                        {
                            // Reaching the connection limit means the server answered, so the
                            // channel counts as healthy and is not restarted.
                            success = true;
                        }
                        catch (Exception e)
                        {
                            // Any other failure is logged at Info and leaves success false, which
                            // triggers the restart below.
                            if (logger.IsInfoEnabled)
                            {
                                logger.Info("Remoting test failed: " + e.ToString());
                            }
                        }
                        if (success && logger.IsDebugEnabled)
                        {
                            logger.Debug("Remoting test succeeded");
                        }

                        try
                        {
                            // Unload is attempted whatever the test outcome. A timeout after 30000
                            // ms or an exception is only logged, so the restart still follows.
                            if (!appHandle.Unload(30000) && logger.IsErrorEnabled)
                            {
                                logger.Error("Failed to unload test AppDomain: timed out");
                            }
                        }
                        catch (Exception e)
                        {
                            if (logger.IsErrorEnabled)
                            {
                                logger.Error("Failed to unload test AppDomain: " + e.ToString());
                            }
                        }

                        if (!success)
                        {
                            if (logger.IsInfoEnabled)
                            {
                                logger.Info("Reinitializing communication channel");
                            }
                            // Disabling then enabling unloads the server AppDomain and builds a
                            // new one. If the disable fails, enabled stays true and the enable
                            // call does nothing.
                            EnableCommunicationChannel(false);
                            EnableCommunicationChannel(true);
                        }
                    }
                }
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("testRemoting:out");
                }
            }
        }
        
        /// <summary>
        /// Every address or availability change re-checks IsNetworkAvailable and enables or
        /// disables the channel to match; an event that leaves the state unchanged does nothing.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            lock (lockObject)
            {
                EnableCommunicationChannel(IsNetworkAvailable());
            }
        }
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            lock (lockObject)
            {
                EnableCommunicationChannel(IsNetworkAvailable());
            }
        }
        private void EnableCommunicationChannel(bool enable)
        {
            EnableCommunicationChannel(enable, true);
        }
        /// <summary>
        /// Acts only on a real transition, and the enabled flag changes only after the init or
        /// finalize step returns without throwing. On an exception it logs and, when allowDisable
        /// is true, makes one more call with enable false and allowDisable false, so recursion
        /// stops at one level. After a failed enable, enabled is still false and that call does
        /// nothing; after a failed disable it retries FinalizeAgentProbeCommunication once.
        /// </summary>
        private void EnableCommunicationChannel(bool enable, bool allowDisable)
        {
            try
            {
                if (enable && !enabled)
                {
                    if (logger.IsInfoEnabled)
                    {
                        logger.Info("Communication channel is now enabled");
                    }
                    InitializeAgentProbeCommunication();
                    enabled = true;
                }
                else if (!enable && enabled)
                {
                    if (logger.IsInfoEnabled)
                    {
                        logger.Info("Communication channel is now disabled");
                    }
                    FinalizeAgentProbeCommunication();
                    enabled = false;
                }
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error(String.Format("EnableCommunicationChannel Exception: {0}", e.ToString()));
                }
                if (allowDisable)
                {
                    EnableCommunicationChannel(false, false);
                }
            }
        }
        /// <summary>
        /// Reuses a loaded server AppDomain and creates one only when there is none or the old one
        /// was unloaded. Both Execute calls run every time, so the settings are pushed again even
        /// into a reused domain.
        /// </summary>
        public void InitializeAgentProbeCommunication()
        {
            if (tcpRemotingAppDomainHandle == null || tcpRemotingAppDomainHandle.IsUnloaded())
            {
                Type type = typeof(ProbeRepositoryServerCalls);
                tcpRemotingAppDomainHandle = AppDomainFactory.LoadInNewDomain(Utility.GetDllPath(type), type.FullName);
            }
            
            // Runs before AllowBranovikChannel, so the server domain receives this AppDomain
            // first.
            tcpRemotingAppDomainHandle.Execute("SetProbeAppDomain", AppDomain.CurrentDomain);
            tcpRemotingAppDomainHandle.Execute("AllowBranovikChannel",
                APCRemotingChannel.Instance.Port,
                APCRemotingChannel.Instance.TimeoutMS,
                APCRemotingChannel.Instance.MaxConnections,
                ApplianceConfig.Instance.ApplianceID.ToString(),
                APCRemotingChannel.Instance.Anonymous,
                APCRemotingChannel.Instance.ContractName,
                typeof(ProbeRepositoryServerCalls));
        }
        /// <summary>
        /// Unloads the server AppDomain with a 120-second limit. On timeout it throws and keeps the
        /// handle so a later call can try again; only a completed unload clears it.
        /// </summary>
        public void FinalizeAgentProbeCommunication()
        {
            if (tcpRemotingAppDomainHandle != null && !tcpRemotingAppDomainHandle.IsUnloaded())
            {
                if (!tcpRemotingAppDomainHandle.Unload(120 * 1000))
                {
                    throw new Exception("Unable to finalize remoting channel");
                }
                tcpRemotingAppDomainHandle = null;
            }
        }

        private bool IsNetworkAvailable()
        {
            bool isNetworkAvailable = false;
            string hostName = Dns.GetHostName();
            IPHostEntry hostEntry = Dns.GetHostEntry(hostName);
            foreach(IPAddress address in hostEntry.AddressList)
            {
                if(address.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (String.Compare(address.ToString(), "127.0.0.1", true) != 0)
                    {
                        isNetworkAvailable = true;
                        break;
                    }
                }
            }
            return isNetworkAvailable;
        }
        
    }
}
