using System;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Net;
using System.Collections.Concurrent;
using System.Threading;
using System.Xml;
using System.Text.RegularExpressions;
using System.Timers;
using dradaria.agent.framework.util;
using dradaria.agent.framework.XMPPReactiveManager;
using dradaria.agent.framework.rpc;

namespace dradaria.agent.framework.xmpp
{
    /// <summary>
    /// Used as a singleton: the constructor is private and the only object is the static instance
    /// field at the end, reached through Instance, so all fields below act as process-wide state.
    /// </summary>
    public sealed class HttpBindClient : IHttpBindClient
    {
        /// <summary>
        /// Seconds. Connect first overwrites it from WaittimeoutInSeconds, and the create packet
        /// sends that value; CreateSession then replaces it with the server's wait attribute plus
        /// 10. For example, a server wait of "60" gives 70, which becomes a 70000 ms timeout for
        /// Hello and ProcessQueue and a 420 s deep-ping threshold in IsDeepPingTime.
        /// </summary>
        internal static int iWAIT = 135;  // This is our polling interval, NOT the general timeout (although we will also set the general timeout to this as well).
        /// <summary>
        /// Used by RoutePacket when WaitForResponse is true and by the overload that takes only an
        /// out failure flag, so it covers session creation, authorization and the pings sent during
        /// login.
        /// </summary>
        private static int iTIMEOUT = 120000;    // This is our channel timeout, NOT the polling interval. (num. secs timeout in wall-clock ms.)
        /// <summary>
        /// Read only by AuthorizeHttps, which waits 140 s for the first authorization reply instead
        /// of the 120 s used by Authorize.
        /// </summary>
        private static int iInitialTIMEOUT = 140000; // for Wait time with Initial Login - more than iTimeout

        private const string XMPP_DOMAIN = "localhost";

        private string XMPPUrl;
        public string XMPPUserName;
        private string XMPPPassword;
        /// <summary>
        /// Set to true by Connect under waitForStart once bind succeeds; ProcessApplicationMessages
        /// waits on it before it starts moving messages.
        /// </summary>
        private bool IsStarted = false;
        /// <summary>
        /// Next RID minus one, because GetRID pre-increments. Connect re-seeds it for each new
        /// session, and every read or change goes through ridLock except that re-seed.
        /// </summary>
        private int iRid = new Random().Next(1000000);
        private static object waitForStart = new Object();
        /// <summary>
        /// Session id parsed from the create reply; BuildPacket embeds it in every later packet,
        /// and Hello sends it back in its body.
        /// </summary>
        private string Sid = null;
        /// <summary>
        /// Reset to false at the start of each Connect and set only when an authorization reply
        /// contains "&lt;success". SetUnavailable and MainMessageLoop both test it.
        /// </summary>
        private bool isAuthorized = false;
        private bool isBindSuccessful = false;

        private IThreadInfo workerThreadInfo = null;

        /// <summary>
        /// Keeps MainMessageLoop running. Connect sets it on success or after a caught exception,
        /// and QuitMessageReceived clears it and ignores quits that arrive while it is false.
        /// </summary>
        private bool continuePing = false;
        /// <summary>
        /// Keeps DoWork calling Work. Start sets it; Stop and any non-URLChange quit clear it so
        /// the worker stops reconnecting.
        /// </summary>
        private bool xmppContinue = false;

        /// <summary>
        /// Ends MainMessageLoop and ProcessQueue early once it is set through the property below.
        /// </summary>
        private bool routePacketFailure = false;
        /// <summary>
        /// The URL the current session was opened with. MainMessageLoop compares it with a freshly
        /// computed URL on each pass and quits with URLChange when they differ.
        /// </summary>
        private string URLonStart = null;

        /// <summary>
        /// Guards sendQueue and is the monitor MainMessageLoop waits on. ProcessApplicationMessages
        /// takes it while already holding messageQLock, and Send takes it inside
        /// internalMsgSendLock, so it is always the inner lock in those paths.
        /// </summary>
        internal static object sendQLock = new Object();
        private static object ridLock = new Object();
        /// <summary>
        /// Guards msgQueue; SendMessage pulses it to wake the application-message thread and Stop
        /// pulses it to let that thread see the stop flag.
        /// </summary>
        internal static object messageQLock = new Object();
        private System.Threading.Thread threadToProcessApplicationMessages = null;
        internal static object routePacketFailureLock = new Object();

        internal static object sendLock = new Object();

        /// <summary>
        /// Serializes Send so ping, deep-ping and ACK requests from the timer and from callers
        /// enter AddToQueue one at a time.
        /// </summary>
        internal static object internalMsgSendLock = new Object();

        private bool stopProcessingApplicationMessages = false;
        /// <summary>
        /// The body is empty; ProcessQueue never sends it and builds the wire packet from PING_PKT
        /// instead, so only the Ping feature tag matters.
        /// </summary>
        private XMPPMessage PING_MESSAGE = new XMPPMessage(XmppFeatureType.Ping, string.Empty);
        /// <summary>
        /// A single space rather than an empty string: RoutePacket treats null or empty input as a
        /// session-create request, so this keeps pings routed as ordinary packets with the Sid.
        /// </summary>
        internal const string PING_PKT = " ";
        internal const string DEEP_PING_PKT = "Deep Ping";
        private const int DEEP_PING_INTERVAL = 5;
        /// <summary>
        /// Built in Connect rather than here because the packet needs XMPPUserName. Its feature is
        /// DeepPing, not Ping, so ProcessQueue sends it like a content message.
        /// </summary>
        private XMPPMessage DEEP_PING_MESSAGE = null;
        private const string PRESENCE_PKT = "<presence><status>connected</status></presence>";
        /// <summary>
        /// Milliseconds given to requests that should not hold the connection long: bind, presence,
        /// subscribe and the XmppMessage quit.
        /// </summary>
        private const int TIMEOUT_DONT_WAIT_FOR_RESPONSE = 10000;  // ms
        /// <summary>
        /// Milliseconds allowed for the unavailable presence sent during Stop.
        /// </summary>
        private const int TIMEOUT_QUIT = 50;

        /// <summary>
        /// Sent as the hold value in the session-create packet.
        /// </summary>
        private const int iHOLD = 1;
        /// <summary>
        /// Defaults used until CreateSession copies the session values from the create reply.
        /// MAX_REQUESTS caps concurrent web requests in MainMessageLoop and ProcessQueue, and
        /// POLLING is in seconds.
        /// </summary>
        internal int MAX_REQUESTS = 2; 
        internal int POLLING = 5; // This is our polling interval, NOT the channel timeout.
        internal int INACTIVITY = 150;  // max pause between requests
        /// <summary>
        /// Seconds; sets both the ping timer interval and the idle threshold in IsTimeToPing.
        /// CreateSession recomputes it as (INACTIVITY - 4) / 2, so 150 becomes 73.
        /// </summary>
        internal int INACTIVITY_HALF = 75;

        /// <summary>
        /// sendQueue holds packets ready for the wire and msgQueue holds raw component submissions;
        /// both are plain queues, so every access goes through sendQLock or messageQLock
        /// respectively.
        /// </summary>
        internal Queue<XMPPMessage> sendQueue = new Queue<XMPPMessage>();
        internal Queue<XMPPMessage> msgQueue = new Queue<XMPPMessage>();
        /// <summary>
        /// Keyed by RID. ProcessQueue adds each packet it sends here, and AddPendingMsgsOnReconnect
        /// replays the non-ping entries after a reconnect.
        /// </summary>
        internal ConcurrentDictionary<int, XMPPMessage> pendingMessages = new ConcurrentDictionary<int, XMPPMessage>();

        private XMPPHelper XmppHelper = new XMPPHelper();
        private IXMPPEvents xmppEvt ;

        /// <summary>
        /// Recreated for each session by MainMessageLoop and disposed by Stop, so it is null
        /// outside a running main loop.
        /// </summary>
        private System.Timers.Timer pingTimer = null;

        private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(HttpBindClient)));

        /// <summary>
        /// Private so that the static instance is the only object; the event handler shares this
        /// class's logger.
        /// </summary>
        private HttpBindClient()
        {
            xmppEvt = new XMPPEvents( Logger );
        }

        /// <summary>
        /// Setting either value also unhooks and disables the ping timer. Work sets it to false
        /// before MainMessageLoop, which then creates and enables a fresh timer, so the timer is
        /// not left running across sessions.
        /// </summary>
        public bool RoutePacketFailure
        {
            set
            {
                lock(routePacketFailureLock)
                {
                    routePacketFailure = value;
                    DisablePingTimer();
                }
            }
            get
            {
                return routePacketFailure;
            }
        }

        /// <summary>
        /// Case-sensitive substring test on the current URL. It chooses AuthorizeHttps and
        /// BindAndPresenceHttps over the plain variants and picks "wss" over "ws" for the websocket
        /// protocol.
        /// </summary>
        private bool IsHttps
        {
            get
            {
                if (XMPPUrl != null && XMPPUrl.Contains("https://"))
                {
                    return true;
                }
                return false;
            }
        }

        public static HttpBindClient Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// xmppContinue must be true before the worker starts, or DoWork would leave its loop at
        /// once. The thread is registered only once; on later calls an "already used" registration
        /// error is logged and ignored, and StartWatching is still called.
        /// </summary>
        public void Start()
        {
            try
            {
                var pID = System.Diagnostics.Process.GetCurrentProcess().Id;
                Logger.TraceFormat("******************** STARTING XMPP ******************** PID ({0})", pID);

                if (Logger.IsDebugEnabled)
                    Logger.Debug("Start() - Entered");
                xmppContinue = true;
                XmppHelper.SetLogger(Logger);
                XMPPPacketLogger.Instance.SetLogger(Logger);

                try
                {
                    if ( workerThreadInfo == null ) {
                        workerThreadInfo = CriticalThreads.Instance.AddThread( new ThreadStart( DoWork ), "XMPP" );
                    }
                }
                catch (Exception e)
                {
                    if (Logger.IsErrorEnabled)
                        Logger.Error("Error starting XMPP:" + e.Message);
                    if (e.Message.Contains("already used"))
                    {
                        if (Logger.IsErrorEnabled)
                            Logger.Error("Ignoring exception because thread is already registered.");
                    }
                    else
                    {
                        throw e;
                    }
                }
                workerThreadInfo.StartWatching();

                if (Logger.IsDebugEnabled)
                    Logger.Debug("Start() - Leaving");
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                    Logger.Error("Error starting XMPP:" + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Does not send anything: it only queues the message and wakes one waiter on messageQLock,
        /// normally the application-message thread, which passes it to AddToQueue later.
        /// </summary>
        public void SendMessage( XMPPMessage msg )
        {
            if ( msg.feature == XmppFeatureType.HttpTunnel ) {
                Logger.TraceFormat("{0}*********************Enqueue RemoteControl Tunnel message from Tunnel Component.*********************{1}", Environment.NewLine, Environment.NewLine);
                Logger.RemoteControlGlobalTrace("SendMessage: Enqueue RemoteControl Tunnel message from Tunnel Component.");
            } else {
                if ( Logger.IsDebugEnabled )
                    Logger.DebugFormat( "SendMessage: Enqueue message from {0} Component.", msg.feature );
            }

            lock (messageQLock)
            {
                msgQueue.Enqueue(msg);
                System.Threading.Monitor.Pulse(messageQLock);
            }

        }

        /// <summary>
        /// Order matters here. The flags are cleared before the PulseAll calls so that woken
        /// threads see them and leave their loops, the queues are emptied, and only then is the
        /// worker aborted and unavailable presence sent on the calling thread.
        /// </summary>
        public void Stop()
        {
            if ( Logger.IsDebugEnabled )
                Logger.Debug( "Stop() - Entered" );

            xmppContinue = false;

            try
            {
                lock (sendQLock)
                {
                    // Wakes MainMessageLoop if it is waiting on sendQLock, so it can notice the
                    // change without running out its timed wait.
                    System.Threading.Monitor.PulseAll(sendQLock);
                }

                sendQueue.Clear();

                DisposePingTimer();

                // Set before the pulse below so ProcessApplicationMessages, woken from its Wait,
                // exits its inner loop and returns at the top of the outer one.
                stopProcessingApplicationMessages = true;

                lock (messageQLock)
                {
                    System.Threading.Monitor.PulseAll(messageQLock);
                }

                msgQueue.Clear();
            }
            catch (Exception exp)
            {
                if (Logger.IsWarnEnabled)
                    Logger.WarnFormat("Stop : Failed {0}", exp.Message);
            }

            if ( workerThreadInfo != null ) {
                Logger.Trace("Stop : worker thread has been aborted.");
                workerThreadInfo.Abort();
            }

            // Sends only if the session was authorized, and then with the 50 ms TIMEOUT_QUIT, so a
            // dead server cannot hold Stop for long.
            SetUnavailable( XmppQuitType.ClientStop );
                
            if ( Logger.IsDebugEnabled )
                Logger.Debug( "HttpBindClient.Stop() : Set Unavailable completed.");

            xmppEvt.OnShutdown( "" );

            XMPPHeartBeat.StopXMPPHeartBeat();
            
            if ( Logger.IsDebugEnabled )
                Logger.Debug( "Stop() - Leaving" );
        }

        public IXMPPEvents GetXMPPEventHandler()
        {
            return xmppEvt;
        }

        /// <summary>
        /// Hands the raw reply text to the event handler unparsed.
        /// </summary>
        public void OnReceive( string result ) 
        {
            xmppEvt.OnMessage( result );
        }

        /// <summary>
        /// Rebuilds sendQueue so that packets recorded in pendingMessages come first, in the
        /// dictionary's enumeration order, followed by whatever was already queued. Ping and
        /// deep-ping entries are dropped. For example, pending {101: Ack, 102: Ping} and queue
        /// [HeartBeat] give [Ack, HeartBeat].
        /// </summary>
        private void AddPendingMsgsOnReconnect()
        {
            if (pendingMessages.Count == 0)
                return;

            lock (sendQLock)
            {
                XMPPMessage[] tempArray = new XMPPMessage[sendQueue.Count];
                sendQueue.CopyTo(tempArray, 0);
                sendQueue.Clear();
                Logger.InfoFormat("pendingMessages: {0}", pendingMessages.Count);
                foreach (XMPPMessage val in pendingMessages.Values)
                {
                    if (val.feature == XmppFeatureType.DeepPing || val.feature == XmppFeatureType.Ping)
                    {
                        Logger.DebugFormat("Ignoring PendingMessages : {0}", val.feature);
                    }
                    else
                    {
                        Logger.TraceFormat("Adding to Queue from PendingMessages : {0}", val.feature);
                        sendQueue.Enqueue(val);
                    }
                }
                for (int i = 0; i < tempArray.Length; i++)
                {
                    sendQueue.Enqueue(tempArray[i]);
                }
            }
            // Cleared after the lock is released; nothing in the shown code adds to
            // pendingMessages outside ProcessQueue, which runs later in MainMessageLoop.
            pendingMessages.Clear();
            Logger.InfoFormat("pendingMessages: {0}", pendingMessages.Count);
        }

        /// <summary>
        /// Rebuilds the queue on every add. A HttpTunnel message jumps to the front, all queued
        /// Ping and DeepPing entries are removed, queued HeartBeats are removed when the new
        /// message is a HeartBeat, and any other message goes to the back. For example, [Ping, Ack,
        /// HeartBeat] plus a new HeartBeat gives [Ack, HeartBeat(new)], and [Ping, Ack] plus a new
        /// Ping gives [Ack, Ping].
        /// </summary>
        private void AddToQueue(XMPPMessage msg)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("AddToQueue Before acquiring lock");
            }
            lock (sendQLock)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Current SendQueue Count:{0}", sendQueue.Count);
                }
                // Copies the queue to an array so it can be cleared and refilled in the new order
                // without modifying it while enumerating.
                XMPPMessage[] tempArray = new XMPPMessage[sendQueue.Count];
                sendQueue.CopyTo(tempArray, 0);

                for (int i = 0; i < tempArray.Length; i++)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Messages in Queue of type [{0}].", tempArray[i].feature);
                    }
                }

                sendQueue.Clear();
                if (msg.feature == XmppFeatureType.HttpTunnel)
                {
                    sendQueue.Enqueue(msg);
                }
                for (int i = 0; i < tempArray.Length; i++)
                {
                    if (
                        tempArray[i].feature == XmppFeatureType.DeepPing ||
                        tempArray[i].feature == XmppFeatureType.Ping ||
                        (msg.feature == XmppFeatureType.HeartBeat && tempArray[i].feature == XmppFeatureType.HeartBeat))
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("Removed old Message of type [{0}].", tempArray[i].feature);
                        }
                    }
                    else
                    {
                        sendQueue.Enqueue(tempArray[i]);
                    }
                }

                if (msg.feature != XmppFeatureType.HttpTunnel)
                {
                    sendQueue.Enqueue(msg);
                }

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Pulse MainMessageLoop wait [SendQueue Count:{0}]", sendQueue.Count);
                }
                // PulseAll ends MainMessageLoop's 20 ms wait early so the new packet is sent
                // without waiting out that interval.
                System.Threading.Monitor.PulseAll(sendQLock);
            }
        }

        /// <summary>
        /// An alternative merge policy. Reactive message types keep only the newest entry of the
        /// same type. DOS messages are merged: every queued DOS body is concatenated with the new
        /// body into one message placed first. For example, [DOS "a", Ack, DOS "b"] plus DOS "c"
        /// gives [DOS "abc", Ack].
        /// </summary>
        private void AddToQueueObselete(XMPPMessage msg)
        {
            lock (sendQLock)
            {
                if (msg.feature == XmppFeatureType.ReactiveOverview
                    || msg.feature == XmppFeatureType.ReactiveProcess
                    || msg.feature == XmppFeatureType.ReactiveService
                    )
                {
                    XMPPMessage[] tempArray = new XMPPMessage[sendQueue.Count];
                    sendQueue.CopyTo(tempArray, 0);
                    sendQueue.Clear();
                    for (int i = 0; i < tempArray.Length; i++)
                    {
                        if (tempArray[i].feature != msg.feature)
                        {
                            sendQueue.Enqueue(tempArray[i]);
                        }
                        else if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("Removed old Message of type [{0}].", msg.feature);
                        }
                    }
                    sendQueue.Enqueue(msg);

                }
                else if (msg.feature == XmppFeatureType.DOS)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Message of type [{0}].", msg.feature);
                    }

                    XMPPMessage[] tempArray = new XMPPMessage[sendQueue.Count];
                    sendQueue.CopyTo(tempArray, 0);
                    sendQueue.Clear();
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    ArrayList list = new ArrayList();

                    for (int i = 0; i < tempArray.Length; i++)
                    {
                        if (tempArray[i].feature == msg.feature)
                        {
                            sb.Append(tempArray[i].body);
                        }
                        else
                        {
                            list.Add(tempArray[i]);
                        }
                    }

                    if (sb.Length > 0)
                    {
                        sb.Append(msg.body);
                        sendQueue.Enqueue(new XMPPMessage(msg.feature, sb.ToString(), "ui", "UI"));
                    }
                    else
                    {
                        sendQueue.Enqueue(new XMPPMessage(msg.feature, msg.body, "ui", "UI"));
                    }

                    foreach (XMPPMessage tMsg in list)
                    {
                        sendQueue.Enqueue(tMsg);
                    }

                }
                else
                {
                    sendQueue.Enqueue(msg);
                }

                System.Threading.Monitor.PulseAll(sendQLock);
            }

        }

        /// <summary>
        /// Runs on its own thread started by RunApplicationMessageProcessing. It waits for the
        /// session to start, then moves one msgQueue entry at a time into sendQueue until the stop
        /// flag is set.
        /// </summary>
        private void ProcessApplicationMessages() 
        { 
            if ( Logger.IsInfoEnabled )
                Logger.Info( "Starting Processing of ApplicationMessages" );

            lock (waitForStart)
            {

                // Six waits of 5000 ms give up to 30 s. Monitor.Wait releases waitForStart, so
                // Connect can take it and pulse when IsStarted is set, and after the last wait
                // processing starts anyway.
                int iCount = 6;
                while (!IsStarted)
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug("Waiting for xmpp to start.");

                    System.Threading.Monitor.Wait(waitForStart, 5000);
                    iCount--;

                    if (iCount == 0)
                        break;
                }

                if (!IsStarted && Logger.IsInfoEnabled)
                    Logger.Info("Xmpp not available - waited 30 sec.");
            }

            while (true)
            {
                // The stop flag is checked between messages and by the Wait below, which Stop
                // wakes by pulsing messageQLock.
                if (stopProcessingApplicationMessages )
                {
                    if (Logger.IsInfoEnabled)
                        Logger.InfoFormat( "Stopping Application Message Processing." );
                    return;
                }
                lock (messageQLock)
                {
                    // A loop rather than a single Wait, so a pulse that finds the queue empty, for
                    // example from another producer, puts the thread back to sleep unless stop was
                    // requested.
                    while (msgQueue.Count == 0 && !stopProcessingApplicationMessages)
                    {
                        System.Threading.Monitor.Wait(messageQLock);
                    }
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Adding to Queue.");
                    }


                    // The queue can still be empty here when the wait ended because of the stop
                    // flag; in that case the outer loop returns on its next check.
                    if ( msgQueue.Count > 0 ) {
                        try {
                            AddToQueue(msgQueue.Dequeue());
                        }
                        catch( Exception innerEx2 ) {
                            if (Logger.IsWarnEnabled)
                                Logger.WarnFormat("Adding to Queue failed:{0}", innerEx2.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless isAuthorized. ClientStop uses the 50 ms quit timeout and XmppMessage
        /// uses the 10 s no-wait timeout; any other quit type is only logged, and exceptions are
        /// logged rather than thrown.
        /// </summary>
        private void SetUnavailable(XmppQuitType QuitType) {
            string sSetUnavailable = "<presence to=\"ncentral@localhost\" from=\"" + XMPPUserName + "@localhost/selsarex\" type=\"unavailable\"></presence>";

            try {
                if ( isAuthorized ) {
                    Logger.Trace( "Sending unavailable message" );
                    if ( QuitType == XmppQuitType.ClientStop ) {
                        RoutePacket(sSetUnavailable, HttpBindClient.TIMEOUT_QUIT);
                    } else if ( QuitType == XmppQuitType.XmppMessage ) {
                        RoutePacket(sSetUnavailable, false);
                    } else {
                        if ( Logger.IsDebugEnabled )
                            Logger.Debug( "SetUnavailable received unknown XmppQuitType.");
                    }
                }

            } catch ( Exception exp ) {
                if (Logger.IsWarnEnabled)
                    Logger.WarnFormat( "setUnavailable err= {0}", exp.Message);
            }

        }

        /// <summary>
        /// Passing null makes RoutePacket build a create packet. Only a null reply returns false;
        /// any other reply goes on to the attribute scans, and an attribute that is not found
        /// leaves its current value in place.
        /// </summary>
        private bool CreateSession() {
            string response = RoutePacket(null, true);

            if ( response == null ) {
                return false;
            }

            // Each pattern looks for the named attribute inside a <body ...> tag, quoted with
            // either quote character, and captures the value; the later Int32.Parse calls throw on
            // a non-numeric value, and Connect catches that as a failed connect.
            Regex SidRegex = new Regex(".*\\<body.*sid=[''\"]([^''\"]+)[''\"].*\\>.*");
            Match SidMatch = SidRegex.Match( response );
            if ( SidMatch.Success ) {
                Sid = SidMatch.Groups[1].Value;
                Logger.TraceFormat( "Xmpp SID = {0}", Sid);
            }

            Regex RequestsRegex = new Regex(".*\\<body.*requests=[''\"]([^''\"]+)[''\"].*\\>.*");
            Match RequestsMatch = RequestsRegex.Match( response );
            if ( RequestsMatch.Success ) {
                MAX_REQUESTS = Int32.Parse(RequestsMatch.Groups[1].Value);
                if (Logger.IsWarnEnabled)
                    Logger.WarnFormat( "Xmpp Requests = {0}", MAX_REQUESTS);
            }

            Regex WaitRegex = new Regex(".*\\<body.*wait=[''\"]([^''\"]+)[''\"].*\\>.*");
            Match WaitMatch = WaitRegex.Match( response );
            if ( WaitMatch.Success ) {
                iWAIT = Int32.Parse(WaitMatch.Groups[1].Value);
                Logger.TraceFormat( "Xmpp Wait = {0}", iWAIT );
                // Padding makes local timeouts outlast the server's hold time; a wait of "60"
                // becomes 70.
                iWAIT = iWAIT + 10; // Add a few seconds to the paddling
                Logger.TraceFormat("Xmpp Wait after padding = {0}", iWAIT);
            }
            
            Regex PollingRegex = new Regex(".*\\<body.*polling=[''\"]([^''\"]+)[''\"].*\\>.*");
            Match PollingMatch = PollingRegex.Match( response );
            if ( PollingMatch.Success ) {
                // A polling value of "5" becomes 6, so WaitMinPollInterval sleeps 6 s and
                // IsPingPolicyViolation uses a 6 s window.
                POLLING = Int32.Parse(PollingMatch.Groups[1].Value) + 1; // add an extra second for timeouts
                Logger.TraceFormat( "Xmpp Polling = {0}", POLLING);
            }

            Regex InactivityRegex = new Regex(".*\\<body.*inactivity=[''\"]([^''\"]+)[''\"].*\\>.*");
            Match InactivityMatch = InactivityRegex.Match( response );
            if ( InactivityMatch.Success ) {
                INACTIVITY = Int32.Parse(InactivityMatch.Groups[1].Value);
                if (Logger.IsWarnEnabled)
                    Logger.TraceFormat( "Xmpp Inactivity = {0}", INACTIVITY);
                
                // For example, 60 gives 28 and 151 gives 73, with integer division truncating.
                INACTIVITY_HALF = (INACTIVITY - 4) / 2; // If the Inactivity period elapses with nothing being sent (even pings), then xmpp factor kills the session
                Logger.TraceFormat( "Xmpp InactivityHalf = {0}", INACTIVITY_HALF);
            }

            return true;
        }

        /// <summary>
        /// Sends the authorization packet and waits iTIMEOUT. Unless the reply contains
        /// "&lt;failure", it then sends up to five pings POLLING seconds apart until a reply
        /// contains "&lt;success". Only the reply text is examined; the failure flag from each ping
        /// is not used.
        /// </summary>
        private void Authorize() {
            XMPPHelper helper = new XMPPHelper();
            string AuthorizePacket = helper.BuildAuthorisePacket(XMPPUserName, XMPPPassword, XMPP_DOMAIN);
            string response = RoutePacket(AuthorizePacket, true);
            bool localFailure = false;
            int i = 0;

            if ( Logger.IsDebugEnabled )
                Logger.Debug("Authenticate Result         : " + response);

            // With POLLING at 6 this polling can add about 30 s of sleeps, plus the ping
            // round-trips, before giving up.
            if (response.IndexOf("<failure") == -1) {
                for ( ; i < 5 && response.IndexOf("<success") == (-1); i++) {
                    localFailure = false;
                    response = RoutePacket(PING_PKT, out localFailure);
                    WaitMinPollInterval();
                }
            }

            if ( response.IndexOf("<success") != (-1)) {
                isAuthorized = true; // We're authorized and just need to bind now
                Logger.Trace("Sucessfully authenticated: http");
            }
        }

        /// <summary>
        /// Same sequence as Authorize, except that the first request waits iInitialTIMEOUT (140 s)
        /// instead of iTIMEOUT.
        /// </summary>
        private void AuthorizeHttps() {
            XMPPHelper helper = new XMPPHelper();
            string AuthorizePacket = helper.BuildAuthorisePacket(XMPPUserName, XMPPPassword, XMPP_DOMAIN);
            string response = RoutePacket(AuthorizePacket, iInitialTIMEOUT);
            bool localFailure = false;
            int i = 0;

            if ( Logger.IsDebugEnabled )
                Logger.Debug("Authenticate Result        : " + response);

            if (response.IndexOf("<failure") == -1) {
                // The loop will exit if we have a response or it has executed 5 times 
                for ( ; i < 5 && response.IndexOf("<success") == (-1); i++) {
                    localFailure = false;
                    response = RoutePacket(PING_PKT, out localFailure);
                    WaitMinPollInterval();
                }
            }

            if ( response.IndexOf("<success") != (-1)) {
                isAuthorized = true; // We're authorized and just need to bind now
                Logger.Trace("Sucessfully authenticated: https");
            }
        }

        /// <summary>
        /// Sends the bind packet with the 10 s timeout and throws on failure; Connect catches the
        /// exception and treats it as a failed connect. It then pings up to five times, POLLING
        /// seconds apart, until a reply contains "&lt;bind", and marks bind success only then.
        /// </summary>
        private void BindAndPresence() {
            string BindPacket = XmppHelper.BuildPresencePacket(XMPPUserName);
            bool localFailure = false;
            string response = RoutePacket(BindPacket, out localFailure, HttpBindClient.TIMEOUT_DONT_WAIT_FOR_RESPONSE);

            if ( localFailure ) {
                throw new Exception("Bind failure");
            }

            if ( Logger.IsDebugEnabled == true ) {
                Logger.Debug("Bind Response               : " + response);
            }
                
                
            int i;
            for(i=0; i<5 && response.IndexOf("<bind") == (-1);i++) {
                localFailure = false;
                response = RoutePacket(PING_PKT, out localFailure);
                if ( localFailure ) {
                    throw new Exception("Ping failure inside of BindAndPresenceHttp()");
                }

                WaitMinPollInterval();
            }

            if ( response.IndexOf("<bind") != (-1) ) {
                isBindSuccessful = true;
                Logger.Trace("Received Bind Response");

                // On this path the presence reply is not checked for failure, unlike
                // BindAndPresenceHttps; only its text is searched for a subscribe request.
                response = RoutePacket(PRESENCE_PKT, false);

                // Automatically subscribe to new changes in presence 
                if (response.IndexOf("type=\"subscribe\"") != (-1)) {
                    string PreSubPkt = "<presence from=\"" + XMPPUserName + "@localhost\" to=\"ncentral@localhost\" type=\"subscribed\"/>";

                    localFailure = false;
                    response = RoutePacket(PreSubPkt, out localFailure, HttpBindClient.TIMEOUT_DONT_WAIT_FOR_RESPONSE);
                        
                    if ( localFailure ) {
                      	throw new Exception("Presense failure");
                    }
                }
            }
            else {
                if (Logger.IsWarnEnabled)
                    Logger.Warn("No response for Bind-updating the status to UnAuthorised");
                isBindSuccessful = false;  
            }
        }

        /// <summary>
        /// Identical to BindAndPresence except that the initial presence also uses the out failure
        /// flag and throws "Presense failure" when it is set.
        /// </summary>
        private void BindAndPresenceHttps() {
            string BindPacket = XmppHelper.BuildPresencePacket(XMPPUserName);
            bool localFailure = false;
            string response = RoutePacket(BindPacket, out localFailure, HttpBindClient.TIMEOUT_DONT_WAIT_FOR_RESPONSE);

            if ( localFailure ) {
                throw new Exception("Bind failure");
            }

            if ( Logger.IsDebugEnabled == true ) {
                Logger.Debug("Bind Response              : " + response);
            }
                
                
            int i;
            for(i=0; i<5 && response.IndexOf("<bind") == (-1);i++) {
                localFailure = false;
                response = RoutePacket(PING_PKT, out localFailure);
                if ( localFailure ) {
                    throw new Exception("Ping failure inside of BindAndPresenceHttps()");
                }

                WaitMinPollInterval();
            }

            if ( response.IndexOf("<bind") != (-1) ) {
                isBindSuccessful = true;
                Logger.Trace("Received Bind Response");
                localFailure = false;
                response = RoutePacket(PRESENCE_PKT, out localFailure, HttpBindClient.TIMEOUT_DONT_WAIT_FOR_RESPONSE);
                if ( localFailure ) {
                    throw new Exception("Presense failure");
                }

                // Automatically subscribe to new changes in presence 
                if (response.IndexOf("type=\"subscribe\"") != (-1)) {
                    string PreSubPkt = "<presence from=\"" + XMPPUserName + "@localhost\" to=\"ncentral@localhost\" type=\"subscribed\"/>";
                    localFailure = false;
                    response = RoutePacket(PreSubPkt, out localFailure, HttpBindClient.TIMEOUT_DONT_WAIT_FOR_RESPONSE);
                        
                    if ( localFailure ) {
                      	throw new Exception("Subscribe failure");
                    }
                }
            }
            else {
                if (Logger.IsWarnEnabled)
                    Logger.Warn("No response for Bind-updating the status to UnAuthorised");
                isBindSuccessful = false;  
            }
        }

        /// <summary>
        /// Blocks the calling thread for POLLING seconds, for example 6000 ms when POLLING is 6, so
        /// login pings do not come faster than the server's polling interval.
        /// </summary>
        private void WaitMinPollInterval()  {
            Logger.Trace("Waiting before sending ping again");
            try {
                System.Threading.Thread.Sleep( POLLING * 1000 );
            } catch (Exception) {
                // Ignore
            }
        }
        

        /// <summary>
        /// Sends "hello-" plus the session id as a message and reports only whether the route
        /// failed; the reply text is ignored. The timeout is the padded wait, for example 70000 ms.
        /// </summary>
        private bool Hello() {
            string hellopacket = new XMPPHelper().BuildMessagePacket( "hello-" + Sid, XMPPUserName );
            bool localFailure = true;
            Logger.Info("Sending Hello message.");
            this.RoutePacket(hellopacket, out localFailure, (iWAIT * 1000));

            if (localFailure) return false;
            return true;
        }

        /// <summary>
        /// true selects the 120 s iTIMEOUT and false the 10 s timeout; the failure flag is
        /// discarded, so callers see only the reply text.
        /// </summary>
        internal string RoutePacket( string strPost, bool WaitForResponse ) {
            bool localFailure;
            int timeoutMs;
            if ( WaitForResponse ) {
                timeoutMs = iTIMEOUT;
            } else {
                timeoutMs = TIMEOUT_DONT_WAIT_FOR_RESPONSE;
            }
            return RoutePacket( strPost, out localFailure, timeoutMs);
        }

        internal string RoutePacket( string strPost, int TimeoutMilliseconds) {
            bool localFailure;
            return RoutePacket( strPost, out localFailure, TimeoutMilliseconds );
        }
        
        internal string RoutePacket(string strPost, out bool failure) {
            return RoutePacket(strPost, out failure, HttpBindClient.iTIMEOUT);
        }

        /// <summary>
        /// Synchronous send: it builds a create packet when strPost is null or empty and otherwise
        /// wraps the text with the Sid and a new RID, then blocks on the event until the request
        /// signals it. An RID is consumed on every call, including failed ones. An empty reply is
        /// returned with the request's failure flag; a non-empty reply's flag comes from
        /// ValidateResponse.
        /// </summary>
        internal string RoutePacket(string strPost, out bool failure, int TimeoutMilliseconds) {
            failure = false;

            try
            {
                string sPacket = null;
                string strReply = "";
                
                //The RID attribute MUST contain the next RID (a number between 0 and 9,007,199,254,740,992 (2e53-2 - 1) inclusive) 
                // in the sequence that is local to the sender to the HTTP Binding service of the connection manager
                int rid = GetRID();

                if ( string.IsNullOrEmpty( strPost ) ) {
                    // Creating a new session
                    Logger.Trace("Sending Session Create packet.");
                    sPacket = new XMPPHelper().BuildCreatePacket(iHOLD, HttpBindClient.iWAIT, XMPP_DOMAIN, rid);
                }
                else {
                    sPacket = XmppHelper.BuildPacket(strPost, Sid, rid);
                }

                ManualResetEvent allDone = new ManualResetEvent(false);

                XMPPWebRequest Req = new XMPPWebRequest(this.XMPPUrl, allDone, Logger, TimeoutMilliseconds, sPacket, rid);
                Req.SendMessage(true);

                Logger.Trace("Waiting for response");
                // WaitAll has no timeout here, so the time spent blocked depends on when
                // XMPPWebRequest sets allDone.
                WaitHandle.WaitAll( new ManualResetEvent[] { allDone } );
                Logger.Trace("Done Waiting for response");

                failure = Req.failure;
                strReply = Req.response;

                if (string.IsNullOrEmpty( strReply )) {
                    return strReply;
                }

                failure = Req.ValidateResponse( strReply );

                return strReply;
            }
            catch( Exception e )
            {
                if ( Logger.IsErrorEnabled )
                    Logger.ErrorFormat("ROUTE PACKET FAILED: {0}", e);

                if ( Logger.IsErrorEnabled )
                    Logger.ErrorFormat("Stack Trace: {0}", e.StackTrace);

                // Exceptions become failure = true with an empty string, so callers searching the
                // reply with IndexOf get -1 rather than an exception.
                failure = true;
                return string.Empty;
            }

        }

        /// <summary>
        /// Gives back the last RID so the next GetRID returns the same number; SendWebRequest calls
        /// it after an async send reports failure.
        /// </summary>
        private void DecrementRID() {
            lock(ridLock) {
                iRid--;
            }
        }

        /// <summary>
        /// Pre-increments under ridLock, so values are unique and increasing: with iRid at 500 the
        /// caller gets 501 and iRid stays 501.
        /// </summary>
        private int GetRID()
        {
            lock(ridLock)
            {
                iRid++;
                return iRid;
            }
        }

        /// <summary>
        /// Runs only with debug logging on and only for packets that mention messageUUID. It parses
        /// the packet as XML, selects the first property element whose name child is "messageUUID",
        /// and logs its text with "messageUUID:" in place of "messageUUID". Parse errors or a
        /// missing node are swallowed.
        /// </summary>
        private void LogResponseMessageUUID(string strPost)
        {
            if (Logger.IsDebugEnabled)
            {
                if (strPost != null && strPost.Contains("messageUUID"))
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        // A null resolver stops LoadXml from fetching any external DTD or entity
                        // referenced by the packet.
                        doc.XmlResolver = null;
                        doc.LoadXml(strPost);
                        XmlNode node = doc.SelectSingleNode("//property[name='messageUUID']");
                        string responseUUID = node.InnerText;
                        Logger.InfoFormat("Sending..[{0}]", responseUUID.Replace("messageUUID", "messageUUID:"));
                    }
                    catch (Exception)
                    {
                        //exception No operation
                    }
                }
            }
        }


        /// <summary>
        /// Entry point of the worker thread. Each Work call covers one connect-and-serve cycle, and
        /// the loop starts another cycle until xmppContinue is cleared.
        /// </summary>
        private void DoWork()
        {
            try
            {
                while (xmppContinue)
                {
                    Work();
                    if (Logger.IsWarnEnabled)
                        Logger.WarnFormat("Evaluating xmppContinue:{0}", xmppContinue);
                }
                if ( Logger.IsWarnEnabled )
                    Logger.WarnFormat("Done DoWork");

            }
            finally
            {
                // Runs on normal exit and on abort, so the thread registration is always abandoned
                // when this method leaves.
                if (workerThreadInfo != null)
                {
                    if (Logger.IsWarnEnabled)
                        Logger.Warn("workerThreadInfo on Criticalthread is being aborted.");
                    workerThreadInfo.Abort();
                }

                if (Logger.IsWarnEnabled)
                    Logger.Warn("HttpBindClient.DoWork() is being aborted.");
            }
        }

        /// <summary>
        /// Sleeps a random whole number of seconds from 10 up to delay - 1 (the upper bound of
        /// Random.Next is exclusive): 10 to 29 s for 30, or 10 to 899 s for 900. An exception from
        /// Random.Next or Sleep is logged and the method returns without sleeping.
        /// </summary>
        private void DoRandomSleep(string caller, int delay)
        {
            try
            {
                int minDelay = 10; // minimum sleep
                Random random = new Random();
                int w = random.Next(minDelay, delay);
                Logger.WarnFormat("{0}: sleeping:{1} secs", caller, w);
                System.Threading.Thread.Sleep(w * 1000);
                Logger.WarnFormat("{0}: done sleeping", caller);
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("DoRandonSleep: exception caught: {0}", e.Message);
            }
        }

        /// <summary>
        /// One cycle: WaitForConnect returns either connected or because XMPP is disallowed, and
        /// IsXMPPAllowed is read again here to tell the two apart. A disallowed cycle sleeps up to
        /// 899 s and raises OnError before DoWork tries again.
        /// </summary>
        private void Work() 
        { 
            try 
            {
                WaitForConnect();

                if (!ApplianceConfig.Instance.IsXMPPAllowed)
                {
                    Logger.TraceFormat("WARNING XMPP allowed is[{0}] XMPP connection not available", ApplianceConfig.Instance.IsXMPPAllowed);
                    DoRandomSleep("Work()->WaitForConnect()", 900);
                    xmppEvt.OnError();
                }
                else
                {
                    // Clears the previous session's failure flag, which also resets the ping
                    // timer, and replays unacknowledged packets before the loop starts sending.
                    RoutePacketFailure = false;
                    AddPendingMsgsOnReconnect();
                    MainMessageLoop();
                }
            }
            catch( Exception e ) 
            { 
                // A thread abort, for example from Stop, ends the cycle quietly. Other exceptions
                // raise OnShutdown only while the client is still meant to run.
                if( typeof( System.Threading.ThreadAbortException ) != e.GetType() )
                {
                    if( xmppContinue )
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.ErrorFormat("Quitting XMPP because of: {0}", e.Message);
                            Logger.Error(e);
                        }
                        xmppEvt.OnShutdown( "" ); 
                    }
                }
            }
        }

        /// <summary>
        /// Alternates the primary and secondary URL configs until one connects or XMPP becomes
        /// disallowed, sleeping a randomized, doubling delay between rounds and raising OnError
        /// whenever a longer randomized window has passed without success.
        /// </summary>
        private void WaitForConnect()
        {
            Random random = new Random();
            int delayDefault = 5; //start with 5-second max delay
            int waitTime = 0;
            int delay = 0;
            DateTime offlineTime = DateTime.Now;
            DateTime currentTime = DateTime.Now;

            bool firstTimeWait = true; //only do this thing once

            // Premise : Whenever the appliance starts up or gets time reset - reset the config to PrimaryConfig
            if ((ApplianceConfig.Instance.IsXMPPAllowed) && ApplianceConfig.Instance.ResetPrimaryXmppConfigOnStartup && (!ApplianceConfig.Instance.PrimaryBoshConfig))
            {
                if (Logger.IsWarnEnabled)
                    Logger.Warn("xmpp: WaitForConnect: Resetting PrimaryBoshConfig on startup");
                ApplianceConfig.Instance.PrimaryBoshConfig = true;
                ApplianceConfig.Instance.Save();
            }

            while (ApplianceConfig.Instance.IsXMPPAllowed)
            {
                if (Connect(ApplianceConfig.Instance.PrimaryBoshConfig))
                    return;

                // Flip the config - Try the other method just once
                ApplianceConfig.Instance.PrimaryBoshConfig = !ApplianceConfig.Instance.PrimaryBoshConfig;
                if (Connect(ApplianceConfig.Instance.PrimaryBoshConfig))
                    return;

                // In case of failure, revert the config, so that it can be reflected in the first step of waiting - Since this construct is a while loop
                ApplianceConfig.Instance.PrimaryBoshConfig = !ApplianceConfig.Instance.PrimaryBoshConfig;

                // Example with XMPPInitialReconnectDelay 10 and HTTPPollingDelay 300: waitTime
                // falls between 20 and 299 s and the first delay between 5 and 9 s; offlineTime
                // becomes now plus waitTime.
                if (firstTimeWait) //only do this thing once, so that the flow is same as prior
                {
                    delayDefault = ApplianceConfig.Instance.XMPPInitialReconnectDelay; //bounded 5-30 seconds
                    waitTime = random.Next(delayDefault * 2, ApplianceConfig.Instance.HTTPPollingDelay);
                    delay = random.Next(5, delayDefault); //bounded 5-30 seconds                    
                    offlineTime = DateTime.Now; //start of waiting to be connected
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("First time. Current time (offlineTime): {0}, httpReconnectDelayInSeconds: {1} secs", offlineTime.ToString(), waitTime);
                    offlineTime = offlineTime.AddSeconds(waitTime); //2 * delayInSeconds to start with - will increase by delay random-ly below.
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("First time. Current time (offlineTime + httpReconnectDelayInSeconds): {0} secs", offlineTime.ToString());
                    firstTimeWait = false;
                }
                else if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Current time: {0}, offlinetime: {1}, httpReconnectDelayInSeconds: {2}", currentTime.ToString(), offlineTime.ToString(), (waitTime));
                }

                Logger.WarnFormat("Connect Failed: Waiting {0} seconds before retrying", delay);
                System.Threading.Thread.Sleep(delay * 1000); //seconds

                // The cap bounds the exponential growth; with an initial value of 10 and a max of
                // 60 the upper bounds run 20, 40, 60, 60, and each delay is drawn from 5 up to
                // that bound.
                delayDefault = delayDefault * 2;    //exponential backoff
                if (delayDefault > ApplianceConfig.Instance.XMPPMaxReconnectDelay)
                    delayDefault = ApplianceConfig.Instance.XMPPMaxReconnectDelay;
                delay = random.Next(5, delayDefault);

                //if polling wait interval has passed, raise the event to try using relay.
                currentTime = DateTime.Now;
                // When the window has passed, OnError lets the relay path take over, and a new
                // window of 2 × delayDefault up to HTTPPollingDelay seconds starts from now.
                if (DateTime.Compare(currentTime, offlineTime) > 0)
                {
                    Logger.WarnFormat("Connect Failed: Raising XmppError event at {0} tries.", currentTime.ToString("G"));
                    xmppEvt.OnError();  //register heartbeat failure with relay
                    waitTime = random.Next(delayDefault * 2, ApplianceConfig.Instance.HTTPPollingDelay);
                    currentTime = DateTime.Now;
                    offlineTime = currentTime.AddSeconds(waitTime); //fixed 2 * delay + pollingInterval wait - and try this again.                    
                }
            } //end while offline
        }

        /// <summary>
        /// Prefers the direct URL for the chosen config set; the ServerConfig-based address is used
        /// only when the direct URL comes back null or empty.
        /// </summary>
        private string GetURL(bool usePrimary)
        {
            // The direct connect to open fire
            string url = GetDirectToOpenFireURL(usePrimary); 

            if (string.IsNullOrEmpty(url))
            {
                url = ServerConfig.Instance.Protocol + "://" + ServerConfig.Instance.ServerIP + ":" + ServerConfig.Instance.Port + ApplianceConfig.Instance.BoshUrlPath;
                Logger.Error("New config failed, falling back to the old bosh connection logic - GetURL: " + url);
            }
            return url;
        }

        private string GetDirectToOpenFireURL(bool primary)
        {
            string url = "";
            if (primary)
            {
                url = ApplianceConfig.Instance.DirectBoshUrlScheme1 + "://" + ServerConfig.Instance.ServerIP + ":" + ApplianceConfig.Instance.DirectBoshPort1 + ApplianceConfig.Instance.DirectBoshUrlPath1;
            }
            else
            {
                url = ApplianceConfig.Instance.DirectBoshUrlScheme2 + "://" + ServerConfig.Instance.ServerIP + ":" + ApplianceConfig.Instance.DirectBoshPort2 + ApplianceConfig.Instance.DirectBoshUrlPath2;
            }

            return url;
        }

        /// <summary>
        /// Runs one full login on the given config. Every step that fails returns false before
        /// IsStarted and the success event, while an exception anywhere is caught and reported as
        /// false. Success raises OnSucess, pushes the websocket protocol and starts the heartbeat.
        /// </summary>
        private bool Connect(bool usePrimary)
        {
            Logger.TraceFormat("Starting [{0}] Connection attempt.", (usePrimary?"Primary Config":"Secondary Config"));
            
            // A new session needs a new RID sequence. The seed is the current millisecond, 0 to
            // 999, and the start value falls below 1000000.
            iRid = new Random(DateTime.Now.Millisecond).Next(1000000);
            XMPPUserName = ApplianceConfig.Instance.ApplianceID.ToString();
            XMPPPassword = new XMPPHelper().base64Decode( ApplianceConfig.Instance.PasswordEncrypt );
            // Both URLonStart and XMPPUrl are set from this value; MainMessageLoop later compares
            // URLonStart with a recomputed URL to detect changes.
            URLonStart = GetURL(usePrimary); // Keep this as local store for now, so that there is no impact when URL changes!!!
            Logger.TraceFormat("Attempting to connect using URL: {0}", URLonStart);
            XMPPUrl = URLonStart;
            // iWAIT updated to the new XMPPconfig variable runtime.
            iWAIT = ApplianceConfig.Instance.WaittimeoutInSeconds;
            DEEP_PING_MESSAGE = new XMPPMessage(XmppFeatureType.DeepPing,  new XMPPHelper( Logger ).BuildMessagePacket( DEEP_PING_PKT, XMPPUserName ) );
            Logger.TraceFormat("URLonStart config set [{0}]: [{1}]", (usePrimary ? "Primary Config" : "Secondary Config"), URLonStart);
            Logger.Trace("XMPPUrl: " + XMPPUrl);
            Logger.Trace("XMPPUserName: " + XMPPUserName);
            Logger.Trace("iTIMEOUT: " + HttpBindClient.iTIMEOUT);
            Logger.Trace("iWAIT: " + HttpBindClient.iWAIT);

            bool connected;
            try {
                
                isAuthorized = false;
                if ( !this.CreateSession() ) {
                    if (Logger.IsErrorEnabled)
                        Logger.Error("Xmpp CreateSession failed - quitting xmpp");
                    return false;
                }
            
                // Authenticate
                if (IsHttps) {
                    this.AuthorizeHttps();
                }else {
                    this.Authorize();
                }

                if (!isAuthorized) {
                    if (Logger.IsErrorEnabled)
                        Logger.Error("Xmpp Authorization failed - quitting xmpp");
                    return false;
                }

                // Bind
                if(IsHttps){
                    BindAndPresenceHttps();
                }
                else{
                    BindAndPresence();
                }
                if (!isBindSuccessful) {
                     if (Logger.IsErrorEnabled)
                        Logger.Error("Xmpp Bind failed - quitting xmpp");
                    return false;
                }
                            
                // Marks the session started and wakes the application-message thread before Hello
                // runs, so queuing can begin even if Hello later fails.
                lock(waitForStart)
                {
                    IsStarted = true;
                    System.Threading.Monitor.Pulse(waitForStart);
                }

                if ( !Hello() ) {
                    return false;
                }

                connected = true;
                xmppEvt.OnSucess();

                Logger.Trace("-----------------------------------");
                Logger.TraceFormat(" XMPP [config set ID: {0}] Channel Successfully started ", (ApplianceConfig.Instance.PrimaryBoshConfig ? "Primary Config" : "Secondary Config"));
                Logger.Trace("-----------------------------------");

                // Post content update to client
                string websocketProtocol = "ws";
                if(IsHttps)
                {
                   websocketProtocol = "wss";
                }
                XMPPReactiveManager.XMPPReactiveManager.Instance.UpdateWebsocketProtocol(Logger, websocketProtocol);

                // Start the xmpp heart-beat after both bosh-connect and relay-sync are complete
                XMPPHeartBeat.StartXMPPHeartBeat(); 

            } catch (Exception e) {
                connected = false;
                if (Logger.IsErrorEnabled)
                    Logger.Error("Login2XMPP failed: Exception: " + e.Message);
                if (Logger.IsDebugEnabled)
                    Logger.Error("Login2XMPP failed: Exception: " + e.StackTrace);
            }

            // Reached after success and after a caught exception; the early false returns above
            // skip it.
            continuePing = true;
            return connected;
        }

        /// <summary>
        /// True when the last non-ping request is older than six times the padded wait, for example
        /// 420 s when iWAIT is 70.
        /// </summary>
        private bool IsDeepPingTime()
        {
            // New Case in the Policy Violation
            DateTime lastNonPingRequestTime = XMPPWebRequest.GetNonPingRequestTime();
            TimeSpan delay = DateTime.Now.Subtract(lastNonPingRequestTime);
            int iTimeOutSeconds = iWAIT * 6; //  function of the session wait period. 
            if (delay.TotalSeconds > iTimeOutSeconds)
            {
                Logger.TraceFormat("[IsDeepPingTime True] [Delay:{0} seconds]", delay.TotalSeconds);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs on a timer thread every INACTIVITY_HALF seconds and only queues a request through
        /// Send. Because the check uses the same interval, a request made just after one tick is
        /// followed by a ping only at the second tick, so the idle gap can reach about 2 ×
        /// INACTIVITY_HALF, which is INACTIVITY - 4 or less.
        /// </summary>
        private void PingTimer(object state, ElapsedEventArgs e)
        {
            if (IsTimeToPing())
            {
                Logger.Info("PingTimer:Sending the Ping");
                if (IsDeepPingTime())
                {
                    this.Send(XmppMessageType.DeepPing);
                }
                else
                {
                    this.Send(XmppMessageType.Ping);
                }
            }
            else
            {
                Logger.Debug("PingTimer:Enough activity - no need to send the Ping");
            }
        }

        /// <summary>
        /// Main loop: processes the send queue while the session is authorized and the URL is unchanged.
        /// </summary>
        private void MainMessageLoop() {
            
            if ( Logger.IsInfoEnabled )
                Logger.InfoFormat( "Starting main message loop.." );
            
            // The previous timer is disposed and a new one is created, so handlers attached in
            // earlier sessions do not fire on this one.
            DisposePingTimer();
            pingTimer = new System.Timers.Timer();
            EnablePingTimer();

            // With no request outstanding, a deep ping is queued at once so the server has a
            // request to hold.
            int cnt = XMPPWebRequest.GetRequestCount();
            if ( cnt == 0)  {
                this.Send( XmppMessageType.DeepPing );
            }

		    while ( continuePing )  {
                try {
                    // Restarts the application-message thread if it has died; if it cannot be
                    // started, this pass sleeps 10 to 29 s instead of sending.
                    if ( !RunApplicationMessageProcessing() ) {
                        DoRandomSleep("MainMessageLoop", 30);
                    }
                    else if ( isAuthorized == true ) {
                        // The session is served only while the appliance is managed and the URL
                        // computed for the current config still matches the one connected with,
                        // compared case-insensitively.
                        if (ApplianceConfig.Instance.IsManaged && URLonStart.Equals(GetURL(ApplianceConfig.Instance.PrimaryBoshConfig), System.StringComparison.OrdinalIgnoreCase) )
                        {
                            // Sends only while requests are below the cap; for example, with
                            // MAX_REQUESTS 2 and one request in flight, ProcessQueue sends until
                            // the count reaches 2.
                            if ( XMPPWebRequest.GetRequestCount() < MAX_REQUESTS )
                            {
                                lock (sendQLock)
                                {
                                    ProcessQueue();
                                }
                            }

                            lock (sendQLock)
                            {
                                cnt = XMPPWebRequest.GetRequestCount();
                                // If we are pushing more messages than buffer just wait for some time
                                // Or when queue is empty
                                if ((cnt >= MAX_REQUESTS) || (sendQueue.Count == 0))
                                {
                                    if (cnt >= MAX_REQUESTS)
                                    {
                                        Logger.TraceFormat("RequestCount:{0}", cnt);
                                    }
                                    // The 20 ms timed wait releases sendQLock so producers can
                                    // enqueue, and AddToQueue's PulseAll ends it early.
                                    System.Threading.Monitor.Wait(sendQLock, 20);
                                }
                            }
                        }
                        else
                        {
                            if (Logger.IsWarnEnabled)
                                Logger.WarnFormat("StatusMachine.Instance.Status = {0}, ApplianceConfig.Instance.IsManaged={1}, URL= {2}, URLonStart = {3} " , StatusMachine.Instance.Status, ApplianceConfig.Instance.IsManaged, GetURL(ApplianceConfig.Instance.PrimaryBoshConfig), URLonStart);
                            if (Logger.IsWarnEnabled)
                                Logger.Warn("XMPP stopped due to change in URL(OR)IsManaged status (OR) StatusMachine current Status is NetworkError");
                            // A URLChange quit leaves xmppContinue set, so DoWork reconnects on
                            // the new URL; an UnManaged quit clears it and stops the worker.
                            if (ApplianceConfig.Instance.IsManaged)
                            {
                                Logger.Warn("QuitMessageReceived URLChange");
                                this.QuitMessageReceived( XmppQuitType.URLChange, "URLChange" );
                            }
                            else
                            {
                                Logger.Warn("QuitMessageReceived UnManaged");
                                this.QuitMessageReceived(XmppQuitType.UnManaged, "UnManaged");
                            }
                            return;
                        }
                        // Returning here ends Work, and DoWork starts a new connect cycle while
                        // xmppContinue is still true.
                        if (RoutePacketFailure)
                        {
                            return;
                        }
                    } else {
                        continuePing = false;
                    }
                } catch (Exception exp) {
                    if (Logger.IsErrorEnabled)
                        Logger.ErrorFormat("XMPP MainMessageLoop encountered an unexpected error. Message:{0}, StackTrace: {1}", exp.Message, exp.StackTrace);
                }

			}
		}

        /// <summary>
        /// A batching variant. Non-ping messages are gathered and sent together in a single packet
        /// with one RID after the loop, while pings go out immediately with their own RID and a
        /// deep ping replaces a plain ping when IsPingPolicyViolation is true. Nothing is recorded
        /// in pendingMessages here.
        /// </summary>
        private void ProcessQueueOptimized()
        {
            string strPacket = string.Empty;
            System.Collections.ArrayList aMsgs = new ArrayList();
            int msTimeOut = iWAIT * 1000;

            while (sendQueue.Count != 0)
            {
                Logger.InfoFormat("Pending Packets:{0}", sendQueue.Count);
                try
                {
                    XMPPMessage msg = sendQueue.Dequeue();
                    if (msg.feature != XmppFeatureType.Ping)
                    {
                        this.LogResponseMessageUUID(msg.message);
                        aMsgs.Add(msg.message);
                    }
                    else //Ping packet
                    {
                        msTimeOut = iWAIT * 1000;
                        int rid = GetRID();
                        if (IsPingPolicyViolation())
                        {
                            strPacket = new XMPPHelper(Logger).BuildPacket(DEEP_PING_MESSAGE.message, Sid, rid);
                            Logger.TraceFormat( "XMPP: Sending DEEP_PING [RID:{0}]", rid );
                        }
                        else
                        {
                            strPacket = new XMPPHelper(Logger).BuildPacket(PING_PKT, Sid, rid);
                            Logger.TraceFormat( "XMPP: Sending PING [RID:{0}]", rid );
                        }
                        SendWebRequest(msTimeOut, strPacket, rid);
                    }
                 }catch ( Exception exp) {
                    Logger.GlobalTraceFormat("XMPP:Packet send failed:{0}", exp.Message);
                 }
                if (XMPPWebRequest.GetRequestCount() < MAX_REQUESTS)
                {
                    Logger.DebugFormat("XMPP: requestCount < max ... continue processing messages.");
                }
                else
                {
                    Logger.InfoFormat("XMPP: requestCount > max ...going in wait state.");
                    break;
                }
            }

            if (aMsgs.Count > 0)
            {
                int rid = this.GetRID();
                Logger.TraceFormat("XMPP:Sending Packet [RID:{0}] [Message Count:{1}]", rid, aMsgs.Count);
                string[] myStringArray = aMsgs.ToArray(typeof(string)) as string[];
                strPacket = new XMPPHelper(Logger).BuildPacket(myStringArray, Sid, rid);
                SendWebRequest(msTimeOut, strPacket, rid);
                aMsgs.Clear();
            }

         }

        /// <summary>
        /// Callers hold sendQLock. Each dequeued message gets its own RID and web request and is
        /// recorded in pendingMessages before sending. Sending stops when the outstanding request
        /// count reaches MAX_REQUESTS or the queue is empty.
        /// </summary>
        private void ProcessQueue()
        {
            string strPacket = string.Empty;
            int msTimeOut = iWAIT * 1000;

            while (sendQueue.Count != 0)
            {
                Logger.InfoFormat("Pending Packets:{0}", sendQueue.Count);
                try
                {
                    XMPPMessage msg = sendQueue.Dequeue();
                    int rid = 0;

                    // Deep pings carry the DeepPing feature, so they take this branch and are sent
                    // and recorded like content messages.
                    if (msg.feature != XmppFeatureType.Ping)
                    {
                        rid = GetRID();

                        // GetOrAdd keeps an existing entry if the RID is already present, which
                        // can happen after DecrementRID hands out an RID again.
                        pendingMessages.GetOrAdd(rid, msg);
                        
                        this.LogResponseMessageUUID(msg.message);
                        if (Logger.IsDebugEnabled)
                            Logger.DebugFormat("Pending pkt table size {0}", HttpBindClient.Instance.pendingMessages.Count);
                        strPacket = new XMPPHelper(Logger).BuildPacket(msg.message, Sid, rid);
                        Logger.TraceFormat( "XMPP:Sending Packet [RID:{0}] ", rid );
                    }
                    else //Ping packet
                    {
                        // The ping is dropped before an RID is taken, so skipping it leaves no gap
                        // in the sequence.
                        if (IsPingPolicyViolation())
                        {
                            // Skip this packet
                            continue;
                        }

                        rid = GetRID();
                        strPacket = new XMPPHelper(Logger).BuildPacket(PING_PKT, Sid, rid);
                        Logger.TraceFormat( "XMPP: Sending PING [RID:{0}]", rid );
                        pendingMessages.GetOrAdd(rid, msg);
                    }

                    SendWebRequest(msTimeOut, strPacket, rid);

                    if (XMPPWebRequest.GetRequestCount() < MAX_REQUESTS)
                    {
                        Logger.Debug("XMPP: requestCount < max ... continue processing messages.");
                    }
                    else
                    {
                        // Both branches leave the loop; the flag only selects which message is
                        // logged.
                        if (RoutePacketFailure)
                        {
                            Logger.TraceFormat("XMPP: RoutePacketFailure is [{0}] exiting process queue loop", RoutePacketFailure);
                            break;
                        }

                        Logger.Info("XMPP: requestCount > max ...going in wait state.");
                        break;
                    }
                }
                catch (Exception exp)
                {
                    Logger.GlobalTraceFormat("XMPP:Packet send failed:{0}", exp.Message);
                    Logger.WarnFormat("XMPP:Packet send failed:{0}", exp.Message);
                }
            }
        }

        /// <summary>
        /// Returns false only when creating or starting the thread throws; a thread that is still
        /// alive is left running and counts as success.
        /// </summary>
        private bool RunApplicationMessageProcessing()
        {
            // See if we have a thread processing application messages.
            try
            {
                if (threadToProcessApplicationMessages == null || 
                    (threadToProcessApplicationMessages != null && threadToProcessApplicationMessages.IsAlive == false) )
                {
                    threadToProcessApplicationMessages = new System.Threading.Thread(new ThreadStart(this.ProcessApplicationMessages));
                    threadToProcessApplicationMessages.Name = "AppMsgProcessorThread-" + threadToProcessApplicationMessages.ManagedThreadId;
                    // Cleared before Start so the new thread does not exit at once because of an
                    // earlier Stop.
                    stopProcessingApplicationMessages = false;
                    threadToProcessApplicationMessages.Start();
                    Logger.InfoFormat("{0} started", threadToProcessApplicationMessages.Name);
                }
            }
            catch (Exception exp)
            {
                Logger.ErrorFormat("RunApplicationMessageProcessing Failed :{0}", exp.Message);
                return false;
            }

            return true;
            
        }

        /// <summary>
        /// Asynchronous send. When SendMessage(false) reports failure, the RID is handed back:
        /// GetRID gave 501, so iRid returns to 500 and the next packet reuses 501. An exception is
        /// only logged and the RID is not handed back.
        /// </summary>
        private void SendWebRequest(int tm, string packet, int rid)
        {
            try
            {
                XMPPWebRequest xmppMessage = new XMPPWebRequest(this.XMPPUrl, Logger, tm, packet, rid);
                if (xmppMessage.SendMessage(false) == false)
                {
                    DecrementRID();
                    Logger.WarnFormat("FAILED TO SEND MESSAGE DECREMENTING RID");
                }
            }
            catch (Exception exp)
            {
                Logger.ErrorFormat("Failed when sending webrequest:{0}",exp.Message);
            }

        }

        internal void Send(XmppMessageType type)
        {
            Send(type, string.Empty);
        }

        /// <summary>
        /// Pings, deep pings and ACKs go through AddToQueue and its merging rules; Subscribe
        /// bypasses the queue and is sent synchronously with the 10 s timeout. Any other message
        /// type is ignored.
        /// </summary>
        internal void Send(XmppMessageType type, string message)
        {
            lock (internalMsgSendLock)
            {
                string strPacket = string.Empty;

                if (type == XmppMessageType.DeepPing)
                {
                    this.AddToQueue(DEEP_PING_MESSAGE);
                }
                else if (type == XmppMessageType.Ping)
                {
                    // Description: This Packet will help us to purge the existing messages from the queues.
                    this.AddToQueue(PING_MESSAGE);
                }
                else if (type == XmppMessageType.Subscribe)
                {
                    Logger.DebugFormat("Sending Subscribe Message");
                    this.RoutePacket(new XMPPHelper(Logger).SubscribeMsg(XMPPUserName), false);
                }
                else if (type == XmppMessageType.Ack)
                {
                    Logger.DebugFormat("Adding ACK to the QUEUE");
                    this.AddToQueue(new XMPPMessage(XmppFeatureType.Ack, new XMPPHelper(Logger).BuildAck(message,XMPPUserName)));
                }
            }
        }


        /// <summary>
        /// Two tests, either of which suppresses a ping. With POLLING 6: a non-ping request 3 s ago
        /// with no request outstanding returns true, and a ping sent 3 s ago also returns true.
        /// DateTime.MinValue means no ping has been recorded yet, so the second test is skipped.
        /// </summary>
        private bool IsPingPolicyViolation()
        {
            DateTime lastNonPingRequest = XMPPWebRequest.GetNonPingRequestTime();        // This Shows the time since last response.
            // Check when the request was generated
            // Check when the response was received
            TimeSpan tsA = System.DateTime.Now.Subtract(lastNonPingRequest);
            if ( tsA.TotalSeconds < POLLING && XMPPWebRequest.GetRequestCount() == 0 )
            {                
                Logger.TraceFormat("[IsPingViolation True] [Time from last non-Ping:{0} seconds, GetRequestCount() == 0]", tsA.TotalSeconds);
                return true;
            }

            DateTime lastPing = XMPPWebRequest.GetLastPingTime();        // This shows the time when we sent a ping to Xmpp
            if (lastPing == DateTime.MinValue)
            {
                return false;
            }

            TimeSpan tsB = System.DateTime.Now.Subtract(lastPing);
            // If we are sending content then no need to send the pings            
            if (tsB.TotalSeconds < POLLING)
            {                
                Logger.TraceFormat("[IsPingViolation True] [Time from last Ping:{0} seconds]", tsB.TotalSeconds);
                return true;
            }
            return false;
        }

         /// <summary>
         /// Any request, ping or not, within the last INACTIVITY_HALF seconds suppresses the
         /// timer's ping; with 73 s, a request 80 s ago gives true.
         /// </summary>
         private bool IsTimeToPing()
        {
            DateTime lastRequestTime = XMPPWebRequest.GetLastRequestTime();
            
            TimeSpan tsA = System.DateTime.Now.Subtract(lastRequestTime);
            Logger.DebugFormat("[IsTimeToPing]Delay:{0} seconds ", tsA.TotalSeconds);

            if (tsA.TotalSeconds > INACTIVITY_HALF)
            {
                return true;
            }
            
            return false;
            
        }

        /// <summary>
        /// Does nothing before MainMessageLoop creates the timer. Each call attaches the handler
        /// again, so calls need to be paired with DisablePingTimer.
        /// </summary>
        internal void EnablePingTimer()
        {
            if (pingTimer != null)
            {
                pingTimer.Interval = INACTIVITY_HALF * 1000;
                pingTimer.Enabled = true;
                pingTimer.Elapsed += new ElapsedEventHandler(PingTimer);
            }
        }

        internal void DisablePingTimer()
        {
            if (pingTimer != null)
            {
                // Removing with a new delegate instance works because delegates compare equal when
                // their target and method match.
                pingTimer.Elapsed -= new ElapsedEventHandler(PingTimer);
                pingTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Stop and Dispose are wrapped so a timer that is already disposed cannot break Stop or
        /// MainMessageLoop; the field is nulled so the enable and disable calls become no-ops.
        /// </summary>
        private void DisposePingTimer()
        {
            if (pingTimer != null)
            {
                try
                {
                    pingTimer.Stop();
                    pingTimer.Dispose();
                    pingTimer = null;
                }
                catch (Exception)
                {
                    // Do nothing
                }
            }
        }

        /// <summary>
        /// Acts only while a session loop is running, so a quit that arrives during login is
        /// ignored. Every accepted quit ends MainMessageLoop and sends unavailable presence. Any
        /// type except URLChange also clears xmppContinue, raises OnShutdown and stops thread
        /// watching, so no reconnect follows.
        /// </summary>
        internal void QuitMessageReceived(XmppQuitType type, string Message)
        {
            if (continuePing)
            {
                if (Logger.IsWarnEnabled)
                    Logger.Warn(Message);
                continuePing = false;
                if (type != XmppQuitType.URLChange)
                {
                    xmppContinue = false;
                    
                    if (Logger.IsWarnEnabled)
                        Logger.Warn("Sending Shutdown Message");

                    this.xmppEvt.OnShutdown(Message);

                    if (Logger.IsWarnEnabled)
                        Logger.WarnFormat("Setting xmppContinue to:{0}", xmppContinue);

                    workerThreadInfo.StopWatching();
                    if (Logger.IsWarnEnabled)
                        Logger.WarnFormat("Stopping Critical thread watch");
                }

                SetUnavailable(XmppQuitType.XmppMessage);

            } else {
                if (Logger.IsWarnEnabled)
                    Logger.Warn("Quit message received before XMPP successful start: Message ignored");
            }
        }

        /// <summary>
        /// A static readonly initializer, so the single object is created during type
        /// initialization, before Instance can return it.
        /// </summary>
        private static readonly HttpBindClient instance = new HttpBindClient();
    }
}
