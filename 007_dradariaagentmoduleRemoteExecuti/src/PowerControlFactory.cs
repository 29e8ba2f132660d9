/*
 * Produces a fresh PowerControlTask on every Create call, returned as RemoteExecutionBase.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    internal class PowerControlFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new PowerControlTask();
        }
    }
}
