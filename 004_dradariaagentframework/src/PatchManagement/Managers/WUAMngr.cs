/*
 * Supplies facts about this machine for patching: the latest prerequisite data from the PME
 * wrapper, and a short OS label. ResolveOSversion starts from Environment.OSVersion and, on
 * Windows 8 and later, overrides it from the registry. It then maps versions below 10 to a
 * friendly name and writes 10 and later as major.minor.build, adding server and service pack
 * markers. The two obsolete methods return fixed answers, and the logger is shared with
 * InstallMngr.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using dradaria.agent.framework.PatchManagement.PMEWrapper;
using dradaria.agent.framework.util;
using Microsoft.Win32;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Managers
{
    public class WUAMngr
    {

        /// <summary>
        /// Borrowed from InstallMngr, so this class writes its entries to that log.
        /// </summary>
        private AgentLog _logger = InstallMngr.Instance.Logger;

        #region Singleton
        // singleton

        public static WUAMngr Instance
        {
            get
            {
                // Each read of Instance builds a new WUAMngr, so no state carries over between
                // uses.
                return new WUAMngr();
            }
        }
        #endregion

        #region WUAMngr.GetLatestPatchPrerequisiteInfo => DO NOT DIRECTLY CALL UNLESS YOU WANT TO BYPASS PATCH DB
        /// <summary>
        /// Any failure, including building or disposing the wrapper, is logged and yields a freshly
        /// constructed PatchPrerequisiteInfo, so no exception reaches the caller from here.
        /// </summary>
        public PatchPrerequisiteInfo GetLatestPatchPrerequisiteInfo()
        {
            try
            {
                using (PMEWrapper.PMEWrapper pmeWrapper = new PMEWrapper.PMEWrapper())
                {
                    return pmeWrapper.GetLatestPatchPrerequisiteInfo();
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("WUAMngr.GetLatestPatchPrerequisite => couldn't obtain data from PME. {0}", ex.ToString());
                return new PatchPrerequisiteInfo();
            }
        }
        #endregion

        public string ResolveOSversion()
        {
            int majorVersion = Environment.OSVersion.Version.Major;
            int minorVersion = Environment.OSVersion.Version.Minor;
            // build stays 0 unless the registry supplies it, and it is printed only for version 10
            // and later.
            int build = 0;

            // Environment.OSVersion.Version returns major.minor.build == 6.2.9200
            // On Windows 8 and above, the current major and minor version numbers are read from the registry instead.
            if (Utility.IsWin8AndAbove())
            {
                try
                {
                    // If CurrentMajorVersionNumber (and CurrentMinorVersionNumber) is not available from registry, retrieves CurrentVersion from registry.
                    RegistryKey winKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                    // The DWORD values are tried first; when they are absent, the CurrentVersion
                    // string such as 6.3 is parsed instead, and build stays 0.
                    object currMajorVersion = winKey.GetValue("CurrentMajorVersionNumber");
                    if (currMajorVersion == null)
                    {
                        currMajorVersion = winKey.GetValue("CurrentVersion");
                        if (currMajorVersion != null)
                        {
                            Version version = Version.Parse((string)currMajorVersion);
                            majorVersion = version.Major;
                            minorVersion = version.Minor;
                        }
                    }
                    else
                    {
                        // The unboxing casts expect DWORD values. Any cast or parse error lands in
                        // the catch, which logs it and keeps whatever version numbers were set
                        // before the error.
                        majorVersion = (int) currMajorVersion;
                        object currMinorVersion = winKey.GetValue("CurrentMinorVersionNumber");
                        minorVersion = (int) currMinorVersion;
                        // Registry value "CurrentBuildNumber" is preferred; "CurrentBuild" is used when it is missing.
                        object buildNumber = (winKey.GetValue("CurrentBuildNumber") != null) ? winKey.GetValue("CurrentBuildNumber") : winKey.GetValue("CurrentBuild");
                        if (buildNumber != null)
                        {
                            // TryParse sets build to 0 when the value is not a number.
                            Int32.TryParse(buildNumber.ToString(), out build);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("WUAMngr: Couldn't resolve OS version from registry.", ex);
                }
            }

            int nServicePackNumber = Utility.GetServicePackNumber();
            bool bWindowsServer = Utility.IsServerPlatform();

            string result;
            // For windows version lower than 10, return its friendly name.
            // For windows 10 and beyond, returns its version number.
            if (majorVersion < 10)
            {
                string osver = String.Format("{0}.{1}", majorVersion, minorVersion);
                // The server marker lets the switch tell 6.1 (7) apart from 6.1 S (2008R2).
                if (bWindowsServer)
                {
                    osver += " S";
                }

                switch (osver)
                {
                    case "5.1":
                        result = "XP";
                        break;
                    // 5.2 without the server marker still maps to XP.
                    case "5.2":
                        result = "XP";
                        break;
                    case "5.2 S":
                        result = "2003";
                        break;
                    case "6.0":
                        result = "Vista";
                        break;
                    case "6.0 S":
                        result = "2008";
                        break;
                    case "6.1":
                        result = "7";
                        break;
                    case "6.1 S":
                        result = "2008R2";
                        break;
                    case "6.2":
                        result = "8";
                        break;
                    case "6.2 S":
                        result = "2012";
                        break;
                    case "6.3":
                        result = "8.1";
                        break;
                    case "6.3 S":
                        result = "2012R2";
                        break;
                    // Any other pair, for example 5.0 or a server 5.1, becomes Other.
                    default:
                        result = "Other";
                        break;
                }
                if (nServicePackNumber != 0)
                {
                    // Appended without a space, so 6.1 with service pack 1 gives 7SP1.
                    result += "SP" + nServicePackNumber;
                }
            }
            else
            {
                // For example, major 10, minor 0 and build 19045 on a server with no service pack
                // give 10.0.19045 S.
                string osver = String.Format("{0}.{1}.{2}", majorVersion, minorVersion, build);
                if (bWindowsServer)
                {
                    osver += " S";
                }
                if (nServicePackNumber != 0)
                {
                    // In this branch the service pack marker has a leading space, unlike the
                    // friendly-name branch.
                    osver += " SP" + nServicePackNumber;
                }
                result = osver;
            }
            _logger.DebugFormat("WUAMngr: ResolveOSversion: {0}", result);

            return result;
        }

        /// <summary>
        /// Reports true with two attempts every time, without looking at the argument.
        /// </summary>
        [Obsolete("Backward compatibility - 'Minor Upgrade' scenario")]
        public bool CheckPreviousInstallationAttempts(PatchPrerequisite patchPrerequisite, out int installAttempts)
        {
            installAttempts = 2;
            return true;
        }

        [Obsolete("Backward compatibility - 'Minor Upgrade' scenario")]
        public bool CanBeInstalled(PatchPrerequisite patchPrerequisite)
        {
            // Always false, whatever prerequisite is passed.
            return false;
        }
    }
}
