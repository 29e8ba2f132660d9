/*
 * Reads, writes, lists, creates and deletes Windows registry keys and values on the host behind a
 * WMIConnection by calling methods of the WMI StdRegProv class. Most operations follow the same
 * steps. They point the connection's shared ManagementScope at root\default and connect. They fill
 * the method's in-parameters, invoke it and check ReturnValue. Then a finally block puts the saved
 * namespace back. ConvertRootKey and GetRootKeyValue turn hive names or WMIRegistryKey values into
 * the numeric handle that StdRegProv expects. Most WMI and COM failures are rethrown as the
 * framework's own exception types, but several read paths log the error and return empty or null
 * results.
 */
using System;
using System.Collections;
using System.Management;
using dradaria.agent.framework.exception;
using System.Text;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.wmi.common
{
    /// <summary>
    /// Summary description for RegistryCommand.
    /// </summary>
    public class RegistryCommand : IDisposable
    {
        /// <summary>
        /// HKEY_LOCAL_MACHINE
        /// </summary>
        public const String RootKeyLocal = "HKEY_LOCAL_MACHINE";
        /// <summary>
        /// Classes_Root
        /// </summary>
        public const String RootKeyClass = "HKEY_CLASSES_ROOT";
        /// <summary>
        /// Current_User
        /// </summary>
        public const String RootKeyCurrentUser = "HKEY_CURRENT_USER";
        /// <summary>
        /// Users
        /// </summary>
        public const String RootKeyUsers = "HKEY_USERS";
        /// <summary>
        /// Current_Config
        /// </summary>
        public const String RootKeyCurrentConfig = "HKEY_CURRENT_CONFIG";

        //uint constants corresponding to registry hives
        private const UInt32 ClassRootKey = 0x80000000;
        /// <summary>
        /// Numeric hive handles that go into the hDefKey in-parameter of every StdRegProv call.
        /// GetRootKeyValue is the only place that chooses among them, so a new hive needs both a
        /// constant here and a case in that switch. For example, WMIRegistryKey.LocalMachine
        /// resolves to LocalMachineKey.
        /// </summary>
        private const UInt32 CurrentUserKey = 0x80000001;
        private const UInt32 LocalMachineKey = 0x80000002;
        private const UInt32 UsersKey = 0x80000003;
        private const UInt32 CurrentConfig = 0x80000005;

        //string constants corresponding name of the method
        private const String CreateKeyMethod = "CreateKey";
        /// <summary>
        /// StdRegProv method names passed to GetMethodParameters and InvokeMethod. They must match
        /// the provider's method names. GetData also compares its method argument against some of
        /// them, ignoring case, to decide which output property holds the data.
        /// </summary>
        private const String EnumKeyMethod = "EnumKey";
        private const String EnumValuesMethod = "EnumValues";
        /// <summary>
        /// Method for registry
        /// </summary>
        public const String GetStringValueMethod = "GetStringValue";
        /// <summary>
        /// GetValue picks among these read methods based on the type that EnumValues reports.
        /// GetData and the public getters can also name one directly. GetExpandedStringValueMethod
        /// is reached only through GetValue's type switch.
        /// </summary>
        private const String GetDWORDValueMethod = "GetDWORDValue";
        private const String GetBinaryValueMethod = "GetBinaryValue";
        private const String GetMultiStringValueMethod = "GetMultiStringValue";
        private const String GetExpandedStringValueMethod = "GetExpandedStringValue";
        /// <summary>
        /// Write methods. Each public setter uses exactly one of them. SetDWORDValue puts its data
        /// in uValue, while SetStringValue and SetStringArrayValue put theirs in sValue.
        /// </summary>
        private const String SetDWORDValueMethod = "SetDWORDValue";
        private const String SetStringValueMethod = "SetStringValue";
        private const String SetMultiStringValueMethod = "SetMultiStringValue";
        /// <summary>
        /// Delete methods take no data argument. DeleteKey needs only the hive and sub key path,
        /// while DeleteValue also receives a value name.
        /// </summary>
        private const String DeleteKeyMethod = "DeleteKey";
        private const String DeleteValueMethod = "DeleteValue";

        /// <summary>
        /// Namespace that hosts StdRegProv. Methods compare the scope's current NamespacePath with
        /// this string using a case-sensitive String.Compare. When the two differ, the method saves
        /// the old path and switches. When they are equal, the saved value stays null, so the
        /// finally block has nothing to restore.
        /// </summary>
        public const String s_registryNameSpace = "root\\default";
        /// <summary>
        /// Relative class path given to ManagementPath before the ManagementClass is built. It
        /// resolves against whatever namespace the scope holds at that moment, so the namespace
        /// switch has to happen before the class is created.
        /// </summary>
        public const String s_registryManagementPath = "StdRegProv";
        //inter class
        private WMIConnection m_wmiConnection;
        /// <summary>
        /// Enable to know if current OS is 64 bits
        /// </summary>
        private bool m_is64Bit;

        /// <summary>
        /// Enable to know if current OS is 64 bits
        /// </summary>
        public bool is64Bit { get { return m_is64Bit; } set { m_is64Bit = value; } }

        /// <summary>
        /// the logger
        /// </summary>
        private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(RegistryCommand)), null, null);

        /// <summary>
        /// Constructor for the <CODE>RegistryCommand</CODE> class.
        /// </summary>
        /// <param name="wmiConnection">the wmi connection</param>
        public RegistryCommand(WMIConnection wmiConnection)
        {
            // Stores the caller's connection without connecting; methods connect when they need
            // to. Every call changes this connection's WMIScope for a while, including its
            // namespace path and sometimes its options. Anyone else sharing the same connection
            // sees those changes until the call's finally block runs.
            this.m_wmiConnection = wmiConnection;
        }

        /// <summary>
        /// Maps a WMIRegistryKey to the numeric handle that StdRegProv takes as hDefKey. Five enum
        /// members are handled. For example, User yields UsersKey and CurrentConfig yields
        /// CurrentConfig. Any other value is logged and raised as GenericException before any WMI
        /// call is made.
        /// </summary>
        private UInt32 GetRootKeyValue(WMIRegistryKey rootKey)
        {
            UInt32 value;
            switch (rootKey)
            {
                case WMIRegistryKey.ClassRoot:
                    value = RegistryCommand.ClassRootKey;
                    break;
                case WMIRegistryKey.CurrentConfig:
                    value = RegistryCommand.CurrentConfig;
                    break;
                case WMIRegistryKey.CurrentUser:
                    value = RegistryCommand.CurrentUserKey;
                    break;
                case WMIRegistryKey.LocalMachine:
                    value = RegistryCommand.LocalMachineKey;
                    break;
                case WMIRegistryKey.User:
                    value = RegistryCommand.UsersKey;
                    break;
                default:
                    // Reached only for a value outside the five cases, such as an integer cast to
                    // WMIRegistryKey. The exception text is the localized message followed by the
                    // value's ToString output.
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.ErrorFormat("GetRootKeyValue: Invalid root key ({0})", rootKey.ToString());
                    }
                   throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_INV_025", 2) + rootKey.ToString());
            }

            // Every case that does not throw assigns value, so this return always hands back one
            // of the hive constants.
            return value;
        }


        /// <summary>
        /// Turns a hive name into a WMIRegistryKey by comparing it, ignoring case, against the
        /// public RootKey constants. For example, "hkey_current_user" gives CurrentUser. A null
        /// name compares as unequal to every constant, so null and unknown names both reach the
        /// else branch and throw GenericException. For that reason the initial LocalMachine
        /// assignment is never returned for bad input.
        /// </summary>
        private WMIRegistryKey ConvertRootKey(String rootKey)
        {
            WMIRegistryKey value = WMIRegistryKey.LocalMachine;

            if (String.Compare(rootKey, RootKeyClass, true) == 0)
            {
                value = WMIRegistryKey.ClassRoot;
            }
            else if (String.Compare(rootKey, RootKeyCurrentConfig, true) == 0)
            {
                value = WMIRegistryKey.CurrentConfig;
            }
            else if (String.Compare(rootKey, RootKeyCurrentUser, true) == 0)
            {
                value = WMIRegistryKey.CurrentUser;
            }
            else if (String.Compare(rootKey, RootKeyUsers, true) == 0)
            {
                value = WMIRegistryKey.User;
            }
            else if (String.Compare(rootKey, RootKeyLocal, true) == 0)
            {
                value = WMIRegistryKey.LocalMachine;
            }
            else
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("ConvertRootKey: Invalid root key ({0})", rootKey);
                }
                throw new GenericException(NLocalMsg.Get_Exception_String("AG_ERR_INV_025", 2) + rootKey);
            }

            return value;
        }

        /// <summary>
        /// List sub key of a given key in the registry
        /// </summary>
        /// <param name="rootKey"> the root key (WMIRegistryKey.LocalMachine|WMIRegistryKey.ClassRoot|WMIRegistryKey.CurrentConfig|WMIRegistryKey.CurrentUser|WMIRegistryKey.User)</param>
        /// <param name="subKey">the sub key</param>
        /// <param name="recursive">Whether to list all sub keys start with the start key</param>
        /// <returns>returns the list of sub keys</returns>
        public ArrayList ListSubKeys(WMIRegistryKey rootKey, String subKey, bool recursive)
        {
            // Starts the recursion with an empty baseKey, so first-level names come back with no
            // prefix and deeper names are relative to subKey. Example: start key Software\Acme has
            // child Tools, which has child X. A recursive call returns "Tools" and "Tools\X",
            // while a non-recursive call returns only "Tools".
            return ListSubKeys(rootKey, subKey, "", recursive);
        }

        /// <summary>
        /// Recursive worker. subKey is the full path passed to EnumKey, while baseKey is the path
        /// relative to the original start key and is what gets stored in the result. Each level
        /// validates subKey, switches the namespace if needed, calls Connect again and runs its own
        /// try/finally. Deeper calls therefore find the namespace already set, and only the
        /// outermost call has a saved namespace to restore.
        /// </summary>
        private ArrayList ListSubKeys(WMIRegistryKey rootKey, String subKey, String baseKey, bool recursive)
        {
            // A null or empty subKey is rejected before the scope is touched, so a hive's own
            // top-level keys cannot be listed through this path. ListKeys covers that case by
            // passing an empty sub key to EnumKey itself.
            if (String.IsNullOrEmpty(subKey))
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("ListSubKeys: sub key is null or empty.");
                }
                throw new GenericException("Sub Key " + NLocalMsg.Get_Exception_String("AG_ERR_CMN_010", 1));
            }
            // Debug logging is guarded by IsDebugEnabled so that arguments such as
            // rootKey.ToString() are not evaluated when debug output is off.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("ListSubKeys: Start. root key = ({0}), sub key = ({1})", rootKey.ToString(), subKey);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("ListSubKeys: prepare to connect.");
            }

            // Both saved-state variables start null. The finally block treats a null or empty
            // namespace, and a null options reference, as nothing to restore.
            String curNameSpace = null;
            ConnectionOptions curOptions = null;

            // The namespace switch happens before the try block. The original path saved here is
            // written back in the finally only when it was non-empty.
            if (String.Compare(this.m_wmiConnection.WMIScope.Path.NamespacePath, RegistryCommand.s_registryNameSpace) != 0)
            {
                curNameSpace = m_wmiConnection.WMIScope.Path.NamespacePath;
                m_wmiConnection.WMIScope.Path.NamespacePath = RegistryCommand.s_registryNameSpace;
            }

            //connect with specific host
            m_wmiConnection.Connect();

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("ListSubKeys: connected.");
            }

            StringBuilder errorBuff = new StringBuilder();
            try
            {
                // 64-bit view. On a host flagged by is64Bit, a key under Software\ but not under
                // Software\Wow6432Node\ gets a WMI context that asks StdRegProv for the 64-bit
                // registry view. The prefix test ignores case. Example: "SOFTWARE\Vendor"
                // qualifies, while "Software\Wow6432Node\Vendor" and "System\Setup" do not. Plain
                // "Software" does not qualify either, because it lacks the trailing backslash.
                if (m_is64Bit && subKey.StartsWith("Software\\", StringComparison.OrdinalIgnoreCase) && !subKey.StartsWith("Software\\Wow6432Node\\", StringComparison.OrdinalIgnoreCase))
                {
                    curOptions = m_wmiConnection.WMIScope.Options;
                    // The current Options reference is kept so the finally block can assign it
                    // back to the scope. A fresh collection then holds __ProviderArchitecture set
                    // to 64 and __RequiredArchitecture set to true, and it is placed in the
                    // scope's Options.Context so later calls through this scope carry it.
                    ManagementNamedValueCollection options = new ManagementNamedValueCollection();
                    options.Add("__ProviderArchitecture", (Int32)64);
                    options.Add("__RequiredArchitecture", (bool)true);
                    m_wmiConnection.WMIScope.Options.Context = options;
                }

                // Binds StdRegProv to the scope. The using block disposes the class even when a
                // WMI call inside throws.
                ManagementPath methodPath = new ManagementPath(RegistryCommand.s_registryManagementPath);
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {
                    // GetMethodParameters returns an empty in-parameter object shaped for EnumKey.
                    // Its hDefKey comes from GetRootKeyValue, which can throw GenericException for
                    // an unknown enum value before EnumKey is invoked.
                    using (
                        ManagementBaseObject inParams = methodClass.GetMethodParameters(RegistryCommand.EnumKeyMethod))
                    {
                        //set in params values
                        inParams["hDefKey"] = GetRootKeyValue(rootKey);
                        inParams["sSubKeyName"] = subKey;
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("ListSubKeys: prepare to invoke method ({0})", EnumKeyMethod);
                        }

                        // InvokeMethod runs EnumKey synchronously and returns its out-parameters.
                        // The null third argument means default invocation options.
                        using (
                            ManagementBaseObject outParams = methodClass.InvokeMethod(RegistryCommand.EnumKeyMethod,
                                inParams, null))
                        {
                            // ReturnValue is the provider's status code. Zero means success; any
                            // other value is treated as a failure and raised further down with the
                            // code in the message.
                            uint returnCode = (uint) outParams["ReturnValue"];
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("ListSubKeys: Method result ({0})", returnCode);
                            }

                            if (returnCode == 0)
                            {
                                // sNames holds only the immediate child key names. It may be null,
                                // and in that case an empty list is returned rather than an error.
                                String[] subKeys = (String[]) outParams["sNames"];
                                ArrayList value = new ArrayList();
                                if (subKeys != null)
                                {
                                    if (Logger.IsDebugEnabled)
                                    {
                                        Logger.DebugFormat("ListSubKeys: sub key list ({0})", subKey.ToString());
                                    }

                                    // Recursive mode walks the tree depth-first and lists each
                                    // child before its descendants. Example: Software\A has
                                    // children B and C, and B has a child D. The result is B, B\D,
                                    // C.
                                    if (recursive)
                                    {
                                        String currKey = subKey;
                                        // A trailing backslash is added only when it is missing.
                                        // That way "Software\A" and "Software\A\" both produce
                                        // child paths like "Software\A\B".
                                        if (!currKey.EndsWith("\\"))
                                        {
                                            currKey += "\\";
                                        }

                                        // baseKey is empty at the top level, so no leading
                                        // separator appears there. At deeper levels a backslash
                                        // separates the parent's relative path from the child's
                                        // name, for example "B" + "\" + "D" gives "B\D".
                                        if (!String.IsNullOrEmpty(baseKey))
                                        {
                                            baseKey += "\\";
                                        }

                                        for (int indx = 0; indx < subKeys.Length; indx++)
                                        {
                                            // childKey is the absolute path used for the next
                                            // EnumKey call, and childBaseKey is the relative name
                                            // that gets recorded. Every child costs a full
                                            // connect-and-enumerate round trip, so a walk makes
                                            // one WMI call per key visited.
                                            String childKey = currKey + subKeys[indx];
                                            String childBaseKey = baseKey + subKeys[indx];
                                            value.Add(childBaseKey);
                                            ArrayList childSubKey = ListSubKeys(rootKey, childKey, childBaseKey,
                                                recursive);
                                            // A child with no subkeys returns an empty list, which
                                            // is skipped. An exception from any child stops the
                                            // whole walk and propagates after this level's finally
                                            // block runs.
                                            if ((childSubKey != null) && (childSubKey.Count > 0))
                                            {
                                                value.AddRange(childSubKey);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Non-recursive mode copies the names exactly as EnumKey
                                        // returned them, with no path prefixes.
                                        value.AddRange(subKeys);
                                    }
                                }
                                else if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug("ListSubKeys: no sub key found.");
                                }

                                // Returning from inside the using blocks still disposes outParams,
                                // inParams and the class, and the finally block still restores the
                                // scope.
                                return value;
                            }

                            if (Logger.IsErrorEnabled)
                            {
                                Logger.ErrorFormat("ListSubKeys: Failed to get sub keys. Error Code = {0}", returnCode);
                            }
                            // A non-zero status leaves the using blocks and is raised as
                            // GenericException. Its message includes the host, root key, sub key
                            // and status code.
                            throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "Enum sub keys ", "AG_ERR_DEF_008", "AG_ERR_WMI_028", m_wmiConnection.HostName + " Rootkey =" + rootKey.ToString() + " Sub Key =" + subKey, "AG_ERR_CMN_003", Convert.ToString(returnCode) }));

                        }
                    }
                }
            }
            catch (UnauthorizedAccessException UAE)
            {
                // UnauthorizedAccessException becomes WMIAccessDenyException. Every handler
                // rebuilds errorBuff and substitutes "localhost" when HostName is null. The
                // exception's own message is assembled separately by
                // NLocalMsg.Get_Exception_String from message codes and context text.
                errorBuff.Remove(0, errorBuff.Length);
                errorBuff.AppendFormat("Unauthorized Acess. Host = ");
                errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, EnumKeyMethod.ToString());
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("ListSubKeys: UnauthorizedAccessException ", UAE);
                }
                throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_001", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
            }
            catch (System.Runtime.InteropServices.COMException COME)
            {

                // A COMException from the call is turned into WMIUnreachableException, with the
                // host, root key, sub key and method name in its message.
                errorBuff.Remove(0, errorBuff.Length);
                errorBuff.AppendFormat("COM Exception caught. Host = ");
                errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, EnumKeyMethod.ToString());
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("ListSubKeys: COMException ", COME);
                }
                throw new WMIUnreachableException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_002", ":", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
            }
            catch (ManagementException MngEx)
            {
                // ManagementException is split by ErrorCode. AccessDenied becomes
                // WMIAccessDenyException. InvalidMethod, InvalidMethodParameters and
                // MethodNotImplemented become InvalidParameterException, each with its own message
                // code. Every other status becomes GenericException. Every case ends in a throw,
                // so none falls through.
                ManagementStatus errorCode = MngEx.ErrorCode;
                switch (errorCode)
                {
                    case ManagementStatus.AccessDenied:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("ListSubKeys: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Access denied. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, EnumKeyMethod.ToString());
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("ListSubKeys: ManagementException : Access denied ", MngEx);
                        }
                        throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_CMN_006", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    case ManagementStatus.InvalidMethod:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("ListSubKeys: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Invalid method. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, EnumKeyMethod.ToString());
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("ListSubKeys: ManagementException : Invalid method ", MngEx);
                        }
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_CMN_002", "method.", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    case ManagementStatus.InvalidMethodParameters:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("ListSubKeys: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Invalid method parameters. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, EnumKeyMethod.ToString());
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("ListSubKeys: ManagementException : Invalid method parameters ", MngEx);
                        }
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_DEF_001", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    case ManagementStatus.MethodNotImplemented:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("ListSubKyes: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Method not implemeted. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, EnumKeyMethod.ToString());
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("ListSubKeys: ManagementException : Method not implemeted ", MngEx);
                        }
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_036", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    default:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("ListSubKeys: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("ManagementStatus exception caught. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, EnumKeyMethod.ToString());
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("ListSubKeys: ManagementException caught:", MngEx);
                        }
                        throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_REME_011", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                }
            }
            finally
            {
                // Restores the namespace and options that were saved earlier. Both checks are
                // needed because each value is saved only under its own condition. In a recursive
                // walk, only the outermost call has a saved namespace.
                if (!String.IsNullOrEmpty(curNameSpace))
                {
                    m_wmiConnection.WMIScope.Path.NamespacePath = curNameSpace;
                }
                if (curOptions != null)
                {
                    m_wmiConnection.WMIScope.Options = curOptions;
                }
            }
        }

        /// <summary>
        /// List sub key of a given key in the registry
        /// </summary>
        /// <param name="rootKey">the root key(HKEY_LOCAL_MACHINE|HKEY_CLASSES_ROOT|HKEY_CURRENT_CONFIG|HKEY_CURRENT_USER|HKEY_USERS)</param>
        /// <param name="subKey">the sub key</param>
        /// <param name="recursive">Whether to list all sub keys start with the start key</param>
        ///<returns>returns the list of sub keys</returns>     
        public ArrayList ListSubKeys(String rootKey, String subKey, bool recursive)
        {
            // Checks the hive and sub key names before converting. Null or empty input therefore
            // raises ArgumentException here, instead of the GenericException that the enum
            // overload raises for an empty sub key.
            ArrayList value = new ArrayList(0);
            try
            {
                if (String.IsNullOrEmpty(rootKey))
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.Error(" ListSubKeys: root key is null or empty.");
                    }
                    throw new ArgumentException(NLocalMsg.Get_Exception_String("AG_ERR_CMN_010", 2) + "RootKey");
                }
                if (String.IsNullOrEmpty(subKey))
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.Error("ListSubKeys: sub key is null or empty.");
                    }
                    throw new ArgumentException(NLocalMsg.Get_Exception_String("AG_ERR_CMN_010", 2) + "SubKey");
                }

                // ConvertRootKey maps the hive name and throws GenericException for an unknown
                // name. Like every other exception in this block, that one is logged and rethrown
                // by the catch below.
                value = ListSubKeys(ConvertRootKey(rootKey), subKey, recursive);
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("ListSubKeys: Exception caught: {0}", ex.Message);
                }
                // A bare throw keeps the original exception and stack trace, so callers see the
                // actual type, such as WMIAccessDenyException, rather than a wrapper.
                throw;
            }
            // value is replaced only on success, and every failure path rethrows, so the empty
            // initial list is never returned from a failed call.
            return value;

        }

        //List key under rootkey 
        private ArrayList ListUserKeys(WMIRegistryKey rootKey)
        {
            // Lists the keys directly under a hive by calling EnumKey with an empty sSubKeyName.
            // Every failure is absorbed: a non-zero status, any exception and a null sNames all
            // end with the list as it stands. Callers therefore cannot tell a failed call from a
            // hive with no keys. The namespace is not switched, so the call runs in the scope's
            // current namespace.
            ArrayList userKeys = new ArrayList();

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("ListUserKeys: Start. root key = ({0})", rootKey.ToString());
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("ListUserKeys: prepare to connect.");
            }

            try
            {
                // Connect runs inside the try here, so a connection failure is logged and produces
                // an empty list instead of propagating.
                m_wmiConnection.Connect();


                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("ListUserKeys: connected.");
                }

                ManagementPath methodPath = new ManagementPath(RegistryCommand.s_registryManagementPath);
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {
                    using (
                        ManagementBaseObject inParams = methodClass.GetMethodParameters(RegistryCommand.EnumKeyMethod))
                    {
                        //set in params values
                        inParams["hDefKey"] = GetRootKeyValue(rootKey);
                        // An empty sub key name makes EnumKey list the hive's own top-level keys.
                        inParams["sSubKeyName"] = "";

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("ListUserKeys: prepare to invoke method ({0})", EnumKeyMethod);
                        }

                        using (
                            ManagementBaseObject outParams = methodClass.InvokeMethod(RegistryCommand.EnumKeyMethod,
                                inParams, null))
                        {
                            uint returnCode = (uint) outParams["ReturnValue"];

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("ListUserKeys: Method result ({0})", returnCode);
                            }

                            if (returnCode == 0)
                            {
                                // Names are copied unchanged; this method never recurses.
                                String[] subKeys = (String[]) outParams["sNames"];
                                if (subKeys != null)
                                {
                                    if (Logger.IsDebugEnabled)
                                    {
                                        Logger.DebugFormat("ListUserKeys: key list ({0})", subKeys.ToString());
                                    }
                                    userKeys.AddRange(subKeys);
                                }
                                else if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug("ListUserKeys: no key found.");
                                }

                                return userKeys;
                            }

                            // A non-zero status leaves the using blocks without throwing. After
                            // this error log, the method falls through and returns the still-empty
                            // list.
                            if (Logger.IsErrorEnabled)
                            {
                                Logger.ErrorFormat("ListUserKeys: Failed to get keys. Error Code = {0}", returnCode);
                            }
                        }
                    }
                }
            }
            catch (Exception U)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("ListUserKeys: Exception caught: {0}", U.Message);
                }
            }

            return userKeys;
        }

        /// <summary>
        /// List sub key of a given key in the registry
        /// </summary>
        /// <param name="rootKey">the root key(HKEY_LOCAL_MACHINE|HKEY_CLASSES_ROOT|HKEY_CURRENT_CONFIG|HKEY_CURRENT_USER|HKEY_USERS)</param>
        /// <returns>returns the list of keys</returns>     
        public ArrayList ListKeys(String rootKey)
        {
            // A null or empty hive name returns an empty list instead of throwing. Any other name
            // goes through ConvertRootKey, and that call sits outside ListUserKeys' catch. An
            // unknown name therefore throws GenericException to the caller, while failures during
            // enumeration do not.
            ArrayList value = new ArrayList(0);
            if (String.IsNullOrEmpty(rootKey))
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("ListKeys: rootkey is null or empty.");
                }
                return value;

            }

            value = ListUserKeys(ConvertRootKey(rootKey));
            return value;
        }

        /// <summary>
        /// Builds an in-parameter object for the named method of the class at managementpath,
        /// resolved against this instance's connection scope. It neither switches the namespace nor
        /// connects, so the scope must already point where that class lives. It returns the object,
        /// which the caller owns and should dispose. If one of the caught access, COM or management
        /// errors occurs, it returns null instead, because inArgs has not been assigned yet; those
        /// errors are logged but not thrown.
        /// </summary>
        public ManagementBaseObject getMethodParameters(WMIConnection wmiConn, String managementpath, String method)
        {
            ManagementPath methodPath = null;
            ManagementBaseObject inArgs = null;
            StringBuilder errorBuff = new StringBuilder();
            try
            {
                methodPath = new ManagementPath(managementpath);
                // Only the ManagementClass is disposed by this using block; the parameters object
                // it produced outlives it and is returned.
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {
                    inArgs = methodClass.GetMethodParameters(method);
                }
                // The returned object's properties are empty until the caller fills them. One use
                // is to pass it as the inParams template of GetData, which clones it on every
                // call.
                return inArgs;
            }
            catch (UnauthorizedAccessException UAE)
            {
                errorBuff.Remove(0, errorBuff.Length);
                errorBuff.AppendFormat("Unauthorized Acess. Host = ");
                errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                errorBuff.AppendFormat(" Method = {0}", method);
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("getMethodParameters: UnauthorizedAccessException ", UAE);
                }
                return inArgs;
            }
            catch (System.Runtime.InteropServices.COMException COME)
            {

                errorBuff.Remove(0, errorBuff.Length);
                errorBuff.AppendFormat("COM Exception caught. Host = ");
                errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                errorBuff.AppendFormat(" Method = {0}", method);
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("getMethodParameters: COMException ", COME);
                }
                return inArgs;
            }
            catch (ManagementException MngEx)
            {
                // Each ManagementStatus case only records text and breaks, and the method then
                // returns null. None of the cases throws.
                ManagementStatus errorCode = MngEx.ErrorCode;
                switch (errorCode)
                {
                    case ManagementStatus.AccessDenied:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("getMethodParameters: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Access denied. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" Method = {0}", method);
                        break;
                    case ManagementStatus.InvalidMethod:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("getMethodParameters: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Invalid method. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" Method = {0}", method);
                        break;
                    case ManagementStatus.InvalidMethodParameters:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("getMethodParameters: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Invalid method parameters. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" Method = {0}", method);
                        break;
                    case ManagementStatus.MethodNotImplemented:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("getMethodParameters: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Method not implemeted. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" Method = {0}", method);
                        break;
                    default:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("getMethodParameters: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("ManagementStatus exception caught. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" Method = {0}", method);
                        break;
                }
                return inArgs;
            }
        }



        /// <summary>
        /// Reads one value with a StdRegProv getter chosen by the caller. All four names are
        /// required. Namespace and 64-bit handling work as in ListSubKeys. An optional inParams
        /// template saves a GetMethodParameters call; it is cloned before use, so the caller's
        /// object is not filled in. Status 1 or 2, and any other non-zero status, give a result
        /// typed AgentDataType.Null. WMI, COM and access exceptions are translated and thrown.
        /// </summary>
        public WMIPropertyData GetData(String rootKey, String subKey, String valueName, String method, ManagementBaseObject inParams = null)
        {

            // Each null or empty argument raises ArgumentException naming that parameter. These
            // checks run before the scope is touched, so bad input leaves the connection
            // unchanged.
            if (String.IsNullOrEmpty(rootKey))
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetData: Empty or null root key.");
                }
                throw new ArgumentException(NLocalMsg.Get_Exception_String("AG_ERR_CMN_010", 2) + "RootKey");
            }

            if (String.IsNullOrEmpty(subKey))
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetData: Empty or null sub key.");
                }
                throw new ArgumentException(NLocalMsg.Get_Exception_String("AG_ERR_CMN_010", 2) + "SubKey");
            }

            if (String.IsNullOrEmpty(valueName))
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetData: Empty or null value name.");
                }
                throw new ArgumentException(NLocalMsg.Get_Exception_String("AG_ERR_CMN_010", 2) + "ValueName");
            }

            if (String.IsNullOrEmpty(method))
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetData: Empty or null method name.");
                }
                throw new ArgumentException(NLocalMsg.Get_Exception_String("AG_ERR_CMN_010", 2) + "Method");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("GetData: Start. rootKey = ({0}), subKey = ({1}), valueName = ({2}), method = ({3})", rootKey, subKey, valueName, method);
            }



            // Set only when this method fetched inParams itself. That way only objects created
            // here are disposed, and a caller's template stays usable for later calls.
            bool bDisposeInParams = false;
            String curNameSpace = null;
            ConnectionOptions curOptions = null;

            if (String.Compare(this.m_wmiConnection.WMIScope.Path.NamespacePath, RegistryCommand.s_registryNameSpace) != 0)
            {
                curNameSpace = m_wmiConnection.WMIScope.Path.NamespacePath;
                m_wmiConnection.WMIScope.Path.NamespacePath = RegistryCommand.s_registryNameSpace;
            }

            // The result starts as a fresh WMIPropertyData. Only the branches below replace it or
            // set its type and value.
            WMIPropertyData value = new WMIPropertyData();
            StringBuilder errorBuff = new StringBuilder();

            m_wmiConnection.Connect();
            try
            {
                if (m_is64Bit && subKey.StartsWith("Software\\", StringComparison.OrdinalIgnoreCase) && !subKey.StartsWith("Software\\Wow6432Node\\", StringComparison.OrdinalIgnoreCase))
                {
                    curOptions = m_wmiConnection.WMIScope.Options;
                    ManagementNamedValueCollection options = new ManagementNamedValueCollection();
                    options.Add("__ProviderArchitecture", (Int32)64);
                    options.Add("__RequiredArchitecture", (bool)true);
                    m_wmiConnection.WMIScope.Options.Context = options;
                }

                ManagementPath methodPath = new ManagementPath(RegistryCommand.s_registryManagementPath);
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {

                    // With no template, parameters are fetched for the given method. If StdRegProv
                    // does not define that method name, this call fails with a
                    // ManagementException, which the catch below handles.
                    if (inParams == null)
                    {
                        inParams = methodClass.GetMethodParameters(method);
                        bDisposeInParams = true;
                    }
                    else if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("GetData: using passed in value of inParams( {0} ).", inParams.ToString());
                    }
                    // The clone receives hDefKey, sSubKeyName and sValueName. A shared template
                    // therefore never carries values from an earlier call, and the using block
                    // disposes the clone.
                    using (ManagementBaseObject inParams2 = (ManagementBaseObject)inParams.Clone())
                    {
                        // The hive name is checked here, inside the try. An unknown name throws
                        // GenericException from ConvertRootKey.
                        inParams2["hDefKey"] = GetRootKeyValue(ConvertRootKey(rootKey));
                        inParams2["sSubKeyName"] = subKey;
                        inParams2["sValueName"] = valueName;

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("GetData: prepare to invoke method " + method);
                        }

                        using (
                            ManagementBaseObject outParams = methodClass.InvokeMethod(method,
                                inParams2, null))
                        {
                            // ReturnValue is unboxed to UInt32, so status codes are compared as
                            // unsigned numbers.
                            UInt32 returnCode = (UInt32)outParams["ReturnValue"];

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("GetData: Method result ({0})", returnCode);
                            }

                            if ((uint)returnCode == 0)
                            {
                                // The output property read depends on method, compared ignoring
                                // case. The string and multi-string getters return data in sValue,
                                // and the DWORD and binary getters return it in uValue.
                                // WMIHelper.ConvertWMIDataType turns that property into a
                                // WMIPropertyData. For example, method "getdwordvalue" reads
                                // uValue.
                                if (String.Compare(method, RegistryCommand.GetStringValueMethod, true) == 0)
                                {
                                    value = WMIHelper.ConvertWMIDataType(outParams.Properties["sValue"]);

                                }
                                else if (String.Compare(method, RegistryCommand.GetDWORDValueMethod, true) == 0)
                                {

                                    value = WMIHelper.ConvertWMIDataType(outParams.Properties["uValue"]);
                                }
                                else if (String.Compare(method, RegistryCommand.GetBinaryValueMethod, true) == 0)
                                {
                                    value = WMIHelper.ConvertWMIDataType(outParams.Properties["uValue"]);
                                }
                                else if (String.Compare(method, RegistryCommand.GetMultiStringValueMethod, true) == 0)
                                {
                                    value = WMIHelper.ConvertWMIDataType(outParams.Properties["sValue"]);
                                }
                            }
                            else if ((returnCode == 1) || (returnCode == 2)) // value is not set
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug("GetData: null value returned.");
                                }
                                // Status 1 or 2 is treated as an absent value rather than an
                                // error. The result is typed Null with a null DataValue, and
                                // GetDWORDValue, for example, then returns null.
                                value.DataType = AgentDataType.Null;
                                value.DataValue = null;
                            }
                            else
                            {
                                // Any other status is logged at error level but still yields a
                                // Null-typed result rather than an exception. Callers therefore
                                // get the same result for a missing value and a failed read.
                                if (Logger.IsErrorEnabled)
                                {
                                    Logger.ErrorFormat("GetData: invokeMethod.{0}: error code: {1}", method, returnCode);
                                }

                                errorBuff.Remove(0, errorBuff.Length);
                                errorBuff.AppendFormat("GetData: invokeMethod.{0}: error code: {1} Host = ", method, returnCode);
                                errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                                errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}, ErrorCode = {3}", rootKey, subKey, method, returnCode);
                                if (Logger.IsErrorEnabled)
                                {
                                    Logger.Error(errorBuff.ToString());
                                }
                                if (Logger.IsWarnEnabled)
                                {
                                    Logger.Warn("GetData: setting property value to null");
                                }
                                value.DataType = AgentDataType.Null;
                                value.DataValue = null;
                            }
                        }
                    }

                    // Disposes the parameters only when they were fetched here; a template the
                    // caller passed in is left to the caller.
                    if (bDisposeInParams && inParams != null)
                    {
                        inParams.Dispose();
                    }
                }

            }
            catch (UnauthorizedAccessException UAE)
            {
                // Access and COM exceptions are translated the same way as in ListSubKeys: access
                // errors become WMIAccessDenyException and COM errors become
                // WMIUnreachableException.
                errorBuff.Remove(0, errorBuff.Length);
                errorBuff.AppendFormat("Unauthorized Acess. Host = ");
                errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, method);
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetData: UnauthorizedAccessException ", UAE);
                }
                throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_CMN_006", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
            }
            catch (System.Runtime.InteropServices.COMException COME)
            {
                errorBuff.Remove(0, errorBuff.Length);
                errorBuff.AppendFormat("COM Exception caught. Host = ");
                errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, method);
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetData: COMException ", COME);
                }
                throw new WMIUnreachableException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_002", ":", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
            }
            catch (ManagementException MngEx)
            {
                // Same ManagementStatus mapping as ListSubKeys, except that AccessDenied uses a
                // different message code. Here InvalidMethodParameters and MethodNotImplemented
                // share one message code.
                ManagementStatus errorCode = MngEx.ErrorCode;
                switch (errorCode)
                {
                    case ManagementStatus.AccessDenied:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Access denied. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, method);
                        throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_056", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    case ManagementStatus.InvalidMethod:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Invalid method. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, method);
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_CMN_002", "method.", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    case ManagementStatus.InvalidMethodParameters:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Invalid method parameters. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, method);
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_036", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    case ManagementStatus.MethodNotImplemented:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Method not implemeted. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, method);
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_036", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    default:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("ManagementStatus exception caught. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, method);
                        throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_REME_011", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));

                }
            }
            finally
            {
                // Runs both on success and on every exception thrown after the try was entered,
                // putting back the namespace path and the saved options reference.
                if (!String.IsNullOrEmpty(curNameSpace))
                {
                    m_wmiConnection.WMIScope.Path.NamespacePath = curNameSpace;
                }
                if (curOptions != null)
                {
                    m_wmiConnection.WMIScope.Options = curOptions;
                }
            }

            // The debug line prints DataValue and DataType. For a Null result, the value position
            // is empty and the type reads Null.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("GetData: Return Value = {0}, Type = {1}", value.DataValue, value.DataType.ToString());
            }
            return value;
        }

        /// <summary>
        /// Get value from the given key
        /// </summary>
        /// <param name="rootKey">root key of to be connected with</param>
        /// <param name="subKey">the subKey</param>
        /// <param name="valueName">the key</param>
        /// <returns></returns>
        public WMIPropertyData GetData(String rootKey, String subKey, String valueName)
        {

            // Type-aware read. Instead of taking a getter name, this overload lets GetValue
            // discover the value's registry type through EnumValues and call the matching getter.
            // Argument checks, the namespace switch, the 64-bit context and exception translation
            // work as in the five-argument overload.
            if (String.IsNullOrEmpty(rootKey))
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetData: Empty or null root key.");
                }
                throw new ArgumentException(NLocalMsg.Get_Exception_String("AG_ERR_CMN_010", 2) + "RootKey");
            }

            if (String.IsNullOrEmpty(subKey))
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetData: Empty or null sub key.");
                }
                throw new ArgumentException(NLocalMsg.Get_Exception_String("AG_ERR_CMN_010", 2) + "SubKey");
            }

            if (String.IsNullOrEmpty(valueName))
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetData: Empty or null value name.");
                }
                throw new ArgumentException(NLocalMsg.Get_Exception_String("AG_ERR_CMN_010", 2) + "ValueName");
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("GetData: Start. rootKey = ({0}), subKey = ({1}), valueName = ({2})", rootKey, subKey, valueName);
            }


            String curNameSpace = null;
            ConnectionOptions curOptions = null;

            if (String.Compare(this.m_wmiConnection.WMIScope.Path.NamespacePath, RegistryCommand.s_registryNameSpace) != 0)
            {
                curNameSpace = m_wmiConnection.WMIScope.Path.NamespacePath;
                m_wmiConnection.WMIScope.Path.NamespacePath = RegistryCommand.s_registryNameSpace;
            }

            WMIPropertyData value = new WMIPropertyData();
            StringBuilder errorBuff = new StringBuilder();

            m_wmiConnection.Connect();
            try
            {
                if (m_is64Bit && subKey.StartsWith("Software\\", StringComparison.OrdinalIgnoreCase) && !subKey.StartsWith("Software\\Wow6432Node\\", StringComparison.OrdinalIgnoreCase))
                {
                    curOptions = m_wmiConnection.WMIScope.Options;
                    ManagementNamedValueCollection options = new ManagementNamedValueCollection();
                    options.Add("__ProviderArchitecture", (Int32)64);
                    options.Add("__RequiredArchitecture", (bool)true);
                    m_wmiConnection.WMIScope.Options.Context = options;
                }

                ManagementPath methodPath = new ManagementPath(RegistryCommand.s_registryManagementPath);
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {
                    UInt32 returnCode = 0;
                    // GetValue needs a numeric hive, so the name goes through ConvertRootKey and
                    // then GetRootKeyValue. GetValue returns a fresh WMIPropertyData when the
                    // getter reports a non-zero status or the type has no case in its switch.
                    value = GetValue(methodClass, GetRootKeyValue(ConvertRootKey(rootKey)), subKey, valueName);




                    if (returnCode == 0)
                    {

                    }
                    else if ((returnCode == 1) || (returnCode == 2)) // value is not set
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("GetData: null value returned.");
                        }
                        value.DataType = AgentDataType.Null;
                        value.DataValue = null;
                    }
                    else
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.ErrorFormat("GetData: error return code: {0}", returnCode);
                        }

                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("GetData: error return code: {0}. Host = ", returnCode);
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1}, ErrorCode = {2}", rootKey, subKey, returnCode);
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error(errorBuff.ToString());
                        }
                        if (Logger.IsWarnEnabled)
                        {
                            Logger.Warn("GetData: setting property value to null");
                        }
                        value.DataType = AgentDataType.Null;
                        value.DataValue = null;
                    }

                }

            }
            catch (UnauthorizedAccessException UAE)
            {
                errorBuff.Remove(0, errorBuff.Length);
                errorBuff.AppendFormat("Unauthorized Acess. Host = ");
                errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                errorBuff.AppendFormat(" RootKey = {0},SubKey = {1}", rootKey, subKey);
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetData: UnauthorizedAccessException ", UAE);
                }
                throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_CMN_006", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
            }
            catch (System.Runtime.InteropServices.COMException COME)
            {
                errorBuff.Remove(0, errorBuff.Length);
                errorBuff.AppendFormat("COM Exception caught. Host = ");
                errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                errorBuff.AppendFormat(" RootKey = {0},SubKey = {1}", rootKey, subKey);
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetData: COMException ", COME);
                }
                throw new WMIUnreachableException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_002", ":", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
            }
            catch (ManagementException MngEx)
            {
                ManagementStatus errorCode = MngEx.ErrorCode;
                switch (errorCode)
                {
                    case ManagementStatus.AccessDenied:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Access denied. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1}", rootKey, subKey);
                        throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_056", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    case ManagementStatus.InvalidMethod:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Invalid method. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1}", rootKey, subKey);
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_CMN_002", "method.", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    case ManagementStatus.InvalidMethodParameters:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Invalid method parameters. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1}", rootKey, subKey);
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_036", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    case ManagementStatus.MethodNotImplemented:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Method not implemeted. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1}", rootKey, subKey);
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_036", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    default:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("ManagementStatus exception caught. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1}", rootKey, subKey);
                        throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_REME_011", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));

                }
            }
            finally
            {
                if (!String.IsNullOrEmpty(curNameSpace))
                {
                    m_wmiConnection.WMIScope.Path.NamespacePath = curNameSpace;
                }
                if (curOptions != null)
                {
                    m_wmiConnection.WMIScope.Options = curOptions;
                }
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("GetData: Return Value = {0}, Type = {1}", value.DataValue, value.DataType.ToString());
            }
            return value;
        }

        /// <summary>
        /// Method to get the value of a specified subkey
        /// </summary>
        /// <param name="hDefKey"> Specifying registry Root Key</param>
        /// <param name="sSubKeyName">Full registry path of registry key</param>
        /// <param name="sValueName">Value under the key</param>
        /// <returns>WMIPropertyData</returns>
        public static WMIPropertyData GetValue(ManagementClass mc, uint hDefKey, string sSubKeyName, string sValueName)
        {
            // Obtain in-parameters for the method
            RegType type = GetValueType(mc, hDefKey, sSubKeyName, sValueName);
            // GetValueType costs one EnumValues call before the getter runs, so each read takes
            // two WMI round trips. The result starts as a fresh WMIPropertyData and is replaced
            // only when the chosen getter reports status zero. This static method catches nothing,
            // so its failures reach the caller.
            WMIPropertyData data = new WMIPropertyData();
            // One in-parameter object, fetched for GetStringValue, is filled once and passed to
            // whichever getter the switch picks. Every getter used here takes the same three
            // inputs: hDefKey, sSubKeyName and sValueName.
            using (ManagementBaseObject inParams = mc.GetMethodParameters(RegistryCommand.GetStringValueMethod))
            {
                // Add the input parameters.
                inParams["hDefKey"] = hDefKey;
                inParams["sSubKeyName"] = sSubKeyName;
                inParams["sValueName"] = sValueName;

                //WMI reads registry keys according to the type of the keys and hence need to selecet the 
                //write cis method to read the registry
                switch (type)
                {
                    // GetValueType also returns REG_SZ when the value is not found or EnumValues
                    // fails. Unknown names therefore end up here, and GetStringValue's non-zero
                    // status leaves data unchanged.
                    case RegType.REG_SZ:
                        using (
                            ManagementBaseObject regOuts = mc.InvokeMethod(RegistryCommand.GetStringValueMethod, inParams,
                                null))
                        {
                            // Convert.ToUInt32 accepts the boxed status whatever its integral
                            // type. On a non-zero status the getter's output is ignored.
                            if (Convert.ToUInt32(regOuts["ReturnValue"]) == 0)
                            {
                                data = WMIHelper.ConvertWMIDataType(regOuts.Properties["sValue"]);
                            }
                        }
                        break;
                    // Expanded strings use their own getter and, like plain strings, return their
                    // text in sValue.
                    case RegType.REG_EXPAND_SZ:
                        using (
                            ManagementBaseObject regOuts = mc.InvokeMethod(RegistryCommand.GetExpandedStringValueMethod,
                                inParams,
                                null))
                        {
                            if (Convert.ToUInt32(regOuts["ReturnValue"]) == 0)
                            {
                                data = WMIHelper.ConvertWMIDataType(regOuts.Properties["sValue"]);
                            }
                        }
                        break;
                    // Multi-string data also comes back in sValue, as a string array that
                    // ConvertWMIDataType converts.
                    case RegType.REG_MULTI_SZ:
                        using (
                            ManagementBaseObject regOuts = mc.InvokeMethod(RegistryCommand.GetMultiStringValueMethod,
                                inParams,
                                null))
                        {
                            if (Convert.ToUInt32(regOuts["ReturnValue"]) == 0)
                            {
                                data = WMIHelper.ConvertWMIDataType(regOuts.Properties["sValue"]);
                            }
                        }
                        break;
                    // DWORD and binary data come back in uValue. A type reported by GetValueType
                    // that has no case in this switch leaves data as the fresh object.
                    case RegType.REG_DWORD:
                        using (
                            ManagementBaseObject regOuts = mc.InvokeMethod(RegistryCommand.GetDWORDValueMethod, inParams,
                                null))
                        {
                            if (Convert.ToUInt32(regOuts["ReturnValue"]) == 0)
                            {
                                data = WMIHelper.ConvertWMIDataType(regOuts.Properties["uValue"]);
                            }
                        }
                        break;
                    case RegType.REG_BINARY:
                        using (
                            ManagementBaseObject regOuts = mc.InvokeMethod(RegistryCommand.GetBinaryValueMethod, inParams,
                                null))
                        {
                            if (Convert.ToUInt32(regOuts["ReturnValue"]) == 0)
                            {
                                data = WMIHelper.ConvertWMIDataType(regOuts.Properties["uValue"]);
                            }
                        }
                        break;
                }
            }
            return data;
        }

        //Method to get the datatype of a sub key
        public static RegType GetValueType(ManagementClass mc, uint hDefKey, string sSubKeyName, string sValueName)
        {
            // Finds a value's registry type by listing all values of the key with EnumValues. It
            // then scans the parallel sNames and Types arrays for a name that matches, ignoring
            // case. Example: sNames {"Path","Count"} with sValueName "count" returns the type at
            // index 1. A non-zero status, missing arrays or no match all fall back to REG_SZ, so a
            // string value and an absent one look the same to callers.
            using (ManagementBaseObject inArgs = mc.GetMethodParameters(RegistryCommand.EnumValuesMethod))
            {
                inArgs["hDefKey"] = hDefKey;
                inArgs["sSubKeyName"] = sSubKeyName;
                using (ManagementBaseObject outArgs = mc.InvokeMethod(RegistryCommand.EnumValuesMethod, inArgs, null))
                {
                    if (Convert.ToUInt32(outArgs["ReturnValue"]) == 0)
                    {
                        // The as-casts yield null instead of throwing when a property is missing
                        // or of another type, and the null check that follows then skips the scan.
                        string[] sNames = outArgs["sNames"] as string[];
                        int[] types = outArgs["Types"] as int[];

                        if (sNames != null && types != null)
                        {
                            for (int i = 0; i < sNames.Length; i++)
                            {
                                if (String.Equals(sNames[i], sValueName, StringComparison.OrdinalIgnoreCase))
                                {
                                    // The int type code is cast straight to RegType, so RegType's
                                    // member values must equal the provider's type codes.
                                    return (RegType)types[i];
                                }
                            }
                        }
                    }
                }
                return RegType.REG_SZ;
            }
        }

        /// <summary>
        /// Get string value from key
        /// </summary>
        /// <param name="rootKey">root key of to be connected with</param>
        /// <param name="subKey">the subKey</param>
        /// <param name="attrName">the key</param>
        /// <returns>value of key</returns>
        public String GetStringValue(String rootKey, String subKey, String attrName)
        {
            // Delegates to the five-argument GetData with no template. DataValue is null when the
            // value is missing or the read fails with a status code, while access and connection
            // problems throw.
            return GetData(rootKey, subKey, attrName, RegistryCommand.GetStringValueMethod, null).DataValue;
        }

        /// <summary>
        /// Get multi string values from key
        /// </summary>
        /// <param name="rootKey">root key of to be connected with</param>
        /// <param name="subKey">the subKey</param>
        /// <param name="attrName">the key</param>
        /// <returns>array of values of key</returns>
        public String[] GetMultiStringValue(String rootKey, String subKey, String attrName)
        {
            // Returns DataArrayValue from the multi-string read. For a missing value, GetData sets
            // only DataType and DataValue, so this property keeps whatever a fresh WMIPropertyData
            // holds.
            return GetData(rootKey, subKey, attrName, RegistryCommand.GetMultiStringValueMethod, null).DataArrayValue;
        }

        /// <summary>
        /// Get values for DWORD type
        /// </summary>
        /// <param name="rootKey">the root key</param>
        /// <param name="subKey">the subKey</param>
        /// <param name="attrName">the key</param>
        /// <returns>value</returns>
        public Nullable<uint> GetDWORDValue(String rootKey, String subKey, String attrName)
        {
            // Reads through GetData with the DWORD getter and converts DataValue back to a number;
            // for example, a stored 42 comes back as 42. A null DataValue, from either a missing
            // value or a failed read, becomes a null uint?.
            WMIPropertyData data = GetData(rootKey, subKey, attrName, RegistryCommand.GetDWORDValueMethod, null);
            if (data.DataValue == null)
            {
                return null;
            }
            else
            {
                // Convert.ToUInt32 parses a string using the current culture. Text such as "-1",
                // or a number above 4294967295, would throw OverflowException.
                return Convert.ToUInt32(data.DataValue);
            }
        }

        /// <summary>
        /// Get values for Binary type
        /// </summary>
        /// <returns></returns>
        public byte[] GetBinaryValue(String rootKey, String subKey, String valueName)
        {

            // Reads raw bytes with StdRegProv.GetBinaryValue, returning uValue on status zero and
            // null otherwise. Unlike GetData, it does no argument checks. The specific handlers
            // still translate access, COM and management errors, because an exception thrown
            // inside one catch block is not caught by its sibling catch clauses. The final
            // catch-all logs any exception not matched earlier and leaves the result null.
            byte[] value = null;
            String strMethodName = RegistryCommand.GetBinaryValueMethod;
            StringBuilder errorBuff = new StringBuilder();
            String curNameSpace = null;
            ConnectionOptions curOptions = null;

            // The namespace is switched before the try, but Connect here runs inside it. A
            // connection failure is therefore translated by the handlers below, and the finally
            // still restores the namespace.
            if (String.Compare(this.m_wmiConnection.WMIScope.Path.NamespacePath, RegistryCommand.s_registryNameSpace) != 0)
            {
                curNameSpace = m_wmiConnection.WMIScope.Path.NamespacePath;
                m_wmiConnection.WMIScope.Path.NamespacePath = RegistryCommand.s_registryNameSpace;
            }
            try
            {
                //connect to named registry namespace
                m_wmiConnection.Connect();

                if (m_is64Bit && subKey.StartsWith("Software\\", StringComparison.OrdinalIgnoreCase) && !subKey.StartsWith("Software\\Wow6432Node\\", StringComparison.OrdinalIgnoreCase))
                {
                    curOptions = m_wmiConnection.WMIScope.Options;
                    ManagementNamedValueCollection options = new ManagementNamedValueCollection();
                    options.Add("__ProviderArchitecture", (Int32)64);
                    options.Add("__RequiredArchitecture", (bool)true);
                    m_wmiConnection.WMIScope.Options.Context = options;
                }

                ManagementPath methodPath = new ManagementPath(RegistryCommand.s_registryManagementPath);
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {
                    // GetBinaryValue is invoked directly, without first checking the value's type
                    // through GetValueType.
                    using (ManagementBaseObject inParams = methodClass.GetMethodParameters(strMethodName))
                    {
                        //set in params values
                        inParams["hDefKey"] = GetRootKeyValue(ConvertRootKey(rootKey));
                        inParams["sSubKeyName"] = subKey;
                        inParams["sValueName"] = valueName;

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("GetBinaryData: prepare to invoke method " + strMethodName);
                        }

                        using (
                            ManagementBaseObject outParams = methodClass.InvokeMethod(strMethodName,
                                inParams, null))
                        {
                            uint returnCode = (uint) outParams["ReturnValue"];

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("GetBinaryData: Method result ({0})", returnCode);
                            }

                            if ((uint) returnCode == 0)
                            {
                                // uValue holds the bytes as a byte array. It is read only after a
                                // zero status.
                                value = (byte[]) outParams.Properties["uValue"].Value;
                            }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException UAE)
            {
                errorBuff.Remove(0, errorBuff.Length);
                errorBuff.AppendFormat("Unauthorized Acess. Host = ");
                errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, strMethodName);
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetBinaryData: UnauthorizedAccessException ", UAE);
                }
                throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_CMN_006", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
            }
            catch (System.Runtime.InteropServices.COMException COME)
            {

                errorBuff.Remove(0, errorBuff.Length);
                errorBuff.AppendFormat("COM Exception caught. Host = ");
                errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, strMethodName);
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("GetBinaryData: COMException ", COME);
                }
                throw new WMIUnreachableException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_002", ":", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
            }
            catch (ManagementException MngEx)
            {
                // The ManagementException mapping is the same as in the five-argument GetData.
                ManagementStatus errorCode = MngEx.ErrorCode;
                switch (errorCode)
                {
                    case ManagementStatus.AccessDenied:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetBinaryData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Access denied. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, strMethodName);
                        throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_056", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    case ManagementStatus.InvalidMethod:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetBinaryData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Invalid method. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, strMethodName);
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_CMN_002", "method.", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    case ManagementStatus.InvalidMethodParameters:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetBinaryData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Invalid method parameters. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, strMethodName);
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_036", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    case ManagementStatus.MethodNotImplemented:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetBinaryData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("Method not implemeted. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, strMethodName);
                        throw new InvalidParameterException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_036", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                    default:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("GetBinaryData: ManagementException", MngEx);
                        }
                        errorBuff.Remove(0, errorBuff.Length);
                        errorBuff.AppendFormat("ManagementStatus exception caught. Host = ");
                        errorBuff.AppendFormat(m_wmiConnection.HostName == null ? "localhost" : m_wmiConnection.HostName);
                        errorBuff.AppendFormat(" RootKey = {0},SubKey = {1},Method = {2}", rootKey, subKey, strMethodName);
                        throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_REME_011", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " Method = " + EnumKeyMethod.ToString() }));
                }


            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("GetBinaryData: Error: {0}", ex.ToString());
                }
            }
            finally
            {
                // Because the restore sits in finally, errors absorbed by the catch-all also leave
                // the namespace path as it was before the call.
                if (!String.IsNullOrEmpty(curNameSpace))
                {
                    m_wmiConnection.WMIScope.Path.NamespacePath = curNameSpace;
                }
                if (curOptions != null)
                {
                    m_wmiConnection.WMIScope.Options = curOptions;
                }
            }

            if (Logger.IsDebugEnabled)
            {
                // BitConverter.ToString renders bytes as hyphen-separated hex, so {0x01, 0xAB}
                // logs as "01-AB". A null result logs as "null".
                Logger.DebugFormat("GetBinaryData: Return Value = {0}, Type = byte[]", value == null ? "null" : BitConverter.ToString(value));
            }
            // A non-zero status, an absorbed exception and a null uValue all return null, so
            // callers cannot tell them apart.
            return value;
        }

        /// <summary>
        /// Set string value 
        /// </summary>
        /// <param name="rootKey">root key of to be connected with</param>
        /// <param name="subKey">the subKey</param>
        /// <param name="attrName">the key</param>
        /// <param name="value">the value to be set under given key</param>
        public void SetStringValue(String rootKey, String subKey, String attrName, String value)
        {

            // Writes a REG_SZ value through StdRegProv.SetStringValue. It connects only when
            // IsConnected reports false and applies no 64-bit context. A non-zero status from the
            // provider raises GenericException carrying the code. Among ManagementException codes
            // only AccessDenied is singled out; every other code becomes GenericException.
            String curNameSpace = null;

            if (String.Compare(this.m_wmiConnection.WMIScope.Path.NamespacePath, RegistryCommand.s_registryNameSpace) != 0)
            {
                curNameSpace = m_wmiConnection.WMIScope.Path.NamespacePath;
                m_wmiConnection.WMIScope.Path.NamespacePath = RegistryCommand.s_registryNameSpace;
            }

            if (!m_wmiConnection.IsConnected())
            {
                m_wmiConnection.Connect();
            }
            try
            {
                ManagementPath methodPath = new ManagementPath(RegistryCommand.s_registryManagementPath);
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {

                    using (
                        ManagementBaseObject inParams = methodClass.GetMethodParameters(RegistryCommand.SetStringValueMethod)
                        )
                    {
                        //set in params values
                        inParams["hDefKey"] = GetRootKeyValue(ConvertRootKey(rootKey));
                        inParams["sSubKeyName"] = subKey;
                        inParams["sValueName"] = attrName;
                        inParams["sValue"] = value;

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("SetStringValue: prepare to invoke method SetStringValue");
                        }

                        using (
                            ManagementBaseObject outParams = methodClass.InvokeMethod(RegistryCommand.SetStringValueMethod,
                                inParams, null))
                        {
                            uint returnCode = (uint)outParams["ReturnValue"];

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("SetStringValue: Method result ({0})", returnCode);
                            }

                            // Success is only logged. The method returns normally, so callers
                            // learn of a failure only through an exception.
                            if (returnCode == 0)
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.DebugFormat(
                                        "SetStringValue:  Successfully Invoke SetStringValue. Host = {0}, RootKey = {1}, SubKey = {2}, ValueName = {3}, Value = {4}",
                                        m_wmiConnection.HostName, rootKey, subKey, attrName, value);

                                }
                            }
                            else
                            {
                                if (Logger.IsErrorEnabled)
                                {
                                    Logger.ErrorFormat(
                                        "SetStringValue: Failed to call SetStringValue. Host = {0}, RootKey = {1}, SubKey = {2}, ValueName = {3}, Value = {4}, ErrorCode = {5}",
                                        m_wmiConnection.HostName, rootKey, subKey, attrName, value, returnCode);
                                }
                                // The failure message includes the host, hive, sub key and value
                                // name, with the status code appended after a colon.
                                throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_048", "SetStringValue.", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " ValueName=" + attrName, "AG_ERR_CMN_003" , ":" + returnCode.ToString() }));

                            }
                        }
                    }
                }

            }
            catch (UnauthorizedAccessException UAE)
            {
                // Setter exception mapping: UnauthorizedAccessException becomes
                // WMIAccessDenyException and COMException becomes WMIUnreachableException. The
                // messages name the host, hive and sub key, but not the value.
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("SetStringValue: UnauthorizedAccessException ", UAE);
                }
                throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_001", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));
            }
            catch (System.Runtime.InteropServices.COMException COME)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("SetStringValue: COMException ", COME);
                }
                throw new WMIUnreachableException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_002", ":", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));

            }
            catch (ManagementException MngEx)
            {
                ManagementStatus errorCode = MngEx.ErrorCode;
                switch (errorCode)
                {
                    case ManagementStatus.AccessDenied:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("SetStringValue: ManagementException ", MngEx);
                        }
                        throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_056", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));

                    default:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("SetStringValue: ManagementException", MngEx);
                        }
                        throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_REME_011", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));
                }


            }
            finally
            {
                // Only the namespace is restored, because this method never changes the scope's
                // options.
                if (!String.IsNullOrEmpty(curNameSpace))
                {
                    m_wmiConnection.WMIScope.Path.NamespacePath = curNameSpace;
                }
            }
        }

        /// <summary>
        /// Set string array value 
        /// </summary>
        /// <param name="rootKey">root key of to be connected with</param>
        /// <param name="subKey">the subKey</param>
        /// <param name="attrName">the key</param>
        /// <param name="value">the value to be set under given key</param>
        public void SetStringArrayValue(String rootKey, String subKey, String attrName, string[] value)
        {


            // Writes a REG_MULTI_SZ value by passing the whole string array as sValue of
            // SetMultiStringValue. Connecting, status handling and exception translation work as
            // in SetStringValue.
            String curNameSpace = null;

            if (String.Compare(this.m_wmiConnection.WMIScope.Path.NamespacePath, RegistryCommand.s_registryNameSpace) != 0)
            {
                curNameSpace = m_wmiConnection.WMIScope.Path.NamespacePath;
                m_wmiConnection.WMIScope.Path.NamespacePath = RegistryCommand.s_registryNameSpace;
            }

            if (!m_wmiConnection.IsConnected())
            {
                m_wmiConnection.Connect();
            }
            try
            {
                ManagementPath methodPath = new ManagementPath(RegistryCommand.s_registryManagementPath);
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {

                    using (
                        ManagementBaseObject inParams =
                            methodClass.GetMethodParameters(RegistryCommand.SetMultiStringValueMethod))
                    {
                        //set in params values
                        inParams["hDefKey"] = GetRootKeyValue(ConvertRootKey(rootKey));
                        inParams["sSubKeyName"] = subKey;
                        inParams["sValueName"] = attrName;
                        // The array itself is passed, and each element becomes one string in the
                        // stored multi-string list.
                        inParams["sValue"] = value;

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("SetStringArrayValue: prepare to invoke method SetMultiStringValue");
                        }

                        using (
                            ManagementBaseObject outParams = methodClass.InvokeMethod(RegistryCommand.SetMultiStringValueMethod,
                                inParams, null))
                        {
                            uint returnCode = (uint) outParams["ReturnValue"];

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("SetStringValue: Method result ({0})", returnCode);
                            }

                            if (returnCode == 0)
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.DebugFormat(
                                        "SetStringArrayValue:  Successfully Invoke SetMultiStringValue. Host = {0}, RootKey = {1}, SubKey = {2}, ValueName = {3}, Value = {4}",
                                        m_wmiConnection.HostName, rootKey, subKey, attrName, value);

                                }
                            }
                            else
                            {
                                if (Logger.IsErrorEnabled)
                                {
                                    Logger.ErrorFormat(
                                        "SetStringArrayValue: Failed to call SetMultiStringValue. Host = {0}, RootKey = {1}, SubKey = {2}, ValueName = {3}, Value = {4}, ErrorCode = {5}",
                                        m_wmiConnection.HostName, rootKey, subKey, attrName, value, returnCode);
                                }
                                // The message names SetMultiStringValue, so these failures can be
                                // told apart from single-string writes.
                                throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_048", "SetMultiStringValue.", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " ValueName=" + attrName, "AG_ERR_CMN_003" , ":" + returnCode.ToString() }));

                            }
                        }
                    }
                }

            }
            catch (UnauthorizedAccessException UAE)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("SetStringArrayValue: UnauthorizedAccessException ", UAE);
                }
                throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_001", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));
            }
            catch (System.Runtime.InteropServices.COMException COME)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("SetStringArrayValue: COMException ", COME);
                }
                throw new WMIUnreachableException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_002", ":", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));

            }
            catch (ManagementException MngEx)
            {
                ManagementStatus errorCode = MngEx.ErrorCode;
                switch (errorCode)
                {
                    case ManagementStatus.AccessDenied:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("SetStringArrayValue: ManagementException ", MngEx);
                        }
                        throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_056", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));

                    default:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("SetStringArrayValue: ManagementException", MngEx);
                        }
                        throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_REME_011", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));
                }


            }
            finally
            {
                if (!String.IsNullOrEmpty(curNameSpace))
                {
                    m_wmiConnection.WMIScope.Path.NamespacePath = curNameSpace;
                }
            }
        }

        /// <summary>
        /// Set DWORD value
        /// </summary>
        /// <param name="rootKey">root key of to be connected with</param>
        /// <param name="subKey">the subKey</param>
        /// <param name="attrName">The key</param>
        /// <param name="value">the value</param>
        public void SetDWORDValue(String rootKey, String subKey, String attrName, UInt32 value)
        {

            // Writes a REG_DWORD value. The UInt32 goes into uValue unchanged, so any value from 0
            // to 4294967295 is accepted without conversion. The steps follow SetStringValue:
            // connect if needed, invoke, throw GenericException on a non-zero status, translate
            // exceptions and restore the namespace.
            String curNameSpace = null;

            if (String.Compare(this.m_wmiConnection.WMIScope.Path.NamespacePath, RegistryCommand.s_registryNameSpace) != 0)
            {
                curNameSpace = m_wmiConnection.WMIScope.Path.NamespacePath;
                m_wmiConnection.WMIScope.Path.NamespacePath = RegistryCommand.s_registryNameSpace;
            }

            if (!m_wmiConnection.IsConnected())
            {
                m_wmiConnection.Connect();
            }
            try
            {
                ManagementPath methodPath = new ManagementPath(RegistryCommand.s_registryManagementPath);
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {

                    using (
                        ManagementBaseObject inParams = methodClass.GetMethodParameters(RegistryCommand.SetDWORDValueMethod)
                        )
                    {
                        //set in params values
                        inParams["hDefKey"] = GetRootKeyValue(ConvertRootKey(rootKey));
                        inParams["sSubKeyName"] = subKey;
                        inParams["sValueName"] = attrName;
                        inParams["uValue"] = value;

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("SetDWORDValue: prepare to invoke method SetDWORDValue");
                        }

                        using (
                            ManagementBaseObject outParams = methodClass.InvokeMethod(RegistryCommand.SetDWORDValueMethod,
                                inParams, null))
                        {
                            uint returnCode = (uint) outParams["ReturnValue"];

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("SetDWORDValue: Method result ({0})", returnCode);
                            }

                            if (returnCode == 0)
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.DebugFormat(
                                        "SetDWORDValue:  Successfully Invoke SetDWORDValue. Host = {0}, RootKey = {1}, SubKey = {2}, ValueName = {3}, Value = {4}",
                                        m_wmiConnection.HostName, rootKey, subKey, attrName, value);

                                }
                            }
                            else
                            {
                                if (Logger.IsErrorEnabled)
                                {
                                    Logger.ErrorFormat(
                                        "SetDWORDValue: Failed to call SetDWORDValue. Host = {0}, RootKey = {1}, SubKey = {2}, ValueName = {3}, Value = {4}, ErrorCode = {5}",
                                        m_wmiConnection.HostName, rootKey, subKey, attrName, value, returnCode);
                                }
                                throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_048", "SetDWORDValue.", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " ValueName=" + attrName , "AG_ERR_CMN_003" , ":"+ returnCode.ToString() }));
                            }
                        }
                    }
                }


            }
            catch (UnauthorizedAccessException UAE)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("SetDWORDValue: UnauthorizedAccessException ", UAE);
                }
                throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_001", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));
            }
            catch (System.Runtime.InteropServices.COMException COME)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("SetDWORDValue: COMException ", COME);
                }
                throw new WMIUnreachableException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_002", ":", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));

            }
            catch (ManagementException MngEx)
            {
                ManagementStatus errorCode = MngEx.ErrorCode;
                switch (errorCode)
                {
                    case ManagementStatus.AccessDenied:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("SetDWORDValue: ManagementException ", MngEx);
                        }
                        throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_056", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));

                    default:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("SetDWORDValue: ManagementException", MngEx);
                        }
                        throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_REME_011", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));
                }


            }
            finally
            {
                if (!String.IsNullOrEmpty(curNameSpace))
                {
                    m_wmiConnection.WMIScope.Path.NamespacePath = curNameSpace;
                }
            }
        }

        /// <summary>
        /// Method to delete a key from registry
        /// </summary>
        /// <param name="rootKey">Root key of the sub key to be deleted</param>
        /// <param name="subKey">Path of the sub key to be deleted</param>
        public void DeleteKey(String rootKey, String subKey)
        {

            // Deletes the key named by subKey under the given hive through StdRegProv.DeleteKey. A
            // non-zero status is raised as GenericException with the code, and exceptions are
            // translated the same way as in the setters.
            String curNameSpace = null;

            if (String.Compare(this.m_wmiConnection.WMIScope.Path.NamespacePath, RegistryCommand.s_registryNameSpace) != 0)
            {
                curNameSpace = m_wmiConnection.WMIScope.Path.NamespacePath;
                m_wmiConnection.WMIScope.Path.NamespacePath = RegistryCommand.s_registryNameSpace;
            }

            if (!m_wmiConnection.IsConnected())
            {
                m_wmiConnection.Connect();
            }
            try
            {
                ManagementPath methodPath = new ManagementPath(RegistryCommand.s_registryManagementPath);
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {

                    using (
                        ManagementBaseObject inParams = methodClass.GetMethodParameters(RegistryCommand.DeleteKeyMethod)
                        )
                    {
                        //set in params values
                        inParams["hDefKey"] = GetRootKeyValue(ConvertRootKey(rootKey));
                        // Only hDefKey and sSubKeyName are set; the full sub key path names the
                        // key to remove.
                        inParams["sSubKeyName"] = subKey;
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("DeleteKey: prepare to invoke method DeleteKey");
                        }

                        using (
                            ManagementBaseObject outParams = methodClass.InvokeMethod(RegistryCommand.DeleteKeyMethod,
                                inParams, null))
                        {
                            uint returnCode = (uint) outParams["ReturnValue"];

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("DeleteKey: Method result ({0})", returnCode);
                            }

                            if (returnCode == 0)
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.DebugFormat(
                                        "DeleteKey:  Successfully Invoke DeleteKey. Host = {0}, RootKey = {1}, SubKey = {2}",
                                        m_wmiConnection.HostName, rootKey, subKey);

                                }
                            }
                            else
                            {
                                if (Logger.IsErrorEnabled)
                                {
                                    Logger.ErrorFormat(
                                        "DeleteKey: Failed to call DeleteKey. Host = {0}, RootKey = {1}, SubKey = {2}",
                                        m_wmiConnection.HostName, rootKey, subKey + "ErrorCode=" + returnCode);
                                }
                                throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_048", "DeleteKey.", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey, "AG_ERR_CMN_003" , ":"+ returnCode.ToString() }));
                            }


                        }
                    }
                }


            }
            catch (UnauthorizedAccessException UAE)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("DeleteKey: UnauthorizedAccessException ", UAE);
                }
                throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_001", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));
            }
            catch (System.Runtime.InteropServices.COMException COME)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("DeleteKey: COMException ", COME);
                }
                throw new WMIUnreachableException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_002", ":", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));

            }
            catch (ManagementException MngEx)
            {
                ManagementStatus errorCode = MngEx.ErrorCode;
                switch (errorCode)
                {
                    case ManagementStatus.AccessDenied:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("DeleteKey: ManagementException ", MngEx);
                        }
                        throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_056", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));

                    default:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("DeleteKey: ManagementException", MngEx);
                        }
                        throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_REME_011", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));
                }


            }
            finally
            {
                if (!String.IsNullOrEmpty(curNameSpace))
                {
                    m_wmiConnection.WMIScope.Path.NamespacePath = curNameSpace;
                }
            }
        }

        /// <summary>
        /// Method to delete a value from registry
        /// </summary>
        /// <param name="rootKey">Root key of the sub key from whoses under the value needs to be deleted</param>
        /// <param name="subKey">Path of the sub key from whoses under the value needs to be deleted</param>
        /// <param name="attrName">Name of the value to be deleted</param>
        public void DeleteValue(String rootKey, String subKey, String attrName)
        {

            // Removes one named value from a key through StdRegProv.DeleteValue, leaving the key
            // itself in place. A non-zero status throws GenericException, and exceptions are
            // translated the same way as in the setters.
            String curNameSpace = null;

            if (String.Compare(this.m_wmiConnection.WMIScope.Path.NamespacePath, RegistryCommand.s_registryNameSpace) != 0)
            {
                curNameSpace = m_wmiConnection.WMIScope.Path.NamespacePath;
                m_wmiConnection.WMIScope.Path.NamespacePath = RegistryCommand.s_registryNameSpace;
            }

            if (!m_wmiConnection.IsConnected())
            {
                m_wmiConnection.Connect();
            }
            try
            {
                ManagementPath methodPath = new ManagementPath(RegistryCommand.s_registryManagementPath);
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {

                    using (
                        ManagementBaseObject inParams = methodClass.GetMethodParameters(RegistryCommand.DeleteValueMethod)
                        )
                    {
                        //set in params values
                        inParams["hDefKey"] = GetRootKeyValue(ConvertRootKey(rootKey));
                        inParams["sSubKeyName"] = subKey;
                        inParams["sValuename"] = attrName;
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("DeleteValue: prepare to invoke method DeleteValue");
                        }

                        using (
                            ManagementBaseObject outParams = methodClass.InvokeMethod(RegistryCommand.DeleteValueMethod,
                                inParams, null))
                        {
                            uint returnCode = (uint) outParams["ReturnValue"];

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("DeleteValue: Method result ({0})", returnCode);
                            }

                            // Success is only logged at debug level; nothing is returned to
                            // confirm it.
                            if (returnCode == 0)
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.DebugFormat(
                                        "DeleteValue:  Successfully Invoke DeleteValue. Host = {0}, RootKey = {1}, SubKey = {2}, ValueName = {3}",
                                        m_wmiConnection.HostName, rootKey, subKey, attrName);

                                }
                            }
                            else
                            {
                                if (Logger.IsErrorEnabled)
                                {
                                    Logger.ErrorFormat(
                                        "DeleteValue: Failed to call SetStringValue. Host = {0}, RootKey = {1}, SubKey = {2}, ValueName = {3}, ErrorCode = {4}",
                                        m_wmiConnection.HostName, rootKey, subKey, attrName, returnCode);
                                }
                                throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_048", "SetStringValue.", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey + " ValueName=" + attrName , "AG_ERR_CMN_003" , ":" + returnCode.ToString()}));
                            }


                        }
                    }
                }


            }
            catch (UnauthorizedAccessException UAE)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("DeleteValue: UnauthorizedAccessException ", UAE);
                }
                throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_001", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));
            }
            catch (System.Runtime.InteropServices.COMException COME)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("DeleteValue: COMException ", COME);
                }
                throw new WMIUnreachableException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_002", ":", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));

            }
            catch (ManagementException MngEx)
            {
                ManagementStatus errorCode = MngEx.ErrorCode;
                switch (errorCode)
                {
                    case ManagementStatus.AccessDenied:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("DeleteValue: ManagementException ", MngEx);
                        }
                        throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_056", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));

                    default:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("DeleteValue: ManagementException", MngEx);
                        }
                        throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_REME_011", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));
                }


            }
            finally
            {
                if (!String.IsNullOrEmpty(curNameSpace))
                {
                    m_wmiConnection.WMIScope.Path.NamespacePath = curNameSpace;
                }
            }
        }

        /// <summary>
        /// Enumerate values under rootKey/subkey. Caller needs to close the subkey after use
        /// </summary>
        /// <param name="rootKey">root key of the subKey</param>
        /// <param name="subKey">the subKey under root key</param>
        /// <returns>An arrary of values under the key</returns>
        public ArrayList EnumValues(WMIRegistryKey rootKey, String subKey)
        {
            // Lists the names of the values under a key, without their data or types. It neither
            // switches the namespace nor connects, so it acts on the scope as the caller left it.
            // It applies the 64-bit context under the same Software\ rule as the readers. Every
            // exception is logged and swallowed, and a non-zero status leaves the list empty.
            ArrayList userKeys = new ArrayList();
            ConnectionOptions curOptions = null;

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("EnumValues started (RootKey: {0}, SubKey: {1}", rootKey.ToString(), subKey);
            }

            try
            {
                if (m_is64Bit && subKey.StartsWith("Software\\", StringComparison.OrdinalIgnoreCase) && !subKey.StartsWith("Software\\Wow6432Node\\", StringComparison.OrdinalIgnoreCase))
                {
                    curOptions = m_wmiConnection.WMIScope.Options;
                    ManagementNamedValueCollection options = new ManagementNamedValueCollection();
                    options.Add("__ProviderArchitecture", (Int32)64);
                    options.Add("__RequiredArchitecture", (bool)true);
                    m_wmiConnection.WMIScope.Options.Context = options;
                }

                ManagementPath methodPath = new ManagementPath(RegistryCommand.s_registryManagementPath);
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {

                    using (
                        ManagementBaseObject inParams = methodClass.GetMethodParameters(RegistryCommand.EnumValuesMethod)
                        )
                    {
                        //set in params values
                        inParams["hDefKey"] = GetRootKeyValue(rootKey);
                        inParams["sSubKeyName"] = subKey;

                        ManagementBaseObject outParams = methodClass.InvokeMethod(RegistryCommand.EnumValuesMethod,
                            inParams,
                            null);
                        // Only status zero adds names. If sNames comes back null, AddRange throws
                        // ArgumentNullException, and the catch below turns that into an empty
                        // result.
                        if ((uint) outParams["ReturnValue"] == 0)
                        {
                            String[] subKeys = (String[]) outParams["sNames"];
                            userKeys.AddRange(subKeys);
                        }


                    }
                }
            }
            catch (Exception U)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("EnumValues excpetion: {0}", U.Message);
                }
            }
            finally
            {
                // Only the options are put back, since this method never switched the namespace.
                if (curOptions != null)
                {
                    m_wmiConnection.WMIScope.Options = curOptions;
                }
            }

            // The list holds only the names as strings. Pass a name to GetData to read its data.
            return userKeys;
        }

        /// <summary>
        /// Method to create sub key
        /// </summary> 
        /// <param name="rootKey">to be inserted key's root key </param>
        /// <param name="subKey">subkey to create</param>

        public void CreateKey(String rootKey, String subKey)
        {
            // Creates subKey under the hive with StdRegProv.CreateKey, applying the 64-bit context
            // for qualifying Software\ paths. Connecting and status handling follow the setters: a
            // non-zero status raises GenericException, access, COM and management errors are
            // translated, and the namespace is restored in finally.
            String curNameSpace = null;

            if (String.Compare(this.m_wmiConnection.WMIScope.Path.NamespacePath, RegistryCommand.s_registryNameSpace) != 0)
            {
                curNameSpace = m_wmiConnection.WMIScope.Path.NamespacePath;
                m_wmiConnection.WMIScope.Path.NamespacePath = RegistryCommand.s_registryNameSpace;
            }

            if (!m_wmiConnection.IsConnected())
            {
                m_wmiConnection.Connect();
            }
            try
            {
                ConnectionOptions curOptions = null;

                if (m_is64Bit && subKey.StartsWith("Software\\", StringComparison.OrdinalIgnoreCase) && !subKey.StartsWith("Software\\Wow6432Node\\", StringComparison.OrdinalIgnoreCase))
                {
                    curOptions = m_wmiConnection.WMIScope.Options;
                    ManagementNamedValueCollection options = new ManagementNamedValueCollection();
                    options.Add("__ProviderArchitecture", (Int32)64);
                    options.Add("__RequiredArchitecture", (bool)true);
                    m_wmiConnection.WMIScope.Options.Context = options;
                }

                ManagementPath methodPath = new ManagementPath(RegistryCommand.s_registryManagementPath);
                using (ManagementClass methodClass = new ManagementClass(m_wmiConnection.WMIScope, methodPath, null))
                {

                    using (
                        ManagementBaseObject inParams = methodClass.GetMethodParameters(RegistryCommand.CreateKeyMethod)
                        )
                    {
                        //set in params values
                        inParams["hDefKey"] = GetRootKeyValue(ConvertRootKey(rootKey));
                        // sSubKeyName is the path of the key to create, relative to the hive.
                        inParams["sSubKeyName"] = subKey;
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("CreateKey: prepare to invoke method CreateKey");
                        }

                        using (
                            ManagementBaseObject outParams = methodClass.InvokeMethod(RegistryCommand.CreateKeyMethod,
                                inParams, null))
                        {
                            uint returnCode = (uint) outParams["ReturnValue"];

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("CreateKey: Method result ({0})", returnCode);
                            }

                            if (returnCode == 0)
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.DebugFormat(
                                        "CreateKey:  Successfully Invoke CreateKey. Host = {0}, RootKey = {1}, SubKey = {2}",
                                        m_wmiConnection.HostName, rootKey, subKey);

                                }
                            }
                            else
                            {
                                if (Logger.IsErrorEnabled)
                                {
                                    Logger.ErrorFormat(
                                        "CreateKey: Failed to call CreateKey. Host = {0}, RootKey = {1}, SubKey = {2}, ErrorCode = {3}",
                                        m_wmiConnection.HostName, rootKey, subKey, returnCode);
                                }
                                throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_048", "SetStringValue.", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey , "AG_ERR_CMN_003" , ":" + returnCode.ToString() }));
                            }


                        }
                    }
                    
                }


            }
            catch (UnauthorizedAccessException UAE)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("DeleteValue: UnauthorizedAccessException ", UAE);
                }
                throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_001", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));
            }
            catch (System.Runtime.InteropServices.COMException COME)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("DeleteValue: COMException ", COME);
                }
                throw new WMIUnreachableException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMIREG_002", ":", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));

            }
            catch (ManagementException MngEx)
            {
                ManagementStatus errorCode = MngEx.ErrorCode;
                switch (errorCode)
                {
                    case ManagementStatus.AccessDenied:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("DeleteValue: ManagementException ", MngEx);
                        }
                        throw new WMIAccessDenyException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_WMI_056", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));

                    default:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("DeleteValue: ManagementException", MngEx);
                        }
                        throw new GenericException(NLocalMsg.Get_Exception_String(new string[] { "AG_ERR_REME_011", "AG_ERR_WMI_028", m_wmiConnection.HostName, " Rootkey =" + rootKey.ToString() + " SubKey =" + subKey }));
                }


            }
            finally
            {
                if (!String.IsNullOrEmpty(curNameSpace))
                {
                    m_wmiConnection.WMIScope.Path.NamespacePath = curNameSpace;
                }
            }
        }


        /// <summary>
        /// Does not dispose the connection or the scope. It only assigns an empty ManagementPath to
        /// the scope and then assigns the saved path back, so the scope ends up holding the same
        /// path object it had. Any effect comes from what ManagementScope's Path setter does on
        /// assignment. A null connection makes this a no-op.
        /// </summary>
        public void Dispose()
        {
            if (this.m_wmiConnection != null)
            {
                // The current path is captured before the swap so the same object can be put back
                // afterwards.
                ManagementPath temp = this.m_wmiConnection.WMIScope.Path;
                this.m_wmiConnection.WMIScope.Path = new ManagementPath();
                this.m_wmiConnection.WMIScope.Path = temp;
            }
        }
    }
}
