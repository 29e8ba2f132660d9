/*
 * Delegate type that takes the TunnelProperties of the tunnels to shut down.
 */
using dradaria.agent.module.tunnel_common.io;

namespace dradaria.agent.framework.xmpp
{
    public delegate void ShutDownTunnels(TunnelProperties tunnelProperties);
}
