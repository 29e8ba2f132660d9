/*
 * Holds a generic host and version as a serializable pair, and defines a two-way choice between
 * generic files and ArcServe.
 */
using System;

namespace dradaria.agent.framework.Communication.APC
{
    [Serializable]
    public struct HostVersionPair<K, V>
    {
        public HostVersionPair(K host, V version)
        {
            this.Host = host;
            this.Version = version;
        }
        public K Host;
        public V Version;
    }
}
namespace dradaria.agent.framework.Communication
{
    /// <summary>
    /// GenericFiles comes first, so it is the enum's default zero value.
    /// </summary>
    public enum ArcServeOrGenericFiles { GenericFiles, ArcServe }
}
