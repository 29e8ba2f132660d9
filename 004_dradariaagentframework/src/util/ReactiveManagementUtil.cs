/*
 * Builds the XML parts of outgoing XMPP messages and reads incoming request XML into a
 * ReactiveActionParameters. The builders return separate pieces: a message element, an empty
 * properties container and name/value property elements, which callers put together. ParseRequest
 * takes four named parameters from the request and, when the body is non-empty, deserializes it as
 * JSON. A static table is also held here, shared through TaskTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dradaria.agent.framework.xmpp;
using System.Xml.Linq;
using System.Collections;
using Newtonsoft.Json;

namespace dradaria.agent.framework.util
{
    public class ReactiveManagementUtil
    {
        /// <summary>
        /// Static and null until assigned through TaskTable, so every caller sees the same table;
        /// this class does no locking around it.
        /// </summary>
        private static Hashtable taskTable = null;
        public static Hashtable TaskTable
        {
            get
            {
                return taskTable;
            }
            set
            {
                taskTable = value;
            }
        }

       /// <summary>
       /// Gives &lt;property&gt;&lt;name&gt;N&lt;/name&gt;&lt;value
       /// type="string"&gt;V&lt;/value&gt;&lt;/property&gt;, for example ("status","ok") gives name
       /// status and value ok. The type attribute is always "string", whatever the value holds.
       /// </summary>
       public static XElement BuildXElementForProperty( String elementname , String elementvalue)
        {
            XElement elementname1 = new XElement("name");
            elementname1.Value = elementname;
            XElement elementvalue1 = new XElement("value");
            elementvalue1.Add(new XAttribute("type", "string"));
            elementvalue1.Value = elementvalue;
            XElement propertyElement = new XElement("property");
            propertyElement.Add(elementname1);
            propertyElement.Add(elementvalue1);
            return propertyElement;
        }

        public static XElement BuildMessageElement()
        {
            XElement messageElement = new XElement("message");
            messageElement.Add(new XAttribute("xmlns", ""));
            // The sender is read from HttpBindClient.Instance on each call, so its XMPP user name
            // should be set before messages are built.
            messageElement.Add(new XAttribute("from", HttpBindClient.Instance.XMPPUserName));
            messageElement.Add(new XAttribute("to", "ncentral@localhost"));
            return messageElement;
        }

        public static XElement BuildPropertiesHeader()
        {
            XNamespace jiveNS = "http://www.jivesoftware.com/xmlns/xmpp/properties";
            // Returns an empty element in the properties namespace, to which callers add property
            // elements.
            return new XElement(jiveNS + "properties");
        }

        public String GetValue(XElement inputElement, String elementname)
        {
            XElement element = inputElement.Element(elementname);
            // A missing child returns null, which callers can tell apart from a child with an
            // empty value.
            if (element != null)
            {
                return element.Value;
            }
            else
            {
                return null;
            }
        }

        public static ReactiveActionParameters ParseRequest(String requestObject)
        {
            ReactiveActionParameters requestParams=new ReactiveActionParameters();
            XElement requestXml = XElement.Parse(requestObject);
            // Throws if the root has no parameters child; name matching below ignores case.
            IEnumerable<XElement> parameterList = requestXml.Element("parameters").Elements("parameter");
            // First() throws if no parameter has this name, so all four names are required. When a
            // name appears twice, the first one wins. A parameter with no name or value child
            // throws NullReferenceException.
            String uuid = parameterList.Where(a => a.Element("name").Value.Equals("messageUUID", StringComparison.OrdinalIgnoreCase))
           .Select(b => b.Element("value").Value).First();
            String actionString = parameterList.Where(a => a.Element("name").Value.Equals("action", StringComparison.OrdinalIgnoreCase))
            .Select(b => b.Element("value").Value).First();
            String jsonReq = parameterList.Where(a => a.Element("name").Value.Equals("body", StringComparison.OrdinalIgnoreCase))
            .Select(b => b.Element("value").Value).First();
            String featureString = parameterList.Where(a => a.Element("name").Value.Equals("feature", StringComparison.OrdinalIgnoreCase))
            .Select(b => b.Element("value").Value).First();
            requestParams.Uuid = uuid;
            requestParams.ActionString = actionString;
            requestParams.JsonReq = jsonReq;
            requestParams.FeatureString = featureString;
           
            // When the body is empty, RequestJsonGeneric stays null, so callers must check it
            // before use.
            if (!String.IsNullOrEmpty(jsonReq))
            {
                requestParams.RequestJsonGeneric = JsonConvert.DeserializeObject<RequestJson>(jsonReq);
            }
           
            return requestParams;
        }
    }
}
