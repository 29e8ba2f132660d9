namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Makes the task of one remote execution type.
    /// </summary>
    public abstract class RemoteFactory
    {
        public abstract RemoteExecutionBase Create();
    }
}
