/*
 * Public enum of feature kinds. It lists Ping before DeepPing, the reverse of XmppMessageType, so
 * their numeric values differ between the two enums.
 */
namespace dradaria.agent.framework.xmpp
{
    public enum XmppFeatureType
    {
        Ping,
        DeepPing,
        Ack,
        ReactiveService,
        ReactiveProcess,
        ReactiveOverview,
        ReactiveRegistry,
        ReactiveAD,
        ReactivePrinter,
        HttpTunnel,
        DOS,
        ScanTask,
        HeartBeat,
        /// <summary>
        /// Unknown comes last here, so it is not the default value.
        /// </summary>
        Unknown
    }
}
