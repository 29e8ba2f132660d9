/*
 * Handler signature for the MSPAEvent Changed event, taking a sender and event arguments.
 */
using System;

namespace dradaria.agent.framework.AssetDiscovery
{
    public delegate void UpdateMSPAAssetEvent(Object sender, EventArgs e);
}
