/*
 * Restores agent settings from a connection-string XML kept in the common application data folder,
 * and rewrites that file when the live settings drift from it. ConnectionReader.Read(true) loads
 * the stored copy. RecoverServerConfig and RecoverApplianceConfig pass it through NoStartupIni and
 * a version comparison, then copy endpoint, ID, version and deploy type into the ServerConfig and
 * ApplianceConfig instances returned by InstanceNoLoad. UpdateEndpoint works the other way: it
 * compares the live values with the stored file and, from its finally block, deletes the file and
 * writes it again through ConnectionWriter. File names and folders come from probing the bin
 * folder for the probe or agent executable, and most failures are traced rather than thrown.
 */
using System;
using dradaria.agent.framework.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text;

using log4net;



namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Holds no instance state. The instance methods only share the static logger and the static
    /// path helpers, so a new instance can be created for each call.
    /// </summary>
    public class RecoverConfigFile
    {
        /// <summary>
        /// Shared by every method, static ones included. It is created with the logger for the
        /// ConfigurationFile type, so these traces go to that category rather than to one named
        /// after this class.
        /// </summary>
        static AgentLog configLogger = new AgentLog(log4net.LogManager.GetLogger(typeof(ConfigurationFile)), null, null);

        /// <summary>
        /// Copies the stored endpoint into ServerConfig only when the live ServerIP is still a
        /// loopback placeholder. The gates run in a fixed order: a readable stored file, then
        /// NoStartupIni, then a current version not lower than the stored one, then the placeholder
        /// check. Any exception not caught deeper ends at the outer catch, so recovery is abandoned
        /// and only traced.
        /// </summary>
        public void RecoverServerConfig()
        {
            try
            {
                ConnectionReader cr = new ConnectionReader();

                // A false result from Read(true) means there is no usable stored copy, so there is
                // nothing to recover from.
                if (!cr.Read(true))
                {
                    return;
                }

                configLogger.TraceFormat("RecoverServerConfig VerifyEndpoint: " +
                    "ServerIP:{0} " +
                    "Protocol:{1} " +
                    "Port:{2} " +
                    "Proxy:{3} " +
                    " ApplianceID:{4} " +
                    "previousVersion:{5} " +
                    "updateTime:{6}",
                    cr.ServerIP,
                    cr.Protocol,
                    cr.Port,
                    cr.Proxy,
                    cr.ApplianceID,
                    cr.ApplianceVersion,
                    cr.UpdateTime);

                // NoStartupIni returns false when Startup.ini is present, and it then deletes the
                // stored files, or when UpdateTime cannot be parsed. In both cases the live
                // settings stay as they are.
                if (!NoStartupIni(cr.UpdateTime))
                    return;                

                // Both Version constructors throw on a null or malformed string. Here that is
                // unguarded, so a bad version ends at the outer catch and no endpoint is copied.
                Version curVersion = new Version(ApplianceConfig.InstanceNoLoad().ApplianceVersion);
                Version previousVersion = new Version(cr.ApplianceVersion);
                // Recovery is refused only when the running version is lower. For example, current
                // 5.1.0 against stored 5.2.0 gives a negative CompareTo and returns. Equal or
                // higher versions go on.
                if (curVersion.CompareTo(previousVersion) < 0)
                {
                    configLogger.TraceFormat("RecoverServerConfig VerifyEndpoint: " + 
                        "ConnectionString.xml is present. But current agent version" +
                        " {0} is not greater than version in ConnectionString.xml {1}", 
                        curVersion, 
                        previousVersion);
                    return;
                }

                string currentIp = ServerConfig.InstanceNoLoad().ServerIP;
                if (string.Compare(currentIp, "localhost") == 0 ||
                    string.Compare(currentIp, "127.0.0.1") == 0)
                {
                    configLogger.TraceFormat("RecoverServerConfig VerifyEndpoint: " +
                        "Using endpoint settings from ConnectionString.xml");

                    try
                    {
                        // The old values are captured before they are overwritten so the traces
                        // can show old and new side by side.
                        string curServerIP = ServerConfig.InstanceNoLoad().ServerIP;
                        string curProtocol = ServerConfig.InstanceNoLoad().Protocol;
                        string curProxy = ServerConfig.InstanceNoLoad().Proxy;

                        // The fields are assigned one after another. If a later step throws, the
                        // earlier fields stay replaced, because nothing here rolls them back.
                        ServerConfig.InstanceNoLoad().ServerIP = cr.ServerIP;
                        configLogger.TraceFormat(
                            "Replacing [{0}] with [{1}] ConnectionString",
                            curServerIP,
                            ServerConfig.InstanceNoLoad().ServerIP);
                        ServerConfig.InstanceNoLoad().Protocol = cr.Protocol;
                        configLogger.TraceFormat(
                            "Replacing [{0}] with [{1}] ConnectionString",
                            curProtocol,
                            ServerConfig.InstanceNoLoad().Protocol);

                        ServerConfig.InstanceNoLoad().Proxy = cr.Proxy;
                        configLogger.TraceFormat(
                            "Replacing Proxy [{0}]using [{1}] ConnectionString",
                            curProxy,
                            ServerConfig.InstanceNoLoad().Proxy);

                        // The port has its own try so that a bad port string does not skip the IP,
                        // protocol and proxy already copied. For example, "8443" becomes 8443,
                        // while "abc" throws FormatException and leaves the live port unchanged. A
                        // null string converts to 0.
                        try
                        {
                            int intPort = Convert.ToInt32(cr.Port);

                            ServerConfig.InstanceNoLoad().Port = intPort;
                            configLogger.TraceFormat(
                                "Replacing  Port [{0}] with [{1}] ConnectionString",
                                ServerConfig.InstanceNoLoad().Port,
                                intPort);

                        }
                        catch (Exception ex)
                        {
                            // Only traces the failure. ServerConfig.Port keeps its previous value.
                            configLogger.TraceFormat("RecoverServerConfig VerifyEndpoint: " +
                                "Conversion from string to int failed for port {0} {1}",
                                cr.Port,
                                ex);
                            
                        }                        
                    }
                    catch (Exception e)
                    {
                        // Catches anything thrown by the ServerConfig setters while the fields are
                        // copied.
                        configLogger.TraceFormat("RecoverServerConfig Service Config save Failed {0}", e);
                    }                    
                }
            }
            catch (Exception ce)
            {
                configLogger.TraceFormat("RecoverServerConfig Failed {0}", ce);
            }            
        }

        /// <summary>
        /// Restores the appliance version, appliance ID and deploy type from the stored file.
        /// Unlike RecoverServerConfig, the two version strings are parsed separately and may fail
        /// without aborting. A version that cannot be parsed stays null, which skips the downgrade
        /// gate and sends a bad current version into the repair branch.
        /// </summary>
        public void RecoverApplianceConfig()
        {
            try
            {
                // Uses the same read and NoStartupIni gates as RecoverServerConfig. Without them a
                // copy left by a previous install could be applied.
                ConnectionReader cr = new ConnectionReader();

                if (!cr.Read(true))
                {
                    return;
                }
                configLogger.TraceFormat("RecoverApplianceConfig: " +
                    "ServerIP:{0} " +
                    "Protocol:{1} " +
                    "Port:{2} " +
                    "Proxy:{3} " +
                    " ApplianceID:{4} " +
                    "DeployType:{5} " +
                    "previousVersion:{6} " +
                    "updateTime:{7}",
                    cr.ServerIP,
                    cr.Protocol,
                    cr.Port,
                    cr.Proxy,
                    cr.ApplianceID,
                    cr.DeployType,
                    cr.ApplianceVersion,
                    cr.UpdateTime);

                if (!NoStartupIni(cr.UpdateTime))
                    return;                

                // Both versions start as null so that the checks below can tell a failed parse
                // apart from a real value.
                configLogger.Trace("RecoverApplianceConfig: processing version");
                Version curVersion = null;
                Version previousVersion = null;

                // Each parse is wrapped on its own. A corrupt live version then still lets the
                // stored version be used as a reference, and the other way round.
                try {
                    curVersion = new Version(ApplianceConfig.InstanceNoLoad().ApplianceVersion);
                } catch (Exception e1) {
                    configLogger.TraceFormat("RecoverApplianceConfig: current version parsing error: version:{0} ex:{1}", ApplianceConfig.InstanceNoLoad().ApplianceVersion, e1.Message);
                }

                try {
                    previousVersion = new Version(cr.ApplianceVersion);
                } catch (Exception e2) {
                    configLogger.TraceFormat("RecoverApplianceConfig: old version parsing error: version:{0} ex:{1}", cr.ApplianceVersion, e2.Message);
                }

                //Recover from connection string only if current version is not lower
                if (curVersion != null && previousVersion != null && curVersion.CompareTo(previousVersion) < 0)
                {
                    // The downgrade gate is only applied when both versions parsed. If either one
                    // is null, processing goes on to the repair and ID steps.
                    configLogger.TraceFormat("RecoverApplianceConfig: " +
                        "ConnectionString.xml is present. But current agent version" +
                        " {0} is not greater than version in ConnectionString.xml {1}",
                        curVersion,
                        previousVersion);
                    return;
                }

                // The live version is treated as corrupt when it failed to parse or is exactly
                // 0.0.0.0. In that case the value is rebuilt from the running executable's file
                // version, together with the stored version when there is one.
                if (curVersion == null || curVersion.Equals(new Version("0.0.0.0"))) {
                    //the version was corrupted. Perhaps only partially.
                    try {
                        configLogger.Trace("RecoverApplianceConfig: current version invalid");
                        // MainModule.FileName is already an absolute path. Path.Combine returns a
                        // rooted second argument unchanged, so fullexepath resolves to the main
                        // module's own path.
                        string exepath = Process.GetCurrentProcess().MainModule.FileName;
                        string fullexepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exepath);
                        FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(fullexepath);
                        // Throws if FileVersion is null or not in dotted form. The catch then
                        // leaves ApplianceVersion as it was.
                        Version exeVersion = new Version(fileInfo.FileVersion);

                        Version desiredVersion = null;
                        if (previousVersion != null) {
                            //we can determine by comparing both.
                            if (exeVersion.CompareTo(previousVersion) > 0) {
                                configLogger.TraceFormat("RecoverApplianceConfig: using version from exe");
                                desiredVersion = exeVersion;
                            } else {
                                configLogger.TraceFormat("RecoverApplianceConfig: using version from connectionString");
                                desiredVersion = previousVersion;
                            }
                        } else {
                            //connection string is missing, we assume that the version in the exe is validated
                            configLogger.TraceFormat("RecoverApplianceConfig: no connectionString version - using exe version");
                            desiredVersion = exeVersion;
                        }

                        ApplianceConfig.InstanceNoLoad().ApplianceVersion = desiredVersion.ToString();
                        configLogger.TraceFormat("RecoverApplianceConfig: setting version: {0}", desiredVersion);
                    } catch (Exception e3) {
                        configLogger.TraceFormat("RecoverApplianceConfig: process version error: {0}", e3.Message);
                    }

                }

                // Both -1 and 0 mean that no appliance ID is assigned. Only then is the stored ID
                // taken, so a real live ID is never replaced.
                if (ApplianceConfig.InstanceNoLoad().ApplianceID == -1 ||
                    ApplianceConfig.InstanceNoLoad().ApplianceID == 0)
                {
                    try
                    {
                        // A stored "0" and a null string both convert to 0 and are then turned
                        // into -1. This matches the normalisation in UpdateEndpoint, so the two
                        // sides compare as equal strings. For example, "1234" is stored as 1234.
                        int id = Convert.ToInt32(cr.ApplianceID);
                        if (id == 0)
                        {
                            id = -1;
                        }

                        ApplianceConfig.InstanceNoLoad().ApplianceID = id;
                        configLogger.TraceFormat("RecoverApplianceConfig: Using applianceID[{0}] from ConnectionString.xml",
                            cr.ApplianceID);
                    }
                    catch (Exception ex)
                    {
                        // A non-numeric or out-of-range ID only gets traced, and the live ID stays
                        // unassigned.
                        configLogger.TraceFormat("RecoverApplianceConfig: Conversion from string to int failed for applianceid {0} {1}",
                                    cr.ApplianceID,
                                    ex);
                    }
                }

                try {
                    // Enum.Parse is case-sensitive and throws on a null or unknown name. It also
                    // accepts numeric strings, even ones that are not defined values. Any failure
                    // is traced and leaves DeployType unchanged.
                    ApplianceConfig.AgentDeployType  crDeployType =
                    (ApplianceConfig.AgentDeployType)
                    Enum.Parse(typeof(ApplianceConfig.AgentDeployType), cr.DeployType);

                    // The value is assigned only when it differs, so a matching file causes no
                    // setter call and no trace.
                    if (ApplianceConfig.InstanceNoLoad().DeployType != crDeployType)
                    {
                        configLogger.TraceFormat("RecoverApplianceConfig: Using DeployType [{0}] from ConnectionString.xml",
                            cr.DeployType);

                        ApplianceConfig.InstanceNoLoad().DeployType = crDeployType;
                    }
                } catch (Exception e) {
                configLogger.TraceFormat("RecoverApplianceConfig: exception caught converting DeployType {0} {1}",
                cr.DeployType,
                e.Message);
                }
            }
            catch (Exception se)
            {
                // Last-resort catch for the whole appliance recovery, including failures in Read
                // and NoStartupIni.
                configLogger.TraceFormat("RecoverServerConfig Failed {0}", se);
            }            
        }

        /// <summary>
        /// Applies the same gates as RecoverServerConfig, but instead of copying settings it
        /// reports where the stored RC config lives. True means the gates passed and
        /// RCConfigTempPath holds that path. The file's existence is not checked here. Every false
        /// return leaves the out value empty.
        /// </summary>
        public bool IsValidRCConfig(out string RCConfigTempPath)// when RC process started, do a version check for connection string , if it is old copy RC config and use otherwise no changes done
        {
            // An out parameter must be assigned before any return, and an empty string is what
            // callers see on every failure path.
            RCConfigTempPath = "";
            try
            {
                configLogger.TraceFormat("Trying to Restore RC Config from ProgramData folder");

                ConnectionReader cr = new ConnectionReader();
                if (!cr.Read(true))
                {
                   return false;
                }                                

                configLogger.TraceFormat("IsValidRCConfig : " +
                    "ServerIP:{0} " +
                    "Protocol:{1} " +
                    "Port:{2} " +
                    "Proxy:{3} " +
                    " ApplianceID:{4} " +
                    "previousVersion:{5} " +
                    "updateTime:{6}",
                    cr.ServerIP,
                    cr.Protocol,
                    cr.Port,
                    cr.Proxy,
                    cr.ApplianceID,
                    cr.ApplianceVersion,
                    cr.UpdateTime);

                if (!NoStartupIni(cr.UpdateTime))
                { // This covers Installer Creation as well as 2017088 Upgrade from old Agent through works agent
                    return false;
                }                

                // The versions are parsed without a guard, so a malformed version reaches the
                // catch and returns false.
                Version curVersion = new Version(ApplianceConfig.InstanceNoLoad().ApplianceVersion);
                Version previousVersion = new Version(cr.ApplianceVersion);
                // Make sure that ConnectionString.xml agent version is same or higher than agent version to allow ApplianceVersion Rollbacks.
                if (curVersion.CompareTo(previousVersion) < 0)
                {
                    configLogger.TraceFormat("IsValidRCConfig VerifyEndpoint: " +
                        "ConnectionString.xml is present. But current agent version" +
                        " {0} is not greater than version in ConnectionString.xml {1}",
                        curVersion,
                        previousVersion);
                    return false;
                }

                // GetRcConfigFile always returns a path. If neither executable is found, the file
                // name is empty and the result is just the probe config folder.
                string rcConfigTempPath = GetRcConfigFile();
                configLogger.TraceFormat("GetRcConfigFile: returned  [{0}] ", rcConfigTempPath);
                RCConfigTempPath = rcConfigTempPath;
                return true;

            }
            catch (Exception ex) 
            {
                configLogger.TraceFormat("IsValidRCConfig: Failed {0} ", ex);
                return false;
            }   
        }

        /// <summary>
        /// Makes the stored connection string match the live ServerConfig and ApplianceConfig.
        /// Checks only set rewriteprogData, and the delete-and-write happens in finally. Because of
        /// that, an early return after the flag is set still rewrites the file, while an exception
        /// before the flag is set leaves the file alone.
        /// </summary>
        public static  void UpdateEndpoint()
        {
            // Stays false unless a check below decides that the stored file is missing, invalid or
            // stale. The finally block reads only this flag.
            bool rewriteprogData = false;// delete the older one and write a new one
           
            // Runs before the try on every call, removing the older Windows\Temp copies whatever
            // the outcome below.
            DeleteLegacyFiles();// Cleanup connectionstring.xml on First run of the service
            try
            {
                string curServerIP = ServerConfig.InstanceNoLoad().ServerIP;
                string curProtocol = ServerConfig.InstanceNoLoad().Protocol;
                string curProxy = ServerConfig.InstanceNoLoad().Proxy;
                // The port is turned into a string so it can be compared with the string port the
                // reader exposes.
                string curPort = ServerConfig.InstanceNoLoad().Port.ToString();
                string curApplianceID = ApplianceConfig.InstanceNoLoad().ApplianceID.ToString();

                // A live ID of 0 is rewritten to -1, both locally and in ApplianceConfig.
                // Otherwise a stored "-1" would never match "0" and the file would be rewritten on
                // every start.
                if (curApplianceID == "0") // normalize this to prevent unnecessary re-written of connection strings since they don't match
                {
                    configLogger.Trace("UpdateEndpoint: resetting applianceID");
                    curApplianceID = "-1";
                    ApplianceConfig.InstanceNoLoad().ApplianceID = -1;
                }
                
                configLogger.TraceFormat("UpdateEndpoint:ApplianceConfig and ServerConfig Values from config files: " +
                    "ServerIP:{0} " +
                   "Protocol:{1} " +
                   "Port:{2} " +
                    "Proxy:{3} " +
                     " ApplianceID:{4}",
                    curServerIP,
                    curProtocol,
                    curPort,
                    curProxy,
                    curApplianceID);                

                // Created before the placeholder check, but only read after it.
                ConnectionReader cr = new ConnectionReader();


                // Returns without setting the flag, so the finally block writes nothing and the
                // existing file is kept. This stops loopback or unassigned values from being
                // stored, which the Recover methods would later copy back.
                if (string.Compare(curServerIP, "localhost") == 0 ||
                    string.Compare(curServerIP, "127.0.0.1") == 0 ||
                    ApplianceConfig.InstanceNoLoad().ApplianceID == -1) //This should not happen
                {
                    configLogger.TraceFormat("UpdateEndpoint: ServerConfig or Appliance Config is invalid keeping programData connectionstring.xml");
                    return;       // Use the ini file values and don't create a connection string 
                }




                bool isvalid = false;
                // A read that throws is treated the same as a false return: the file counts as
                // missing and is rewritten below.
                try {isvalid = cr.Read(true);}
                catch (Exception e){ configLogger.TraceFormat("UpdateEndpoint: programData ConnectionString exception in read {0}", e.Message); }

                configLogger.TraceFormat("UpdateEndpoint: Valid ProgramData Found:{0}",isvalid);
                if (isvalid)
                {
                    configLogger.Trace("UpdateEndpoint: programData ConnectionString Found");


                    configLogger.TraceFormat("UpdateEndpoint:ConnectionString Values " +
                    "ServerIP:{0} " +
                    "Protocol:{1} " +
                    "Port:{2} " +
                    "Proxy:{3} " +
                    " ApplianceID:{4} " +
                    "previousVersion:{5} " +
                    "updateTime:{6}",
                    cr.ServerIP,
                    cr.Protocol,
                    cr.Port,
                    cr.Proxy,
                    cr.ApplianceID,
                    cr.ApplianceVersion,
                    cr.UpdateTime);

                    // Make sure that ConnectionString.xml agent version is same or higher than agent version to allow ApplianceVersion Rollbacks.
                    Version curVersion = new Version(ApplianceConfig.InstanceNoLoad().ApplianceVersion);
                    // A malformed version throws to the outer catch with the flag still false, so
                    // the existing file is not rewritten.
                    Version previousVersion = new Version(cr.ApplianceVersion);

                    // A running version lower than the stored one forces a rewrite. The return
                    // skips the field checks, but finally still runs and performs the write. For
                    // example, current 5.1.0 against stored 5.2.0 rewrites the file.
                    if (curVersion.CompareTo(previousVersion) < 0)
                    {
                        configLogger.TraceFormat("UpdateEndpoint: " +
                            "ConnectionString.xml is present. But current agent version" +
                            " {0} is not greater than version in ConnectionString.xml {1} Rewriting connectionstring.xml",
                            curVersion,
                            previousVersion);
                        rewriteprogData = true;
                        return;
                    }


                    try
                    {

                        // The fields are checked in a fixed order, ServerIP, ApplianceID,
                        // protocol, proxy and then port, and the first mismatch sets the flag.
                        // Comparisons are ordinal and ignore case, so "HOST-A" and "host-a" count
                        // as the same server.
                        if (string.Compare(curServerIP, cr.ServerIP, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            configLogger.TraceFormat("UpdateEndpoint: " +
                                "ConnectionString.xml is present. But current serverIP" +
                                " [{0}] doesn't match the one in ConnectionString.xml [{1}] Rewriting connectionstring.xml",
                                curServerIP,
                                cr.ServerIP);
                            rewriteprogData = true;
                        }

                        else if (string.Compare(curApplianceID, cr.ApplianceID, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            configLogger.TraceFormat("UpdateEndpoint: " +
                                "ConnectionString.xml is present. But current ApplianceID" +
                                " [{0}] doesn't match the one in ConnectionString.xml [{1}] Rewriting connectionstring.xml",
                                curApplianceID,
                                cr.ApplianceID);
                            rewriteprogData = true;
                        }

                        else if (string.Compare(curProtocol, cr.Protocol, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            configLogger.TraceFormat("UpdateEndpoint: " +
                                "ConnectionString.xml is present. But current protocol" +
                                " [{0}] doesn't match the one in ConnectionString.xml [{1}] Rewriting connectionstring.xml",
                                curProtocol,
                                cr.Protocol);
                            rewriteprogData = true;
                        }

                        else if (!string.IsNullOrEmpty(curProxy) && (string.IsNullOrEmpty(cr.Proxy) || string.Compare(curProxy, cr.Proxy, StringComparison.OrdinalIgnoreCase) != 0))
                        {
                            // Reached when a live proxy is set and the stored proxy is empty or
                            // different under an ordinal, case-insensitive comparison.
                            configLogger.TraceFormat("UpdateEndpoint: " +
                                "ConnectionString.xml is present. But current proxy" +
                                " [{0}] doesn't match the one in ConnectionString.xml  [{1}] Rewriting connectionstring.xml",
                                curProxy,
                                cr.Proxy);
                            rewriteprogData = true;
                        }
                        else if (string.IsNullOrEmpty(curProxy) && !string.IsNullOrEmpty(cr.Proxy)) // This covers empty or Null due to XML deserialization
                        {
                            // Reached when there is no live proxy but the stored file has one.
                            // Null and empty are treated the same on both sides, so neither a null
                            // against an empty string nor both missing trigger a rewrite.
                            configLogger.TraceFormat("UpdateEndpoint: " +
                                "ConnectionString.xml is present. But current proxy" +
                                " [{0}] is null/empty doesn't match the one in ConnectionString.xml  [{1}] Rewriting connectionstring.xml",
                                curProxy,
                                cr.Proxy);
                            rewriteprogData = true;
                        }
                        else if (string.Compare(curPort, cr.Port, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            // The port is compared as text. The live value comes from
                            // int.ToString, so a stored "08443" differs from "8443" and causes a
                            // rewrite.
                            configLogger.TraceFormat("UpdateEndpoint: " +
                                "ConnectionString.xml is present. But current curVersion" +
                                " [{0}] doesn't match the one in ConnectionString.xml [{1}] Rewriting connectionstring.xml",
                                curPort,
                                cr.Port);
                            rewriteprogData = true;
                        }
                        else
                        {
                            //if we reach here, it means that both connection string has same port
                            //number and the agent doesn't need to reconnect
                            //Do nothing will use already written values
                            configLogger.TraceFormat("UpdateEndpoint: " +
                               "ConnectionString.xml [{0}] is present and matches Server and ApplianceConfig no re-write needed" +
                               " [{1}]",
                               curVersion,
                               previousVersion);
                        }



                    }
                    catch (Exception e)
                    {
                        // An exception here keeps whatever flag value was already set, and finally
                        // acts on that.
                        configLogger.TraceFormat("Service Config save Failed {0}", e);
                    }
                }
                else // no programData settings file or an old connectionstring.xml found 
                {
                    configLogger.Trace("UpdateEndpoint: ProgramData ConnectionString Not Found or malformed; Re-writing the Values ");
                    // A missing, unreadable or malformed stored file always leads to a fresh write
                    // from the live values.
                    rewriteprogData = true;
                }
            }
            catch (Exception e)
            {
                // When an exception reaches this point, the flag keeps the value it had when the
                // exception happened.
                configLogger.TraceFormat("UpdateEndpoint: exception caught: " + e.Message);
            }
            finally
            {
                // Runs after every path through the try, including the early returns, so the flag
                // alone decides whether the file is rewritten.
                try 
                {
                  // we should reach here when Programdata connectionstring is not found or needs to be rewritten
                    if (rewriteprogData) 
                    {
                        configLogger.Trace("UpdateEndpoint: ProgramData ConnectionString Re-writing");
                        // The old file is deleted first so the write does not start from stale
                        // content.
                        string connVersionFileName = GetConnectionStringFile();
                        if (System.IO.File.Exists(connVersionFileName))
                        {
                            configLogger.TraceFormat("UpdateEndpoint: Programdata ConnectionString Deleting previous File [{0}]", connVersionFileName);
                            System.IO.File.Delete(GetConnectionStringFile());
                        }

                        // Only isAgent is used from the probe here, to choose between the agent
                        // and probe program-data folders. The returned file name is not used.
                        bool isAgent = false;
                        var fileName = ProbeOragent(out isAgent);

                        string sDataPath = GetProgramDataLocation(isAgent);

                        // Makes sure the program-data folder exists before ConnectionWriter.Write
                        // runs.
                        if (!System.IO.Directory.Exists(sDataPath))
                        {
                            configLogger.TraceFormat("UpdateEndpoint: Creating [{0}]", sDataPath);
                            System.IO.Directory.CreateDirectory(sDataPath);
                        }

                        ConnectionWriter cw = new ConnectionWriter();
                        cw.Write();                        
                        configLogger.Trace("UpdateEndpoint: ProgramData ConnectionString Write()");


                    }

                }                
                catch (Exception e)
                {                    
                    // A failed delete or write is only traced, so the stored file may be missing
                    // until the next call.
                    configLogger.TraceFormat("UpdateEndpoint: exception caught writing connection string: " + e );
                }
            }

        }

        /// <summary>
        /// Returns true only when no Startup.ini sits in the application base directory and
        /// updateTime parses as a date. When Startup.ini is present, the stored files are deleted
        /// and false is returned. The age checks below only log and never change the result, so a
        /// file 30 hours old still returns true.
        /// </summary>
        public bool NoStartupIni(string updateTime)
        {
            try
            {
                string filePath = AppDomain.CurrentDomain.BaseDirectory;
                // A trailing backslash is added only when missing, so "C:\App" and "C:\App\" both
                // end up as "C:\App\Startup.ini".
                if (!filePath.EndsWith(@"\"))
                    filePath += @"\";
                filePath += "Startup.ini";

                if (File.Exists(filePath))
                {
                    configLogger.TraceFormat("Startup.ini found this is new install or upgrade Skipping recovery [{0}] Deleting ProgramData Files", filePath);
                    // Removes the stored connection string and RC config, so that values from
                    // before the install cannot be recovered later.
                    DeleteOnNewInstall();
                    return false;
                }
                else
                {
                    configLogger.TraceFormat("Startup.ini not found executing  recovery [{0}]", filePath);

                    // Parsed with the current culture. A null string gives DateTime.MinValue,
                    // while text that cannot be parsed throws and returns false through the catch.
                    DateTime updateDateTime = Convert.ToDateTime(updateTime);
                    configLogger.TraceFormat("ConnectionString was last updated at [{0}] current datetime is [{1}]", updateDateTime.ToLocalTime(), DateTime.Now);
                    configLogger.TraceFormat("ConnectionString was last updated at [{0}] UTC current datetime is [{1}] UTC  ", updateDateTime.ToUniversalTime(), DateTime.UtcNow);

                    // Tells apart stored times more than 24 hours old or in the future from recent
                    // ones. Both branches only trace.
                    if ((DateTime.UtcNow.Subtract(updateDateTime.ToUniversalTime()).TotalHours > 24) || (updateDateTime.ToUniversalTime() > DateTime.UtcNow))
                    {
                        configLogger.TraceFormat("The connectionString last updated [{0}] and updateDateTime.ToUniversalTime() > DateTime.UtcNow [{1}] hours ago", DateTime.UtcNow.Subtract(updateDateTime.ToUniversalTime()).TotalHours, updateDateTime.ToUniversalTime() < DateTime.UtcNow);
                    }
                    else 
                    {
                        configLogger.TraceFormat("The connectionString last updated [{0}] and updateDateTime.ToUniversalTime() < DateTime.UtcNow [{1}] hours ", DateTime.UtcNow.Subtract(updateDateTime.ToUniversalTime()).TotalHours, updateDateTime.ToUniversalTime() < DateTime.UtcNow);
                    }
                }
            }
            catch(Exception e)
            {            
                configLogger.TraceFormat("The NoStartupINI exception [{0}]",e);
                return false;
            }
            configLogger.TraceFormat("The NoStartupINI connectionString returned  [True]");
            return true;

        }

        /// <summary>
        /// Builds the config folder under the common application data folder. The agent and probe
        /// paths differ only in the product subfolder, and the product is chosen by the caller's
        /// isAgent flag.
        /// </summary>
        private static string GetProgramDataLocation(bool isAgent)
        {
            try
            {
                string dataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                string locationPath = "";

                if (isAgent)
                {
                    locationPath = Path.Combine(dataPath, @"BranoVik Technologies\Windows Agent\config");

                }
                else
                {
                    locationPath = Path.Combine(dataPath, @"BranoVik Technologies\Windows Software Probe\config");

                }

                return locationPath;
            }
            catch (Exception e)
            {
                configLogger.TraceFormat("Error Getting Windows Programdata Folder", e.Message);
                // An empty result makes callers combine a bare file name, which then resolves
                // against the current directory.
                return "";
            }
          
            
        }

        /// <summary>
        /// The probe is checked first. If both wsp.exe and agent.exe exist, the probe wins and
        /// isAgent stays false. If neither exists, or the check throws, the result is an empty name
        /// with isAgent false, so callers end up in the probe folder.
        /// </summary>
        private static string ProbeOragent(out bool isAgent)
        {
            string fileName = "";
            isAgent = false;

            try
            {
                //check probe first
                string probeExe = Path.Combine(Utility.GetBinFolder(), "wsp.exe");
                string agentExe = Path.Combine(Utility.GetBinFolder(), "agent.exe");
                if (File.Exists(probeExe))
                {
                    // The name is assigned and returned in one statement, with isAgent still false
                    // for the probe.
                    return fileName = "ConnectionString_Probe.xml";                                   
                }
                else if (File.Exists(agentExe))
                {
                    isAgent = true;
                    return fileName = "ConnectionString_Agent.xml"; 
                }
                else
                {
                    configLogger.TraceFormat("Checked for [{0}]",probeExe);
                    configLogger.TraceFormat("Checked for [{0}]",agentExe);
                    configLogger.TraceFormat("probe or agent EXE not Found returning empty for ProbeOragent()");                   
                    return fileName;
                }            
            }
            catch(Exception e)
            {
                configLogger.TraceFormat("error getting agent or probe folders {0}", e);
                return fileName;
            }           
        }

        /// <summary>
        /// Uses the same decision as ProbeOragent but returns the RC config names. Keeping the two
        /// in step puts the connection string and the RC config in the same program-data folder.
        /// </summary>
        private static string RcConfigProbeOragent(out bool isAgent)
        {
            string fileName = "";
            isAgent = false;
            try
            {
                //check probe first
                string probeExe = Path.Combine(Utility.GetBinFolder(), "wsp.exe");
                string agentExe = Path.Combine(Utility.GetBinFolder(), "agent.exe");
                if (File.Exists(probeExe))
                {
                    return fileName = "RCConfig_Probe.xml";
                }
                else if (File.Exists(agentExe))
                {
                    isAgent = true;
                    return fileName = "RCConfig_Agent.xml";
                }
                else
                {
                    configLogger.TraceFormat("Checked for [{0}]", probeExe);
                    configLogger.TraceFormat("Checked for [{0}]", agentExe);
                    configLogger.TraceFormat("probe or agent EXE not Found returning empty for  ProbeOragent()");
                    return fileName;
                }
            }
            catch (Exception e)
            {
                configLogger.TraceFormat("error getting agent or probe folders {0}", e);
                return fileName;
            }
        }

        /// <summary>
        /// Deletes the stored connection string and RC config. Each delete has its own try, so a
        /// failure on the first file still lets the second be removed. A missing file is skipped
        /// without error.
        /// </summary>
        public static void DeleteOnNewInstall() // Have to kill Tempconnfile after a new install or uninstall
        {
            try
            {
                configLogger.TraceFormat("Warning Startup.ini Detected new install or re-install in progress");
                string connectionStringFile = GetConnectionStringFile();

                configLogger.TraceFormat("Deleting programData ConnectionString [{0}]", connectionStringFile);
                if (File.Exists(connectionStringFile))
                {
                    configLogger.TraceFormat("ProgramData ConnectionString Deleting File [{0}]", connectionStringFile);
                    System.IO.File.Delete(connectionStringFile);
                }
               
            }
            catch (Exception ex)
            {
                configLogger.TraceFormat("DeleteTempNewInstall error [{0}]", ex);
            }

            try
            {
                configLogger.TraceFormat("Deleting ProgramData RCConfig.xml");
                string tempRCconfig = GetRcConfigFile();
               
                if (File.Exists(tempRCconfig))
                {
                    configLogger.TraceFormat("Deleteing  [{0}]", tempRCconfig);
                    System.IO.File.Delete(tempRCconfig);
                }

            }
            catch (Exception ex)
            {
                configLogger.TraceFormat("DeleteTempNewInstall error [{0}]", ex);
            }
        }

        /// <summary>
        /// Removes older copies of the connection-string and RC config files from the Windows Temp
        /// folder. All deletes share one try, so the first failure stops the remaining ones.
        /// </summary>
        private static void DeleteLegacyFiles()
        {
            //Delete the old programData xmlversion File to keep things neat and tidy - donot need this file anymore
            string fullSystemPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows);
            string strTempConnStringPath = Path.Combine(fullSystemPath, "Temp");
            configLogger.TraceFormat("Service Started -- Checking-Deleting Legacy ConnectionString in  [{0}] moved to programdata,", strTempConnStringPath);

            try
            {
                string oldconn = Path.Combine(strTempConnStringPath, "ConnectionString_Agent.xml");

                if (System.IO.File.Exists(oldconn))
                {
                    System.IO.File.Delete(oldconn);
                    configLogger.TraceFormat("DeleteLegacyFiles Deleted  [{0}]", oldconn);
                }

                oldconn = Path.Combine(strTempConnStringPath, "ConnectionString_Probe.xml");

                if (System.IO.File.Exists(oldconn))
                {
                    System.IO.File.Delete(oldconn);
                    configLogger.TraceFormat("DeleteLegacyFiles Deleted  [{0}]", oldconn);
                }

                oldconn = Path.Combine(strTempConnStringPath, "ConnectionString.xml");

                if (System.IO.File.Exists(oldconn))
                {
                    System.IO.File.Delete(oldconn);
                    configLogger.TraceFormat("DeleteLegacyFiles Deleted  [{0}]", oldconn);
                }

                oldconn = Path.Combine(strTempConnStringPath, "RCConfig_Probe.xml");

                if (System.IO.File.Exists(oldconn))
                {
                    System.IO.File.Delete(oldconn);
                    configLogger.TraceFormat("DeleteLegacyFiles Deleted  [{0}]", oldconn);
                }

                oldconn = Path.Combine(strTempConnStringPath, "RCConfig_Agent.xml");

                if (System.IO.File.Exists(oldconn))
                {
                    System.IO.File.Delete(oldconn);
                    configLogger.TraceFormat("DeleteLegacyFiles Deleted  [{0}]", oldconn);
                }
                oldconn = Path.Combine(strTempConnStringPath, "RCConfig.xml");

                if (System.IO.File.Exists(oldconn))
                {
                    System.IO.File.Delete(oldconn);
                    configLogger.TraceFormat("DeleteLegacyFiles Deleted  [{0}]", oldconn);
                }


            }
            catch (Exception e)
            {
                configLogger.TraceFormat("Error DeleteLegacyFiles  [{0}]", e);
            }

        }

        /// <summary>
        /// Copies RCConfig.xml from the config folder into the program-data folder under the agent-
        /// or probe-specific name, overwriting any earlier copy. It traces through the logger
        /// passed in rather than the static one. Nothing is copied when the source file is missing.
        /// </summary>
        private static void CopyRCConfig(AgentLog logger)
        {
            try
            {
                string RCConfigFilename = @"RCConfig.xml";

                DirectoryInfo configDirInfo = new System.IO.DirectoryInfo(Utility.GetConfigFolder());
                string curFile = Path.Combine(configDirInfo.FullName, RCConfigFilename);

                bool isAgent = false;
                var fileName = RcConfigProbeOragent(out isAgent);
                //Get the program data path. This is not same for probe / agent
                string sDataPath = GetProgramDataLocation(isAgent);
                // If no executable was found, fileName is empty and the destination is the folder
                // path itself.
                string newFilepath = Path.Combine(sDataPath, fileName);

                //Copy RCConfig.xml to the program data folder
                if (File.Exists(curFile))
                {
                    logger.TraceFormat("Copying [{0}] to [{1}]", curFile, newFilepath);
                    if (!System.IO.Directory.Exists(sDataPath))
                    {
                        logger.TraceFormat("[{0}] Not Found Creating", sDataPath);
                        System.IO.Directory.CreateDirectory(sDataPath);
                    }
                    // The overwrite flag is true, so an existing stored copy is replaced instead
                    // of causing an exception.
                    File.Copy(curFile, newFilepath, true);
                }
                else
                {
                    logger.TraceFormat("File Not Found [{0}]", curFile);                    
                }
            }
            catch (Exception ee)
            {
                logger.TraceFormat("CopyRCConfig error occured {0} ", ee);
            }
        } 

        /// <summary>
        /// Resolves the stored connection-string path by probing the executables on each call. For
        /// example, with only agent.exe present it gives the agent config folder plus
        /// ConnectionString_Agent.xml.
        /// </summary>
        internal static string GetConnectionStringFile() 
        {
            bool isAgent = false;
            var fileName = ProbeOragent(out isAgent);
            string path = Path.Combine(GetProgramDataLocation(isAgent), fileName);
            configLogger.TraceFormat("GetConnectionString [{0}]", path);
            return path;
        }

        /// <summary>
        /// Resolves the RC config path in the same way, so it follows the same agent or probe
        /// choice as the connection-string file.
        /// </summary>
        private static string GetRcConfigFile() 
        {
            bool isAgent = false;
            var fileName = RcConfigProbeOragent(out isAgent);
            string path = Path.Combine(GetProgramDataLocation(isAgent), fileName);
            configLogger.TraceFormat("GetRcConfigFile [{0}]", path);
            return path;
        }

        /// <summary>
        /// Writes the whole config file from the config folder to the trace log as UTF-8 text, with
        /// a leading byte order mark removed. A missing file or an exception only gets traced, and
        /// the stream is released in finally.
        /// </summary>
        public static void DumpConfig(string configName)
        {
            FileStream file = null;

            try
            {
                string configpath = Path.Combine(Utility.GetConfigFolder(), configName);
                configLogger.TraceFormat("DumpConfig dumping config value for [{0}] , path [{1}]", configName, configpath);

                if (File.Exists(configpath))
                {
                    configLogger.TraceFormat("DumpConfig config Found [{0}]", configpath);
                    // FileShare.ReadWrite lets the file be opened while other code still has it
                    // open for reading or writing.
                    file = new FileStream(configpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    file.Seek(0, SeekOrigin.Begin);

                    // The buffer is sized to the file length as it is when the stream is opened.
                    byte[] data = new byte[file.Length];
                    configLogger.TraceFormat("DumpConfig config file.length [{0}] Bytes", file.Length);
                    file.Read(data, 0, (int)file.Length);

                    configLogger.TraceFormat("DumpConfig config data.Length [{0}] ", data.Length);
                    // Remove BOM for log files
                    if (data.Length >= 3)
                    {
                        UTF8Encoding utf8WithBom = new UTF8Encoding(true);

                        // The preamble of a UTF8Encoding created with true is the standard
                        // three-byte UTF-8 byte order mark, so only the first three bytes are
                        // compared.
                        Byte[] preamble = utf8WithBom.GetPreamble();
                        if ((data[0] == preamble[0])
                            && (data[1] == preamble[1])
                            && (data[2] == preamble[2]))
                        {
                            // we have BOM
                            if (data.Length >= 4)
                            {
                                byte[] withBom;
                                configLogger.TraceFormat("DumpConfig config BOM and and data.Length > 4 ");
                                withBom = data;

                                data = new byte[withBom.Length - 3];

                                Array.Copy(withBom, 3, data, 0, (withBom.Length - 3));
                            }
                            else
                            {
                                configLogger.TraceFormat("ERROR DumpConfig No BOM and data.Length < 4");
                                data = new byte[] { };  // File is corrupt
                            }

                        }

                    }
                    else
                    {
                        // Files shorter than three bytes are traced as they are, without any
                        // change.
                        configLogger.TraceFormat("ERROR DumpConfig data.Length < 3");
                    }


                    configLogger.TraceFormat("Config dump");
                    // Decodes the trimmed bytes. Without the trimming, the mark would appear as a
                    // leading character in the log.
                    string configtext = System.Text.Encoding.UTF8.GetString(data);
                    configLogger.TraceFormat("[{0}]", configtext);

                }
                else
                {
                    configLogger.TraceFormat("ERROR DumpConfig dumping config NotFound [{0}]", configpath);
                }
            }
            catch (Exception e)
            {
                configLogger.TraceFormat("Error DumpConfig dumping config Excception [{0}]", e);
            }
            finally
            {
                // Flush, Close and Dispose each have their own try, so a failure in one does not
                // stop the others from running.
                if (file != null)
                {
                    try { file.Flush(); }
                    catch { }

                    try { file.Close(); }
                    catch (Exception e)
                    {
                        configLogger.TraceFormat("Error DumpConfig dumping config Exception file.Close() [{0}]", e);
                    }


                    try { file.Dispose(); }
                    catch (Exception e)
                    {
                        configLogger.TraceFormat("Error DumpConfig dumping config Exception file.Dispose() [{0}]", e);
                    }
                }
            }


        }
    }
}
