/*
 * Tracks the agent's standing with the server as one shared instance. It holds a scan-task status
 * (Status), a discovery status (Status2) and three session ids persisted in ServerConfig. Callers
 * report failed server calls through ProcessError, which turns SOAP message prefixes and web
 * errors into statuses. After Start, a ping timer runs PingTimerCallback, which tries to recover
 * through Ping, SessionHello or an endpoint test and picks the next ping interval from the
 * outcome. GetSessionId hands out cached ids or asks the server for new ones, and a changed
 * positive id raises NewSessionIdReceived. A long not-normal spell or a marker file launches a
 * generated script that stops the service, and an orphaned appliance ends up setting
 * UninstallAgent.
 */
using System;
using System.Net;
using System.Web.Services.Protocols;
using System.IO;
using System.Resources;
using System.Text;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.rpc
{
    /// <summary>
    /// One shared instance is reached through Instance. Writes to Status and Status2 are serialized
    /// by their own locks, and each session id has a lock of its own, which callers can also take
    /// through the public lock properties.
    /// </summary>
    public class StatusMachine : IStatusMachine
    {
        /// <summary>
        /// ProcessError matches these against the start of a SoapException message with StartsWith.
        /// The expired-session text is the exception: it is searched for anywhere in the message
        /// with Contains.
        /// </summary>
        public const string SERVER_CODE_INVALID_SESSION = "4000";
        public const string SERVER_CODE_INVALID_ASSET_DISCOVERY_SESSION = "1504";
        public const string SERVER_CODE_INVALID_APPLIANCE = "3031";
        public const string SERVER_CODE_BUSY = "8400";
        public const string SERVER_CODE_INVALID_VERSION = "4006";
        public const string SERVER_CODE_BUSY_UPGRADE = "1113";
        public const string SERVER_CODE_GENERIC_ERROR = "5000";
        public const string SERVER_CODE_DEVICE_DELETED = "3036";
        public const string SERVER_CODE_SYSTEM_SHUTDOWN = "1111";
        public const string SERVER_CODE_INVALID_BEARER_TOKEN = "3015";
        public const string SERVER_CODE_EXPIRED_SESSION = "SessionID not found or has expired";
        public const string SERVER_CODE_NETWORK_ERROR = "9999";
        /// <summary>
        /// The marker file is looked up in the bin folder on every not-normal tick. While it
        /// exists, DoRemedialAction deletes it and runs the stop script at once, without waiting
        /// for the not-normal time limit.
        /// </summary>
        private string STOP_AGENT_FILE = "simulateforcestop.cfg";
        private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(StatusMachine)));
        // Made after Logger, which the constructor hands to the ping timer.
        private static StatusMachine instance = new StatusMachine();
        /// <summary>
        /// This one proxy makes every server call in this class: Ping, SessionHello and
        /// TestServerEndPoints.
        /// </summary>
        private static ServerProxy proxy = ServerProxy.Instance;

        #region Member Variables
        /// <summary>
        /// Guards the busy-window timestamp and the confirmation flag. The Status setter takes it
        /// while already holding lockStatus. PingTimerCallback takes it on its own and does not set
        /// Status while holding it.
        /// </summary>
        private object lastServerBusyTimeLock = new object();
        /// <summary>
        /// Serializes the Status setter. The getter reads the field without this lock.
        /// </summary>
        private object lockStatus = new object();
        /// <summary>
        /// Serializes the Status2 setter. As with Status, reads are unlocked.
        /// </summary>
        private object lockStatus2 = new object();
        private object lockGetSessionId = new object();
        /// <summary>
        /// This lock, the event-data lock and the upgrade-status lock are not taken inside this
        /// class. They are only handed out through properties so other code can lock on them.
        /// </summary>
        private object applianceActionUpdateLock = new object();
        /// <summary>
        /// Guards the scan-task session id and its refresh. C# monitors are re-entrant, so
        /// GetSessionId and NewSessionIdReceivedOverXMPP can hold it while the ScanTaskSessionId
        /// property locks it again.
        /// </summary>
        private object scanTaskSessionIDLock = new object();
        private readonly object _evendDataSubmitLock = new object();
        private object applianceUpgradeStatusSendLock = new object();
        /// <summary>
        /// PingTimerCallback takes this lock before the interface discovery lock. Any other path
        /// that holds both must use the same order, or two threads could deadlock.
        /// </summary>
        private object assetDiscoverySessionIDLock = new object();
        private object interfaceDiscoSessionIDLock = new object();

        private DateTime ProcessError_sessionIDRecovery_DATETIME = DateTime.MinValue;
        private Object ProcessError_LOCK = new Object();
        #endregion

        /// <summary>
        /// Runs after the static field initializers, so Instance already exists here. It puts the
        /// counters and timestamps into their idle state before any tick reads them.
        /// </summary>
        static StatusMachine()
        {
            Instance.networkErrorCounter = 0;
            Instance.notNormalStatusCounter = 0;
            Instance.lastServerBusyTime = DateTime.MinValue;
            Instance.startTimeNetworkError = DateTime.MinValue;
            Instance.startTimeNotNormalStatus = DateTime.MinValue;
            Instance.startTimeInvalidSessionIDStatus = DateTime.MinValue;
        }

        /// <summary>
        /// The timer is named "Ping", starts at a 1000 ms interval and auto-resets, so the callback
        /// keeps firing every Interval until Stop disposes it. It is only enabled by Start.
        /// </summary>
        private StatusMachine()
        {
            this.pingTask = new dradaria.agent.framework.util.TimerReplacement("Ping", Logger, 1000);
            this.pingTask.Elapsed += new IntervalElapsedEventHandler(PingTimerCallback);
            this.pingTask.AutoReset = true;
        }
        //Note: Event Publisher
        public event NewSessionIdReceivedEventHandler NewSessionIdReceived;
        /// <summary>
        /// Raised from the Status setter when the status goes back to Normal from any other value
        /// once the server-busy wait has elapsed. It runs on the thread that set Status, with
        /// lockStatus held.
        /// </summary>
        public event StatusBackToNormalEventHandler StatusBackToNormal;
        public static StatusMachine Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Enabling the timer is what starts the recovery loop; before this call, nothing in this
        /// class retries on its own.
        /// </summary>
        public void Start()
        {
            if (Logger.IsWarnEnabled)
            {
                Logger.Warn("StatusMachine.Start() begin");
            }
            this.pingTask.Enabled = true;
            if (Logger.IsWarnEnabled)
            {
                Logger.Warn("StatusMachine.Start() end");
            }
        }

        /// <summary>
        /// Disposing the timer ends the ping loop. A failure while disposing is logged and
        /// swallowed, so Stop never throws from here.
        /// </summary>
        public void Stop()
        {
            if (Logger.IsWarnEnabled)
            {
                Logger.Warn("StatusMachine.Stop() begin");
            }
            try
            {
                pingTask.Dispose();
            }
            catch (Exception ex)
            {

                if (Logger.IsErrorEnabled)
                {
                    Logger.Warn("Error in StatusMachine.Stop(): " + ex);
                }
            }
            if (Logger.IsWarnEnabled)
            {
                Logger.Warn("StatusMachine.Stop() end");
            }
        }

        /// <summary>
        /// The applianceID is compared with the configured scan-task, asset-discovery and
        /// interface-discovery ids in that order, and the first match wins. An id that matches none
        /// changes nothing. For discovery, only that service's invalid-session flag is cleared in
        /// Status2.
        /// </summary>
        public void NewSessionIdReceivedOverXMPP(int applianceID, int sessionID)
        {
            if (Logger.IsInfoEnabled)
            {
                Logger.InfoFormat("NewSessionIdReceivedOverXMPP(ApplianceID={0}, SessionID={1}) begin", applianceID, sessionID);

            }

            if (GetApplianceId(ServerProxyType.ScanTask) == applianceID)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("NewSessionIdReceivedOverXMPP() waiting for scanTaskSessionIDLock");
                }

                lock (scanTaskSessionIDLock)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("NewSessionIdReceivedOverXMPP() obtained scanTaskSessionIDLock");
                    }

                    // This goes through the setter. Inside the server-busy wait it ends up as
                    // ServerBusy, and once the status is Stop it is not changed at all.
                    Status = AgentStatus.Normal;
                    ServerConfig.Instance.InvalidToNormalStatusCount++;
                    //NOTE: use this property as a signal to start/continue processing
                    ScanTaskSessionId = sessionID;
                }

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("NewSessionIdReceivedOverXMPP() releasing scanTaskSessionIDLock");
                }
            }
            else if (GetApplianceId(ServerProxyType.AssestDisco) == applianceID)
            {
                lock (assetDiscoverySessionIDLock)
                {
                    // Only the asset part of the discovery state is cleared. The combined state
                    // drops to InvalidInterfaceSession, and other values such as
                    // InvalidAssetAppliance are kept.
                    if (Status2 == AgentStatus2.InvalidAssetSession)
                    {
                        Status2 = AgentStatus2.Normal;
                    }
                    else if (Status2 == AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession)
                    {
                        Status2 = AgentStatus2.InvalidInterfaceSession;
                    }
                    // Setting the id saves it to ServerConfig and, if it changed and is positive,
                    // raises NewSessionIdReceived for asset discovery.
                    AssetDiscoSessionID = sessionID;
                }
            }
            else if (GetApplianceId(ServerProxyType.InterfaceDisco) == applianceID)
            {
                lock (interfaceDiscoSessionIDLock)
                {
                    // This mirrors the asset branch. The combined state drops to
                    // InvalidAssetSession, and the interface session is marked valid.
                    if (Status2 == AgentStatus2.InvalidInterfaceSession)
                    {
                        Status2 = AgentStatus2.Normal;
                    }
                    else if (Status2 == AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession)
                    {
                        Status2 = AgentStatus2.InvalidAssetSession;
                    }
                    InterfaceDiscoSessionID = sessionID;
                }
            }

            if (Logger.IsInfoEnabled)
            {
                Logger.Info("NewSessionIdReceivedOverXMPP() end");
            }
        }

        /// <summary>
        /// Runs on every timer tick. A healthy Status only leads to discovery-session repair. Any
        /// other Status gets one recovery attempt, and the resulting status picks the next
        /// interval. An exception anywhere sets a 60-second retry. A Stop status makes each tick
        /// return at once.
        /// </summary>
        private void PingTimerCallback()
        {
            try
            {
                if (Status == AgentStatus.Stop)
                {
                    return;
                }

                // Once the status has left NetworkError, the error count is cleared, so the next
                // network error counts from 1 again and LogNetworkError records a fresh start
                // time.
                if (Status != AgentStatus.NetworkError && networkErrorCounter != 0)
                {
                    networkErrorCounter = 0;
                    startTimeNetworkError = new DateTime(1970, 1, 1);
                }
                // This is a startup repair, just post a single request to server explicitly to reset the invalid appliance timestamp
                if (Status == AgentStatus.Normal && ApplianceConfig.Instance.InvalidApplianceStartTime != 0L && proxy.Ping(ServerProxyType.ScanTask) == AgentStatus.Normal)
                {
                    // The first qualifying tick only sets the flag, and the persisted timestamp is
                    // cleared on the next one. Clearing therefore needs two successful pings in a
                    // row, unless the InvalidAppliance case already set the flag in this process.
                    // Each such tick makes a real Ping call.
                    if (isPostStartupRun)
                    {
                        ApplianceConfig.Instance.InvalidApplianceStartTime = 0L;
                        ApplianceConfig.Instance.Save();
                    }
                    isPostStartupRun = true;
                }

                // Normal and Normal2 both count as healthy and end the not-normal streak that
                // DoRemedialAction measures.
                if (Status == AgentStatus.Normal || Instance.Status == AgentStatus.Normal2)
                {
                    notNormalStatusCounter = 0;
                    startTimeNotNormalStatus = DateTime.MinValue;

                    // With discovery also normal there is nothing to repair, and the interval is
                    // left as it was.
                    if (Status2 == AgentStatus2.Normal)
                    {
                        return;
                    }

                    // Agent deployments do not repair discovery sessions, so a bad Status2 stays
                    // as it is here.
                    if (ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.agent)
                    {
                        return;
                    }

                    // This only receives the status returned by SessionHello for discovery. It
                    // never feeds back into Status.
                    AgentStatus agentStatusBuf = Status;

                    switch (Status2)
                    {
                        case AgentStatus2.InvalidAssetSession:
                        case AgentStatus2.InvalidInterfaceSession:
                        case AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession:
                            bool assetSessionObtained = false;
                            bool interfaceSessionObtained = false;
                            int assetDiscoverySessionID = -1;
                            int interfaceDiscoverySessionID = -1;

                            lock (assetDiscoverySessionIDLock)
                            {
                                lock (interfaceDiscoSessionIDLock)
                                {
                                    // if required, get new assetdisco session id
                                    if (Status2 == AgentStatus2.InvalidAssetSession || Status2 == AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession)
                                    {
                                        // The flag means a request was made, not that it worked. A
                                        // failed request still has its returned value written
                                        // below, which replaces the cached id.
                                        assetSessionObtained = true;
                                        assetDiscoverySessionID = proxy.SessionHello(ServerProxyType.AssestDisco, out agentStatusBuf);
                                        if (assetDiscoverySessionID > 0)
                                        {
                                            // Example: from the combined state, a good asset id
                                            // leaves InvalidInterfaceSession, so the interface
                                            // block below also runs in the same tick.
                                            if (Status2 == AgentStatus2.InvalidAssetSession)
                                            {
                                                Status2 = AgentStatus2.Normal;
                                            }
                                            else
                                            {
                                                Status2 = AgentStatus2.InvalidInterfaceSession;
                                            }
                                        }
                                    }

                                    // if required, get new interfacedisco session id
                                    if (Status2 == AgentStatus2.InvalidInterfaceSession || Status2 == AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession)
                                    {
                                        interfaceSessionObtained = true;
                                        interfaceDiscoverySessionID = proxy.SessionHello(ServerProxyType.InterfaceDisco, out agentStatusBuf);
                                        if (interfaceDiscoverySessionID > 0)
                                        {
                                            if (Status2 == AgentStatus2.InvalidInterfaceSession)
                                            {
                                                Status2 = AgentStatus2.Normal;
                                            }
                                            else
                                            {
                                                Status2 = AgentStatus2.InvalidAssetSession;
                                            }
                                        }
                                    }

                                    // The ids are stored only after both requests, still under
                                    // both locks. Their setters save them and raise
                                    // NewSessionIdReceived only for ids that changed and are
                                    // positive.
                                    if (assetSessionObtained)
                                    {
                                        AssetDiscoSessionID = assetDiscoverySessionID;
                                    }
                                    if (interfaceSessionObtained)
                                    {
                                        InterfaceDiscoSessionID = interfaceDiscoverySessionID;
                                    }
                                }
                            }

                            break;
                        // Invalid appliance states are not retried; they are logged on every
                        // healthy tick.
                        case AgentStatus2.InvalidAssetAppliance:
                        case AgentStatus2.InvalidInterfaceAppliance:
                            Logger.Error("Reached an unrecoverable InvalidAppliance state...");
                            break;
                        // Any other discovery state, for example a bearer-token state, is reset to
                        // Normal without a server call.
                        default:
                            Status2 = AgentStatus2.Normal;
                            break;
                    }

                    // Once discovery is repaired, the loop goes back to 1 s; otherwise it retries
                    // once a minute.
                    if (Status2 == AgentStatus2.Normal)
                    {
                        pingTask.Interval = 1000;
                    }
                    else
                    {
                        pingTask.Interval = 60000;
                    }
                }
                else
                {
                    // This returns before the not-normal counter and DoRemedialAction, so a
                    // version mismatch neither triggers the stop script nor changes the interval.
                    if (Status == AgentStatus.InvalidApplianceVersion)
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.ErrorFormat("StatusMachine.PingTimerCallback: {0}. The version required by the server is higher than the version of this software [{1}].",
                                AgentStatus.InvalidApplianceVersion,
                                ApplianceConfig.Instance.ApplianceVersion);
                        }
                        // exit,  fatal error - we should not repeat 
                        return;
                    }

                    // Counts consecutive unhealthy ticks; the first one makes DoRemedialAction
                    // record the start of the streak.
                    notNormalStatusCounter++;
                    // This runs before this tick's recovery attempt, so a tick past the time limit
                    // launches the stop script even if its own ping would succeed.
                    DoRemedialAction();
                    int sessionID = -1;
                    // newStatus starts as the current status, so branches that make no server call
                    // keep it. InvalidAppliance, for example, goes straight to the orphan
                    // countdown below.
                    AgentStatus newStatus = Status;

                    if (Instance.Status == AgentStatus.NetworkError)
                    {
                        //check connection to the server
                        newStatus = proxy.Ping(ServerProxyType.ScanTask);

                        //Check the availability of all specified server endpoints
                        if (newStatus == AgentStatus.NetworkError)
                        {
                            // The endpoint test runs only when a plain ping still reports a
                            // network error, and its result becomes the status used for
                            // scheduling.
                            newStatus = proxy.TestServerEndPoints();
                        }
                    }
                    else if (Instance.Status == AgentStatus.InvalidAppliance)
                    {
                        // No server call is made for an invalid appliance; the switch below
                        // handles it through the persisted orphan countdown.
                        Logger.Error("Reached an unrecoverable InvalidAppliance state...");
                    }
                    else if (Instance.Status == AgentStatus.InvalidSession)
                    {
                        //get new session id
                        lock (scanTaskSessionIDLock)
                        {
                            // Status is set straight from the reply, so the setter's busy and Stop
                            // rules apply. The id is stored only when SessionHello does not return
                            // -1.
                            sessionID = proxy.SessionHello(ServerProxyType.ScanTask, out newStatus);
                            Status = newStatus;
                            
                            if (sessionID != -1)
                            {
                                ScanTaskSessionId = sessionID;
                            }
                        }
                    }
                    else if (Instance.Status == AgentStatus.ServerBusy)
                    {
                        //check status from server once every 'server busy wait time'
                        lock (lastServerBusyTimeLock)
                        {
                            // Allow a new server instance to continue if restarting
                            // Issue was that agent would keep ping for 'ServerBusyWaitTime' ms after the agent restart
                            if (!serverBusyStatusConfirmed ||
                                    DateTime.Now > (Instance.lastServerBusyTime + new TimeSpan(0, 0, 0, 0, ApplianceConfig.Instance.ServerBusyWaitTime)))
                            {
                                // Example: with a 30000 ms busy wait, a confirmed busy state and a
                                // busy window that began at 10:00:00, ticks before 10:00:30 skip
                                // the ping and newStatus stays ServerBusy. An unconfirmed state
                                // pings on every tick.
                                newStatus = proxy.Ping(ServerProxyType.ScanTask);
                                if (newStatus == AgentStatus.Normal)
                                {
                                    // this should only clear the lastServerBusyTime if it was not confirmed
                                    if (!serverBusyStatusConfirmed)
                                    {
                                        // Clearing the timestamp makes the setter see the busy
                                        // wait as elapsed, so the Normal set below takes effect at
                                        // once instead of being forced back to ServerBusy.
                                        lastServerBusyTime = DateTime.MinValue;
                                    }
                                }
                                else if (newStatus == AgentStatus.ServerBusy)
                                {
                                    // Once busy is confirmed, pings wait for the full busy window
                                    // measured from lastServerBusyTime.
                                    serverBusyStatusConfirmed = true;
                                }
                            }
                        }
                    }
                    else if (Status == AgentStatus.InvalidBearerToken)
                    {
                        // This returns without touching Status, so the agent stays in this state
                        // and checks again once a minute until something else changes Status.
                        Logger.Error("Invalid bearer token, waiting for acquiring new token...");
                        pingTask.Interval = 60000;
                        return;
                    }
                    else
                    {
                        // Used for all other statuses, such as ServerUpgrading. A Normal reply is
                        // not adopted, so newStatus keeps the current status; only a non-Normal
                        // reply replaces it.
                        AgentStatus tempAgentStatus = proxy.Ping(ServerProxyType.ScanTask);
                        if (AgentStatus.Normal != tempAgentStatus)
                        {
                            newStatus = tempAgentStatus;
                        }
                    }

                    // Only the values listed below get a new interval; any other status keeps the
                    // current interval.
                    switch (newStatus)
                    {
                        case AgentStatus.NetworkError:
                            // The count is raised before LogNetworkError, so a count of 1 is what
                            // marks the start of an outage.
                            networkErrorCounter++;
                            LogNetworkError();

                            // The first two network errors retry after 10 s. After that, the wait
                            // is random between the configured minimum and maximum.
                            if (networkErrorCounter <= 2)
                            {
                                pingTask.Interval = 10000;
                                if (Logger.IsErrorEnabled)
                                {
                                    Logger.ErrorFormat(" *** NOTE *** Network error. Will wait for: {0} milliseconds before reconnecting to the server. Network Error Counter: {1}", pingTask.Interval, networkErrorCounter);
                                }
                            }
                            else
                            {
                                int waitIntervalInMiliSec = ApplianceConfig.Instance.NetworkErrorMinWaitTime;
                                if (ApplianceConfig.Instance.NetworkErrorMaxWaitTime > ApplianceConfig.Instance.NetworkErrorMinWaitTime)
                                {
                                    int difference = ApplianceConfig.Instance.NetworkErrorMaxWaitTime - ApplianceConfig.Instance.NetworkErrorMinWaitTime;
                                    Random rand = new Random();
                                    // Example: a minimum of 60000 and a maximum of 180000 gives
                                    // 60000 plus rand.Next(120000), a value from 60000 to 179999
                                    // ms. If the maximum is not above the minimum, the wait is
                                    // exactly the minimum.
                                    waitIntervalInMiliSec += rand.Next(difference);
                                    if (Logger.IsErrorEnabled)
                                    {
                                        Logger.ErrorFormat(" *** NOTE *** Network error. Will wait for: {0} milliseconds before reconnecting to the server.", waitIntervalInMiliSec);
                                    }

                                }
                                pingTask.Interval = waitIntervalInMiliSec;
                            }
                            break;
                        case AgentStatus.ServerBusy:
                            //Agent should wait the configured server busy time before pinging the server again.
                            pingTask.Interval = ApplianceConfig.Instance.ServerBusyWaitTime;
                            break;
                        case AgentStatus.ServerUpgrading:
                            //Server is upgrading. Agent should wait the configured server busy time before pinging the server again.
                            pingTask.Interval = ApplianceConfig.Instance.ServerBusyWaitTime;
                            break;
                        case AgentStatus.InvalidSession:
                            //Server returned invalid session code. Wait 1 minute before pinging the server again.
                            pingTask.Interval = 60000;
                            break;
                        // Starts or continues a persisted countdown for an appliance the server no
                        // longer knows. It pings every 15 minutes during the check interval, then
                        // about once a day, and finally calls SetAgentToUninstall once the check
                        // interval plus the uninstall wait have passed since the start time.
                        case AgentStatus.InvalidAppliance:
                            if (Logger.IsInfoEnabled)
                            {
                                Logger.Info("PingTimerCallback:InvalidAppliance");
                            }
                            DateTime startTime;
                            // A value below 1 means no countdown has been recorded yet, so now
                            // becomes the start and is saved, which lets the countdown survive
                            // restarts.
                            if (ApplianceConfig.Instance.InvalidApplianceStartTime < 1L)
                            {
                                startTime = DateTime.Now;
                                ApplianceConfig.Instance.InvalidApplianceStartTime = startTime.Ticks;
                                ApplianceConfig.Instance.Save();
                                if (!isPostStartupRun)
                                {
                                    isPostStartupRun = true;
                                }
                            }
                            else
                            {
                                startTime = new DateTime(ApplianceConfig.Instance.InvalidApplianceStartTime);
                                // A saved start time in the future, or more than a year old, is
                                // replaced with now and saved, which restarts the countdown.
                                if (startTime > DateTime.Now || startTime < DateTime.Now.AddYears(-1))
                                {
                                    startTime = DateTime.Now;
                                    ApplianceConfig.Instance.InvalidApplianceStartTime = startTime.Ticks;
                                    ApplianceConfig.Instance.Save();
                                    if (!isPostStartupRun)
                                    {
                                        isPostStartupRun = true;
                                    }
                                }
                            }

                            if (Logger.IsInfoEnabled)
                            {
                                Logger.InfoFormat("PingTimerCallback:InvalidAppliance: startTime: {0}", startTime.ToString());
                            }
                            int waitUninstallOrphanSecs = ApplianceConfig.Instance.WaitUninstallOrphanSecs;
                            int waitUninstallOrphanCheckIntervalSecs = ApplianceConfig.Instance.WaitUninstallOrphanCheckIntervalSecs;
                            // Zero or negative config values fall back to 5 days for the uninstall
                            // wait and 5 hours for the check interval.
                            if (waitUninstallOrphanSecs <= 0)
                            {
                                // default to 5 days
                                waitUninstallOrphanSecs = 5 * 24 * 60 * 60;
                            }
                            if (waitUninstallOrphanCheckIntervalSecs <= 0)
                            {
                                // default to 5 hours
                                waitUninstallOrphanCheckIntervalSecs = 5 * 60 * 60;
                            }

                            TimeSpan timeSpan = DateTime.Now - startTime;
                            TimeSpan checkIntervalSpan = new TimeSpan(0, 0, waitUninstallOrphanCheckIntervalSecs);
                            TimeSpan waitUninstallSpan = new TimeSpan(0, 0, waitUninstallOrphanSecs);
                            if (Logger.IsInfoEnabled)
                            {
                                Logger.InfoFormat("PingTimerCallback:InvalidAppliance: waitUninstallOrphanSecs:{0} waitUninstallOrphanCheckIntervalSecs:{1} timeSpan:{2}", waitUninstallOrphanSecs.ToString(), waitUninstallOrphanCheckIntervalSecs.ToString(), timeSpan.ToString());
                            }
                            // A check interval of 2 s or less skips the 15-minute phase and goes
                            // straight to the daily phase.
                            if (timeSpan < checkIntervalSpan && waitUninstallOrphanCheckIntervalSecs > 2)
                            {
                                pingTask.Interval = 900000;
                                if (Logger.IsInfoEnabled)
                                {
                                    Logger.InfoFormat("PingTimerCallback:InvalidAppliance: reset ping interval to:{0}", pingTask.Interval.ToString());
                                }
                            }
                            else
                            {
                                // From here on, time is measured from the end of the check
                                // interval.
                                timeSpan = timeSpan - checkIntervalSpan;
                                if (Logger.IsInfoEnabled)
                                {
                                    Logger.InfoFormat("PingTimerCallback:InvalidAppliance timeSpan {0} waitUninstallSpan {1}.", timeSpan.ToString(), waitUninstallSpan.ToString());
                                }
                                if (timeSpan < waitUninstallSpan)
                                {
                                    // next ping is a day from the most recent elapsed interval
                                    TimeSpan nextPing = new TimeSpan(timeSpan.Days + 1, 0, 0, 0);
                                    try
                                    {
                                        // Example: check interval 5 h, wait 5 days, 30 h since the
                                        // start. The remaining time is 25 h, the next whole day is
                                        // 48 h, so the interval is 23 h, or 82,800,000 ms. The
                                        // result is never more than one day of milliseconds.
                                        pingTask.Interval = (int)((nextPing - timeSpan).TotalMilliseconds);
                                    }
                                    catch (InvalidCastException)
                                    {
                                        pingTask.Interval = 900000;
                                    }
                                    if (Logger.IsInfoEnabled)
                                    {
                                        Logger.InfoFormat("PingTimerCallback:InvalidAppliance: new ping interval :{0}", pingTask.Interval.ToString());
                                    }
                                }
                                else
                                {
                                    if (Logger.IsInfoEnabled)
                                    {
                                        Logger.InfoFormat("PingTimerCallback:InvalidAppliance: Orphan Appliance - Set UninstallAgent flag to true after {0} secs.", waitUninstallOrphanSecs);
                                    }
                                    // Reached once the time since the start is at least the check
                                    // interval plus the uninstall wait; SetAgentToUninstall still
                                    // applies its attempt limit and cooldown.
                                    SetAgentToUninstall();
                                }
                            }

                            break;
                        // Recovered statuses go back to the 1-second loop.
                        case AgentStatus.Normal:
                            pingTask.Interval = 1000;
                            break;
                        case AgentStatus.Normal2:
                            pingTask.Interval = 1000;
                            break;
                        // This sets the flag and Stop. The Status = newStatus line below is then
                        // ignored by the setter, because it never changes a Stop status, so later
                        // ticks return at once.
                        case AgentStatus.DeviceDeleted:
                            if (Logger.IsWarnEnabled)
                            {
                                Logger.Warn("StatusMachine.PingTimerCallback(): Device was deleted, uninstall appliance");
                            }
                            UninstallAgentReason = "Device was deleted, -  Uninstalling deleted appliance";
                            uninstallAgent = true;
                            Status = AgentStatus.Stop;
                            break;
                    }
                    // The result goes through the setter. Normal or Normal2 inside the busy wait
                    // becomes ServerBusy, Normal2 is stored as Normal, and a Stop status stays
                    // Stop.
                    Status = newStatus;
                    if (Logger.IsInfoEnabled)
                    {
                        Logger.InfoFormat("Current agent status is {0}", Status);
                    }
                }

                if (Logger.IsInfoEnabled)
                {
                    // The interval is divided into whole seconds here, so the logged time can be
                    // up to a second early.
                    Logger.InfoFormat("Next ping will start on {0}", (DateTime.Now + new TimeSpan(0, 0, pingTask.Interval / 1000)).ToString());
                }

            }
            catch (Exception ex)
            {
                // After any unexpected failure the next tick comes in a minute, whatever interval
                // was set before the failure.
                pingTask.Interval = 60000;
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("StatusMachine.PingTimerCallback() Error.", ex);
                }
            }
        }

        /// <summary>
        /// Only logs. The first error of a streak records the start time; later errors log once the
        /// streak reaches RestartOnNetworkErrorAfterMinutes. The actual stop is triggered by
        /// DoRemedialAction.
        /// </summary>
        private void LogNetworkError()
        {

            if (networkErrorCounter == 1)
            {
                startTimeNetworkError = DateTime.Now;
            }
            else
            {
                TimeSpan difference = DateTime.Now.Subtract(startTimeNetworkError);
                if (difference.TotalMinutes >= ApplianceConfig.Instance.RestartOnNetworkErrorAfterMinutes)
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.ErrorFormat("StatusMachine.LogNetworkError(): Duration for network error has exceeeded {0} minutes", difference.TotalMinutes);
                    }
                }
            }
        }

        /// <summary>
        /// Makes up to five uninstall attempts, counted in ApplianceConfig. Each attempt raises
        /// UninstallAgent and sets Stop. When a call finds the count already at 5, it resets the
        /// count and stamps a two-day cooldown instead. During the cooldown, nothing happens.
        /// Errors are logged, not thrown.
        /// </summary>
        private void SetAgentToUninstall()
        {
            try
            {
                if (!IsDelaySetUp())
                {
                    // Example: with counts 0 to 4, each call uninstalls and saves counts 1 to 5.
                    // With the count at 5, the next call saves 0 plus a UTC timestamp.
                    if (ApplianceConfig.Instance.InvalidApplianceUninstallAttempts < 5)
                    {
                        uninstallAgent = true;
                        ApplianceConfig.Instance.InvalidApplianceUninstallAttempts += 1;
                        ApplianceConfig.Instance.Save();
                        if (Logger.IsInfoEnabled)
                        {
                            Logger.InfoFormat("PingTimerCallback:InvalidAppliance: Uninstall attempt: {0}", ApplianceConfig.Instance.InvalidApplianceUninstallAttempts.ToString());
                        }
                        UninstallAgentReason = "InvalidAppliance error -  Uninstalling orphaned appliance";
                        // Stop is sticky in the Status setter, so this halts the ping loop and the
                        // flag is left for outside code to act on.
                        Status = AgentStatus.Stop;
                    }
                    else
                    {
                        Logger.Error("Uninstall reattempt limit reached - Adding 2 day delay");
                        ApplianceConfig.Instance.InvalidApplianceUninstallAttempts = 0;
                        ApplianceConfig.Instance.UninstallCooldownTimestamp = DateTime.UtcNow.Ticks;
                        ApplianceConfig.Instance.Save();
                    }
                }
            }
            catch (Exception ex)
            {

                Logger.ErrorFormat("SetAgentToUninstall(): Exception setting agent to uninstall: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Returns true while less than two days have passed since the saved UTC cooldown stamp. A
        /// stamp of 0 means there is no cooldown. A read failure is logged and counts as no
        /// cooldown.
        /// </summary>
        private bool IsDelaySetUp()
        {
            try
            {
                long uninstallCooldownTimestamp = ApplianceConfig.Instance.UninstallCooldownTimestamp;
                if (uninstallCooldownTimestamp != 0)
                {
                    DateTime lastAttemptTime = new DateTime(uninstallCooldownTimestamp, DateTimeKind.Utc);
                    TimeSpan timeSinceLastAttempt = DateTime.UtcNow - lastAttemptTime;
                    if (timeSinceLastAttempt.TotalDays < 2)
                    {
                        // Example: a stamp 36 h old leaves 12 h, which is logged as 0 days, 12
                        // hours, 0 minutes, and the method returns true.
                        TimeSpan timeRemaining = TimeSpan.FromDays(2) - timeSinceLastAttempt;
                        Logger.InfoFormat("Time left for next uninstall attempt: {0} days, {1} hours, {2} minutes.", timeRemaining.Days, timeRemaining.Hours, timeRemaining.Minutes);
                        return true;
                    }

                }
            }
            catch (Exception ex)
            {

                Logger.ErrorFormat("IsDelaySetUp(): Exception : {0}", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Decides whether this unhealthy tick should run the stop script. A marker file triggers
        /// it at once. Otherwise, the first tick of a streak records the start, and later ticks run
        /// it once the streak has lasted RestartOnNetworkErrorAfterMinutes.
        /// </summary>
        private void DoRemedialAction()
        {
            if (!File.Exists(Path.Combine(dradaria.agent.framework.util.Utility.GetBinFolder(), STOP_AGENT_FILE)))
            {
                // The counter is 1 only on the first unhealthy tick after a healthy one, so that
                // tick just starts the clock.
                if (notNormalStatusCounter == 1)
                {
                    startTimeNotNormalStatus = DateTime.Now;
                    return;
                }
                else
                {
                    // Guards against a streak whose start was never recorded; the script is not
                    // run on an unknown duration.
                    if (startTimeNotNormalStatus.Equals(DateTime.MinValue))
                    {

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("StatusMachine.DoRemedialAction(): Time for not normal state is not initialized; skipping remedial action.", startTimeNotNormalStatus);
                        }
                        return;
                    }
                    // Example: with a limit of 30 and a streak that began at 10:00, a tick at
                    // 10:29 skips, while ticks from 10:30 on reach RunAgentKillBatchFile.
                    TimeSpan duration = DateTime.Now.Subtract(startTimeNotNormalStatus);
                    if (duration.TotalMinutes < ApplianceConfig.Instance.RestartOnNetworkErrorAfterMinutes)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("StatusMachine.DoRemedialAction()=>Skip: Not Normal Status Startime:{0},Duration:{1} < Config:{2}", startTimeNotNormalStatus, duration.TotalMinutes, ApplianceConfig.Instance.RestartOnNetworkErrorAfterMinutes);
                        }
                        return;
                    }
                    else
                    {
                        Logger.TraceFormat("StatusMachine.DoRemedialAction()=>Start: Not Normal Status Startime:{0},Duration(Min.):{1} > Config(Min.):{2}", startTimeNotNormalStatus, duration.TotalMinutes, ApplianceConfig.Instance.RestartOnNetworkErrorAfterMinutes);
                        Logger.GlobalTraceFormat("Agent Status was not normal for greater than {0} minutes; stopping agent", duration.TotalMinutes);
                    }
                }
            }
            else
            {
                Logger.GlobalTraceFormat("{0} found; will call agent stop script.", STOP_AGENT_FILE);
                try
                {
                    // A delete failure is only logged; the script still runs below.
                    File.Delete(Path.Combine(dradaria.agent.framework.util.Utility.GetBinFolder(), STOP_AGENT_FILE));
                }
                catch (Exception ex)
                {
                    Logger.GlobalTraceFormat("Failed to delete {0}. Reason:{1}", STOP_AGENT_FILE, ex.Message);
                }
            }

            RunAgentKillBatchFile();
        }

        /// <summary>
        /// Writes stopagent.bat into the bin folder and starts it through a hidden cmd.exe without
        /// waiting for it. The script logs to stop.log, pauses, stops the Windows service for this
        /// deploy type, pauses again, and force-kills this process if it is still running.
        /// </summary>
        public void RunAgentKillBatchFile()
        {
            string batchFile = dradaria.agent.framework.util.Utility.GetBinFolder() + "\\stopagent.bat";
            if (File.Exists(batchFile))
            {
                try
                {
                    // The old script is deleted first because File.AppendAllText appends. If the
                    // delete fails, the new commands are added after the old ones.
                    File.Delete(batchFile);
                }
                catch (Exception ex)
                {

                    Logger.GlobalTraceFormat("Failed to delete old stopagent.bat. Reason:" + ex.Message);
                }
            }

            // The current PID is written into the script, so the tasklist and taskkill steps
            // target this exact process and not other instances.
            string pid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            string logFile = dradaria.agent.framework.util.Utility.GetLogFolder() + "\\stop.log";
            string logging = "\"" + logFile + "\"";

            // The deploy type picks both the service name passed to NET STOP and the image name
            // checked by tasklist.
            bool isAgentDeployment = ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.agent;

            StringBuilder sb = new StringBuilder();
            sb.Append("echo %date%,%time%>>");
            sb.AppendLine(logging);
            sb.Append("echo PID is:");
            sb.Append(pid);
            sb.Append(">>");
            sb.AppendLine(logging);

            //Using this command in the NOP to introduce delays and pause execution. NOP stands for "no operation".
            sb.AppendLine("PING 1.2.3.4 -n 1 -w 30000 >NUL");
            sb.AppendLine("PING 192.0.2.2 -n 1 -w 30000 >NUL");

            if (isAgentDeployment)
            {
                sb.Append("NET STOP \"Windows Agent Service\" >>");
                sb.AppendLine(logging);
            }
            else
            {
                sb.Append("NET STOP \"Windows Software Probe Service\" >>");
                sb.AppendLine(logging);
            }

            //Using this command in the NOP to introduce delays and pause execution. NOP stands for "no operation".
            sb.AppendLine("PING 1.2.3.4 -n 1 -w 17000 >NUL");
            sb.AppendLine("PING 192.0.2.2 -n 1 -w 18000 >NUL");
            // tasklist lists only this PID, and find sets ERRORLEVEL to 0 if the image name
            // appears and 1 if not, which picks the branch below.
            sb.Append("tasklist /NH  /FI \"PID eq ");
            sb.Append(pid);
            sb.Append("\" | Find /i ");
            if (isAgentDeployment)
            {
                sb.AppendLine("\"agent.exe\"");
            }
            else
            {
                sb.AppendLine("\"wsp.exe\"");
            }
            sb.AppendLine("if %ERRORLEVEL% == 0 (");
            sb.Append("    Taskkill /F /FI \"PID eq ");
            sb.Append(pid);
            sb.Append("\" >>");
            sb.AppendLine(logging);
            sb.AppendLine(")");

            sb.AppendLine("if %ERRORLEVEL% == 1 (");
            sb.Append("   echo PID not found >>");
            sb.AppendLine(logging);
            sb.AppendLine(")");

            File.AppendAllText(batchFile, sb.ToString());
            Logger.TraceFormat("Stopping agent after network error. Running batch file {0}.", batchFile);

            try
            {
                string cmd = "/C \"" + batchFile + "\"";

                // Disposing the Process object here releases the handle only; the started cmd.exe
                // keeps running and is expected to outlive this process.
                using (Process p = new Process())
                {
                    ProcessStartInfo procAttrib = new ProcessStartInfo("cmd.exe", cmd);
                    procAttrib.UseShellExecute = false;
                    procAttrib.WindowStyle = ProcessWindowStyle.Hidden;
                    procAttrib.CreateNoWindow = true;

                    p.StartInfo = procAttrib;
                    p.Start();
                }
            }
            catch (Exception ex)
            {
                // A launch failure is only logged, so the agent keeps running in its not-normal
                // state.
                Logger.ErrorFormat("Couldn't run file {0}. {1}", batchFile, ex.Message);
            }
        }

        /// <summary>
        /// The discovery types read their ids from DiscoveryConfig; any other type, including
        /// ScanTask, gets the ApplianceConfig id.
        /// </summary>
        public int GetApplianceId(ServerProxyType ProxyType)
        {
            if (ProxyType == ServerProxyType.AssestDisco)
            {
                return DiscoveryConfig.Instance.AssetDiscoApplianceID;
            }
            else if (ProxyType == ServerProxyType.InterfaceDisco)
            {
                return DiscoveryConfig.Instance.InterfaceDiscoApplianceID;
            }
            return ApplianceConfig.Instance.ApplianceID;
        }

        #region Properties
        public AgentStatus Status
        {
            get
            {
                return status;

            }
            // Nothing is changed once the status is Stop. Normal and Normal2 become Normal only
            // after the busy wait has passed since lastServerBusyTime; otherwise they are forced
            // to ServerBusy. This setter never stores Normal2. A new ServerBusy starts a busy
            // window only if the previous one has expired.
            set
            {
                lock (lockStatus)
                {
                    if (status != value)
                    {
                        // This is logged as Normal because a Normal2 value is stored as Normal
                        // below.
                        if (status != AgentStatus.Normal && value == AgentStatus.Normal2)
                        {
                            Logger.DebugFormat("Agent status {0} -> Normal.", status.ToString());
                        }
                        else
                        {
                            Logger.DebugFormat("Agent status {0} -> {1}.", status.ToString(), value.ToString());
                        }
                    }
                    //Update status if it is changing and not stopping
                    if (status != value && status != AgentStatus.Stop)
                    {
                        lock (lastServerBusyTimeLock)
                        {
                            if ((value == AgentStatus.Normal || value == AgentStatus.Normal2))
                            {
                                //check if we need to trigger the events for coming back to normal
                                TimeSpan timeSinceServerBusy = DateTime.Now - Instance.lastServerBusyTime;
                                // Example: busy wait 30000 ms, busy set at 10:00:00. A Normal at
                                // 10:00:20 leaves ServerBusy; a Normal at 10:00:31 sets Normal and
                                // raises StatusBackToNormal. A cleared timestamp (MinValue) always
                                // passes this test.
                                if (timeSinceServerBusy.TotalMilliseconds > ApplianceConfig.Instance.ServerBusyWaitTime)
                                {
                                    // An existing Normal is left alone, so StatusBackToNormal
                                    // fires only on a real return to Normal.
                                    if (status != AgentStatus.Normal)
                                    {
                                        // Fire event that status is going back to normal from busy
                                        if (Logger.IsInfoEnabled)
                                        {
                                            Logger.InfoFormat("Raising event StatusBackToNormal (from {0}).", status);
                                        }
                                        status = AgentStatus.Normal;
                                        StatusBackToNormal?.Invoke();
                                    }
                                }
                                else
                                {
                                    // Set status to busy since the busy wait time has not elapsed
                                    if (status != AgentStatus.ServerBusy)
                                    {
                                        Logger.GlobalTrace("AgentStatus set to ServerBusy");
                                    }
                                    status = AgentStatus.ServerBusy;
                                }
                            }
                            else
                            {
                                if (value == AgentStatus.ServerBusy)
                                {
                                    // Repeated ServerBusy reports within one window keep the
                                    // original start, so the wait is measured from the first
                                    // report. A new window also clears the confirmation flag, so
                                    // the next tick pings again.
                                    if ((DateTime.Now - Instance.lastServerBusyTime).TotalMilliseconds > ApplianceConfig.Instance.ServerBusyWaitTime)
                                    {
                                        //remember when the server became busy
                                        Instance.lastServerBusyTime = DateTime.Now;
                                        serverBusyStatusConfirmed = false;
                                    }
                                }
                                status = value;
                            }
                        }

                        if (Logger.IsInfoEnabled)
                        {
                            Logger.InfoFormat("Set agent status to {0}", this.status);
                        }

                        // PerfMon receives the stored status, which can differ from the value that
                        // was asked for.
                        PerfMon.Instance.SetCurrentStatus((int)this.status);
                    }
                }
            }
        }

        /// <summary>Represents status of asset and interface (maybe others in the future) discovery.</summary>
        public AgentStatus2 Status2
        {
            get
            {
                return status2;

            }
            // Only stores and logs changes under lockStatus2; unlike Status, it raises no events
            // and has no sticky state.
            set
            {
                lock (lockStatus2)
                {
                    if (status2 != value)
                    {
                        if (Logger.IsInfoEnabled)
                        {
                            Logger.Info("*******************************");
                        }
                        if (Logger.IsInfoEnabled)
                        {
                            Logger.InfoFormat("Changing Status2 from {0} to {1}", status2, value);
                        }
                        if (Logger.IsInfoEnabled)
                        {
                            Logger.Info("*******************************");
                        }

                        status2 = value;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns a session id for the given service and asks the server for one when the cached
        /// id is below 1. InvalidSessionException is rethrown. Any other exception is logged, and
        /// the method returns whatever sessionId held at that point, which is -1 if nothing was
        /// read.
        /// </summary>
        public int GetSessionId(ServerProxyType ProxyType)
        {
            int sessionId = -1;
            try
            {
				if (Logger.IsDebugEnabled) {
					Logger.Debug("StatusMachine.GetSessionId: Begin");
				}
				AgentStatus agstatus;

                if (ProxyType == ServerProxyType.AssestDisco)
                {
                    lock (assetDiscoverySessionIDLock)
                    {
                        // For asset discovery, an invalid asset session forces a refresh, unlike
                        // the interface branch, which throws instead.
                        if (Status2 == AgentStatus2.InvalidAssetSession || Status2 == AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("GetSessionId: InvalidAssetSession - forcing");
                            }
                            //force session ID refresh
                            AssetDiscoSessionID = -1;
                        }

                        if (AssetDiscoSessionID < 1)
                        {

                            Logger.TraceFormat("GetSessionId: getting new sesssionID for type:{0}", ProxyType);
                            // The returned status is not applied to Status for discovery services.
                            // Only Status2 is updated, and only when a positive id comes back.
                            int newAssetDiscoSessionID = proxy.SessionHello(ProxyType, out agstatus);
                            if (newAssetDiscoSessionID > 0)
                            {
                                if (Status2 == AgentStatus2.InvalidAssetSession)
                                {
                                    Status2 = AgentStatus2.Normal;
                                }
                                else if (Status2 == AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession)
                                {
                                    Status2 = AgentStatus2.InvalidInterfaceSession;
                                }
                            }
                            // The reply is stored even when it is not positive, so a failed
                            // request replaces the cached id.
                            AssetDiscoSessionID = newAssetDiscoSessionID;
                        }
                        else
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("GetSessionId: reusing sesssionID");
                            }
                        }

                        sessionId = AssetDiscoSessionID;

                        // Only -1 is treated as a failure here; another non-positive reply is
                        // returned as it is.
                        if (sessionId == -1)
                        {
                            throw new InvalidAssetDiscoveryOrInterfaceDiscoverySessionException(Status2);
                        }
                    }
                }
                else if (ProxyType == ServerProxyType.InterfaceDisco)
                {
					// An interface session marked invalid throws without a server call. Only
					// PingTimerCallback, NewSessionIdReceivedOverXMPP or SetSessionId clear that
					// state.
					if (Status2 == AgentStatus2.InvalidInterfaceSession||Status2 == AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession) {
						throw new InvalidAssetDiscoveryOrInterfaceDiscoverySessionException(Status2);
					}
                    lock (interfaceDiscoSessionIDLock)
                    {
                        if (InterfaceDiscoSessionID < 1)
                        {
                            Logger.TraceFormat("GetSessionId: getting new sesssionID for type:{0}", ProxyType);
                            int newInterfaceDiscoSessionID = proxy.SessionHello(ProxyType, out agstatus);
                            if (newInterfaceDiscoSessionID > 0)
                            {
                                if (Status2 == AgentStatus2.InvalidInterfaceSession)
                                {
                                    Status2 = AgentStatus2.Normal;
                                }
                                else if (Status2 == AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession)
                                {
                                    Status2 = AgentStatus2.InvalidAssetSession;
                                }
                            }
                            InterfaceDiscoSessionID = newInterfaceDiscoSessionID;
                        }
                        else
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("GetSessionId: reusing sesssionID");
                            }
                        }

                        sessionId = InterfaceDiscoSessionID;

                        if (sessionId == -1)
                        {
                            throw new InvalidAssetDiscoveryOrInterfaceDiscoverySessionException(Status2);
                        }
                    }
                }
                else
                {
                    // While the scan-task status is InvalidSession, calls within the random wait
                    // window throw at once without a server call.
                    if (Status == AgentStatus.InvalidSession)
                    {
                        if (startTimeInvalidSessionIDStatus != DateTime.MinValue)
                        {
                            TimeSpan difference = DateTime.Now - startTimeInvalidSessionIDStatus;
                            if (difference.TotalMinutes < invalidSessionIDWaitTimeInMinutes)
                            {
                                throw new InvalidSessionException();
                            }
                        }
                        else
                        {
                            startTimeInvalidSessionIDStatus = DateTime.MinValue;
                        }
                    }

                    lock (scanTaskSessionIDLock)
                    {
                        // Example: a cached id of 0 or -1 triggers SessionHello, and any id from 1
                        // up is reused.
                        if (ScanTaskSessionId < 1)
                        {
                            Logger.TraceFormat("GetSessionId: getting new sesssionID for type:{0}", ProxyType);
                            int scanTaskSessionId = proxy.SessionHello(ProxyType, out agstatus);
                            // The status returned by SessionHello is applied to Status even when
                            // the id is good, so a busy or network reply updates the agent state
                            // from here.
                            Status = agstatus;
                            if (scanTaskSessionId >= 1)
                            {
                                ScanTaskSessionId = scanTaskSessionId;
                            }
                        }
                        else
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("GetSessionId: reusing sesssionID");
                            }
                        }
                        sessionId = ScanTaskSessionId;
                    }

                    // A failed scan-task request starts a new wait window.
                    if (sessionId == -1)
                    {
                        startTimeInvalidSessionIDStatus = DateTime.Now;
                        // Random.Next(5, 10) gives 5 to 9 minutes. Example: a failure at 10:00
                        // that picks 7 makes calls before 10:07 throw at once while Status is
                        // InvalidSession.
                        invalidSessionIDWaitTimeInMinutes = new Random().Next(5, 10);

                        Logger.WarnFormat("GetSessionId:: setting sessionID wait interval to {0} minutes", invalidSessionIDWaitTimeInMinutes);
                        throw new InvalidSessionException();
                    }
                }
            }
            catch (InvalidSessionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetSessionId: Failed to get session id", ex);
                }
            }
            finally
            {
                if (Logger.IsInfoEnabled)
                {
                    Logger.InfoFormat("GetSessionId: Retrieved Session ID : {0} for ServerProxyType: {1}", sessionId, ProxyType);
                }
            }
            return sessionId;
        }

        /// <summary>Sets session id</summary>
        /// <param name="ProxyType">What type of service</param>
        /// <param name="sessionID">Session id</param>
        public void SetSessionId(ServerProxyType ProxyType, int sessionID)
        {
            // Writes go through the private setters, so a changed positive id is saved to
            // ServerConfig and raises NewSessionIdReceived. An unlisted proxy type is ignored.
            switch (ProxyType)
            {
                case ServerProxyType.ScanTask:
                    ScanTaskSessionId = sessionID;
                    break;
                case ServerProxyType.AssestDisco:
                    AssetDiscoSessionID = sessionID;
                    break;
                case ServerProxyType.InterfaceDisco:
                    InterfaceDiscoSessionID = sessionID;
                    break;
            }
        }

        /// <summary>Clears session id</summary>
        /// <param name="ProxyType">What type of service</param>

        public void ClearSessionId(ServerProxyType ProxyType)
        {
            // -1 marks the id as missing. GetSessionId then requests a new one, and the setters
            // raise no event for it because it is not positive.
            switch (ProxyType)
            {
                case ServerProxyType.ScanTask:
                    ScanTaskSessionId = -1;
                    break;
                case ServerProxyType.AssestDisco:
                    AssetDiscoSessionID = -1;
                    break;
                case ServerProxyType.InterfaceDisco:
                    InterfaceDiscoSessionID = -1;
                    break;
            }
        }

        /// <summary>
        /// These are the same objects the class locks on internally. A caller holding the session
        /// locks therefore also blocks GetSessionId, the setters and ping recovery for that
        /// service.
        /// </summary>
        public object ApplianceActionUpdateLock
        {
            get { return applianceActionUpdateLock; }
        }

        public object ScanTaskSessionIDLock
        {
            get { return scanTaskSessionIDLock; }
        }
        public object AssetDiscoverySessionIDLock
        {
            get { return assetDiscoverySessionIDLock; }
        }
        public object InterfaceDiscoSessionIDLock
        {
            get { return interfaceDiscoSessionIDLock; }
        }
        public object EvendDataSubmitLock
        {
            get { return _evendDataSubmitLock; }
        }

        public object ApplianceUpgradeStatusSendLock
        {
            get { return applianceUpgradeStatusSendLock; }
        }

        //---------------------- Local properties
        private int ScanTaskSessionId
        {
            // The id lives in ServerConfig, not in a field, so it is shared with anything that
            // reads ServerConfig and is persisted by Save.
            get
            {
                int toReturn;
                lock (scanTaskSessionIDLock)
                {
                    toReturn = ServerConfig.Instance.AgentSessionId;
                }
                return toReturn;
            }
            // The id is saved only when it changes. The event is raised after this setter's own
            // lock is released, though callers such as GetSessionId or
            // NewSessionIdReceivedOverXMPP may still hold the same lock. Handlers get the ScanTask
            // type.
            set
            {
                bool sessionIDChanged = false;
                lock (scanTaskSessionIDLock)
                {
                    if (ServerConfig.Instance.AgentSessionId != value)
                    {
                        ServerConfig.Instance.AgentSessionId = value;
                        ServerConfig.Instance.Save();
                        sessionIDChanged = true;
                    }
                }
                if ((value > 0))
                {
                    if (sessionIDChanged && NewSessionIdReceived != null)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("Raising event StatusMachine.NewSessionIdReceived");
                        }
                        NewSessionIdReceived(this, ServerProxyType.ScanTask);
                    }
                }
            }
        }
        private int AssetDiscoSessionID
        {
            get
            {
                int toReturn;
                lock (assetDiscoverySessionIDLock)
                {
                    toReturn = ServerConfig.Instance.AssetDiscoSessionId;
                }
                return toReturn;
            }
            // Works like the scan-task setter but for the asset-discovery id, raising the event
            // with AssestDisco.
            set
            {
                bool sessionIDChanged = false;
                lock (assetDiscoverySessionIDLock)
                {
                    if (ServerConfig.Instance.AssetDiscoSessionId != value)
                    {
                        ServerConfig.Instance.AssetDiscoSessionId = value;
                        ServerConfig.Instance.Save();
                        sessionIDChanged = true;
                    }
                }
                if ((value > 0))
                {
                    if (sessionIDChanged && NewSessionIdReceived != null)
                    {
                        NewSessionIdReceived(this, ServerProxyType.AssestDisco);
                    }
                }
            }
        }
        private int InterfaceDiscoSessionID
        {
            get
            {
                int toReturn;
                lock (interfaceDiscoSessionIDLock)
                {
                    toReturn = ServerConfig.Instance.InterDiscoSessionId;
                }
                return toReturn;
            }
            // Works like the scan-task setter but for the interface-discovery id, raising the
            // event with InterfaceDisco.
            set
            {
                bool sessionIDChanged = false;
                lock (interfaceDiscoSessionIDLock)
                {
                    if (ServerConfig.Instance.InterDiscoSessionId != value)
                    {
                        ServerConfig.Instance.InterDiscoSessionId = value;
                        ServerConfig.Instance.Save();
                        sessionIDChanged = true;
                    }
                }
                if ((value > 0))
                {
                    if (sessionIDChanged && NewSessionIdReceived != null)
                    {
                        NewSessionIdReceived(this, ServerProxyType.InterfaceDisco);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a failed server call into a status and returns Status after the setter has applied
        /// its rules, except for the two SOAP codes that return fixed values. Exception types are
        /// compared exactly, so subclasses of the listed types fall into the unknown-exception
        /// branch. Session exceptions from GetSessionId are only logged and leave the state
        /// unchanged.
        /// </summary>
        public AgentStatus ProcessError(ServerProxyType ProxyType, Exception ex)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("StatusMachine.processError: Begin.  Proxy Type: " + ProxyType.ToString());
            Type errorType = ex.GetType();
            string msg = ex.Message;
            //Handle Invalid Session Exception
            if (errorType == typeof(InvalidSessionException))
            {
                if (Logger.IsInfoEnabled)
                    Logger.Info("StatusMachine.processError: InvalidSessionException caught");
            }
            //Handle InvalidAssetDiscoSessionException
            else if (errorType == typeof(InvalidAssetDiscoveryOrInterfaceDiscoverySessionException))
            {
                if (Logger.IsInfoEnabled)
                {
                    Logger.InfoFormat("StatusMachine.processError: InvalidAssetDiscoveryOrInterfaceDiscoverySessionException caught: AgentStaus2={0}", ((InvalidAssetDiscoveryOrInterfaceDiscoverySessionException)ex).Status2);
                }
            }
            else
            {
                //All other ignorable Exceptions
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(ex, ex);
                }
                //Handle SOAP Exception
                if (errorType == typeof(System.Web.Services.Protocols.SoapException))
                {
                    // The SOAP prefixes are tested in this order and the first match wins. Because
                    // the message must start with the code, a code that appears later in the
                    // message does not count, except for the expired-session text.
                    if (msg.StartsWith(SERVER_CODE_BUSY))
                    {
                        Status = AgentStatus.ServerBusy;
                    }
                    else if (msg.StartsWith(SERVER_CODE_BUSY_UPGRADE))
                    {
                        Status = AgentStatus.ServerUpgrading;
                    }
                    else if (msg.StartsWith(SERVER_CODE_GENERIC_ERROR))
                    {
                        //Server is dropping to inform us to maintain place in queue but
                        //not to process it because another appliance was processed instead
                        Status = AgentStatus.Normal2;
                        return AgentStatus.Normal2;
                    }
                    else if (msg.StartsWith(SERVER_CODE_INVALID_VERSION))
                    {
                        Status = AgentStatus.InvalidApplianceVersion;
                        return AgentStatus.InvalidApplianceVersion;
                    }
                    else if (msg.StartsWith(SERVER_CODE_INVALID_SESSION) || msg.StartsWith(SERVER_CODE_INVALID_ASSET_DISCOVERY_SESSION) || msg.Contains(SERVER_CODE_EXPIRED_SESSION))
                    {
                        // Clearing the id makes the next GetSessionId call for this service ask
                        // the server for a new one.
                        ClearSessionId(ProxyType);
                        if (ProxyType == ServerProxyType.ScanTask)
                        {
                            // The wait window is started here only if none has been recorded yet;
                            // after that, only GetSessionId's own failure path sets a new start
                            // time.
                            if (startTimeInvalidSessionIDStatus == DateTime.MinValue)
                            {
                                startTimeInvalidSessionIDStatus = DateTime.Now;
                                invalidSessionIDWaitTimeInMinutes = new Random().Next(5, 10);
                                Logger.WarnFormat("ProcessError: setting sessionID wait interval to {0} minutes", invalidSessionIDWaitTimeInMinutes);
                            }
                            Status = AgentStatus.InvalidSession;
                        }
                        else if (ProxyType == ServerProxyType.AssestDisco)
                        {
                            // The discovery invalid-session flags add up. Example:
                            // InvalidInterfaceSession plus an asset session error gives
                            // InvalidAssetSessionAndInvalidInterfaceSession.
                            if (Status2 == AgentStatus2.InvalidInterfaceSession || Status2 == AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession)
                            {
                                Status2 = AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession;
                            }
                            else
                            {
                                Status2 = AgentStatus2.InvalidAssetSession;
                            }
                        }
                        else
                        {
                            if (Status2 == AgentStatus2.InvalidAssetSession || Status2 == AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession)
                            {
                                Status2 = AgentStatus2.InvalidAssetSessionAndInvalidInterfaceSession;
                            }
                            else
                            {
                                Status2 = AgentStatus2.InvalidInterfaceSession;
                            }
                        }
                    }
                    else if (msg.StartsWith(SERVER_CODE_INVALID_APPLIANCE))// appliance id
                    {
                        if (Logger.IsInfoEnabled)
                        {
                            Logger.InfoFormat("StatusMachine.processError: Invalid Appliance");
                        }
                        // A scan-task invalid appliance goes to Status, where PingTimerCallback
                        // runs the orphan countdown. For discovery it goes to Status2, where it is
                        // only logged.
                        if (ProxyType == ServerProxyType.ScanTask)
                        {
                            Status = AgentStatus.InvalidAppliance;
                        }
                        else if (ProxyType == ServerProxyType.AssestDisco)
                        {
                            Status2 = AgentStatus2.InvalidAssetAppliance;
                        }
                        else
                        {
                            Status2 = AgentStatus2.InvalidInterfaceAppliance;
                        }
                    }
                    else if (msg.StartsWith(SERVER_CODE_DEVICE_DELETED))// device id 
                    {
                        // PingTimerCallback turns this into the uninstall flag and Stop on its
                        // next unhealthy tick.
                        Status = AgentStatus.DeviceDeleted;
                    }
                    else if (ex.Message.StartsWith(SERVER_CODE_SYSTEM_SHUTDOWN))
                    {
                        if (Logger.IsInfoEnabled)
                        {
                            Logger.InfoFormat("StatusMachine.processError: 1111 System shutdown in progress.");
                        }
                    }
                    else if (msg.StartsWith(SERVER_CODE_INVALID_BEARER_TOKEN))
                    {
                        if (ProxyType == ServerProxyType.ScanTask)
                        {
                            Status = AgentStatus.InvalidBearerToken;
                        }
                        else if (ProxyType == ServerProxyType.AssestDisco)
                        {
                            Status2 = AgentStatus2.InvalidAssetBearerToken;
                        }
                        else
                        {
                            Status2 = AgentStatus2.InvalidInterfaceBearerToken;
                        }
                    }
                    else
                    {
                        // An unrecognized SOAP fault counts as recovered.
                        Status = AgentStatus.Normal;
                    }
                }
                    //Handle WebException
                else if (errorType == typeof(System.Net.WebException))
                {
                    // Only the switch into NetworkError is written to the global trace, so
                    // repeated failures don't flood it.
                    if (Status != AgentStatus.NetworkError)
                    {
                        Logger.GlobalTrace("AgentStatus set to NetworkError.");
                        Logger.GlobalTrace(ex);
                    }
                    Status = AgentStatus.NetworkError;
                }
                else
                { //unknown exception 
                    // Any other exception type is treated as no connection problem and sets
                    // Normal.
                    Status = AgentStatus.Normal;
                }
            }

            if (Logger.IsDebugEnabled)
                Logger.Debug("StatusMachine.processError: End");

            return Status;
        }

        /// <summary>
        /// Set by the DeviceDeleted case and by SetAgentToUninstall, and never cleared in this
        /// class; outside code reads it along with UninstallAgentReason.
        /// </summary>
        public bool UninstallAgent
        {
            get { return uninstallAgent; }

        }

        /// <summary>
        /// The start of the current network-error streak, set by LogNetworkError on the first
        /// error.
        /// </summary>
        private DateTime startTimeNetworkError = DateTime.MinValue;
        /// <summary>
        /// The start of the current unhealthy streak, set by DoRemedialAction and cleared on a
        /// healthy tick.
        /// </summary>
        private DateTime startTimeNotNormalStatus = DateTime.MinValue;
        /// <summary>
        /// Consecutive NetworkError results. It picks the 10-second retry for the first two and is
        /// cleared at the start of a tick once the status has moved on.
        /// </summary>
        private int networkErrorCounter;
        /// <summary>
        /// Consecutive unhealthy ticks, raised before DoRemedialAction and reset to 0 on any
        /// healthy tick.
        /// </summary>
        private int notNormalStatusCounter;
        /// <summary>
        /// Set by the first successful startup ping or by the InvalidAppliance case. While it is
        /// false, a persisted invalid-appliance timestamp is not cleared.
        /// </summary>
        private bool isPostStartupRun = false;
        /// <summary>
        /// The start of the current busy window. The Status setter compares it with
        /// ServerBusyWaitTime, and MinValue means no window.
        /// </summary>
        private DateTime lastServerBusyTime = DateTime.MinValue;

        /// <summary>
        /// False when a new busy window begins and true once a ping confirms the server is busy.
        /// While it is false, the busy branch pings on every tick.
        /// </summary>
        private volatile bool serverBusyStatusConfirmed = false;

        /// <summary>Date and Time when Invalid Session ID Status was received</summary>
        private DateTime startTimeInvalidSessionIDStatus = DateTime.MinValue;

        /// <summary>Time to wait before retrying connection when Invalid Session Status is received</summary>
        private int invalidSessionIDWaitTimeInMinutes = 0;

        /// <summary>
        /// Created in the constructor, enabled by Start and disposed by Stop; PingTimerCallback
        /// changes its Interval to set the next tick.
        /// </summary>
        private TimerReplacement pingTask;
        /// <summary>
        /// Written only by the Status setter under lockStatus. Once it holds Stop it never changes
        /// again.
        /// </summary>
        private AgentStatus status;
        private AgentStatus2 status2;
        private bool uninstallAgent = false;
        /// <summary>
        /// Set along with the uninstall flag, or with Stop for the device-deleted case, to say why
        /// the agent is stopping.
        /// </summary>
        public string UninstallAgentReason { get; set; }
    }
}
