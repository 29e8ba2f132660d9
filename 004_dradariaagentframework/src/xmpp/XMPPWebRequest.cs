using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace dradaria.agent.framework.xmpp
{
    /// <summary>
    /// One HTTP POST of a BOSH packet to the connection manager. The synchronous form signals its
    /// ManualResetEvent when the reply (or the failure) is in; the asynchronous form hands the
    /// reply to HttpBindClient.OnReceive, and a failure ends the session (RoutePacketFailure). The
    /// statics count the requests in flight and keep the times HttpBindClient paces its pings by.
    /// </summary>
    internal class XMPPWebRequest
    {
        private static int requestCount = 0;
        private static DateTime nonPingRequestTime = DateTime.MinValue;
        private static DateTime lastPingTime = DateTime.MinValue;
        private static DateTime lastRequestTime = DateTime.MinValue;

        private string url;
        private ManualResetEvent done;
        private AgentLog Logger;
        private int timeoutMs;
        private string packet;
        private int rid;
        private bool sync;

        public bool failure = false;
        public string response = string.Empty;

        public XMPPWebRequest(string url, ManualResetEvent done, AgentLog logger, int timeoutMs, string packet, int rid)
            : this(url, logger, timeoutMs, packet, rid)
        {
            this.done = done;
        }

        public XMPPWebRequest(string url, AgentLog logger, int timeoutMs, string packet, int rid)
        {
            this.url = url;
            this.Logger = logger;
            this.timeoutMs = timeoutMs;
            this.packet = packet;
            this.rid = rid;
        }

        public static int GetRequestCount()
        {
            return requestCount;
        }

        public static DateTime GetNonPingRequestTime()
        {
            return nonPingRequestTime;
        }

        public static DateTime GetLastPingTime()
        {
            return lastPingTime;
        }

        public static DateTime GetLastRequestTime()
        {
            return lastRequestTime;
        }

        /// <summary>
        /// False when the request could not be sent; it has then already failed.
        /// </summary>
        public bool SendMessage(bool sync)
        {
            this.sync = sync;
            DateTime now = DateTime.Now;
            lastRequestTime = now;
            // A ping is a body with nothing in it (HttpBindClient.PING_PKT).
            if (packet.IndexOf('<', 1) == packet.LastIndexOf("</body>"))
                lastPingTime = now;
            else
                nonPingRequestTime = now;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                request.Timeout = timeoutMs;
                byte[] data = Encoding.UTF8.GetBytes(packet);
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                Interlocked.Increment(ref requestCount);
                IAsyncResult result = request.BeginGetResponse(new AsyncCallback(OnResponse), new RequestMessage(rid, request));
                // BeginGetResponse keeps no time limit of its own.
                ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, (state, timedOut) => { if (timedOut) ((WebRequest)state).Abort(); }, request, timeoutMs, true);
                return true;
            }
            catch (Exception e)
            {
                if (Logger.IsWarnEnabled)
                    Logger.WarnFormat("XMPPWebRequest [RID:{0}]: not sent: {1}", rid, e.Message);
                Completed(true);
                return false;
            }
        }

        private void OnResponse(IAsyncResult result)
        {
            RequestMessage message = (RequestMessage)result.AsyncState;
            bool failed = false;
            try
            {
                using (WebResponse webResponse = message.request.EndGetResponse(result))
                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                {
                    response = reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                if (Logger.IsWarnEnabled)
                    Logger.WarnFormat("XMPPWebRequest [RID:{0}]: failed: {1}", message.rid, e.Message);
                failed = true;
            }
            Interlocked.Decrement(ref requestCount);
            Completed(failed);
        }

        private void Completed(bool failed)
        {
            failure = failed;
            XMPPPacketLogger.Instance.Log(packet, response);
            if (sync)
                done.Set();
            else if (failed)
                HttpBindClient.Instance.RoutePacketFailure = true;
            else
            {
                try
                {
                    HttpBindClient.Instance.OnReceive(response);
                }
                catch (Exception e)
                {
                    if (Logger.IsErrorEnabled)
                        Logger.ErrorFormat("XMPPWebRequest [RID:{0}]: reply not handled: {1}", rid, e);
                }
            }
        }

        /// <summary>
        /// True (a failure) unless the reply is a valid message from the server.
        /// </summary>
        public bool ValidateResponse(string reply)
        {
            string result = new XMPPHelper(Logger).ValidateXMPPResponse(reply);
            if (result != "Success" && Logger.IsWarnEnabled)
                Logger.WarnFormat("XMPPWebRequest [RID:{0}]: {1}", rid, result);
            return result != "Success";
        }
    }
}
