/*
 * Holds an outgoing XMPP message either as raw body text or as a complete message stanza. The
 * four-argument constructor builds the stanza, and the two-argument one sorts a given string into
 * one field or the other.
 */
using System;
using System.Linq;
using System.Timers;

using log4net;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.xmpp
{
    [Serializable]
    public class XMPPMessage
    {
        public string body;
        public XmppFeatureType feature;
        public string message;
        public string to;

        public XMPPMessage(XmppFeatureType feature, string body, string to, string subject)
        {
            this.to = to;
            this.feature = feature;
            this.body = body;

            // Addresses both ends at @localhost and Base64-encodes only the body; for example, to
            // "a1" gives to="a1@localhost". The body field keeps the unencoded text.
            message = "<message xmlns=\"\" from=\"" + HttpBindClient.Instance.XMPPUserName + "@localhost\"  to=\"" + to + "@localhost\">"
                + "<subject>" + subject + "</subject>"
                + "<body>" + dradaria.agent.framework.util.Utility.Base64Encode(body) + "</body>"
                + "</message>";
        }

        public XMPPMessage(XmppFeatureType feature, string body)
        {
            this.feature = feature;
            // A string beginning with "<message " is taken as a ready stanza; otherwise it is body
            // text. Exactly one of the two fields is set, and to stays null.
            if (body.StartsWith("<message "))
            {
                this.message = body;
                this.body = null;
            }
            else
            {
                this.body = body;
                this.message = null;
            }
        }
    }
}
