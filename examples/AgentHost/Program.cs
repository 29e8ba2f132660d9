using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using log4net;
using dradaria.agent.framework;
using dradaria.agent.framework.cache;
using dradaria.agent.framework.Communication.APC;
using dradaria.agent.framework.Communication.APC.ServerSide;
using dradaria.agent.framework.Communication.SIS;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.StateEvaluation;
using dradaria.agent.framework.util;
using dradaria.agent.framework.xmpp;

namespace dradaria.agent.AgentHost
{
    /// <summary>
    /// The agent service's part for one task: starts the framework's services, loads the module
    /// that the server's module list gives for the service, runs the task, evaluates its result
    /// against the thresholds and submits it. With no arguments it runs the push channel.
    ///   AgentHost.exe serviceId taskId [name=value]... [threshold:ScanDetail=state:low:high]...
    ///                 [threshold:ScanDetail=state:[!]match|startWith|endWith|contain:text]...
    ///                 [type:RemoteExecutionType]
    /// </summary>
    public class Program
    {
        private static AgentLog Logger = new AgentLog(LogManager.GetLogger(typeof(Program)));

        public static int Main(string[] args)
        {
            if (args.Length == 0)
                return RunService();
            int serviceId = int.Parse(args[0]);
            int taskId = int.Parse(args[1]);
            Hashtable taskParameter = new Hashtable();
            Dictionary<string, ThresholdParams> thresholdParamList = new Dictionary<string, ThresholdParams>();
            string remoteExecutionType = null;
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i].StartsWith("type:"))
                {
                    remoteExecutionType = args[i].Substring(5);
                    continue;
                }
                int eq = args[i].IndexOf('=');
                if (!args[i].StartsWith("threshold:"))
                {
                    taskParameter[args[i].Substring(0, eq)] = args[i].Substring(eq + 1);
                    continue;
                }
                string scanDetail = args[i].Substring(10, eq - 10);
                string[] range = args[i].Substring(eq + 1).Split(new char[] { ':' }, 3);
                ThresholdParams thrdParams;
                if (!thresholdParamList.TryGetValue(scanDetail, out thrdParams))
                {
                    thrdParams = new ThresholdParams { ScanDetail_Name = scanDetail, Processforstate = true, Monitoringtypeon = true, ThresholdValues = new List<Threshold>() };
                    thresholdParamList.Add(scanDetail, thrdParams);
                }
                Threshold threshold = new Threshold { state = int.Parse(range[0]) };
                if (decimal.TryParse(range[1], NumberStyles.Number, CultureInfo.InvariantCulture, out threshold.valueLow))
                {
                    thrdParams.ThresholdTypeSelection = ThresholdParams.ThresholdType.Decimal;
                    threshold.valueHigh = decimal.Parse(range[2], NumberStyles.Number, CultureInfo.InvariantCulture);
                }
                else
                {
                    thrdParams.ThresholdTypeSelection = ThresholdParams.ThresholdType.String;
                    threshold.valueLow = range[1].StartsWith("!") ? 0 : 1;
                    threshold.valueStringEval = range[1].TrimStart('!');
                    threshold.valueString = range[2];
                }
                thrdParams.ThresholdValues.Add(threshold);
            }

            // The settings are read from ../config on first use
            Console.WriteLine("Appliance {0}, server {1}://{2}:{3}", ApplianceConfig.Instance.ApplianceID, ServerConfig.Instance.Protocol, ServerConfig.Instance.ServerIP, ServerConfig.Instance.Port);
            CriticalThreads.Instance.Start();
            StatusMachine.Instance.Start();
            SISClient.Instance.Start();
            ThirdPartySISClient.Instance.Start();
            int exitCode = 1;
            try
            {
                if (!ServiceToDllMap.Instance.UpdateModuleMap(ServerProxy.Instance.ListModules()))
                    throw new Exception("No module list from the server, status " + StatusMachine.Instance.Status);
                T_TasksStateStatusPriority[] priorities = null;
                ServerProxy.Instance.getTaskStateStatusPriority(ref priorities);
                if (priorities != null)
                    StatePriority.Instance.UpdateStatepriority(priorities);

                string fileName = ServiceToDllMap.Instance.getFileName(serviceId);
                string className = ServiceToDllMap.Instance.getClassName(serviceId);
                if (fileName == null || className == null)
                    throw new Exception("The server lists no module for service " + serviceId);
                Assembly assembly = Assembly.LoadFrom(Path.Combine(Utility.GetBinFolder(), fileName));
                NBaseModule module = (NBaseModule)Activator.CreateInstance(assembly.GetType(className, true));

                DTORequest request = new DTORequest(taskId, serviceId, taskParameter, thresholdParamList);
                request.RemoteExecutionType = remoteExecutionType;
                DTOResponse response = module.Execute(request);
                if (response == null)
                {
                    Console.WriteLine("Task {0}: the module returned nothing to submit", taskId);
                    return 0;
                }
                if (response.getTaskType() != DTOResponse.TYPE_REMOTE_EXE_TASK)
                    new ThresholdEngine().ProcessCooked(request, response);
                DataSender.getInstance().EnqueueForSubmit(response, taskId);

                // DataSender tells no one when it has sent: its scan sender takes the response off
                // the queue, waits up to DataSubmitWaitCount x DataSubmitWaitTime for more and then
                // submits. A failed submit leaves the status other than Normal and the data in the
                // cache. The call itself is given 10 seconds.
                while (DataSender.getInstance().getScanTaskQueue().Count > 0 || DataSender.getInstance().getNonScanTaskQueue().Count > 0)
                    Thread.Sleep(100);
                Thread.Sleep(ApplianceConfig.Instance.DataSubmitWaitCount * ApplianceConfig.Instance.DataSubmitWaitTime + 10000);

                foreach (T_DataWithState data in response.GetDataWithState() ?? new T_DataWithState[0])
                {
                    Console.WriteLine("Task {0}: state {1}{2}", data.TaskID, data.TaskState, string.IsNullOrEmpty(data.ErrorMessage) ? "" : ", error " + data.ErrorMessage);
                    foreach (T_CookedWithState cooked in data.Cooked)
                        Console.WriteLine("  {0}={1} ({2})", cooked.ScanDetail, cooked.CookedData, cooked.State);
                }
                foreach (T_RemoteExecutionTaskResult result in response.getRemoteExeJobResult() ?? new T_RemoteExecutionTaskResult[0])
                    Console.WriteLine("Task {0}: {1}{2}", result.RemoteExecutionTaskID, result.Status, string.IsNullOrEmpty(result.StatusMessage) ? "" : ", " + result.StatusMessage);
                if (StatusMachine.Instance.Status != AgentStatus.Normal || DataPersistenceManager.getInstance().HasCacheFiles(DataPersistenceManager.FileNamePrefix_TData) || DataPersistenceManager.getInstance().HasCacheFiles(DataPersistenceManager.FileNamePrefix_RemoteEx) || DataSender.getInstance().isInvalidTask(taskId))
                    throw new Exception("Not submitted, status " + StatusMachine.Instance.Status);
                Console.WriteLine("Submitted");
                exitCode = 0;
            }
            catch (Exception ex)
            {
                if (Logger.IsErrorEnabled) Logger.Error("AgentHost: task " + taskId + " failed", ex);
                Console.Error.WriteLine(ex);
            }
            finally
            {
                DataSender.getInstance().Stop();
                StatusMachine.Instance.Stop();
            }
            return exitCode;
        }

        /// <summary>
        /// The service's part with no task: the framework's services and the XMPP push channel,
        /// whose session id pushes go to StatusMachine, until the channel shuts down (the
        /// server's Shutdown message). A probe also serves the repository that the agents of its
        /// site download from, on the port ProbeRepositoryConfig.xml gives (else
        /// APCRemotingChannel's).
        /// </summary>
        private static int RunService()
        {
            Console.WriteLine("Appliance {0}, server {1}://{2}:{3}", ApplianceConfig.Instance.ApplianceID, ServerConfig.Instance.Protocol, ServerConfig.Instance.ServerIP, ServerConfig.Instance.Port);
            CriticalThreads.Instance.Start();
            StatusMachine.Instance.Start();
            SISClient.Instance.Start();
            ThirdPartySISClient.Instance.Start();
            if (ApplianceConfig.Instance.DeployType == ApplianceConfig.AgentDeployType.probe)
            {
                if (ProbeRepositoryConfig.Instance.Port > 0)
                    APCRemotingChannel.Instance.Port = ProbeRepositoryConfig.Instance.Port;
                ProbeRepositoryMaintenance.Instance.Init();
                QuavoTiaCache.Instance.InitAsync();
                Console.WriteLine("Probe repository of appliance {0} on port {1}", ApplianceConfig.Instance.ApplianceID, APCRemotingChannel.Instance.Port);
            }
            // The code drops the maintenance service applied while the agent was stopped
            List<Dictionary<string, string>> codeDrops = CodeDrop.CollectCodeDropResults(Logger);
            if (codeDrops.Count > 0)
                CodeDrop.SubmitCodeDropResults(codeDrops, Logger);
            // The approved patches due now, where they install at once (the service installs on its schedule)
            if (PatchManager.PatchManager.Instance.WillInstallPatchesImmediately())
                dradaria.agent.framework.PatchManagement.Managers.InstallMngr.Instance.InstallApprovalsDueNow();

            string reason = null;
            ManualResetEvent shutdown = new ManualResetEvent(false);
            IXMPPEvents events = HttpBindClient.Instance.GetXMPPEventHandler();
            events.NewSessionIdReceived += StatusMachine.Instance.NewSessionIdReceivedOverXMPP;
            events.XmppShutdown += message => { if (reason == null) reason = message; shutdown.Set(); };
            HttpBindClient.Instance.Start();
            shutdown.WaitOne();
            Console.WriteLine("XMPP shutdown: {0}", reason);
            HttpBindClient.Instance.Stop();
            // The agent's threads end on Stop
            StatusMachine.Instance.Status = AgentStatus.Stop;
            StatusMachine.Instance.Stop();
            return 0;
        }
    }
}
