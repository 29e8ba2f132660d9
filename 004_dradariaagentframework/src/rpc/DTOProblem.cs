/*
 * Defines session exceptions: a base type built without any message, and a subtype that also
 * carries an AgentStatus2 value, set in its constructor and replaceable through a settable
 * property.
 */
using System;

using dradaria.agent.framework.exception;

namespace dradaria.agent.framework.rpc
{
    public class InvalidSessionException : Exception
    {
        public InvalidSessionException()
        {
        }
    }

    public class InvalidAssetDiscoveryOrInterfaceDiscoverySessionException : InvalidSessionException
    {
        private AgentStatus2 status2;

        public AgentStatus2 Status2
        {
            get
            {
                return status2;
            }
            set
            {
                status2 = value;
            }
        }

        public InvalidAssetDiscoveryOrInterfaceDiscoverySessionException(AgentStatus2 status2)
        {
            this.status2 = status2;
        }
    }
}
