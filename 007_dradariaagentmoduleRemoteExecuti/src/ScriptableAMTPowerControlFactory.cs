/*
 * Creates a new ScriptableAMTPowerControl.ScriptableAMTPowerControlTask on each Create call,
 * returned through the RemoteExecutionBase type.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    internal class ScriptableAMTPowerControlFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new ScriptableAMTPowerControl.ScriptableAMTPowerControlTask();
        }
    }
}
