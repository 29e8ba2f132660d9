using System.Runtime.Serialization;

namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// The updates one search found and the update server it asked (the WSUS server, empty for
    /// Microsoft's). A struct: a list never saved reads back as default(UpdateResult), Updates null.
    /// </summary>
    [DataContract]
    public struct UpdateResult
    {
        [DataMember] public UpdateInfo[] Updates;
        [DataMember] public string Url;
    }
}
