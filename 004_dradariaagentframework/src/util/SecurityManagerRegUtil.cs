/*
 * Reads details of the installed antivirus product from the Uninstall key under HKEY_LOCAL_MACHINE
 * through RegistryUtil. Each lookup passes the DisplayName value with a product name as the data
 * to match, plus the name of the value to return. Every method catches lookup exceptions, logs
 * them at error level and falls back to a default: a zero version, an empty string or false.
 * IsManagedVersionInstalled compares the version read against a fixed minimum.
 */
using System;
using System.Reflection;

namespace dradaria.agent.framework.util
{
    /// <summary>
    ///  GOAL:   this class provides general helper function for all AV Defender product   
    ///          to retrieving specific AV information from registry
    ///          
    /// </summary>
    public class SecurityManagerRegUtil
    {
        /// <summary>
        /// DisplayName data that identifies the older product's entry; every lookup except
        /// IsFreya's matches on it.
        /// </summary>
        public const string AVDProductNameInRegistry = "Security Manager AV Defender";
        /// <summary>The newer product ("Freya"), whose Uninstall entry has this DisplayName.</summary>
        public const string FreyaProductNameInRegistry = "Endpoint Security by Branovik";
        /// <summary>
        /// Value names read from the matched Uninstall entry.
        /// </summary>
        private static readonly String REGKEYNAME_INSTALL_LOCATION = "InstallLocation";
        private static readonly String REGKEYNAME_SETUP_PATH = "SetupPath";
        private const String CAUGHT_EXCEPTION = " caught exception: ";
        private const String REGSUBKEY_UNINSTALL = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const String REGKEYNAME_DISPLAYNAME = "DisplayName";
        private const String REGKEYNAME_DISPLAYVERSION = "DisplayVersion";
        /// <summary>
        /// Lowest DisplayVersion that IsManagedVersionInstalled accepts: "5.1.0" and "5.2" pass,
        /// "5.0.9" does not.
        /// </summary>
        private const String AVDManagedMinVersion = "5.1.0";

        public static Version GetManagedAVDVersionFromRegistry(IAgentLog logger)
        {
            String methodName = MethodBase.GetCurrentMethod().Name + " - ";
            // Starts at 0.0.0, so a missing entry or a failed lookup reads as lower than any real
            // version. Version.TryParse sets its out value to null when the text does not parse,
            // so unparseable data returns null.
            Version managedVersion = new Version("0.0.0");
            try
            {
                //Check for needed installed AVD version
                String managedVer_str = RegistryUtil.GetDataBy_KeyValueNameAndValueData64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE,
                                                                REGSUBKEY_UNINSTALL, REGKEYNAME_DISPLAYNAME, AVDProductNameInRegistry, REGKEYNAME_DISPLAYVERSION);
                if (!String.IsNullOrEmpty(managedVer_str))
                {
                    Version.TryParse(managedVer_str, out managedVersion);
                }
            }
            catch (Exception exc)
            {
                // A non-null logger is needed whenever the lookup throws.
                if (logger.IsErrorEnabled)
                    logger.Error(methodName + CAUGHT_EXCEPTION, exc);
            }
            return managedVersion;
        }//GetManagedAVDVersionFromRegistry
                
        
        /// <summary>
        /// Will retrieve the AV install location from registry directly. 
        /// </summary>
        /// <returns></returns>
        public static String GetAVInstallPath(AgentLog logger)
        {
            // Returns String.Empty only when the lookup throws; otherwise the lookup's result is
            // passed through unchanged. The log entry carries the exception's stack trace but not
            // its message.
            String installLocation = String.Empty;
            try
            {
                installLocation = RegistryUtil.GetDataBy_KeyValueNameAndValueData64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE,
                    REGSUBKEY_UNINSTALL,
                    REGKEYNAME_DISPLAYNAME, AVDProductNameInRegistry,
                    REGKEYNAME_INSTALL_LOCATION);
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                    logger.ErrorFormat(" *** ERROR *** Failed to get AV install location from registry. Error: {0}", e.StackTrace);
            }

            return installLocation;
        }

        public static String GetAvInstallSetupPath(IAgentLog logger)
        {
            string setup_path = String.Empty;
            try
            {
                // Returns from inside try, so setup_path's empty value is reached only after a
                // caught exception. This is the only method here that checks its logger for null.
                return RegistryUtil.GetDataBy_KeyValueNameAndValueData64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE,
                    REGSUBKEY_UNINSTALL,
                    REGKEYNAME_DISPLAYNAME, AVDProductNameInRegistry,
                    REGKEYNAME_SETUP_PATH);
            }
            catch (Exception e)
            {
                if (logger != null && logger.IsErrorEnabled)
                    logger.ErrorFormat(" *** ERROR *** Failed to get AV uninstall location from registry. Error: {0}", e.StackTrace);
            }
            return setup_path;
        }

        public static bool IsManagedVersionInstalled(AgentLog logger)
        {
            String methodName = MethodBase.GetCurrentMethod().Name + " - ";
            bool status = false;
            try
            {
                Version managedVersion = GetManagedAVDVersionFromRegistry(logger);
                // A null version from unparseable data compares lower than any Version, so it also
                // yields false, as does the 0.0.0 default.
                if (managedVersion >= new Version(AVDManagedMinVersion))
                {
                    status = true;
                }
            }
            catch (Exception exc)
            {
                if (logger.IsErrorEnabled)
                    logger.Error(methodName + CAUGHT_EXCEPTION, exc);
            }
            return status;
        }

        /// <summary>
        /// True when the newer product is installed: an Uninstall entry carries its DisplayName.
        /// A failed lookup is logged and counts as the older product.
        /// </summary>
        public static bool IsFreya(AgentLog logger)
        {
            try
            {
                // Asks for the DisplayName of the matching entry itself, so any non-empty result
                // means such an entry exists.
                return !String.IsNullOrEmpty(RegistryUtil.GetDataBy_KeyValueNameAndValueData64(RegistryUtil.Hive.HKEY_LOCAL_MACHINE,
                    REGSUBKEY_UNINSTALL, REGKEYNAME_DISPLAYNAME, FreyaProductNameInRegistry, REGKEYNAME_DISPLAYNAME));
            }
            catch (Exception exc)
            {
                if (logger.IsErrorEnabled)
                    logger.Error(MethodBase.GetCurrentMethod().Name + " - " + CAUGHT_EXCEPTION, exc);
            }
            return false;
        }
    
    }//class
}
//namespace dradaria.agent.framework.util
