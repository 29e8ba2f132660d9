/*
 * Status sent through IServerProxy.MspaEventRequest; it starts at 1, so 0 has no name.
 */
namespace dradaria.agent.framework.util
{
	public enum MSPAStatus
	{
		Installed = 1,
		Uninstalled = 2
	}
}
