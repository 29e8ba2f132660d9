/*
 * Tells whether a named Windows service exists, or exists and is started, by running WQL against
 * Win32_Service in the root\cimv2 namespace. Each check has two overloads. One takes an open
 * WMIConnection, points its scope at root\cimv2 for the query, and puts the caller's namespace
 * back afterwards. The other builds a WMIConnection from host and credentials, calls the first,
 * and disconnects in a finally block. StartService and StopService use the same open, delegate and
 * disconnect pattern.
 */
namespace dradaria.agent.framework.wmi.common
{
    using System;
    using System.Collections;
    using System.Management;

    public class ServiceCommand
    {
        /// <summary>
        /// The namespace that holds Win32_Service. The string.Compare calls below are
        /// case-sensitive, so a scope set to "ROOT\cimv2" is still swapped and later restored.
        /// </summary>
        private const string s_serviceNamespace = "root\\cimv2";

        /// <summary>
        /// Makes a name fit inside a single-quoted WQL literal, so "a'b\c" becomes "a\'b\\c".
        /// Backslashes are doubled before quotes are escaped, because the other order would double
        /// the backslash just added before each quote. A null name returns null, which concatenates
        /// as an empty literal.
        /// </summary>
        private static string EscapeWqlString(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Returns true only when a returned row's Name, once trimmed, equals serviceName ignoring
        /// case. A null serviceName never matches, since comparing a non-null name with null is
        /// nonzero.
        /// </summary>
        public static bool ServiceExists(WMIConnection conn, string serviceName)
        {
            bool flag = false;
            string str = null;
            // The caller's namespace is saved only when it differs, so str stays null and nothing
            // is restored when the scope already pointed at root\cimv2.
            if (string.Compare(conn.WMIScope.Path.NamespacePath, s_serviceNamespace) != 0)
            {
                str = conn.WMIScope.Path.NamespacePath;
                conn.WMIScope.Path.NamespacePath = s_serviceNamespace;
            }
            WQLCommand command = new WQLCommand(conn);
            using (ManagementObjectCollection managementObjects = command.ExecuteWQL("Select Name from Win32_service where Name = '" + EscapeWqlString(serviceName) + "'"))
            {
                // The row count alone is not trusted; each returned Name is checked again against
                // serviceName after trimming.
                if ((managementObjects != null) && (managementObjects.Count > 0))
                {
                    foreach (ManagementObject obj2 in managementObjects)
                    {
                        string str2 = (string) obj2.Properties["Name"].Value;
                        if (str2 != null)
                        {
                            str2 = str2.Trim();
                            if (string.Compare(str2, serviceName, true) == 0)
                            {
                                flag = true;
                                break;
                            }
                        }
                    }
                }
                // Restores the caller's namespace before returning, so a shared connection is left
                // pointing where the caller had it.
                if (!string.IsNullOrEmpty(str))
                {
                    conn.WMIScope.Path.NamespacePath = str;
                }
                return flag;
            }
        }

        /// <summary>
        /// Opens a per-call connection already on root\cimv2, so the namespace swap in the
        /// connection overload does nothing here.
        /// </summary>
        public static bool ServiceExists(string host, string userName, string password, string serviceName)
        {
            WMIConnection conn = null;
            bool flag = false;
            try
            {
                conn = new WMIConnection(host, "root\\cimv2", userName, password);
                flag = ServiceExists(conn, serviceName);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Disconnect();
                    conn = null;
                }
            }
            return flag;
        }

        /// <summary>
        /// Uses the same namespace swap and name match as ServiceExists. A stopped service and a
        /// missing service both yield false.
        /// </summary>
        public static bool ServiceStarted(WMIConnection conn, string serviceName)
        {
            bool flag = false;
            string str = null;
            if (string.Compare(conn.WMIScope.Path.NamespacePath, s_serviceNamespace) != 0)
            {
                str = conn.WMIScope.Path.NamespacePath;
                conn.WMIScope.Path.NamespacePath = s_serviceNamespace;
            }
            WQLCommand command = new WQLCommand(conn);
            // Started=True makes WMI return only running services, and the loop below still
            // confirms the trimmed, case-insensitive name.
            using (ManagementObjectCollection managementObjects = command.ExecuteWQL("Select Name from Win32_service where Name = '" + EscapeWqlString(serviceName) + "' AND Started=True"))
            {
                if ((managementObjects != null) && (managementObjects.Count > 0))
                {
                    foreach (ManagementObject obj2 in managementObjects)
                    {
                        string str2 = (string) obj2.Properties["Name"].Value;
                        if (str2 != null)
                        {
                            str2 = str2.Trim();
                            if (string.Compare(str2, serviceName, true) == 0)
                            {
                                flag = true;
                                break;
                            }
                        }
                    }
                }
                // The namespace is restored inside the using block, before the collection is
                // disposed and flag is returned.
                if (!string.IsNullOrEmpty(str))
                {
                    conn.WMIScope.Path.NamespacePath = str;
                }
            }
            return flag;
        }

        /// <summary>
        /// Disconnects in finally, so a query that throws still drops the connection. conn is null
        /// there only if the constructor failed.
        /// </summary>
        public static bool ServiceStarted(string host, string userName, string password, string serviceName)
        {
            WMIConnection conn = null;
            bool flag = false;
            try
            {
                conn = new WMIConnection(host, "root\\cimv2", userName, password);
                flag = ServiceStarted(conn, serviceName);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Disconnect();
                    conn = null;
                }
            }
            return flag;
        }

        /// <summary>
        /// Wraps the connection overload with a per-call connection and passes param through
        /// unchanged.
        /// </summary>
        public static void StartService(string host, string userName, string password, string serviceName, Hashtable param)
        {
            WMIConnection conn = null;
            try
            {
                conn = new WMIConnection(host, "root\\cimv2", userName, password);
                StartService(conn, serviceName, param);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Disconnect();
                    conn = null;
                }
            }
        }

        public static void StartService(WMIConnection conn, string serviceName, Hashtable param)
        {
        }

        /// <summary>
        /// The same connect, delegate and disconnect wrapper as StartService, without a parameter
        /// table.
        /// </summary>
        public static void StopService(string host, string userName, string password, string serviceName)
        {
            WMIConnection conn = null;
            try
            {
                conn = new WMIConnection(host, "root\\cimv2", userName, password);
                StopService(conn, serviceName);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Disconnect();
                    conn = null;
                }
            }
        }

        public static void StopService(WMIConnection conn, string serviceName)
        {
        }
    }
}
