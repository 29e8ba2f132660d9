using System;
using System.Collections;
using System.Collections.Generic;
using dradaria.agent.framework;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;

namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// The module the agent service loads for remote execution tasks (ModuleInfo.REMOTE_TASK_CLASSNAME).
    /// It runs the task of the request's remote execution type on the task's parameters and answers
    /// the task's result, which DataSender submits as a remote execution result.
    /// </summary>
    public class RemoteExecution : NBaseModule
    {
        /// <summary>
        /// The remote execution types, named as their factories. AMTWirelessManagement, PowerControl,
        /// RCUnInstScriptLogic and ScriptableAMTPowerControl have factories but no task, so they
        /// fail as unsupported types.
        /// </summary>
        private static readonly Dictionary<string, RemoteFactory> factories = new Dictionary<string, RemoteFactory>(StringComparer.OrdinalIgnoreCase)
        {
            { "SystemDefense", new SystemDefenseFactory() },
        };

        public RemoteExecution()
        {
            moduleName = ModuleInfo.REMOTE_TASK_MODULE;
        }

        public override DTOResponse Execute(DTORequest request)
        {
            T_RemoteExecutionTaskResult result;
            RemoteFactory factory;
            if (request.RemoteExecutionType != null && factories.TryGetValue(request.RemoteExecutionType, out factory))
            {
                // The tasks read their task id from the parameters.
                Hashtable parameters = request.getTaskParameter();
                parameters[Keys.TASK_ID] = request.TaskID.ToString();
                result = factory.Create().Execute(parameters);
            }
            else
            {
                result = new T_RemoteExecutionTaskResult();
                result.RemoteExecutionTaskID = request.TaskID;
                result.Status = RemoteExecutionTaskKeys.REMOTE_EXECUTION_TASK_FAILED;
                result.StatusMessage = "102: Unsupported remote execution type: " + request.RemoteExecutionType;
                if (Logger.IsErrorEnabled) Logger.ErrorFormat("Task {0}: {1}", request.TaskID, result.StatusMessage);
            }
            return new DTOResponse(new T_RemoteExecutionTaskResult[] { result }, request.TaskID);
        }
    }
}
