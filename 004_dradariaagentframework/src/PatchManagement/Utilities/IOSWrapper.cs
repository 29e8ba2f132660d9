using Microsoft.Win32;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    /// <summary>
    /// The operating system facts the searchers read.
    /// </summary>
    public interface IOSWrapper
    {
        string GetRegistryKey(RegistryKey hive, string subKey, string value);
    }
}
