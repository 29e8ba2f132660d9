/*
 * Sends one fixed heartbeat message through HttpBindClient on a repeating timer. The message is
 * built once, when the class is initialized, from the appliance ID at that moment, and every tick
 * resends that same object. StartXMPPHeartBeat creates the timer only if none exists, and
 * StopXMPPHeartBeat disposes it and clears the field, so the two can alternate.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

using log4net;
using Newtonsoft.Json;

namespace dradaria.agent.framework.xmpp
{
    public class XMPPHeartBeat
    {
        private static System.Timers.Timer xmppHeartBeatTimer = null;
        /// <summary>
        /// Logs under HttpBindClient's logger name, so heartbeat entries appear with that client's
        /// output.
        /// </summary>
        private static AgentLog Logger = new AgentLog(LogManager.GetLogger(typeof(HttpBindClient)));

        internal const string HEART_BEET_PKT = "Heart Beat";

        private static XMPPMessage HEART_BEAT_MESSAGE = new XMPPMessage(
            XmppFeatureType.HeartBeat,
            (new XMPPHelper(Logger)).BuildMessagePacket(HEART_BEET_PKT, ApplianceConfig.Instance.ApplianceID.ToString()));


        public static void StartXMPPHeartBeat() 
        {
            int timeInterval = ApplianceConfig.Instance.XMPPHeartBeat;

            if (xmppHeartBeatTimer == null)
            {
                xmppHeartBeatTimer = new System.Timers.Timer();
                // The setting is in seconds, so 30 becomes 30000 ms; a setting of 0 or less makes
                // this setter throw.
                xmppHeartBeatTimer.Interval = timeInterval * 1000;               
                xmppHeartBeatTimer.Enabled = true;
                xmppHeartBeatTimer.Elapsed += new ElapsedEventHandler(XmppHeartBeatTimer);

                if (Logger.IsInfoEnabled)
                {
                    Logger.Info("Heart Beat Started");
                }
            }
        }

        public static void StopXMPPHeartBeat() 
        {
            if (xmppHeartBeatTimer != null)
            {
                xmppHeartBeatTimer.Enabled = false;
                // A fresh delegate over the same static method compares equal, so this removes the
                // handler added in Start.
                xmppHeartBeatTimer.Elapsed -= new ElapsedEventHandler(XmppHeartBeatTimer);
                xmppHeartBeatTimer.Dispose();
                xmppHeartBeatTimer = null;

                if (Logger.IsInfoEnabled)
                {
                    Logger.Info("Heart Beat Stopped");
                }
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread, since the timer has no synchronizing object.
        /// </summary>
        private static void XmppHeartBeatTimer(Object state, ElapsedEventArgs e)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Sending Heart Beat message");
            }            
            HttpBindClient.Instance.SendMessage(HEART_BEAT_MESSAGE);
        }

    }
}
