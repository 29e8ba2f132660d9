using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using System.Net;
using System.Management;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Directory helpers. Most catch every exception, log it at debug level only, and return a
    /// default of false, null or "". Exceptions from the enumeration, password and NetBIOS helpers
    /// are not caught.
    /// </summary>
    public class ADUtil
    {
        public enum DomainProperty
        {
            Guid = 0,
            Name,
            objectSid,
        }

        public static ArrayList EnumerateDomains()
        {
            ArrayList esiDomainList = new ArrayList();

            Forest currentForest = Forest.GetCurrentForest();
            DomainCollection myDomains = currentForest.Domains;

            foreach (Domain domain in myDomains)
                esiDomainList.Add(domain.Name);

            return esiDomainList;
        }

        public static ArrayList EnumerateDomainControllers()
        {
            ArrayList adDomainControllerList = new ArrayList();

            Domain domain = Domain.GetCurrentDomain();

            foreach (DomainController domainController in domain.DomainControllers)
            {
                adDomainControllerList.Add(domainController.Name);
            }
            return adDomainControllerList;
        }

        public static bool IsDomainController(
                AgentLog logger)
        {
            bool isDC = false;

            try
            {
                // Resolves the local host's DNS name. It must match a controller's name, or its
                // first label, ignoring case, or the result is false.
                string localHost = Dns.GetHostEntry("localhost").HostName;

                Domain domain = Domain.GetComputerDomain();
                DomainControllerCollection dcc = domain.DomainControllers;
                foreach (DomainController dc in dcc)
                {
                    if (string.Equals(dc.Name, localHost, StringComparison.OrdinalIgnoreCase) ||
                        (dc.Name != null && dc.Name.StartsWith(localHost + ".", StringComparison.OrdinalIgnoreCase)))
                    {
                        isDC = true;
                        break;
                    }
                }

            }
            catch (Exception exc)
            {
                if ((logger != null) && (logger.IsDebugEnabled))
                {
                    logger.DebugFormat(
                            "{0}.{1}. Exception: {2}",
                            "ADUtil",
                            "isDomainController",
                            exc.Message);
                }
            }

            return isDC;
        }

        public static string GetDomainProperty(
                Domain domain,
                DomainProperty domainProperty,
                AgentLog logger)
        {
            string propertyValue = null;

            try
            {
                using (DirectoryEntry rootdomainEntry = domain.GetDirectoryEntry())
                {
                    switch (domainProperty)
                    {
                        case DomainProperty.Guid:
                            propertyValue = rootdomainEntry.Guid.ToString();
                            break;
                        case DomainProperty.Name:
                            propertyValue = rootdomainEntry.Name;
                            break;
                        case DomainProperty.objectSid:
                            // objectSid is read as binary. A missing attribute yields null, the
                            // constructor throws, and the method returns null.
                            byte[] sid = (byte[])rootdomainEntry.Properties["objectSid"].Value;
                            SecurityIdentifier sidObj = new SecurityIdentifier(sid, 0);
                            propertyValue = sidObj.Value;
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                if ((logger != null) && (logger.IsDebugEnabled))
                {
                    logger.DebugFormat(
                            "{0}.{1}. Exception: {2}",
                            "ADUtil",
                            "GetDomainProperty",
                            exc.Message);
                }
            }
            return propertyValue;
        }

        public static string GetDomainControllersGuid(
                Domain domain,
                DomainController domainController,
                AgentLog logger)
        {
            string dcGuid = "";
            try
            {
                // When the domain name occurs after index 0, the text before it, minus the
                // separating dot, is the controller's CN. Example: "dc1.corp.local" in
                // "corp.local" gives "dc1".
                int indexOf = domainController.Name.IndexOf(domain.Name);
                string ldapPath =
                    string.Format("LDAP://{0}/OU=Domain Controllers", domain.Name);
                if (indexOf > 0)
                {
                    string dcHost = domainController.Name.Substring(0, indexOf - 1);
                    ldapPath =
                        string.Format(
                            "LDAP://{0}/CN={1},OU=Domain Controllers",
                            domain.Name,
                            dcHost);
                }
                char[] splitter = { '.' };
                // Each label of the DNS name becomes a DC component. Example: "corp.local" gives
                // ",DC=corp,DC=local".
                string[] domainNames = domain.Name.Split(splitter);
                foreach (string name in domainNames)
                {
                    ldapPath += ",DC=" + name;
                }

                using (System.DirectoryServices.DirectoryEntry entry =
                        new System.DirectoryServices.DirectoryEntry(ldapPath))
                {
                    byte[] objectGuid = (byte[])entry.Properties["objectGuid"].Value;
                    // objectGuid is read as 16 bytes in Guid byte order, so the string matches the
                    // directory's own GUID text.
                    System.Guid gGuid = new System.Guid(objectGuid);
                    dcGuid = gGuid.ToString();
                }
            }
            catch (Exception exc)
            {
                if ((logger != null) && (logger.IsDebugEnabled))
                {
                    logger.DebugFormat(
                            "{0}.{1}. Exception: {2}",
                            "ADUtil",
                            "GetDomainControllersGuid",
                            exc.Message);
                }
            }
            return dcGuid;
        }

        public static TimeSpan GetTimeRemainingUntilPasswordExpiration(string domain, string userName)
        {
            using (var entry = new DirectoryEntry(String.Format("WinNT://{0}/{1},user", domain, userName)))
            {
                // Both WinNT values are in seconds. First throws if a property is absent. The
                // result is negative once the password has expired.
                var maxPasswordAge = (int)entry.Properties.Cast<PropertyValueCollection>().First(p => p.PropertyName == "MaxPasswordAge").Value;
                var passwordAge = (int)entry.Properties.Cast<PropertyValueCollection>().First(p => p.PropertyName == "PasswordAge").Value;
                return TimeSpan.FromSeconds(maxPasswordAge) - TimeSpan.FromSeconds(passwordAge);
            }
        }

        public static TimeSpan[] GetMaxPasswordAge(String DomainPath)
        {
            using (DirectoryEntry entry = new DirectoryEntry(DomainPath))
            {
                List<TimeSpan> results = new List<TimeSpan>();
                // FindAll without a filter returns every object under DomainPath. Only objects
                // carrying maxPwdAge add an entry, so the array may be empty or hold several
                // values.
                DirectorySearcher mySearcher = new DirectorySearcher(entry);
                foreach (SearchResult result in mySearcher.FindAll())
                {
                    if (result.Properties.Contains("maxPwdAge"))
                    {
                        // maxPwdAge is stored as a negative tick count, so the TimeSpans are
                        // normally negative. Example: -36288000000000 ticks is -42 days.
                        results.Add(TimeSpan.FromTicks((long)result.Properties["maxPwdAge"][0]));
                    }
                }
                return results.ToArray();
            }
        }

        public static string GetNetBoisName(Domain domain)
        {
            string netbois = "";
            using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://RootDSE"))
            // Cross-reference objects for all naming contexts live under CN=Partitions of the
            // configuration partition.
            using (DirectoryEntry partitions = new DirectoryEntry("LDAP://cn=Partitions," + rootDSE.Properties["configurationNamingContext"].Value))
            using (DirectoryEntry root = domain.GetDirectoryEntry())
            {
                string filter = "(&(objectCategory=crossRef)(ncName=" +
                    root.Path.Replace("LDAP://", string.Empty).Replace(domain.Name + "/", string.Empty) + "))";

                using (DirectorySearcher ds = new DirectorySearcher(partitions)
                {
                    Filter = filter,
                    SearchScope = SearchScope.Subtree,
                    PropertiesToLoad = { "nETBIOSName" }
                })
                using (SearchResultCollection flatResult = ds.FindAll())
                {
                    if (flatResult.Count != 0 )
                    {
                        // Only the first match is used. With no match the result stays "".
                        netbois = flatResult[0].Properties["nETBIOSName"][0].ToString();
                    }
                }
            }

            return netbois;
        }
    }
}
