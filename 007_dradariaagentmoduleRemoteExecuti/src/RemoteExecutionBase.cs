using System.Collections;
using dradaria.agent.framework;
using dradaria.agent.framework.serverproxy;

namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// A remote execution task: runs on the task's parameters and returns the task's result. The
    /// result object is built here, so a task only fills it in.
    /// </summary>
    public abstract class RemoteExecutionBase
    {
        protected AgentLog Logger = AgentLog.GetLogger(AgentLog.LoggerType.RemoteExecution);
        protected int m_taskID;
        protected T_RemoteExecutionTaskResult remoteExecutionTaskResult = new T_RemoteExecutionTaskResult();
        /// <summary>
        /// The device results (T_ActivityResult) that go with the task's result.
        /// </summary>
        protected ArrayList activityResultList = new ArrayList();

        public abstract T_RemoteExecutionTaskResult Execute(Hashtable t);
    }
}
