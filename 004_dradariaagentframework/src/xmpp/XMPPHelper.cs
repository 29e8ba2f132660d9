/*
 * Builds and inspects the XML strings an agent exchanges with an XMPP server over HTTP binding
 * (the httpbind namespace). A session is opened with BuildCreatePacket, then BuildAuthorisePacket
 * and BuildPresencePacket produce the SASL and resource-bind stanzas, and BuildPacket wraps
 * stanzas in a body carrying the caller's rid and sid. Replies are classified by
 * ValidateXMPPResponse and by the message-id substring checks. Every id made by GetUniqueID
 * advances one per-instance counter, so acks and bind requests from the same helper share one
 * rolling sequence. XmppListener is a callback base class with empty default handlers.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using log4net;


namespace dradaria.agent.framework.xmpp
{
    public class XMPPHelper
    {
        /// <summary>
        /// A single space; BuildPacket sends it as raw body text instead of parsing it as XML,
        /// giving an empty keep-alive body.
        /// </summary>
        private const string PING_PKT = " ";
        private const string strSubscribe = "subscribe";
        /// <summary>
        /// Shared by AckMessage, which writes this tag, and ValidateXMPPResponse, which counts any
        /// reply containing it as success.
        /// </summary>
        private const string strSequenceNumber = "<sequencenumber>";

        // agent actions
        public const string ApplianceCfgMessage = @"<messageid>1</messageid>";
        /// <summary>
        /// Incoming text is matched against these by plain substring search, so they must equal the
        /// wire text exactly. The closing tag stops "&lt;messageid&gt;1&lt;/messageid&gt;" from
        /// matching inside "&lt;messageid&gt;10&lt;/messageid&gt;".
        /// </summary>
        public const string RemoteExecutionMessage = @"<messageid>2</messageid>";
        public const string ShutdownMessage = @"<messageid>3</messageid>";
        public const string SessionIDMessage = @"<messageid>4</messageid>";
        public const string FileRetrievalMessage = @"<messageid>6</messageid>";
        public const string RemoteTunnel = @"<messageid>7</messageid>";
        public const string RefreshPatchApprovalsMessage = @"<messageid>8</messageid>";
        public const string RefreshPatchThisMessage = @"<messageid>9</messageid>";
        public const string CodeDropMessage = @"<messageid>10</messageid>";
        public const string Command = @"<messageid>11</messageid>";
        public const string AgentActionMessage = @"<messageid>20</messageid>";
        public const string ResetInstallCountersMessage = @"<messageid>21</messageid>";
        
        public const string AsyncResponseMessage = @"<messageid>1000</messageid>";      
        
        //add new values for each message
        public const int ApplianceCfgMessageID = 1;
        /// <summary>
        /// Each numeric ID must stay equal to the number inside the string constant of the same
        /// name, or the string and numeric checks will disagree.
        /// </summary>
        public const int RemoteExecutionMessageID = 2;
        public const int ShutdownMessageID = 3;
        public const int SessionIDMessageID = 4;
        public const int FileRetrievalMessageID = 6;
        public const int RemoteTunnelID = 7;
        public const int RefreshPatchApprovalsMessageID = 8;
        public const int RefreshPatchThisMessageID = 9;
        public const int CodeDropMessageID = 10;
        public const int CommandID = 11;
        public const int AgentActionMessageID = 20;
        public const int ResetInstallCountersMessageID = 21;
       
        public const int AsyncResponseMessageID = 1000;


        /// <summary>
        /// Per-instance counter for GetUniqueID. Two helper instances keep separate counters and
        /// can produce the same id for the same username.
        /// </summary>
        private int iIncrement;
        /// <summary>
        /// Null when the parameterless constructor is used and SetLogger is never called. Log and
        /// the catch in ValidateXMPPResponse both test for null before writing.
        /// </summary>
        private IAgentLog Logger;

        public XMPPHelper()
        {
        }

        public XMPPHelper(IAgentLog log)
        {
            this.Logger = log;
        }

        public void SetLogger(IAgentLog Logger)
        {
            this.Logger = Logger;
        }

        /// <summary>
        /// Writes each message to both the info log and the global trace, and does nothing when no
        /// logger is set.
        /// </summary>
        private void Log(String msg)
        {
            if (Logger != null)
            {
                Logger.Info(msg);
                Logger.GlobalTrace(msg);
            }

        }



        /// <summary>
        /// Builds an iq of type set that binds a resource. PrimaryBoshConfig chooses which
        /// configured path and port follow the fixed prefix in the resource text, separated by
        /// semicolons.
        /// </summary>
        public string BuildPresencePacket(string username)
        {
            string strValue = "";
            XmlDocument doc = new XmlDocument();

            XmlNode myNode = doc.CreateElement("iq");
            doc.AppendChild(myNode);

            XmlAttribute myAttr = doc.CreateAttribute("id");
            // Takes the next id from the shared counter, so building this packet also moves on the
            // ids that later acks use.
            myAttr.Value = GetUniqueID(username);

            myNode.Attributes.Append(myAttr);

            XmlAttribute myAttr2 = doc.CreateAttribute("type");
            myAttr2.Value = "set";

            myNode.Attributes.Append(myAttr2);

            XmlNode myBindNode = doc.CreateElement("bind");
            myNode.AppendChild(myBindNode);

            XmlAttribute myAttr3 = doc.CreateAttribute("xmlns");
            myAttr3.Value = "urn:ietf:params:xml:ns:xmpp-bind";

            myBindNode.Attributes.Append(myAttr3);

            XmlNode myResNode = doc.CreateElement("resource");

            myBindNode.AppendChild(myResNode);      

            if (ApplianceConfig.Instance.PrimaryBoshConfig)
            {
                myResNode.AppendChild(doc.CreateTextNode("branovik-agent;" + ApplianceConfig.Instance.DirectBoshUrlPath1 + ";" + ApplianceConfig.Instance.DirectBoshPort1));
            }
            else
            {
                myResNode.AppendChild(doc.CreateTextNode("branovik-agent;" + ApplianceConfig.Instance.DirectBoshUrlPath2 + ";" + ApplianceConfig.Instance.DirectBoshPort2));
            }

            strValue = doc.OuterXml;

            doc = null;
            myNode = null;

            return strValue;
        }

        ////Build Packet for individual message
        public string BuildPacket(string strMsg, string sid, int rid)
        {
            string[] strTemp = { strMsg };
            return BuildPacket(strTemp, sid, rid);
        }
        /// <summary>
        /// The caller supplies rid and sid. This method does not track or increase rid.
        /// </summary>
        public string BuildPacket(string[] strMsg, string sid, int rid)
        {
            string strValue = "";
            XmlDocument doc = new XmlDocument();

            XmlNode myNode = doc.CreateElement("body");
            doc.AppendChild(myNode);

            XmlAttribute myAttr = doc.CreateAttribute("rid");
            myAttr.Value = rid.ToString();

            myNode.Attributes.Append(myAttr);

            XmlAttribute myAttr2 = doc.CreateAttribute("sid");
            myAttr2.Value = sid;

            myNode.Attributes.Append(myAttr2);

            XmlAttribute myAttr3 = doc.CreateAttribute("xmlns");
            myAttr3.Value = "http://jabber.org/protocol/httpbind";


            myNode.Attributes.Append(myAttr3);

            // Only the first element is checked for the ping marker. If it is the ping, every
            // other element is ignored.
            if (strMsg[0].Equals(PING_PKT))
            {
                myNode.AppendChild(doc.CreateTextNode(strMsg[0]));
            }
            else
            {
                try
                {
                    // Each string must be a complete XML document with one root. It is parsed on
                    // its own and imported into this document. When an element fails to parse, the
                    // loop stops, the elements already appended are kept, and the partial body is
                    // still returned.
                    for (int i=0;i<strMsg.Length;i++)               
                    {
                        XmlDocument tempDoc = new XmlDocument();
                        tempDoc.LoadXml(strMsg[i]);
                        XmlNode tempNode = doc.ImportNode(tempDoc.DocumentElement, true);
                        myNode.AppendChild(tempNode);
                    }
                    
                } catch(Exception e) 
                {
                    Log("Failed to add:" + strMsg);
                    Log(e.Message);
                }
            }


                strValue = doc.OuterXml;

                doc = null;
                myNode = null;



            return strValue;



        }

        /// <summary>
        /// Session-creation body. hold and wait go out as decimal text. For example, hold 1 and
        /// wait 60 become hold="1" and wait="60". secure is fixed at "false" and the language at
        /// "eng".
        /// </summary>
        public string BuildCreatePacket(int iHold,int iWait,string XMPP_DOMAIN,int rid)
        {
            string strValue = "";
            XmlDocument doc = new XmlDocument();

            XmlNode myNode = doc.CreateElement("body");
            doc.AppendChild(myNode);

            XmlAttribute myAttr = doc.CreateAttribute("content");
            myAttr.Value = "text/xml; charset=utf-8";

            myNode.Attributes.Append(myAttr);

            XmlAttribute myAttr2 = doc.CreateAttribute("hold");
            myAttr2.Value = iHold.ToString();

            myNode.Attributes.Append(myAttr2);

            XmlAttribute myAttr3 = doc.CreateAttribute("rid");
            myAttr3.Value = rid.ToString();

            myNode.Attributes.Append(myAttr3);

            XmlAttribute myAttr4 = doc.CreateAttribute("to");
            myAttr4.Value = XMPP_DOMAIN;

            myNode.Attributes.Append(myAttr4);

            XmlAttribute myAttr5 = doc.CreateAttribute("secure");
            myAttr5.Value = "false";

            myNode.Attributes.Append(myAttr5);

            XmlAttribute myAttr6 = doc.CreateAttribute("wait");
            myAttr6.Value = iWait.ToString();
            myNode.Attributes.Append(myAttr6);

            XmlAttribute myAttr7 = doc.CreateAttribute("xml:lang");
            myAttr7.Value = "eng";
            myNode.Attributes.Append(myAttr7);

            XmlAttribute myAttr8 = doc.CreateAttribute("xmlns");
            myAttr8.Value = "http://jabber.org/protocol/httpbind";
            myNode.Attributes.Append(myAttr8);

            strValue = doc.OuterXml;

            doc = null;
            myNode = null;

            return strValue;
        }

        public string BuildAuthorisePacket(string username, string password, string XMPP_DOMAIN)
        {
            string strValue = "";
            string jid = username + "@" + XMPP_DOMAIN;
            // SASL PLAIN payload in the form authzid NUL authcid NUL password, where the authzid
            // here is the full jid. For user "a", domain "d" and password "p", the bytes are
            // "a@d", NUL, "a", NUL, "p", then UTF-8 encoded and base64'd.
            string saslPlainPayload = jid + '\x00' + username + '\x00' + password;

            //xep-0024 xmpp base 64 encode stuff

            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            string strResultEncode = System.Convert.ToBase64String(encoding.GetBytes(saslPlainPayload));

            XmlDocument doc = new XmlDocument();

            XmlNode myNode = doc.CreateElement("auth");
            doc.AppendChild(myNode);

            XmlAttribute myAttr = doc.CreateAttribute("mechanism");
            myAttr.Value = "PLAIN";
            myNode.Attributes.Append(myAttr);

            XmlAttribute myAttr2 = doc.CreateAttribute("xmlns");
            myAttr2.Value = "urn:ietf:params:xml:ns:xmpp-sasl";

            myNode.Attributes.Append(myAttr2);

            myNode.AppendChild(doc.CreateTextNode(strResultEncode));

            strValue = doc.OuterXml;

            doc = null;
            myNode = null;

            return strValue;
        }

        public string BuildAck(string strAckMsg, string username)
        {
            // Built by string concatenation with no escaping, so strAckMsg must already be valid
            // XML text and username must contain no quote or angle bracket.
            string strValue = "<message id=\"" + GetUniqueID(username) + "\"  to=\"ncentral@localhost/Smack\"  from=\"" + username + "@localhost/branovik-agent\"><body>" + strAckMsg + "</body></message>";
            return strValue;
        }

        public string BuildAckPeer(string[] strAckMsg, string username)
        {
            // Uses element 1 of the array, so the array needs at least two entries. Element 0 is
            // not used.
            string strValue = "<message id=\"" + GetUniqueID(username) + "\"  to=\"ncentral@localhost/Smack\"  from=\"" + username + "@localhost/branovik-agent\"><body>" + strAckMsg[1] + "</body></message>";
            return strValue;
        }

        /// <summary>
        /// Receives the lowercased reply. Each element named message must have a from attribute
        /// that starts with the expected sender prefix. A message element with no from attribute
        /// throws here, and ValidateXMPPResponse turns that into "Unknown Error".
        /// </summary>
        private bool ValidateMessageSource(string xmppMsg)
        {
            XmlDocument dom = new XmlDocument();
            dom.LoadXml(xmppMsg);

            XmlNodeList nl = dom.SelectNodes("//*");

            foreach (XmlNode node in nl)
            {
                if (node.Name == "message")
                {
                    if (!node.Attributes.GetNamedItem("from").Value.ToLower().StartsWith("ncentral@localhost/"))
                        return false;
                }
            }

            return true;  //did not find any message tags with bad address
        }

        public string ValidateXMPPResponse(string strMsg)
        {
            try
            {
                if (!string.IsNullOrEmpty(strMsg))
                {
                    // Lowercasing before every check lets the substring tests ignore case. That
                    // works because all the patterns below are written in lowercase.
                    string lowerCaseMainResponse = strMsg.ToLower().Trim();
                    // Checked before anything else, so a reply from the wrong source is rejected
                    // even when it would also match a success pattern. Malformed XML makes LoadXml
                    // throw, which ends in "Unknown Error".
                    if (!ValidateMessageSource(lowerCaseMainResponse))
                    {
                        return "Error : Invalid message source";
                    }
                    else if (lowerCaseMainResponse.Contains("type=\"error\""))
                    {
                        return "Error : Server returned an error";
                    }
                    else if (lowerCaseMainResponse.Contains("<error code="))
                    {
                        return "Error : Server returned an error";
                    }
                    else if (lowerCaseMainResponse.Contains("<stream:error"))
                    {
                        return "Error : Server returned an error";
                    }
                    else if (lowerCaseMainResponse.Contains("<conflict"))
                    {
                        return "Error : Server returned an error";
                    }
                    // Error markers were ruled out above, so these success checks run in order and
                    // the first match wins.
                    if (lowerCaseMainResponse.Contains(strSequenceNumber))
                    {
                        return "Success";
                    }
                    else if (lowerCaseMainResponse.Contains("success"))
                    {
                        return "Success";
                    }
                    else if (lowerCaseMainResponse.Contains(strSubscribe))
                    {
                        return "Success";
                    }
                    else if (lowerCaseMainResponse.Contains("<message"))
                    {
                        return "Success";
                    }
                    else if (lowerCaseMainResponse.Contains("<bind"))
                    {
                        return "Success";
                    }
                    else if (lowerCaseMainResponse.Contains("<body xmlns=\"http://jabber.org/protocol/httpbind\"></body>"))
                    {
                        return "Success";
                    }
                    else if (!(lowerCaseMainResponse.Contains("error")))
                    {
                        return "Success";
                    }

                    return "Invalid Messages";
                }
            }
            catch (Exception e)
            {
                if (Logger != null)
                {
                    Logger.InfoFormat(e.StackTrace);
                }
            }

            // Returned for a null or empty reply and for any exception thrown during the checks,
            // such as unparsable XML.
            return "Unknown Error";
        }

        /// <summary>
        /// Decodes base64 and then UTF-8. Any failure, such as invalid base64, gives the literal
        /// string "FAILED" rather than an exception, so callers must compare against that value.
        /// </summary>
        public string base64Decode(string data)
        {

            try
            {
                System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                System.Text.Decoder utf8Decode = encoder.GetDecoder();

                byte[] todecode_byte = System.Convert.FromBase64String(data);
                int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
                char[] decoded_char = new char[charCount];
                utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);
                string result = new String(decoded_char);
                return result;

            }
            catch (Exception)
            {

                return "FAILED";
            }
        }

        public string base64Encode(string data)
        {
            System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
            string strResult = System.Convert.ToBase64String(encoder.GetBytes(data));
            return strResult;

        }

        /// <summary>
        /// Parses strDecodedText exactly as given and returns a navigator over it. Malformed input
        /// throws XmlException to the caller.
        /// </summary>
        public IXPathNavigable GetXMLDoc_New(string strDecodedText)
        {
            XmlDocument doc = new XmlDocument();
            string xmlhdr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
            string strXMLResponse = strDecodedText.Replace(xmlhdr, xmlhdr + "<body>");
            strXMLResponse += "</body>";

            strXMLResponse = strXMLResponse.Replace("\"", "'");

            doc.Load(new StringReader(strDecodedText));

            XPathNavigator nav = doc.CreateNavigator();

            return nav;
        }

        /// <summary>
        /// Parses strDecodedText exactly as given. As with GetXMLDoc_New, malformed input throws to
        /// the caller.
        /// </summary>
        public XmlDocument GetXMLDoc(string strDecodedText)
        {
            XmlDocument doc = new XmlDocument();
            string xmlhdr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
            string strXMLResponse = strDecodedText.Replace(xmlhdr, xmlhdr + "<body>");
            strXMLResponse += "</body>";

            strXMLResponse = strXMLResponse.Replace("\"", "'");

            doc.Load(new StringReader(strDecodedText));



            return doc;
        }

        public string GetUniqueID(string username)
        {
            // The counter is increased before use, so the first id is "name-1". After 255 it
            // reaches 256 and resets, so the suffixes run 1 to 255, then 0, then 1 again.
            iIncrement++;
            if (iIncrement >= 256)
            {
                iIncrement = 0;
            }

            return username + "-" + iIncrement.ToString();
        }

        public XmlDocument GetXMLMainDoc(string strEncodedText)
        {
            XmlDocument doc = new XmlDocument();
            string xmlhdr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
            string strXMLResponse = "";

            // Adds a UTF-8 declaration in front, so the input must not carry its own declaration.
            // Two declarations would make Load throw.
            strXMLResponse = xmlhdr + strEncodedText;

            doc.Load(new StringReader(strXMLResponse));

            return doc;
        }

        public bool IsApplianceOrRemoteTask(string strDecodedMsg)
        {
            // Case-sensitive substring checks on the exact tags, with no XML parsing. A tag with
            // extra whitespace inside would not match.
            if ((strDecodedMsg.Contains(ApplianceCfgMessage)) || (strDecodedMsg.Contains(RemoteExecutionMessage)))
            {
                return true;
            }
            return false;
        }

        public bool IsShutDownTask(string strDecodedMsg)
        {
            if (strDecodedMsg.Contains(ShutdownMessage))
            {
                return true;
            }
            return false;
        }

        public string SubscribeMsg(string XMPPUserName)
        {
            string ack = "<presence from=\"" + XMPPUserName + "@localhost\"  to=\"ncentral@localhost\" type=\"subscribed\"/>";

            return ack;
        }

        public string AckMessage(string strSeq, string XMPPUserName)
        {
            string strAck = "<ack>";
            // For sequence "42" and user "a" this gives
            // <ack><sequencenumber>42</sequencenumber><applianceid>a</applianceid></ack>.
            strAck += strSequenceNumber + strSeq + "</sequencenumber>" + "<applianceid>" + XMPPUserName + "</applianceid>";
            strAck += "</ack>";

            return strAck;
        }

        public string BuildMessagePacket(string strMsg, string XMPPUserName)
        {
            // The empty xmlns keeps the message out of the httpbind default namespace once it is
            // placed inside a BuildPacket body. strMsg is inserted without escaping.
            return "<message xmlns=\"\" from=\"" + XMPPUserName + "@localhost\"  to=\"ncentral@localhost\"><body>" + strMsg + "</body></message>";

        }

    }

    /// <summary>
    /// All callbacks are empty virtual methods rather than abstract ones, so a subclass overrides
    /// only the events it handles and the others are ignored.
    /// </summary>
    public abstract class XmppListener
    {
        public virtual void onXmppUpdate(string xmppMsg)
        {

        }

        public virtual void onXmppError()
        {

        }

        public virtual void onXmppShutdown(string xmppMsg)
        {

        }

        public virtual void onXmppSuccess()
        {

        }

        public virtual void onReactiveMessageReceived(string xmppMsg)
        {

        }
    }
}
