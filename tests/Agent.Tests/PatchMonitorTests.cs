using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using dradaria.agent.framework;
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.StateEvaluation;
using dradaria.agent.framework.util;
using dradaria.agent.module.PatchMonitoringModule;
using Microsoft.Win32;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// The machine PatchMonitor (006) looks at: the update catalog its scanner reads (WUA_CATALOG),
    /// the services (SERVICES_FILE) and a Windows folder (windir), in a folder of its own; the patch
    /// settings (config/PatchConfig.xml), approvals and third-party catalogue are the agent's own
    /// files. All are put back on Dispose.
    /// </summary>
    internal sealed class PatchMachine : IDisposable
    {
        public static readonly string PatchConfig = Path.Combine(Utility.GetConfigFolder(), "PatchConfig.xml");
        public static readonly string ThirdPartyCatalogue = Path.Combine(Utility.GetPatchManagementFolder(), "ThirdPartyApplications.xml");
        private static readonly string[] Variables = { "WUA_CATALOG", "SERVICES_FILE", "windir" };
        private readonly Dictionary<string, string> saved = Variables.ToDictionary(v => v, Environment.GetEnvironmentVariable);
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public PatchMachine(string updates, string wuauserv)
        {
            Directory.CreateDirectory(Utility.GetPatchManagementFolder());
            Directory.CreateDirectory(Path.Combine(folder, "Windows"));
            File.WriteAllText(Path.Combine(folder, "catalog.xml"), "<Catalog>" + updates + "</Catalog>");
            File.WriteAllText(Path.Combine(folder, "services.xml"), "<Services><Service Name='wuauserv' Status='" + wuauserv + "' StartType='Manual' /></Services>");
            Environment.SetEnvironmentVariable("WUA_CATALOG", Path.Combine(folder, "catalog.xml"));
            Environment.SetEnvironmentVariable("SERVICES_FILE", Path.Combine(folder, "services.xml"));
            Environment.SetEnvironmentVariable("windir", Path.Combine(folder, "Windows"));
        }

        public string Services
        {
            get { return File.ReadAllText(Path.Combine(folder, "services.xml")); }
        }

        public static string Update(string id, string title, DateTime date, string classification)
        {
            return string.Format("<Update Id='{0}' Title='{1}' Date='{2:s}Z'><Category Name='{3}' Type='UpdateClassification' /></Update>", id, title, date, classification);
        }

        public void Dispose()
        {
            foreach (var variable in saved)
                Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            File.Delete(PatchConfig);
            File.Delete(Approvals.PatchApprovalFile);
            File.Delete(ThirdPartyCatalogue);
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// PatchMonitor loaded and run as the agent host runs a task (examples/AgentHost): its module
    /// from the server's module list, its result through ThresholdEngine and DataSender to the
    /// management server stand-in. The SIS metadata files are served by the stand-in too.
    /// </summary>
    [Collection("ServerLink")]
    public class PatchMonitorHostTests
    {
        private readonly ManagementServerFixture server;

        public PatchMonitorHostTests(ManagementServerFixture server)
        {
            this.server = server;
        }

        internal static string Received(string folder, int taskId)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < end)
            {
                string file = Directory.GetFiles(folder, "TaskSubmitWithState_*.xml").FirstOrDefault(f => Regex.IsMatch(File.ReadAllText(f), "<TaskID[^>]*>" + taskId + "</TaskID>"));
                if (file != null)
                    return file;
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void ReportsMissingPatchesByCategoryApprovalAndAgeWithTheRebootFlagAndSchedulesToTheServer()
        {
            DateTime old = DateTime.UtcNow.AddDays(-100), recent = DateTime.UtcNow.AddDays(-10);
            string sis = Path.Combine(server.Folder, "sis", "WindowsUpdateClient");
            Directory.CreateDirectory(sis);
            File.WriteAllText(Path.Combine(sis, "LatestWUC.xml"), "<WUCMetadata><Version>7.6.7601.24436</Version><KB>4474419</KB></WUCMetadata>");
            File.WriteAllText(Path.Combine(sis, "WindowsUpdateAgents.xml"), "<WindowsUpdateAgents><PatchPrerequisite><ReleaseDate>2019-01-01T00:00:00</ReleaseDate>"
                + "<KBNumber>KB3138612</KBNumber><Version>7.6.7601.23453</Version></PatchPrerequisite></WindowsUpdateAgents>");
            File.WriteAllText(Path.Combine(server.Folder, "ModuleListAll.xml"), "<ArrayOfT_MMS_Module><T_MMS_Module><ServiceID>300</ServiceID>"
                + "<Filename>PatchMonitoringModule.dll</Filename><Classname>dradaria.agent.module.PatchMonitoringModule.PatchMonitor</Classname></T_MMS_Module></ArrayOfT_MMS_Module>");
            ApplianceConfig.Instance.SISServerURL = "http://127.0.0.1:" + ServerConfig.Instance.Port + "/sis";
            ApprovalsMngr.Instance.InstallSchedule = false;
            int taskId = new Random().Next(100000, 1000000);
            using (new PatchMachine(PatchMachine.Update("s1", "Security update", old, "Security Updates") + PatchMachine.Update("c1", "Critical update", recent, "Critical Updates")
                + PatchMachine.Update("d1", "Driver update", recent, "Drivers") + "<Update Id='i1' Title='Installed' Date='2024-01-09T00:00:00Z' Installed='1' />", "Running"))
            {
                File.WriteAllText(PatchMachine.PatchConfig, "<?xml version='1.0'?><PatchConfig><PatchManagementEnabled>true</PatchManagementEnabled>"
                    + "<ThirdPartyPatchManagementEnabled>true</ThirdPartyPatchManagementEnabled><PendingReboot>1</PendingReboot><ProbeCacheTimeoutInMins>30</ProbeCacheTimeoutInMins>"
                    + "<DownloadSource>probe1</DownloadSource><NextDetection>2030-01-02 03:04:05</NextDetection><NextInstall>2030-01-03 22:00:00</NextInstall></PatchConfig>");
                File.WriteAllText(Approvals.PatchApprovalFile, "<Approvals><ApprovalsList>" + string.Concat(new[] { "s1", "d1", "tp1" }.Select(
                    id => "<Metric><Guid>" + id + "</Guid><Approval>Install</Approval><CurrentState>OnSchedule</CurrentState></Metric>")) + "</ApprovalsList></Approvals>");
                File.WriteAllText(PatchMachine.ThirdPartyCatalogue, "<Applications dateFormat='invariant'><Vendor Name='Vendor One'><Application Vendor='v1' Product_Name='Viewer' "
                    + "Product_GUID='prod-tp1' Name='Viewer' Title='Viewer' Description='' InstalledVersion='1.2' LatestVersion='1.10' EULA='' InfoURL='' RestartBehaviour='False' "
                    + "Removeable='True' MustBeInstalledExclusively='False' installer='tp1' installer_url='http://download/tp1.exe' installer_filename='tp1.exe' installer_size='100' "
                    + "installer_platform='64' DateInstalled='' DateReleased='" + recent.ToString("M/d/yyyy", CultureInfo.InvariantCulture) + "' superseding='' languagesSupported='en' RegistryKeyName='' /></Vendor></Applications>");
                try
                {
                    Assert.True(ServiceToDllMap.Instance.UpdateModuleMap(ServerProxy.Instance.ListModules()));
                    Assembly module = Assembly.LoadFrom(Path.Combine(Utility.GetBinFolder(), ServiceToDllMap.Instance.getFileName(300)));
                    DTORequest request = new DTORequest(taskId, 300, new Hashtable { { "Patch_Type_List", "Security Updates,Critical Updates,Drivers" }, { "age_limit", "30" } },
                        new Dictionary<string, ThresholdParams>());
                    DTOResponse response = ((NBaseModule)Activator.CreateInstance(module.GetType(ServiceToDllMap.Instance.getClassName(300), true))).Execute(request);
                    new ThresholdEngine().ProcessCooked(request, response);
                    DataSender.getInstance().EnqueueForSubmit(response, taskId);
                }
                finally
                {
                    ApplianceConfig.Instance.SISServerURL = null;
                    using (RegistryKey autoUpdate = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update", true))
                        autoUpdate?.DeleteValue("NextDetectionTime", false);
                }
            }

            string received = Received(Path.Combine(server.Folder, "received"), taskId);
            Assert.NotNull(received);
            Dictionary<string, string> cooked = XDocument.Load(received).Descendants().Where(e => e.Name.LocalName == "ScanDetail")
                .ToDictionary(e => e.Value, e => ((XElement)e.NextNode).Value);
            Assert.Equal(new[] { "3", "1", "1", "0", "1", "1", "0", "1", "0" },
                new[] { "PATCH_MISSING_COUNT", "PATCH_MISSING_SECURITY_COUNT", "PATCH_MISSING_DRIVER_COUNT", "PATCH_MISSING_CRITICAL_COUNT", "THIRDPARTY_MISSING_COUNT",
                    "PATCH_NOT_APPROVED_CRITICAL_COUNT", "PATCH_NOT_APPROVED_SECURITY_COUNT", "PATCH_BY_AGE_COUNT", "THIRDPARTY_NOT_APPROVED_COUNT" }.Select(k => cooked[k]));
            Assert.Equal("s1<*>Security update<*><*>Not Installed", cooked["PATCH_MISSING_SECURITY_DETAILS"]);
            Assert.Equal("d1<*>Driver update<*><*>Not Installed", cooked["PATCH_MISSING_DRIVER_DETAILS"]);
            Assert.Equal("c1<*>Critical update<*><*>Not Installed", cooked["PATCH_NOT_APPROVED_CRITICAL_DETAILS"]);
            Assert.Equal("tp1<*>Viewer (x64) 1.10<*><*>Not Installed", cooked["THIRDPARTY_MISSING_DETAILS"]);
            Assert.Equal("s1<*>Security update<*>100", cooked["PATCH_MISSING_BY_AGE_DETAILS"]);
            Assert.Equal(new[] { "1", "2030-01-02 03:04:05", "2030-01-03 22:00:00", "Microsoft Updates: Probe probe1 | 3rd Party Updates: Probe probe1" },
                new[] { cooked["REBOOT_REQUIRED"], cooked["NEXT_SCAN_SCHEDULE"], cooked["NEXT_INSTALLATION_SCHEDULE"], cooked["PATCH_DOWNLOAD_SOURCE"] });
            Assert.Equal(new[] { "", "7.6.7601.24436", "KB4474419", "7.6.7601.23453", "KB3138612" },
                new[] { "INSTALLED_VERSION", "LATEST_VERSION", "LATEST_KB", "MANAGED_VERSION", "MANAGED_KB" }.Select(k => cooked["WINDOWS_UPDATE_CLIENT_" + k]));
        }
    }

    /// <summary>
    /// PatchMonitor's answers when the Windows Update service is stopped, the scan fails or the task
    /// lacks its patch types. They set the process's environment, so they run alone.
    /// </summary>
    [Collection("ProcessEnvironment")]
    public class PatchMonitorTests
    {
        private static T_Data Execute(Hashtable parameters)
        {
            return new PatchMonitor().Execute(new DTORequest(4711, 300, parameters, new Dictionary<string, ThresholdParams>())).GetData()[0];
        }

        [Fact]
        public void StartsAStoppedWindowsUpdateServiceAndScans()
        {
            using (var machine = new PatchMachine(PatchMachine.Update("s1", "Security update", DateTime.UtcNow, "Security Updates"), "Stopped"))
            {
                T_Data data = Execute(new Hashtable { { "Patch_Type_List", "Security Updates" } });

                Assert.Null(data.ErrorMessage);
                Assert.Equal("1", data.Cooked.Single(c => c.ScanDetail == "PATCH_MISSING_SECURITY_COUNT").CookedData);
                Assert.Contains("Status=\"Running\"", machine.Services);
            }
        }

        /// <summary>
        /// An update without its date fails the scan with an error that is no COM error, so there is
        /// no second attempt; the error is kept where PatchMonitor reads the last scan error.
        /// </summary>
        [Fact]
        public void AnswersTheScanErrorAs201AndKeepsItAsTheWuaError()
        {
            using (new PatchMachine("<Update Id='s1' Title='Security update' />", "Running"))
            {
                T_Data data = Execute(new Hashtable { { "Patch_Type_List", "Security Updates" } });

                Assert.StartsWith("201 Value cannot be null.", data.ErrorMessage);
                Assert.StartsWith("Value cannot be null.", DiscoveryConfig.Instance.WuaError);
            }
        }

        [Fact]
        public void AnswersATaskWithoutPatchTypesAs102()
        {
            Assert.Equal("102 Missing patch type list parameter", Execute(new Hashtable { { "age_limit", "30" } }).ErrorMessage);
        }
    }
}
