using System;
using System.Collections.Generic;
using System.Globalization;
using dradaria.agent.framework.WindowsUpdate.LocalUpdates;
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

        public Utilities() : this(AgentLog.GetLogger(AgentLog.LoggerType.WindowsUpdate))
        {
        }

        /// <summary>
        /// Marks where the records were read (WMI, a registry location).
        /// </summary>
        public void AddOrigin(ref List<InstalledUpdateRecord> iurs, string origin)
        {
            foreach (var iur in iurs)
            {
                iur.Origin = origin;
            }
        }

        /// <summary>
        /// WMI's InstalledOn, month first ("3/15/2020"), as d/M/yyyy ("15/3/2020"), the form
        /// WmiUpdateReader reads; a date not in WMI's form is left as it is.
        /// </summary>
        public void CorrectDateForWmi(ref List<InstalledUpdateRecord> iurs)
        {
            foreach (var iur in iurs)
            {
                DateTime date;
                if (DateTime.TryParseExact(iur.InstalledDate, "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    iur.InstalledDate = date.ToString("d/M/yyyy", CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
