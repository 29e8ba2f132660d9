// Stands in for the management server's XMPP connection manager: BOSH (XEP-0124/0206) on
// /http-bind/ of the server's port. It creates sessions, checks SASL PLAIN against the appliance
// ids and passwords of xmpp-users.txt, binds the resource, and holds an empty request until it has
// a message for the agent or its wait time is up. The messages it pushes are the files dropped
// into <folder>/push/; the messages and presences the agent sends land in received/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace ManagementServer
{
    partial class Program
    {
        const string BoshNs = "http://jabber.org/protocol/httpbind";
        const string SaslNs = "urn:ietf:params:xml:ns:xmpp-sasl";

        class BoshSession
        {
            public string Sid;
            public int Wait;
            public string User;      // the appliance id, once authenticated
            public bool Ready;       // once the agent said hello: messages are pushed from then on
            public long Held;        // the rid of the empty request held now
        }

        static readonly Dictionary<string, BoshSession> boshSessions = new Dictionary<string, BoshSession>();
        static readonly object pushLock = new object();
        static int pushSequence;

        static void Bosh(HttpListenerContext ctx)
        {
            XmlDocument request = new XmlDocument();
            request.Load(ctx.Request.InputStream);
            XmlElement body = request.DocumentElement;
            List<XmlElement> stanzas = body.ChildNodes.OfType<XmlElement>().ToList();
            BoshSession session;
            if (body.GetAttribute("sid") == "")
            {
                session = new BoshSession { Sid = Guid.NewGuid().ToString("N"), Wait = int.Parse(body.GetAttribute("wait")) };
                lock (boshSessions)
                {
                    boshSessions[session.Sid] = session;
                }
                Console.WriteLine("BOSH session {0}", session.Sid);
                WriteBody(ctx, string.Format(" sid=\"{0}\" wait=\"{1}\" requests=\"2\" hold=\"1\" polling=\"1\" inactivity=\"10\"", session.Sid, session.Wait), "");
                return;
            }
            lock (boshSessions)
            {
                if (!boshSessions.TryGetValue(body.GetAttribute("sid"), out session))
                {
                    ctx.Response.StatusCode = 404;
                    return;
                }
            }

            StringBuilder reply = new StringBuilder();
            bool hello = false;
            foreach (XmlElement stanza in stanzas)
            {
                if (stanza.LocalName == "auth")
                {
                    reply.Append(Authenticate(session, stanza.InnerText));
                }
                else if (stanza.LocalName == "iq")
                {
                    reply.Append(Bind(session, stanza));
                }
                else if (session.User != null)
                {
                    string saved = Path.Combine(folder, "received", "XMPP" + char.ToUpper(stanza.LocalName[0]) + stanza.LocalName.Substring(1) + "_" + Interlocked.Increment(ref received) + ".xml");
                    File.WriteAllText(saved, stanza.OuterXml);
                    Console.WriteLine("BOSH {0}: {1} {2}", session.User, stanza.LocalName, stanza.InnerXml);
                    hello |= stanza.InnerText.StartsWith("hello-");
                }
            }

            // Messages go out on the answers the agent reads: to an empty request or to messages
            // (not to its login steps, hello included).
            if (session.Ready && stanzas.All(s => s.LocalName == "message"))
            {
                reply.Append(Pushes(session));
            }
            session.Ready |= hello;
            if (stanzas.Count == 0 && reply.Length == 0)
            {
                // hold="1": a newer empty request answers this one.
                long rid = long.Parse(body.GetAttribute("rid"));
                session.Held = rid;
                DateTime end = DateTime.Now.AddSeconds(session.Wait);
                while (reply.Length == 0 && DateTime.Now < end && session.Held == rid && Current(session))
                {
                    Thread.Sleep(100);
                    reply.Append(Pushes(session));
                }
            }
            WriteBody(ctx, "", reply.ToString());
        }

        /// <summary>
        /// SASL PLAIN: authzid NUL authcid NUL password, the authcid an appliance id of
        /// xmpp-users.txt (lines "applianceId password") and the password the one given there. A
        /// new login of an appliance ends its older sessions.
        /// </summary>
        static string Authenticate(BoshSession session, string plain)
        {
            string[] parts = Encoding.UTF8.GetString(Convert.FromBase64String(plain)).Split('\0');
            string users = Path.Combine(folder, "xmpp-users.txt");
            bool known = parts.Length == 3 && (parts[0] == "" || parts[0] == parts[1] + "@localhost") && File.Exists(users)
                && File.ReadAllLines(users).Any(line => line == parts[1] + " " + parts[2]);
            Console.WriteLine("BOSH login {0}: {1}", parts.Length > 1 ? parts[1] : "", known ? "success" : "failure");
            if (!known)
            {
                return "<failure xmlns=\"" + SaslNs + "\"><not-authorized/></failure>";
            }
            session.User = parts[1];
            lock (boshSessions)
            {
                foreach (BoshSession old in boshSessions.Values.Where(s => s.User == session.User && s != session).ToList())
                {
                    boshSessions.Remove(old.Sid);
                }
            }
            return "<success xmlns=\"" + SaslNs + "\"/>";
        }

        static string Bind(BoshSession session, XmlElement iq)
        {
            string id = SecurityElement.Escape(iq.GetAttribute("id"));
            if (session.User == null)
            {
                return "<iq type=\"error\" id=\"" + id + "\"><error type=\"auth\"><not-authorized xmlns=\"urn:ietf:params:xml:ns:xmpp-stanzas\"/></error></iq>";
            }
            return "<iq type=\"result\" id=\"" + id + "\"><bind xmlns=\"urn:ietf:params:xml:ns:xmpp-bind\"><jid>" + session.User + "@localhost/"
                + SecurityElement.Escape(iq.InnerText) + "</jid></bind></iq>";
        }

        static bool Current(BoshSession session)
        {
            lock (boshSessions)
            {
                return boshSessions.ContainsKey(session.Sid);
            }
        }

        /// <summary>
        /// The files of push/, in name order, each the body of one message from ncentral: the
        /// server numbers it (a sequencenumber element added to its root), sends it Base64 encoded
        /// and deletes the file. A file that is not whole XML yet waits for the next answer.
        /// </summary>
        static string Pushes(BoshSession session)
        {
            string dir = Path.Combine(folder, "push");
            StringBuilder messages = new StringBuilder();
            lock (pushLock)
            {
                if (!Directory.Exists(dir))
                {
                    return "";
                }
                foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                {
                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        doc.Load(file);
                    }
                    catch (XmlException)
                    {
                        continue;
                    }
                    XmlElement sequence = doc.CreateElement("sequencenumber");
                    sequence.InnerText = (++pushSequence).ToString();
                    doc.DocumentElement.AppendChild(sequence);
                    File.Delete(file);
                    Console.WriteLine("BOSH push {0} to {1} as {2}", Path.GetFileName(file), session.User, pushSequence);
                    messages.AppendFormat("<message xmlns=\"jabber:client\" from=\"ncentral@localhost/Smack\" to=\"{0}@localhost/branovik-agent\"><body>{1}</body></message>",
                        session.User, Convert.ToBase64String(Encoding.UTF8.GetBytes(doc.OuterXml)));
                }
            }
            return messages.ToString();
        }

        static void WriteBody(HttpListenerContext ctx, string attributes, string content)
        {
            byte[] data = Encoding.UTF8.GetBytes("<body xmlns=\"" + BoshNs + "\"" + attributes + ">" + content + "</body>");
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
