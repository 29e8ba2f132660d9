/*
 * Builds a separate new RCUnInstScriptLogicTask per Create call, returning it as
 * RemoteExecutionBase.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    internal class RCUnInstScriptLogicFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new RCUnInstScriptLogicTask();
        }
    }
}
