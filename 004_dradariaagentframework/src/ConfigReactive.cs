using System;

namespace dradaria.agent.framework
{
    /// <summary>
    /// Serializable base of the settings snapshots handed to the reactive helper process
    /// (CredentialConfigReactive).
    /// </summary>
    [Serializable]
    public class ConfigReactive
    {
    }
}
