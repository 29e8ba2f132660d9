/*
 * Marks a field or property for the XML settings writer and carries what goes into that member's
 * element: extra name/value XML attributes, or a comment placed after the value. The writer reads
 * XmlAttNumber entries from XmlAttribute, so the count and the array must agree.
 */
using System;

namespace dradaria.agent.framework
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class InstallXmlAttribute : Attribute
    {
        public InstallXmlAttribute() { }

        /// <summary>
        /// Copies the first attNumber entries of both arrays into XmlAttr slots, so each array
        /// needs at least that many elements. Setting fields of struct array elements in place
        /// works because an array element is a variable.
        /// </summary>
        public InstallXmlAttribute(uint attNumber, String[] attName, String[] attValue)
        {
            xmlAttNumber = attNumber;
            xmlAttribute = new XmlAttr[xmlAttNumber];
            for (uint i = 0; i < xmlAttNumber; i++)
            {
                xmlAttribute[i].AttName = attName[i];
                xmlAttribute[i].AttValue = attValue[i];
            }
        }
        /// <summary>
        /// Leaves XmlAttribute null with a count of zero, so the writer's attribute loop never
        /// indexes it.
        /// </summary>
        public InstallXmlAttribute(String xmlComment)
        {
            this.xmlComment = xmlComment;
        }

        public struct XmlAttr
        {
            public String AttName;
            public String AttValue;
        }

        private XmlAttr[] xmlAttribute = null;
        public XmlAttr[] XmlAttribute
        {
            get
            {
                return xmlAttribute;
            }
        }

        private uint xmlAttNumber = 0;
        public uint XmlAttNumber
        {
            get
            {
                return xmlAttNumber;
            }
        }

        private String xmlComment = null;
        public String XmlComment
        {
            get
            {
                return xmlComment;
            }
        }
    }
}
