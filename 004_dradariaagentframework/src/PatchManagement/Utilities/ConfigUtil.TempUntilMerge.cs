// TEMPORARY (issue 7, installers half): the one ConfigUtil member InstallerBase calls, until the other half's
// ConfigUtil is merged; drop this file then.
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    public static class ConfigUtil
    {
        /// <summary>
        /// The element named key under the root of PatchConfig.xml in the config folder;
        /// default(T) when the file or the element is absent.
        /// </summary>
        public static T GetPatchConfigValue<T>(string key)
        {
            string path = Path.Combine(Utility.GetConfigFolder(), "PatchConfig.xml");
            XElement value = File.Exists(path) ? XDocument.Load(path).Root.Element(key) : null;
            if (value == null)
            {
                return default(T);
            }
            return (T)Convert.ChangeType(value.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
