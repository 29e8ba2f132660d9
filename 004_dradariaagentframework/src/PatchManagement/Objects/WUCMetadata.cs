using System;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    /// <summary>
    /// A version of the Windows Update client and the KB (its number only) that brings it.
    /// </summary>
    [Serializable]
    public class WUCMetadata
    {
        public string Version { get; set; } = string.Empty;
        public string KB { get; set; } = string.Empty;
    }
}
