using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using dradaria.agent.framework.PatchManagement.MetadataProviders;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    public static class DotNetDetector
    {
        /// <summary>
        /// The versions of the .NET Framework metadata whose registry value is present and at
        /// least the listed value.
        /// </summary>
        public static List<DotNetRegistry> InstalledDotNetVersions(IAgentLog logger, IDotNetFrameworkMetadataProvider metadataProvider)
        {
            var installed = metadataProvider.GetMetadata().Where(x =>
            {
                long? value = RegistryUtil.ReadRegKey64Numeric(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, x.Key, x.ValueName);
                return value.HasValue && value.Value >= x.Value;
            }).ToList();
            logger.DebugFormat("DotNetDetector => installed .NET Framework versions: [{0}]", string.Join(", ", installed.Select(x => x.Version)));
            return installed;
        }

        /// <summary>
        /// False only when the title names .NET Framework versions and none of them is installed:
        /// "... for .NET Framework 3.5, 4.7.2 and 4.8 on ..." applies when 4.8 is installed.
        /// </summary>
        public static bool AppliesToInstalledDotNet(string title, List<DotNetRegistry> installedDotNetVersions, IAgentLog logger)
        {
            Match named = Regex.Match(title, @"\.NET Framework\s+(\d+(?:\.\d+)*(?:(?:\s*(?:,|/|and)\s*)+\d+(?:\.\d+)*)*)", RegexOptions.IgnoreCase);
            if (!named.Success)
            {
                return true;
            }
            bool applies = Regex.Matches(named.Groups[1].Value, @"\d+(?:\.\d+)*").Cast<Match>()
                .Any(v => installedDotNetVersions.Any(x => new NormalizedVersion(x.Version) == new NormalizedVersion(v.Value)));
            if (!applies)
            {
                logger.DebugFormat("DotNetDetector => [{0}] is for a .NET Framework that is not installed", title);
            }
            return applies;
        }
    }
}
