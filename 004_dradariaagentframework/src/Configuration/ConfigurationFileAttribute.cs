using System;

namespace dradaria.agent.framework.Configuration
{
    /// <summary>
    /// Names the XML file of a ConfigurationFile subclass: fileName inside path, where path is
    /// relative to the binaries' folder (for example "../config").
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ConfigurationFileAttribute : Attribute
    {
        public ConfigurationFileAttribute(String fileName, String path)
        {
            FileName = fileName;
            Path = path;
        }

        public String FileName { get; private set; }

        public String Path { get; private set; }
    }
}
