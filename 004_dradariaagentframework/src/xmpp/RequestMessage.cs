/*
 * Pairs a request id (rid) with its WebRequest; both stay settable after construction.
 */
using System.Net;

namespace dradaria.agent.framework.xmpp
{
    internal class RequestMessage
    {
        internal RequestMessage(int rid, WebRequest request)
        {
            this.rid = rid;
            this.request = request;
        }

        public int rid { get; set; }

        public WebRequest request { get; set; }
    }
}
