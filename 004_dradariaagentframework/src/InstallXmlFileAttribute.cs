/*
 * Names the settings file for a class or struct and an optional subdirectory, checking both for
 * characters the file system rejects when the attribute is constructed. Because it is not
 * inherited, every concrete settings type needs its own copy.
 */
using System;
using System.IO;

namespace dradaria.agent.framework
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    public class InstallXmlFileAttribute : Attribute
    {
        public InstallXmlFileAttribute(String fileName) : this(fileName, null) { }
        public InstallXmlFileAttribute(String fileName, String path)
        {
            if (!IsValidFileName(fileName))
                throw new ArgumentException("Invalid file name", "fileName");
            // An empty path is stored as null so readers need test only for null; ("agent.xml",
            // "") yields Path null.
            if (String.IsNullOrEmpty(path))
                path = null;
            if (path != null && !IsValidPath(path))
                throw new ArgumentException("Invalid path", "path");

            this.fileName = fileName;
            this.path = path;
        }

        private String fileName;
        public String FileName
        {
            get
            {
                return fileName;
            }
        }

        private String path;
        public String Path
        {
            get
            {
                return path;
            }
        }

        private Boolean IsValidFileName(String fileName)
        {
            bool ret = true;
            if (String.IsNullOrEmpty(fileName))
            {
                ret = false;
            }
            else
            {
                // Any invalid file name character fails the check. This set includes '/', so a
                // name such as "conf/agent.xml" is rejected.
                ret = (-1 == fileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()));
            }
            return ret;
        }
        private Boolean IsValidPath(String path)
        {
            bool ret = true;
            if (String.IsNullOrEmpty(path))
            {
                ret = false;
            }
            else
            {
                ret = (-1 == path.IndexOfAny(System.IO.Path.GetInvalidPathChars()));
            }
            return ret;
        }
    }
}
