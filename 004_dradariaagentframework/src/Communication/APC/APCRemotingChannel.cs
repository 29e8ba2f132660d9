/*
 * Holds one process-wide set of remoting channel settings, reached only through the static
 * Instance because the constructor is private; the fields are public and mutable, so one caller's
 * change is seen by all others.
 */
using System;

namespace dradaria.agent.framework.Communication.APC
{
    public class APCRemotingChannel
    {
        public Boolean Anonymous = false;
        public String AuthenticationKey;
        public String Host = "localhost";
        public Int32 Port = 10004;
        public Int32 MaxConnections = 100;
        public String ContractName = "ProofOfConcept";
        public Int32 TimeoutMS = 120000;

        private APCRemotingChannel() { }

        public static APCRemotingChannel Instance
        {
            get { return instance; }
        }

        private static readonly APCRemotingChannel instance = new APCRemotingChannel();
    }
}
