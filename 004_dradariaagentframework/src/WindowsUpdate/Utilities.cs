using System.Collections.Generic;
using Microsoft.Win32;

namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// Windows Update helpers for the searchers.
    /// </summary>
    public class Utilities
    {
        private const string WindowsUpdatePolicyKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";

        /// <summary>
        /// Windows Update classification names.
        /// </summary>
        private static readonly Dictionary<Category, string> CategoryNames = new Dictionary<Category, string>
        {
            { Category.Security, "Security Updates" },
            { Category.Critical, "Critical Updates" },
            { Category.Sp, "Service Packs" },
            { Category.Rollup, "Update Rollups" },
            { Category.FeaturePack, "Feature Packs" },
            { Category.Update, "Updates" },
            { Category.Driver, "Drivers" },
            { Category.DefinitionFile, "Definition Updates" },
            { Category.Tools, "Tools" },
            { Category.Unknown, "Unknown" },
            { Category.Upgrades, "Upgrades" }
        };

        private readonly IAgentLog _logger;

        public Utilities(IAgentLog logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// True when the Windows Update policy sends the machine to a WSUS server: WUServer is set
        /// and AU\UseWUServer is 1.
        /// </summary>
        public bool IsUsingWSUS()
        {
            var server = Registry.GetValue(WindowsUpdatePolicyKey, "WUServer", null) as string;
            var useServer = Registry.GetValue(WindowsUpdatePolicyKey + @"\AU", "UseWUServer", null);
            var result = !string.IsNullOrEmpty(server) && useServer is int && (int)useServer == 1;
            _logger.DebugFormat("Utilities::IsUsingWSUS => WUServer [{0}] UseWUServer [{1}]: {2}", server, useServer, result);
            return result;
        }

        public string ConvertCategoryToString(Category category)
        {
            return CategoryNames[category];
        }
    }
}
