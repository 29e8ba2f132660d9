/*
 * Supplies a new AMTWirelessManagementTask each time Create is called, typed as
 * RemoteExecutionBase.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    internal class AMTWirelessManagementFactory : RemoteFactory
    {
        public override RemoteExecutionBase Create()
        {
            return new AMTWirelessManagementTask();
        }
    }
}
