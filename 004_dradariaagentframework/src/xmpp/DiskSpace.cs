/*
 * Callback type that receives a tunnel's properties.
 */
namespace dradaria.agent.framework.xmpp
{
	public delegate void DelegateFroTunnelParametersInfo(dradaria.agent.module.tunnel_common.io.TunnelProperties tunnelProperties);
}
