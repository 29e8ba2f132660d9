using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using dradaria.agent.framework.WindowsUpdate.LocalUpdates;
using Microsoft.Win32;

namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// Windows Update helpers for the searchers.
    /// </summary>
    public class Utilities
    {
        internal const string WindowsUpdatePolicyKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";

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
        /// Windows 6.0 or later, where the installed updates are read in the Vista layout of the
        /// registry (CBS packages); elsewhere in the XP layout.
        /// </summary>
        public bool IsWindowsVistaOrLater()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
        }

        public string ConvertSearchSourceToString(SearchSource searchSource)
        {
            return searchSource.ToString();
        }

        /// <summary>
        /// A local record's date, d/M/yyyy as the Correct* methods leave it; null when it is not.
        /// </summary>
        public DateTime? DateFromString(string date)
        {
            DateTime result;
            if (DateTime.TryParseExact(date, "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// The record in iurs with iur's KB (ignoring case), at index; a record without a KB
        /// matches none.
        /// </summary>
        public bool ContainsInstalledUpdateRecord(ref List<InstalledUpdateRecord> iurs, InstalledUpdateRecord iur, out int index)
        {
            index = iur.Kb == null ? -1 : iurs.FindIndex(r => string.Equals(r.Kb, iur.Kb, StringComparison.OrdinalIgnoreCase));
            return index != -1;
        }

        /// <summary>
        /// An update of uis with ui's KB, with or without the "KB" prefix (the search gives the
        /// number, the local records KBnnnn). ArgumentException when ui has no KB to look for.
        /// </summary>
        public bool ContainsUpdateInfoRecordWithKb(ref List<UpdateInfo> uis, UpdateInfo ui)
        {
            if (ui.KbArticleIDs == null || ui.KbArticleIDs.Length == 0 || string.IsNullOrEmpty(ui.KbArticleIDs[0]))
            {
                throw new ArgumentException("The update has no KB", "ui");
            }
            var kb = KbNumber(ui.KbArticleIDs[0]);
            return uis.Any(u => u.KbArticleIDs != null && u.KbArticleIDs.Any(k => string.Equals(KbNumber(k), kb, StringComparison.OrdinalIgnoreCase)));
        }

        public bool ContainsUpdateInfoRecordWithDescription(ref List<UpdateInfo> uis, UpdateInfo ui, out int index)
        {
            index = uis.FindIndex(u => string.Equals(u.Description, ui.Description, StringComparison.OrdinalIgnoreCase));
            return index != -1;
        }

        private static string KbNumber(string kb)
        {
            return kb != null && kb.StartsWith("KB", StringComparison.OrdinalIgnoreCase) ? kb.Substring(2) : kb;
        }

        /// <summary>
        /// Gives a record with a KB and no URL Microsoft's support page of that KB.
        /// </summary>
        public void AddUrl(ref List<InstalledUpdateRecord> iurs)
        {
            foreach (var iur in iurs.Where(r => string.IsNullOrEmpty(r.Url) && r.IsValidKb()))
            {
                iur.Url = "http://support.microsoft.com/?kbid=" + KbNumber(iur.Kb);
            }
        }

        /// <summary>
        /// The registry's plain dates, yyyyMMdd ("20200315"), as d/M/yyyy ("15/3/2020"); other
        /// dates are left as they are.
        /// </summary>
        public void CorrectDateForPlainFormat(ref List<InstalledUpdateRecord> iurs)
        {
            CorrectDate(iurs, "yyyyMMdd");
        }

        /// <summary>
        /// WMI's InstalledOn, month first ("3/15/2020"), as d/M/yyyy ("15/3/2020"), the form
        /// WmiUpdateReader reads; a date not in WMI's form is left as it is.
        /// </summary>
        public void CorrectDateForWmi(ref List<InstalledUpdateRecord> iurs)
        {
            CorrectDate(iurs, "M/d/yyyy");
        }

        private static void CorrectDate(List<InstalledUpdateRecord> iurs, string format)
        {
            foreach (var iur in iurs)
            {
                DateTime date;
                if (DateTime.TryParseExact(iur.InstalledDate, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    iur.InstalledDate = date.ToString("d/M/yyyy", CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
