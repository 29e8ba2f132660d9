using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using dradaria.agent.framework;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.StateEvaluation;
using dradaria.agent.framework.util;
using dradaria.agent.Lwt;
using log4net;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// The machine the EDR module (005) looks at: the services file (SERVICES_FILE) in a folder of its
    /// own, and the discovery helper stand-in (stubs/LwtEdrModule, copied beside the tests) in the
    /// agent's temp folder, where the module runs it. All are put back on Dispose.
    /// </summary>
    internal sealed class EdrMachine : IDisposable
    {
        public static readonly string Helper = Path.Combine(Utility.GetTempFolder(), "msp-lwt-edr-module.exe");
        public static readonly string DiscoveryFile = Path.Combine(Utility.GetTempFolder(), "msp_lwt_edr_discovery.json");
        private readonly string saved = Environment.GetEnvironmentVariable("SERVICES_FILE");
        private readonly string services = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");

        public EdrMachine(string service, bool helper = true)
        {
            Directory.CreateDirectory(Utility.GetTempFolder());
            File.Delete(DiscoveryFile);
            if (helper)
                File.Copy(Path.Combine(Utility.GetBinFolder(), "msp-lwt-edr-module.exe"), Helper, true);
            Services = service;
            Environment.SetEnvironmentVariable("SERVICES_FILE", services);
        }

        public string Services
        {
            set { File.WriteAllText(services, "<Services><Service Name='wuauserv' Status='Running' />" + value + "</Services>"); }
        }

        public static string Agent(string agentId, bool rebootRequired)
        {
            return "<Service Name='SentinelOne' Status='Running' StartType='Automatic' Version='23.4.1' AgentId='" + agentId
                + "' ConsoleUrl='https://console.test' RebootRequired='" + (rebootRequired ? "true" : "false") + "' />";
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SERVICES_FILE", saved);
            File.Delete(services);
            File.Delete(Helper);
            File.Delete(DiscoveryFile);
        }
    }

    /// <summary>
    /// The EDR status module loaded and run as the agent host runs a task (examples/AgentHost): the
    /// module from the server's module list; its status reports go to the management server stand-in.
    /// </summary>
    [Collection("ServerLink")]
    public class LwtTests
    {
        private static readonly AgentLog Log = new AgentLog(LogManager.GetLogger(typeof(LwtTests)));
        private readonly ManagementServerFixture server;

        public LwtTests(ManagementServerFixture server)
        {
            this.server = server;
        }

        private static DTOResponse Execute(Hashtable parameters)
        {
            Assert.True(ServiceToDllMap.Instance.UpdateModuleMap(ServerProxy.Instance.ListModules()));
            Assembly module = Assembly.LoadFrom(Path.Combine(Utility.GetBinFolder(), ServiceToDllMap.Instance.getFileName(310)));
            DTORequest request = new DTORequest(new Random().Next(100000, 1000000), 310, parameters, new Dictionary<string, ThresholdParams>());
            return ((NBaseModule)Activator.CreateInstance(module.GetType(ServiceToDllMap.Instance.getClassName(310), true))).Execute(request);
        }

        private void ListModule()
        {
            File.WriteAllText(Path.Combine(server.Folder, "ModuleListAll.xml"), "<ArrayOfT_MMS_Module><T_MMS_Module><ServiceID>310</ServiceID>"
                + "<Filename>LwtModule.dll</Filename><Classname>dradaria.agent.Lwt.LwtModule</Classname></T_MMS_Module></ArrayOfT_MMS_Module>");
        }

        [Fact]
        public void AnEdrTaskStoresInstalledWhenTheAgentsServiceIsThereAndNotInstalledWhenItIsNot()
        {
            ListModule();
            using (EdrMachine machine = new EdrMachine(EdrMachine.Agent("a1", false)))
            {
                Assert.Null(Execute(new Hashtable { { "integrationCode", "MSP_LWT_S1" } }));
                Assert.Equal("Installed", ApplianceConfig.Instance.LwtS1Status);

                machine.Services = "";
                Assert.Null(Execute(new Hashtable { { "integrationCode", "MSP_LWT_S1" } }));
                Assert.Equal("NotInstalled", ApplianceConfig.Instance.LwtS1Status);
            }
        }

        [Fact]
        public void ATaskWithoutTheEdrIntegrationCodeLeavesTheStoredStatusAlone()
        {
            ListModule();
            using (new EdrMachine(EdrMachine.Agent("a1", false)))
            {
                ApplianceConfig.Instance.LwtS1Status = "PendingInstallation";
                Assert.Null(Execute(new Hashtable()));
                Assert.Null(Execute(new Hashtable { { "integrationCode", "MSP_LWT_OTHER" } }));
                Assert.Equal("PendingInstallation", ApplianceConfig.Instance.LwtS1Status);
                Assert.False(File.Exists(EdrMachine.DiscoveryFile));
            }
        }

        /// <summary>
        /// The helper missing is a failed launch: Unknown, not NotInstalled.
        /// </summary>
        [Fact]
        public void WithTheHelperMissingTheStatusIsUnknown()
        {
            ListModule();
            using (new EdrMachine("", false))
            {
                ApplianceConfig.Instance.LwtS1Status = "Installed";
                Assert.Null(Execute(new Hashtable { { "integrationCode", "MSP_LWT_S1" } }));
                Assert.Equal("Unknown", ApplianceConfig.Instance.LwtS1Status);
                Assert.Equal(InstallStatus.Unknown, new EDRStatusHandler().CheckAndSendStatusData());
            }
        }

        /// <summary>
        /// An agent that waits for a reboot is reported with its details; the helper's next discovery,
        /// after the agent is gone, changes the file that the report saved.
        /// </summary>
        [Fact]
        public void SendsTheComponentStatusToTheServerAndSeesTheDiscoveryFileChangeAfterASave()
        {
            string agentId = Guid.NewGuid().ToString("N");
            using (EdrMachine machine = new EdrMachine(EdrMachine.Agent(agentId, true)))
            {
                ILwtEDRStatusHandler handler = new EDRStatusHandler();
                Assert.Equal(InstallStatus.RebootRequired, handler.CheckAndSendStatusData());

                string received = Directory.GetFiles(Path.Combine(server.Folder, "received"), "ComponentStatusUpdate_*.xml").Single(f => File.ReadAllText(f).Contains(agentId));
                // The call is SOAP-encoded: each T_Config's Values is a reference to an array.
                XDocument call = XDocument.Load(received);
                Dictionary<string, XElement> ids = call.Descendants().Where(e => e.Attribute("id") != null).ToDictionary(e => "#" + (string)e.Attribute("id"));
                Dictionary<string, string> sent = call.Descendants().Where(e => e.Name.LocalName == "Values")
                    .ToDictionary(e => e.Parent.Elements().First().Value, e => ids[(string)e.Attribute("href")].Value);
                Assert.Equal(new Dictionary<string, string> { { "install_status", "RebootRequired" }, { "status_details", "Reboot required after install" },
                    { "third_party_version", "23.4.1" }, { "third_party_agent_id", agentId }, { "go_module_version", "1.0.0" }, { "reboot_required", "true" },
                    { "console_url", "https://console.test" } }, sent);
                Assert.Equal("RebootRequired", ApplianceConfig.Instance.LwtS1Status);
                Assert.False(handler.IsChangedDiscoveryFile());

                machine.Services = "";
                string location;
                ((ILwtStatusHandler)handler).ExecuteGolangCmd(((EDRStatusHandler)handler).GetCheckStatusCmd(out location), Log);
                Assert.True(handler.IsChangedDiscoveryFile());
            }
        }
    }
}
