using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using dradaria.agent.framework;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.StateEvaluation;
using dradaria.agent.framework.util;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// The remote execution module (007) loaded and run as the agent host runs a task: its module
    /// from the server's module list, the System Defense task on AMT devices (the stand-in's device
    /// files, AMT_DEVICES), each host's result and the task's result through DataSender to the
    /// management server stand-in.
    /// </summary>
    [Collection("ServerLink")]
    public class RemoteExecutionTests : IDisposable
    {
        private const int ServiceId = 5000;
        private readonly ManagementServerFixture server;
        private readonly string devices = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly string savedDevices = Environment.GetEnvironmentVariable("AMT_DEVICES");
        private readonly string[] savedCredentials = { CredentialsConfig.Instance.AMTUserName, CredentialsConfig.Instance.AMTPassword };
        private readonly int taskId = new Random().Next(100000, 1000000);

        public RemoteExecutionTests(ManagementServerFixture server)
        {
            this.server = server;
            DateTime end = DateTime.Now.AddSeconds(30);
            while (StatusMachine.Instance.Status != AgentStatus.Normal && DateTime.Now < end)
                Thread.Sleep(100);
            Environment.SetEnvironmentVariable("AMT_DEVICES", devices);
            CredentialsConfig.Instance.AMTUserName = "admin";
            CredentialsConfig.Instance.AMTPassword = "P@ssw0rd";
            File.WriteAllText(Path.Combine(server.Folder, "ModuleListAll.xml"), "<ArrayOfT_MMS_Module><T_MMS_Module><ServiceID>" + ServiceId + "</ServiceID>"
                + "<Filename>RemoteExecutionModule.dll</Filename><Classname>dradaria.agent.module.RemoteExecutionModule.RemoteExecution</Classname></T_MMS_Module></ArrayOfT_MMS_Module>");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("AMT_DEVICES", savedDevices);
            CredentialsConfig.Instance.AMTUserName = savedCredentials[0];
            CredentialsConfig.Instance.AMTPassword = savedCredentials[1];
            Directory.Delete(devices, true);
        }

        private void Device(string host, string policy)
        {
            File.WriteAllText(Path.Combine(devices, host + ".xml"), "<AmtDevice User='admin' Password='P@ssw0rd'>" + policy + "</AmtDevice>");
        }

        private XElement Policy(string host)
        {
            return XDocument.Load(Path.Combine(devices, host + ".xml")).Root.Element("SystemDefensePolicy");
        }

        /// <summary>
        /// The task's result, after the module has run it and DataSender has queued it.
        /// </summary>
        private T_RemoteExecutionTaskResult Run(string type, Hashtable parameters)
        {
            Assert.True(ServiceToDllMap.Instance.UpdateModuleMap(ServerProxy.Instance.ListModules()));
            Assembly module = Assembly.LoadFrom(Path.Combine(Utility.GetBinFolder(), ServiceToDllMap.Instance.getFileName(ServiceId)));
            DTORequest request = new DTORequest(taskId, ServiceId, parameters, new Dictionary<string, ThresholdParams>()) { RemoteExecutionType = type };
            DTOResponse response = ((NBaseModule)Activator.CreateInstance(module.GetType(ServiceToDllMap.Instance.getClassName(ServiceId), true))).Execute(request);
            DataSender.getInstance().EnqueueForSubmit(response, taskId);
            return response.getRemoteExeJobResult().Single();
        }

        /// <summary>
        /// The results the server received for the task, in arrival order: the task's status, then
        /// the device, message and status of its device result, if any.
        /// </summary>
        private string[][] Received(int count)
        {
            string[][] results = new string[0][];
            DateTime end = DateTime.Now.AddSeconds(30);
            while (results.Length < count && DateTime.Now < end)
            {
                Thread.Sleep(100);
                results = Directory.GetFiles(Path.Combine(server.Folder, "received"), "RemoteExecutionTaskSubmit_*.xml")
                    .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Split('_')[1]))
                    .Select(f => XDocument.Load(f).Descendants()).Where(e => e.Any(x => x.Name.LocalName == "RemoteExecutionTaskID" && x.Value == taskId.ToString()))
                    .Select(e => e.Where(x => x.Name.LocalName == "T_RemoteExecutionTaskResult" || x.Name.LocalName == "T_ActivityResult3")
                        .SelectMany(x => x.Name.LocalName == "T_ActivityResult3" ? new[] { x.Element("DeviceURI").Value, x.Element("Message").Value, x.Element("Status").Value }
                            : new[] { x.Element("Status").Value }).ToArray())
                    .ToArray();
            }
            return results;
        }

        [Fact]
        public void EnableSetsThePolicyOnEachHostAndTheServerGetsEachHostsResultThenTheCompletedTask()
        {
            Device("h1", "");
            Device("h2", "");

            T_RemoteExecutionTaskResult result = Run("SystemDefense", new Hashtable { { "Hosts", "h1;h2" }, { "Action", "enable" }, { "PolicyPrecedence", "5" }, { "AddressFilters", "192.168.1.20" } });

            Assert.Equal(new[] { "Completed", "" }, new[] { result.Status, result.StatusMessage });
            foreach (string host in new[] { "h1", "h2" })
            {
                Assert.Equal("5", (string)Policy(host).Attribute("Precedence"));
                Assert.Equal(new[] { "192.168.1.20" }, Policy(host).Elements("Allow").Select(a => (string)a.Attribute("Address")));
            }
            string[][] received = Received(3);
            Assert.Equal(new[] { "Running", "h1", "Running", "h2", "Completed" }, received.SelectMany(r => r.Take(2)));
            Assert.Equal(new[] { "Success", "Success" }, received.Take(2).Select(r => r[3]));
        }

        [Fact]
        public void DisableRemovesThePolicy()
        {
            Device("h1", "<SystemDefensePolicy Precedence='5'><Allow Address='192.168.1.20' /></SystemDefensePolicy>");

            T_RemoteExecutionTaskResult result = Run("SystemDefense", new Hashtable { { "Hosts", "h1" }, { "Action", "Disable" } });

            Assert.Equal("Completed", result.Status);
            Assert.Null(Policy("h1"));
        }

        /// <summary>
        /// A host that fails is reported as failed on its own; the task itself still completes.
        /// </summary>
        [Fact]
        public void AMissingHostFailsWithItsMessageAndTheTaskCompletes()
        {
            Device("h1", "");

            T_RemoteExecutionTaskResult result = Run("SystemDefense", new Hashtable { { "Hosts", "h1;h3" }, { "Action", "enable" } });

            Assert.Equal("Completed", result.Status);
            Assert.NotNull(Policy("h1"));
            string[][] received = Received(3);
            Assert.Equal(new[] { "Running", "h1", "Running", "h3", "Completed" }, received.SelectMany(r => r.Take(2)));
            Assert.Equal(new[] { "No AMT device answers at h3:16992", "Failed" }, received[1].Skip(2));
        }

        [Fact]
        public void WithoutAmtCredentialsTheTaskFailsWith201AndNoDeviceChanges()
        {
            Device("h1", "");
            CredentialsConfig.Instance.AMTPassword = null;

            T_RemoteExecutionTaskResult result = Run("SystemDefense", new Hashtable { { "Hosts", "h1" }, { "Action", "enable" } });

            Assert.Equal(new[] { "Failed", "201: AG_ERR_CIRC_019" }, new[] { result.Status, result.StatusMessage });
            Assert.Null(Policy("h1"));
            Assert.Equal(new[] { new[] { "Failed" } }, Received(1));
        }

        /// <summary>
        /// A parameter the task cannot take fails it before any device is touched: 101 for a missing
        /// one, 102 for an invalid one. A type without a task fails the same way.
        /// </summary>
        [Theory]
        [InlineData("SystemDefense", "Hosts=h1", "101: AG_ERR_DEF_002:Action")]
        [InlineData("SystemDefense", "Hosts=h1;Action=toggle", "102: AG_ERR_CIRC_021")]
        [InlineData("SystemDefense", "Hosts=h1;Action=enable;AddressFilters=192.168.1", "102: AG_ERR_INV_019")]
        [InlineData("SystemDefense", "Hosts=h1;Action=enable;PolicyPrecedence=101", "102: AG_ERR_REMO_012PolicyPrecedence")]
        [InlineData("PowerControl", "Hosts=h1;Action=enable", "102: Unsupported remote execution type: PowerControl")]
        public void AParameterOrTypeTheTaskCannotTakeFailsIt(string type, string parameters, string message)
        {
            Device("h1", "");
            Hashtable table = new Hashtable();
            foreach (string parameter in parameters.Split(';'))
                table[parameter.Split('=')[0]] = parameter.Split('=')[1];

            T_RemoteExecutionTaskResult result = Run(type, table);

            Assert.Equal(new[] { "Failed", message }, new[] { result.Status, result.StatusMessage });
            Assert.Null(Policy("h1"));
        }
    }
}
