/*
 * Create hands back a new CircuitBreaker, typed as RemoteExecutionBase, per call.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    internal class SystemDefenseFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new CircuitBreaker();
        }
    }
}
