using System;
using System.Globalization;
using System.IO;
using System.Xml;
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    public static class ConfigUtil
    {
        /// <summary>
        /// The element name under the root of PatchConfig.xml in the config folder (the file the
        /// patch monitor reads PendingReboot from), as T (a T? by its underlying type). default(T)
        /// when the file, the element or a value of that type is missing.
        /// </summary>
        public static T GetPatchConfigValue<T>(string name)
        {
            string path = Path.Combine(Utility.GetConfigFolder(), "PatchConfig.xml");
            try
            {
                var xmlDoc = new XmlDocument { XmlResolver = null };
                xmlDoc.Load(path);
                XmlElement element = xmlDoc.DocumentElement[name];
                if (element == null)
                {
                    return default(T);
                }
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(element.InnerText, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                InstallMngr.Instance.Logger.DebugFormat("ConfigUtil.GetPatchConfigValue => {0} not read from {1}: {2}", name, path, ex.Message);
                return default(T);
            }
        }
    }
}
