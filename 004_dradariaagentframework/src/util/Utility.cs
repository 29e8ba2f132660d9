using System;
using System.Globalization;
using System.IO;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// The agent's folders and small helpers. The binaries' folder is the application base
    /// directory; every other folder (named as in Keys, plus PatchManagement) sits beside it under
    /// its parent, the appliance base directory. No returned folder ends with a separator.
    /// </summary>
    public static class Utility
    {
        public static string ApplianceBaseDirectory
        {
            get { return Path.GetDirectoryName(GetBinFolder()); }
        }

        public static string GetBinFolder()
        {
            return Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        public static string GetConfigFolder()
        {
            return Path.Combine(ApplianceBaseDirectory, Keys.AgentConfigDirectory);
        }

        public static string GetLogFolder()
        {
            return Path.Combine(ApplianceBaseDirectory, Keys.AgentLogDirectory);
        }

        public static string GetTempFolder()
        {
            return Path.Combine(ApplianceBaseDirectory, Keys.AgentTempDirectory);
        }

        public static string GetRepositoryFolder()
        {
            return Path.Combine(ApplianceBaseDirectory, Keys.AgentRepositoryDirectory);
        }

        /// <summary>
        /// The probe's share (NAShare), where the agents of its site find the agent installer.
        /// </summary>
        public static string GetProbeShareFolder()
        {
            return Path.Combine(ApplianceBaseDirectory, "NAShare");
        }

        /// <summary>
        /// The agent installer's file name, in the probe's cache and its share.
        /// </summary>
        public static string GetAgentInstallerName()
        {
            return "WindowsAgentSetup.exe";
        }

        /// <summary>
        /// Where the probe caches that version of the agent installer: quavotia/&lt;version&gt; in the
        /// repository (QuavoTiaCacheManager's layout).
        /// </summary>
        public static string GetCachedAgentInstallerPath(string version)
        {
            return Path.Combine(GetRepositoryFolder(), "quavotia", version, GetAgentInstallerName());
        }

        public static string GetPatchManagementFolder()
        {
            return Path.Combine(ApplianceBaseDirectory, "PatchManagement");
        }

        /// <summary>
        /// The reactive helper's folder (Reactive, its bin holds BrabeTo.exe), beside the
        /// appliance base directory.
        /// </summary>
        public static string GetReactiveFolder()
        {
            return Path.Combine(Path.GetDirectoryName(ApplianceBaseDirectory), "Reactive");
        }

        /// <summary>
        /// The log and config folders of the MSP agent (service MspAgent) under the common
        /// application data folder.
        /// </summary>
        public static string GetMSPALogFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MspAgent", Keys.AgentLogDirectory);
        }

        public static string GetMSPAConfigFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MspAgent", Keys.AgentConfigDirectory);
        }

        public static string Base64Encode(string text)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Local time now as Keys.DATE_FORMAT_STRING ("yyyy-MM-dd HH:mm:ss"), the form of
        /// LocalScanTime.
        /// </summary>
        public static string GetCurrentTimeString()
        {
            return FormatTimeString(DateTime.Now);
        }

        /// <summary>
        /// A time as Keys.DATE_FORMAT_STRING ("yyyy-MM-dd HH:mm:ss"), the form the server is sent.
        /// </summary>
        public static string FormatTimeString(DateTime time)
        {
            return time.ToString(Keys.DATE_FORMAT_STRING, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A WMI time ("yyyyMMddHHmmss.ffffff+UUU", the machine's local time and its offset) in
        /// the form above, keeping that local time; "" when the text is no WMI time.
        /// </summary>
        public static string FormatTimeString(string wmiTime)
        {
            DateTime time;
            if (wmiTime == null || wmiTime.Length < 14 || !DateTime.TryParseExact(wmiTime.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                return string.Empty;
            return FormatTimeString(time);
        }

        /// <summary>
        /// Whole seconds from the local time given in ticks until now (a task's DataDelay).
        /// </summary>
        public static long getElapsedTime(long ticks)
        {
            return (DateTime.Now.Ticks - ticks) / TimeSpan.TicksPerSecond;
        }

        /// <summary>
        /// The full form of a path, so one file is recorded under one spelling.
        /// </summary>
        public static string SanitizePath(string path)
        {
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Creates the folders that lead to filePath.
        /// </summary>
        public static void CreateDirectoriesAsNeeded(string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        /// <summary>
        /// The number in value, read with the culture's separators; 0 (logged) when it is not one.
        /// </summary>
        public static decimal LocalizedDecimalTryParse(string value, CultureInfo culture, AgentLog logger)
        {
            decimal result;
            if (!decimal.TryParse(value, NumberStyles.Any, culture, out result) && logger != null && logger.IsWarnEnabled)
                logger.WarnFormat("LocalizedDecimalTryParse: [{0}] is not a number in culture {1}", value, culture.Name);
            return result;
        }

        /// <summary>
        /// Creates a folder for the agent's own files with the process's default permissions: the
        /// restricting ACL is a Windows feature, and Mono keeps no ACLs.
        /// </summary>
        public static bool CreateFolderWithPermissions(string path, IAgentLog logger)
        {
            Directory.CreateDirectory(path);
            return Directory.Exists(path);
        }

        /// <summary>
        /// The Windows folder: %windir%, which Windows always sets (on Linux whoever runs the agent
        /// may set it to the folder that stands in for it); else the runtime's answer, empty on Mono.
        /// </summary>
        public static string GetWindowsDirectory()
        {
            string windir = Environment.GetEnvironmentVariable("windir");
            return string.IsNullOrEmpty(windir) ? Environment.GetFolderPath(Environment.SpecialFolder.Windows) : windir;
        }

        /// <summary>
        /// Free bytes on the drive that holds the Windows folder.
        /// </summary>
        public static long GetSystemDriveAvailableDiskSpace_Bytes()
        {
            return new DriveInfo(Path.GetPathRoot(GetWindowsDirectory())).AvailableFreeSpace;
        }

        public static bool Is64BitWindows()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static bool IsWin8AndAbove()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 2);
        }

        /// <summary>
        /// Windows reports 6.2 to a program whose manifest does not name a later version, so the
        /// major version is read where Windows 10 keeps it in the registry.
        /// </summary>
        public static bool IsWin10AndAbove(IAgentLog logger)
        {
            try
            {
                object major = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", null);
                return major is int && (int)major >= 10;
            }
            catch (Exception ex)
            {
                logger.Error("IsWin10AndAbove => couldn't read the Windows version from the registry.", ex);
                return false;
            }
        }

        /// <summary>
        /// The number in "Service Pack 1"; 0 without a service pack.
        /// </summary>
        public static int GetServicePackNumber()
        {
            string servicePack = Environment.OSVersion.ServicePack;
            int number;
            int.TryParse(servicePack.Substring(servicePack.LastIndexOf(' ') + 1), out number);
            return number;
        }

        /// <summary>
        /// The running OS version, major.minor.build.revision (on Windows 6.3.9600.0, say).
        /// </summary>
        public static string GetOSVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }

        /// <summary>
        /// True on a Windows server: the product type is ServerNT, or LanmanNT on a domain controller.
        /// </summary>
        public static bool IsServerPlatform()
        {
            string productType = RegistryUtil.ReadRegKey64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE, @"SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType");
            return productType == "ServerNT" || productType == "LanmanNT";
        }

        /// <summary>
        /// The file of the assembly that holds type, which AppDomainFactory loads into a new domain.
        /// </summary>
        public static string GetDllPath(Type type)
        {
            return type.Assembly.Location;
        }

        /// <summary>
        /// The agent's version: the framework assembly's (a.b.c.d).
        /// </summary>
        public static string GetAssemblyVersion()
        {
            return typeof(Utility).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Deletes the local GenericFiles catalog, the SIS metadata file GenericFileContentHelper
        /// reads (Temp on an agent, else Repository), so that the next catalog update downloads it
        /// again. Returns its path.
        /// </summary>
        public static string DeleteSISGenericFilesMetaFile()
        {
            string path = Path.Combine(ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.agent ? GetTempFolder() : GetRepositoryFolder(), "GenericFiles.xml");
            File.Delete(path);
            return path;
        }

        /// <summary>
        /// A number with the given decimals (3.46 with 0 gives "3"), in the current culture, the one
        /// ThresholdEngine reads cooked values in.
        /// </summary>
        public static string GetFormattedDouble(double value, int decimals)
        {
            return value.ToString("F" + decimals, CultureInfo.CurrentCulture);
        }

        public static string GetFormattedFloat(float value, int decimals)
        {
            return GetFormattedDouble(value, decimals);
        }
    }
}
