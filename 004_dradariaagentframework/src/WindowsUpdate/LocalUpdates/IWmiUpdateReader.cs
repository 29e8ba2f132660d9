using System;
using System.Collections.Generic;

namespace dradaria.agent.framework.WindowsUpdate.LocalUpdates
{
    /// <summary>
    /// The updates Windows lists as installed hotfixes (WMI Win32_QuickFixEngineering).
    /// </summary>
    public interface IWmiUpdateReader
    {
        List<InstalledUpdateRecord> GetInstalledUpdates(bool withLoggingResult = true);
        bool IsKbInstalled(string kbNumber);
        DateTime? GetInstallationDate(string kbNumber);
    }
}
