/*
 * Persists a settings object as XML by reflection. A subclass names its file and optional
 * subdirectory with InstallXmlFileAttribute and marks fields or properties with
 * InstallXmlAttribute. Saving writes each marked member as an element holding its value as CDATA,
 * with any extra XML attributes and a trailing comment, then copies the written file to a sibling
 * ending in ".backup". The load methods verify the file and, on failure, recover from that copy or
 * write a fresh file from current values. Save, load, backup and restore serialize on one
 * per-instance lock, and without an explicit directory they work in the application base directory
 * joined with the attribute's path.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace dradaria.agent.framework
{
    public abstract class InstallXmlFile
    {
        ~InstallXmlFile()
        {
            if (file != null)
            {
                try
                {
                    file.Flush();
                }
                catch
                {
                }
                try
                {
                    file.Close();
                }
                catch
                {
                }
                try
                {
                    file.Dispose();
                }
                catch
                {
                }

                GC.ReRegisterForFinalize(file);
                file = null;
                filePath = null;
            }
        }

        private FileStream file = null;
        private String filePath = null;

        /// <summary>
        /// Root element name and its version attribute, used only when configVersion is true.
        /// Load(bool, ...) can replace them, and the replacements stay on the instance for every
        /// later save.
        /// </summary>
        String config = "config";
        String configAttName = "version";
        String configAttValue = "1.0";
        /// <summary>
        /// When false, the root element is named after the runtime type instead; for example, a
        /// subclass AgentSettings writes &lt;AgentSettings&gt;.
        /// </summary>
        bool configVersion = false;

        /// <summary>
        /// One lock per instance. save calls backup while holding it, which works because Monitor
        /// locks are re-entrant for the same thread.
        /// </summary>
        private Object lockObject = new Object();

        public void Load(bool withConfigVersion, String configName = null, String attName = null, String attValue = null)
        {
            // Each call overwrites the flag, so Load(false) after Load(true, ...) switches back to
            // the type-named root while the stored overrides remain. Null arguments keep the
            // current values, so Load(true) alone gives <config version="1.0">.
            configVersion = withConfigVersion;
            if (configVersion)
            {
                if (configName != null)
                    config = configName;
                if (attName != null)
                    configAttName = attName;
                if (attValue != null)
                    configAttValue = attValue;
            }
            Load();
        }

        /// <summary>
        /// load only checks that the file exists and reads no values. When that check fails, the
        /// .backup file is tried and copied back over the settings file; without a backup a fresh
        /// save follows, which also refreshes the backup.
        /// </summary>
        public void Load()
        {
            try
            {
                // Any exception here, such as a missing attribute or a missing file, sends control
                // to the recovery path below.
                load(GetDir(AppDomain.CurrentDomain.BaseDirectory), false);
            }
            catch
            {

                // The backup sits beside the main file. With FileName "agent.xml", path "conf" and
                // base "C:\app\", the files are C:\app\conf\agent.xml and
                // C:\app\conf\agent.xml.backup.
                String backupFile = String.Format("{0}.backup", GetFileName());
                String backupPath = Path.Combine(GetDir(AppDomain.CurrentDomain.BaseDirectory), backupFile);

                if (File.Exists(backupPath))
                {
                    try
                    {
                        // Passing the full backup path with true makes load check that exact file,
                        // and restoreBackup then copies it over the main file. If either step
                        // throws, a fresh save rebuilds both files from the current member values.
                        load(backupPath, true);
                        restoreBackup(GetDir(AppDomain.CurrentDomain.BaseDirectory));
                    }
                    catch
                    {
                        Save();
                    }
                }
                else
                {
                    Save();
                }

            }
        }
        /// <summary>
        /// Unlike the parameterless overload, dir is used as given: the attribute's path is not
        /// joined to it, so the files live directly in dir.
        /// </summary>
        public void Load(String dir)
        {
            try
            {
                load(dir, false);
            }
            catch
            {
                String backupFile = String.Format("{0}.backup", GetFileName());
                String backupPath = Path.Combine(dir, backupFile);

                if (File.Exists(backupPath))
                {
                    try
                    {
                        load(backupPath, true);
                        restoreBackup(dir);
                    }
                    catch
                    {
                        Save(dir);
                    }
                }
                else
                {
                    Save(dir);
                }
            }
        }
        /// <summary>
        /// Throws when the attribute is absent, the path is empty or the file is missing; callers
        /// rely on these exceptions to trigger recovery. pathIncludesFileName chooses between a
        /// full file path and a directory that gets FileName appended.
        /// </summary>
        private void load(String path, Boolean pathIncludesFileName)
        {
            lock (lockObject)
            {
                Type type = this.GetType();
                InstallXmlFileAttribute configAttrib = GetConfigurationFileAttribute(type);
                if (configAttrib == null)
                    throw new Exception("Invalid configuration file object, must have the ConfigurationFile attribute");

                if (String.IsNullOrEmpty(path))
                    throw new ArgumentException("Cannot be null or empty", "dir");

                String filePath;
                if (pathIncludesFileName)
                {
                    filePath = path;
                }
                else
                {
                    filePath = Path.Combine(path, GetFileName());
                }

                if (!File.Exists(filePath))
                    throw new Exception(String.Format("File does not exist: {0}", filePath));
            }
        }

        /// <summary>
        /// Writes to the base directory joined with the attribute path; Save(dir) uses dir as
        /// given.
        /// </summary>
        public void Save()
        {
            save(GetDir(AppDomain.CurrentDomain.BaseDirectory));
        }
        public void Save(String dir)
        {
            save(dir);
        }
        private void save(String dir)
        {
            lock (lockObject)
            {
                Type type = this.GetType();
                InstallXmlFileAttribute configAttrib = GetConfigurationFileAttribute(type);
                if (configAttrib == null)
                    throw new Exception("Invalid configuration file object, must have the ConfigurationFile attribute");

                if (String.IsNullOrEmpty(dir))
                    throw new ArgumentException("Cannot be null or empty", "dir");

                // CreateDirectory also creates any missing parent directories, so a nested
                // attribute path works on the first save.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                String settingsFile = Path.Combine(dir, GetFileName());

                XDocument xDoc = new XDocument();
                // Only the version is set; encoding and standalone stay unspecified in the
                // declaration object.
                xDoc.Declaration = new XDeclaration("1.0", null, null);

                using (MemoryStream memStrm = new MemoryStream())
                {
                    XElement rootElement;
                    if (configVersion)
                    {
                        rootElement = new XElement(config);
                        rootElement.SetAttributeValue(configAttName, configAttValue);
                    }
                    else
                    {
                        rootElement = new XElement(type.Name);
                    }

                    xDoc.Add(rootElement);

                    // Static and non-public members are included. GetMembers returns them in no
                    // guaranteed order, so the element order in the file can vary. Members without
                    // InstallXmlAttribute are skipped.
                    foreach (MemberInfo mi in type.GetMembers(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        InstallXmlAttribute att = GetXmlAttribute(mi);
                        if (att != null)
                        {
                            bool isValid = false;
                            Type valueType = null;
                            object value = null;
                            // The attribute's usage allows only fields and properties, so one of
                            // these branches applies to a marked member. A property without a
                            // getter makes GetValue throw.
                            if (mi is FieldInfo)
                            {
                                FieldInfo fi = mi as FieldInfo;
                                valueType = fi.FieldType;
                                value = fi.GetValue(this);
                                isValid = true;
                            }
                            else if (mi is PropertyInfo)
                            {
                                PropertyInfo pi = mi as PropertyInfo;
                                valueType = pi.PropertyType;
                                value = pi.GetValue(this, null);
                                isValid = true;
                            }
                            if (isValid)
                            {
                                // The declared type decides support, not the runtime value. Value
                                // types, including enums and Nullable<T>, and string pass. A
                                // member typed object or an array throws and stops the save before
                                // anything is written, leaving the old file and its backup
                                // untouched.
                                if (IsSupportedType(valueType))
                                {
                                    XElement node = new XElement(mi.Name);
                                    rootElement.Add(node);

                                    // Attributes are written in array order. A repeated name
                                    // overwrites the earlier value, and a null AttValue removes
                                    // the attribute rather than writing it.
                                    for (uint i = 0; i < att.XmlAttNumber; i++)
                                    {
                                        node.SetAttributeValue(att.XmlAttribute[i].AttName, att.XmlAttribute[i].AttValue);
                                    }

                                    // A null value becomes empty text in the CDATA node.
                                    String valueData = ConvertToString(value);
                                    XCData data = new XCData(valueData ?? String.Empty);
                                    node.Add(data);

                                    // The comment follows the CDATA inside the element, e.g.
                                    // <Interval><![CDATA[30]]><!--minutes--></Interval>.
                                    if (!String.IsNullOrEmpty(att.XmlComment))
                                    {
                                        XComment comment = new XComment(att.XmlComment);
                                        node.Add(comment);
                                    }
                                }
                                else
                                {
                                    throw new Exception(String.Format("'{0}' is not supported", valueType.ToString()));
                                }
                            }

                        }
                    }

                    using (StreamReader strmReader = new StreamReader(memStrm))
                    {
                        memStrm.Position = 0;
                        strmReader.ReadToEnd();
                        strmReader.Close();
                    }

                }
                // The file is written only after every marked member has converted, then copied to
                // the .backup sibling, so right after a save the backup matches it.
                xDoc.Save(settingsFile);
                backup(dir);

            }
        }//save

        public void Backup()
        {
            backup(GetDir(AppDomain.CurrentDomain.BaseDirectory));
        }
        public void Backup(String dir)
        {
            backup(dir);
        }
        private void backup(String dir)
        {
            lock (lockObject)
            {
                Type type = this.GetType();
                InstallXmlFileAttribute configAttrib = GetConfigurationFileAttribute(type);
                if (configAttrib == null)
                    throw new Exception("Invalid configuration file object, must have the ConfigurationFile attribute");

                if (String.IsNullOrEmpty(dir))
                    throw new ArgumentException("Cannot be null or empty", "dir");

                String filePath = Path.Combine(dir, GetFileName());
                // With no main file there is nothing to copy and any existing backup is left as
                // is; otherwise the copy overwrites the earlier backup.
                if (File.Exists(filePath))
                {
                    String backupFile = String.Format("{0}.backup", filePath);
                    File.Copy(filePath, backupFile, true);
                }
            }
        }

        public void RestoreBackup()
        {
            restoreBackup(GetDir(AppDomain.CurrentDomain.BaseDirectory));
        }
        public void RestoreBackup(String dir)
        {
            restoreBackup(dir);
        }
        private void restoreBackup(String dir)
        {
            lock (lockObject)
            {
                Type type = this.GetType();
                InstallXmlFileAttribute configAttrib = GetConfigurationFileAttribute(type);
                if (configAttrib == null)
                    throw new Exception("Invalid configuration file object, must have the ConfigurationFile attribute");

                if (String.IsNullOrEmpty(dir))
                    throw new ArgumentException("Cannot be null or empty", "dir");

                String filePath = Path.Combine(dir, GetFileName());
                String backupFile = String.Format("{0}.backup", filePath);
                // A missing backup is not an error: the call then changes nothing.
                if (File.Exists(backupFile))
                {
                    File.Copy(backupFile, filePath, true);
                }
            }
        }

        /// <summary>
        /// The load, save, backup and restore paths all build file names through here, so a
        /// subclass lacking InstallXmlFileAttribute fails each of them with this same exception.
        /// </summary>
        public String GetFileName()
        {
            Type type = this.GetType();
            InstallXmlFileAttribute configAttrib = GetConfigurationFileAttribute(type);
            if (configAttrib == null)
                throw new Exception("Invalid configuration file object, must have the ConfigurationFile attribute");

            String fileName = configAttrib.FileName;
            if (String.IsNullOrEmpty(fileName))
                throw new Exception("Unable to find configuration file name");

            return fileName;
        }
        /// <summary>
        /// Null when the attribute gives no path, since the attribute stores an empty path as null.
        /// </summary>
        public String GetPath()
        {
            Type type = this.GetType();
            InstallXmlFileAttribute configAttrib = GetConfigurationFileAttribute(type);
            if (configAttrib == null)
                throw new Exception("Invalid configuration file object, must have the ConfigurationFile attribute");

            return configAttrib.Path;
        }

        private void OpenFile(String path)
        {
            if (!ComparePaths(path, filePath))
            {
                if (file != null)
                    file.Close();

                String dir = Path.GetDirectoryName(path);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                Int32 retries = 30;
                Boolean success = false;
                do
                {
                    retries--;
                    success = false;
                    try
                    {
                        file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        success = true;
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        if (retries == 0)
                            throw new IOException("Failed to open file: " + path, e);
                        System.Threading.Thread.Sleep(1000);
                    }
                } while (!success && retries > 0);

                filePath = path;
                GC.SuppressFinalize(file);
            }
        }
        private String ReadFile(String path)
        {
            OpenFile(path);

            file.Seek(0, SeekOrigin.Begin);
            Byte[] buffer = new Byte[file.Length];
            file.Read(buffer, 0, (Int32)file.Length);

            //Check if the buff contains any BOM setting and removes it
            if (buffer.Length >= 3 && buffer[0] == 0xef && buffer[1] == 0xbb && buffer[2] == 0xbf)
            {
                if (buffer.Length >= 4)
                {
                    Byte[] temp = buffer;
                    buffer = new Byte[temp.Length - 3];
                    Array.Copy(temp, 3, buffer, 0, temp.Length - 3);
                }
                else
                {
                    buffer = new byte[0];
                }
            }
            return Encoding.UTF8.GetString(buffer);
        }

        private void WriteFile(String path, String data)
        {
            WriteFile(path, Encoding.UTF8.GetBytes(data));
        }
        private void WriteFile(String path, Byte[] data)
        {
            OpenFile(path);

            file.Seek(0, SeekOrigin.Begin);
            file.SetLength(0);
            file.WriteByte(0xef);
            file.WriteByte(0xbb);
            file.WriteByte(0xbf);

            file.Write(data, 0, data.Length);
            file.Flush();

        }

        private bool ComparePaths(String path1, String path2)
        {
            bool ret = false;
            try
            {
                path1 = Path.GetFullPath(path1);
                path2 = Path.GetFullPath(path2);
                ret = 0 == String.Compare(path1, path2, true);
            }
            catch
            {
                if (path1 == null && path2 == null)
                    ret = true;
                else if (path1 != null && path2 != null)
                    ret = 0 == String.Compare(path1, path2, true);
            }
            return ret;
        }

        /// <summary>
        /// Joins the base with the attribute's path when one is set: "C:\app\" and "conf" give
        /// "C:\app\conf". A rooted attribute path replaces the base, as Path.Combine does with a
        /// rooted second argument.
        /// </summary>
        private String GetDir(String dir)
        {
            String dirPath;
            String filePath = GetPath();
            if (!String.IsNullOrEmpty(filePath))
            {
                dirPath = Path.Combine(dir, filePath);
            }
            else
            {
                dirPath = dir;
            }
            return dirPath;
        }

        private static InstallXmlAttribute GetXmlAttribute(MemberInfo member)
        {
            InstallXmlAttribute ret = null;
            // The first InstallXmlAttribute found wins; a null result makes save skip the member.
            foreach (Attribute att in member.GetCustomAttributes(true))
            {
                InstallXmlAttribute cfa = att as InstallXmlAttribute;
                if (cfa != null)
                {
                    ret = cfa;
                    break;
                }
            }
            return ret;
        }
        private static InstallXmlFileAttribute GetConfigurationFileAttribute(Type type)
        {
            InstallXmlFileAttribute ret = null;
            // The attribute is declared with Inherited = false, so a class deriving from a marked
            // settings class gets null here and needs its own InstallXmlFileAttribute.
            foreach (Attribute att in type.GetCustomAttributes(true))
            {
                InstallXmlFileAttribute cfa = att as InstallXmlFileAttribute;
                if (cfa != null)
                {
                    ret = cfa;
                    break;
                }
            }
            return ret;
        }

        private static String ConvertToString(object obj)
        {
            String ret = null;
            if (obj != null)
            {
                // The converter is called without a culture, so culture-sensitive values such as
                // double or DateTime are formatted with the current culture; an int 42 becomes
                // "42". A null object returns null.
                TypeConverter converter = TypeDescriptor.GetConverter(obj);
                ret = converter.ConvertTo(obj, typeof(string)) as String;
            }
            return ret;
        }

        private static object ConvertFromString(Type type, string value)
        {
            object ret = null;
            TypeConverter converter = TypeDescriptor.GetConverter(type);
            if (value == null && IsNullable(type))
            {
                ret = null;
            }
            else
            {
                ret = converter.ConvertFrom(value);
            }
            return ret;
        }

        private static String GetNodeValue(XmlNode node)
        {
            String ret = null;
            XmlElement element = node as XmlElement;
            if (element != null && !element.IsEmpty)
            {
                ret = element.InnerText;
            }
            return ret;
        }

        private static bool IsNullNode(XmlNode node)
        {
            XmlElement element = node as XmlElement;
            return element == null || element.IsEmpty;
        }

        private static bool IsNullable(Type type)
        {
            if (!type.IsValueType)
                return true; // ref-type
            if (Nullable.GetUnderlyingType(type) != null)
                return true; // Nullable<T>
            return false; // value-type
        }

        private static bool IsSupportedType(Type type)
        {
            // Checks only the declared type: Nullable<int>, enums and any struct count as value
            // types and pass, string passes, and every other reference type is rejected.
            if (type == null)
                return false;
            if (type.IsValueType)
                return true;
            if (type == typeof(String))
                return true;
            return false;
        }

        private static object Deserialize(String serializedString, Type type)
        {
            Object ret = null;
            if (serializedString != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    Byte[] buff = System.Text.Encoding.UTF8.GetBytes(serializedString);
                    ms.Write(buff, 0, buff.Length);
                    ms.Flush();

                    ms.Seek(0, System.IO.SeekOrigin.Begin);

                    XmlSerializer serializer = new XmlSerializer(type);
                    ret = serializer.Deserialize(ms);
                }
            }
            return ret;
        }
    }//InstallXmlFile
}
