/*
 * Exception raised when no probe repository is available, with the three usual constructors plus
 * the protected serialization constructor that lets a Serializable instance be rebuilt from
 * SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace dradaria.agent.framework.Communication.APC.ClientSide
{
    [Serializable]
    public class NoProbeRepositoryAvailableException : Exception
    {
        public NoProbeRepositoryAvailableException()
            : base() { }

        public NoProbeRepositoryAvailableException(string message)
            : base(message) { }

        public NoProbeRepositoryAvailableException(string message, Exception inner)
            : base(message, inner) { }
                        
        protected NoProbeRepositoryAvailableException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
