using System;
using System.Xml.Serialization;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    /// <summary>
    /// A .NET Framework version and the registry value that shows it installed: the number
    /// ValueName under HKLM\Key is at least Value (4.8: SOFTWARE\Microsoft\NET Framework
    /// Setup\NDP\v4\Full, Release, 528040). The .NET Framework metadata lists them as
    /// DotNetFramework elements; the detector keeps the installed ones.
    /// </summary>
    [Serializable]
    [XmlType("DotNetFramework")]
    public class DotNetRegistry
    {
        public string Version { get; set; }
        public string Key { get; set; }
        public string ValueName { get; set; }
        public long Value { get; set; }
    }
}
