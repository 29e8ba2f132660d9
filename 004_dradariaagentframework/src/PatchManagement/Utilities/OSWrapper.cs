using Microsoft.Win32;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    public class OSWrapper : IOSWrapper
    {
        private readonly IAgentLog _logger;

        public OSWrapper(IAgentLog logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The registry value as text; null when the key or the value is missing.
        /// </summary>
        public string GetRegistryKey(RegistryKey hive, string subKey, string value)
        {
            using (RegistryKey key = hive.OpenSubKey(subKey))
            {
                object data = key == null ? null : key.GetValue(value);
                _logger.DebugFormat("OSWrapper.GetRegistryKey => {0}\\{1}\\{2} = [{3}]", hive.Name, subKey, value, data);
                return data == null ? null : data.ToString();
            }
        }
    }
}
