/*
 * Gathers Active Directory facts about the machine's current domain and returns them as CIM tables
 * in a T_CimHolder. GetAssetDiscoData looks up the domain first and returns an empty holder if
 * that lookup fails. Each later lookup (server check, parent, root, NetBIOS name, domain
 * controller) sits in its own try, so one failure drops only its own value. The static firstScan
 * and previousIsADServer flags are shared by all instances and decide whether the domain and
 * domain-controller tables are emitted at all. NADomainBuilder lets the factory create the scanner
 * for the ADDomain collector type.
 */
using System;
using System.Collections.Generic;
using dradaria.agent.framework.AssetDiscovery;
using dradaria.agent.framework.serverproxy;
using System.Net;
using System.Net.Sockets;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// NADomainScanner - scans AD information if available
    /// </summary>
    public class NADomainScanner : BaseAssetCollector
    {
        private static readonly AgentLog Logger = AgentLog.GetLogger(AgentLog.LoggerType.LocalAssetDiscovery);
        /// <summary>
        /// Static, so it is true only for the first scan in the process, across all instances. The
        /// finally block of GetAssetDiscoData clears it even when the scan ends early.
        /// </summary>
        private static bool firstScan = true;
        /// <summary>
        /// Holds the previous scan's AD-server result, so a change in either direction forces the
        /// tables to be sent again.
        /// </summary>
        private static bool previousIsADServer = false;

        /// <summary>
        /// Factory hook: reports ADDomain as its collector type and hands out a new scanner on each
        /// BuildAssetCollector call.
        /// </summary>
        public class NADomainBuilder : IAssetCollectorBuilder
        {
            public AssetDiscoFactory.AssetCollectorType CollectorType
            {
                get { return AssetDiscoFactory.AssetCollectorType.ADDomain; }
            }

            public IAssetCollector BuildAssetCollector()
            {
                return new NADomainScanner();
            }
        }

        /// <summary>
        /// The base type is the one the builder reports, ADDomain.
        /// </summary>
        public NADomainScanner()
            : base(AssetDiscoFactory.AssetCollectorType.ADDomain)
        {
        }

        /// <summary>
        /// Failures inside the scan are logged rather than thrown, and whatever rows were collected
        /// up to that point are returned.
        /// </summary>
        public override T_CimHolder GetAssetDiscoData()
        {
            Logger.Debug(@"NADomainScanner.GetAssetDiscoData ***START***");
            List<T_CimData> listCimdata = new List<T_CimData>();
            bool IsADServer = false;
            try
            {
                // Holds the columns of the single domain row. Each later step adds its key only
                // when its own lookup succeeds.
                var cimDomainData = new Dictionary<string, string>();
                System.DirectoryServices.ActiveDirectory.Domain domain = null;
                string objectSid = null;
                string guid = null;
                try
                {
                    // GetCurrentDomain throws when the machine is not in a reachable domain. Every
                    // later step needs this domain, hence the early return in the catch.
                    domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain();
                    CimHelper.AddDataValue(cimDomainData, "domainname", domain.Name);

                    objectSid = ADUtil.GetDomainProperty(domain, ADUtil.DomainProperty.objectSid, Logger);
                    CimHelper.AddDataValue(cimDomainData, "domainsid", objectSid);

                    guid = ADUtil.GetDomainProperty(domain, ADUtil.DomainProperty.Guid, Logger);
                    CimHelper.AddDataValue(cimDomainData, "domainguid", guid);
                }
                catch (Exception e1)
                {
                    // The return below still passes through the outer finally, so this failed scan
                    // counts as the first scan and records false for the server check.
                    if(Logger.IsWarnEnabled)
                        Logger.WarnFormat(@"NADomainScanner.GetAssetDiscoData - AD Domain caught exception: {0}", e1.Message);

                    //no point continuing anymore
                    return new T_CimHolder(listCimdata.ToArray());
                }

                //check if Endpoint is AD Server
                try
                {
                    var hostDom = Dns.GetHostEntry(Dns.GetHostName());
                    var resolved = Dns.GetHostEntry(domain.Name);
                    foreach (IPAddress ipHost in hostDom.AddressList)
                    {
                        if (ipHost.AddressFamily == AddressFamily.InterNetwork)
                        {
                            foreach (IPAddress ipRes in resolved.AddressList)
                            {
                                if (ipRes.AddressFamily == AddressFamily.InterNetwork && ipHost.Equals(ipRes))
                                {
                                    IsADServer = true;
                                    // Leaves only the inner loop; the outer loop keeps running but
                                    // can no longer change the result.
                                    break;
                                }
                            }
                        }
                    }

                    // Written only when both DNS lookups succeed. If either throws, the key is
                    // absent and IsADServer stays false.
                    CimHelper.AddDataValue(cimDomainData, "activedirectory", IsADServer.ToString());
                }
                catch (Exception e2)
                {
                    if (Logger.IsWarnEnabled)
                        Logger.WarnFormat(@"NADomainScanner.GetAssetDiscoData - AD Server caught exception: {0}", e2.Message);
                }

                try
                {
                    // Parent is null for a root domain, in which case no parentdomainguid is
                    // added.
                    var parentDomain = domain.Parent;
                    if (parentDomain != null)
                    {
                        var parentDomainguid = ADUtil.GetDomainProperty(parentDomain, ADUtil.DomainProperty.Guid, Logger);
                        CimHelper.AddDataValue(cimDomainData, "parentdomainguid", parentDomainguid);
                    }
                }
                catch (Exception e)
                {
                    if (Logger.IsWarnEnabled)
                        Logger.WarnFormat(@"NADomainScanner.GetAssetDiscoData-parent. Exception: {0}", e.Message);

                }

                try
                {
                    // Walks up the Parent chain from the current domain, so a single-domain forest
                    // reports its own GUID as rootdomainguid. If the assignment inside the loop
                    // throws, the walk stops at the last domain reached. A throw from the loop
                    // condition or the GUID lookup falls to the catch below.
                    System.DirectoryServices.ActiveDirectory.Domain rootDomain = domain;

                    while (rootDomain.Parent != null)
                    {
                        try
                        {
                            rootDomain = rootDomain.Parent;
                        }
                        catch
                        {
                            break;
                        }
                    }
                    var rootDomainGuid = ADUtil.GetDomainProperty(rootDomain, ADUtil.DomainProperty.Guid, Logger);
                    CimHelper.AddDataValue(cimDomainData, "rootdomainguid", rootDomainGuid);
                }
                catch (Exception e)
                {
                    // On failure this step still calls AddDataValue for rootdomainguid, with an
                    // empty value, whereas the parent and NetBIOS steps add nothing when they
                    // fail.
                    CimHelper.AddDataValue(cimDomainData, "rootdomainguid", "");
                    if (Logger.IsWarnEnabled)
                        Logger.WarnFormat(@"NADomainScanner.GetAssetDiscoData-root. Exception: {0}", e.Message);
                }

                try
                {
                    // Uses the domain from the first step; if this throws, netbiosname is left
                    // out.
                    var netBiosName = ADUtil.GetNetBoisName(domain);
                    CimHelper.AddDataValue(cimDomainData, "netbiosname", netBiosName);
                }
                catch (Exception e4)
                {
                    if (Logger.IsWarnEnabled)
                        Logger.WarnFormat(@"NADomainScanner.GetAssetDiscoData-bios. Exception: {0}", e4.Message);
                }

                // Rows for the domaincontroller table: at most one, for the controller that
                // FindDomainController returns.
                var domainControllerData = new List<Dictionary<string, string>>();
                // Tables are sent when the machine is a domain controller, on the first scan in
                // the process, or when the server check differs from last time. For example, a
                // member workstation sends them on its first scan, then returns an empty holder
                // until it becomes or stops being a domain controller.
                if(IsADServer || firstScan || previousIsADServer != IsADServer)
                {
                    try
                    {
                        // A separate row for the domaincontroller table, repeating the name, GUID
                        // and SID read in the first step.
                        var domainData = new Dictionary<string, string>();
                        CimHelper.AddDataValue(domainData, "domainname", domain.Name);
                        CimHelper.AddDataValue(domainData, "domainguid", guid);
                        CimHelper.AddDataValue(domainData, "domainsid", objectSid);

                        var domainController = domain.FindDomainController();
                        var serverguid = ADUtil.GetDomainControllersGuid(domain, domainController, Logger);
                        // serverguid goes into the domain row, not the controller row. If this
                        // block throws before here, the domain row is sent without it.
                        CimHelper.AddDataValue(cimDomainData, "serverguid", serverguid);

                        CimHelper.AddDataValue(domainData, "fqdn", domainController.Name);
                        // The one controller found is always marked primary.
                        CimHelper.AddDataValue(domainData, "isprimary", "True");
                        domainControllerData.Add(domainData);
                        // The domaincontroller table is added only if every step above succeeds. A
                        // failure here still lets the domain table below be added.
                        CimHelper.AddCimDataTable(listCimdata, "domaincontroller", ADDomainController.FIELDS,
                            ADDomainController.KEYS, domainControllerData.ToArray(), false);
                    }
                    catch (Exception ex)
                    {
                        if (Logger.IsErrorEnabled)
                            Logger.ErrorFormat(@"NADomainScanner.GetAssetDiscoData FindDomainController Exception: {0}", ex.Message);
                    }

                    // Sits outside the inner try, so the domain table is sent whenever this branch
                    // runs, even if the controller lookup failed.
                    CimHelper.AddCimDataTable(listCimdata, "domain", ADDomain.FIELDS, ADDomain.KEYS, cimDomainData);

                }
            }
            catch (Exception ex)
            {
                if(Logger.IsWarnEnabled)
                    Logger.WarnFormat(@"NADomainScanner.GetAssetDiscoData. Exception: {0}", ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the early return, so the next call compares
                // against this scan's outcome.
                firstScan = false;
                previousIsADServer = IsADServer;
                Logger.Debug(@"NADomainScanner.GetAssetDiscoData ***END***");
            }
            return new T_CimHolder(listCimdata.ToArray());
        }
    }
}
