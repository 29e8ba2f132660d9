using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace dradaria.agent.framework.Configuration
{
    /// <summary>
    /// Base for settings classes that keep their ConfigurationItem fields and properties in the XML
    /// file named by their ConfigurationFile attribute, under the binaries' folder. The root element
    /// is named after the subclass and each item is a child element named after its member.
    /// Primitives, enums, strings and decimals are stored as invariant text in CDATA; any other
    /// type (DateTime, nullable DateTime, List, IXmlSerializable...) as its XmlSerializer form. A
    /// null value is an empty element.
    /// </summary>
    public abstract class ConfigurationFile
    {
        private Object lockObject = new Object();

        /// <summary>
        /// Reads the file back into the items; an item missing from the file keeps its value. When
        /// the file cannot be read, the .backup copy is tried, and in that case a fresh save
        /// follows, so a first run writes the defaults.
        /// </summary>
        public void Load()
        {
            lock (lockObject)
            {
                String filePath = GetFilePath();
                try
                {
                    load(filePath);
                }
                catch
                {
                    try
                    {
                        load(filePath + ".backup");
                    }
                    catch
                    {
                    }
                    Save();
                }
            }
        }

        private void load(String filePath)
        {
            XElement root = XDocument.Load(filePath).Root;
            foreach (MemberInfo mi in GetItems())
            {
                XElement node = root.Element(mi.Name);
                if (node == null)
                    continue;

                Type type = GetItemType(mi);
                object value = null;
                if (node.IsEmpty)
                {
                    value = null;
                }
                else if (IsText(type))
                {
                    String text = node.Value;
                    ConfigurationItemAttribute att = GetItemAttribute(mi);
                    if (att.Encrypted)
                        text = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), GetEntropy(att), att.Scope));
                    value = TypeDescriptor.GetConverter(Nullable.GetUnderlyingType(type) ?? type).ConvertFromInvariantString(text);
                }
                else
                {
                    using (XmlReader reader = node.Elements().First().CreateReader())
                    {
                        value = new XmlSerializer(type).Deserialize(reader);
                    }
                }

                if (mi is FieldInfo)
                    ((FieldInfo)mi).SetValue(this, value);
                else
                    ((PropertyInfo)mi).SetValue(this, value, null);
            }
        }

        /// <summary>
        /// Writes every item, then copies the file to .backup, so the backup matches the last save.
        /// </summary>
        public void Save()
        {
            lock (lockObject)
            {
                String filePath = GetFilePath();
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                XElement root = new XElement(this.GetType().Name);
                foreach (MemberInfo mi in GetItems())
                {
                    Type type = GetItemType(mi);
                    object value = (mi is FieldInfo) ? ((FieldInfo)mi).GetValue(this) : ((PropertyInfo)mi).GetValue(this, null);

                    XElement node = new XElement(mi.Name);
                    if (value != null && IsText(type))
                    {
                        String text = TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
                        ConfigurationItemAttribute att = GetItemAttribute(mi);
                        if (att.Encrypted)
                            text = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), GetEntropy(att), att.Scope));
                        node.Add(new XCData(text));
                    }
                    else if (value != null)
                    {
                        XDocument doc = new XDocument();
                        using (XmlWriter writer = doc.CreateWriter())
                        {
                            new XmlSerializer(type).Serialize(writer, value, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
                        }
                        node.Add(doc.Root);
                    }
                    root.Add(node);
                }

                new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(filePath);
                Backup();
            }
        }

        /// <summary>
        /// Copies the file, when there is one, to &lt;file&gt;.backup, replacing an older copy.
        /// </summary>
        public void Backup()
        {
            lock (lockObject)
            {
                String filePath = GetFilePath();
                if (File.Exists(filePath))
                    File.Copy(filePath, filePath + ".backup", true);
            }
        }

        private String GetFilePath()
        {
            ConfigurationFileAttribute att = (ConfigurationFileAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(ConfigurationFileAttribute));
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, att.Path, att.FileName));
        }

        private MemberInfo[] GetItems()
        {
            return this.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(mi => GetItemAttribute(mi) != null).ToArray();
        }

        private static ConfigurationItemAttribute GetItemAttribute(MemberInfo mi)
        {
            return (ConfigurationItemAttribute)Attribute.GetCustomAttribute(mi, typeof(ConfigurationItemAttribute));
        }

        private static Type GetItemType(MemberInfo mi)
        {
            return (mi is FieldInfo) ? ((FieldInfo)mi).FieldType : ((PropertyInfo)mi).PropertyType;
        }

        private static bool IsText(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(String) || type == typeof(Decimal);
        }

        private static byte[] GetEntropy(ConfigurationItemAttribute att)
        {
            return Array.ConvertAll(att.Entropy, i => (byte)i);
        }
    }
}
