namespace dradaria.agent.framework.rpc
{
    /// <summary>
    /// State of the agent's link to the server (scan task channel), kept by StatusMachine.Status.
    /// Normal is 0, the default, so the agent starts in it.
    /// </summary>
    public enum AgentStatus
    {
        Normal,
        Normal2,
        Stop,
        NetworkError,
        ServerBusy,
        ServerUpgrading,
        InvalidSession,
        InvalidAppliance,
        InvalidApplianceVersion,
        InvalidBearerToken,
        DeviceDeleted,
    }

    /// <summary>
    /// State of the asset and interface discovery channels, kept by StatusMachine.Status2.
    /// </summary>
    public enum AgentStatus2
    {
        Normal,
        InvalidAssetSession,
        InvalidInterfaceSession,
        InvalidAssetSessionAndInvalidInterfaceSession,
        InvalidAssetAppliance,
        InvalidInterfaceAppliance,
        InvalidAssetBearerToken,
        InvalidInterfaceBearerToken,
    }
}
