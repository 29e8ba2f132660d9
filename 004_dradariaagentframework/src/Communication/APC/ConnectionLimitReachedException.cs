/*
 * Serializable exception type that signals a reached connection limit;
 * ProbeRepositoryMaintenance's remoting test catches it and counts the check as passed rather than
 * failed.
 */
using System;
using System.Runtime.Serialization;

namespace dradaria.agent.framework.Communication.APC
{
    [Serializable]
    public class ConnectionLimitReachedException : Exception
    {
        public ConnectionLimitReachedException(string message) : base(message)
        {
        }

        public ConnectionLimitReachedException(string message, Exception e) : base(message, e)
        {
        }

        public ConnectionLimitReachedException(SerializationInfo si, StreamingContext sc) : base(si, sc)
        {
        }
    }
}
