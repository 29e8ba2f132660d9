/*
 * Describes a probe repository address made of host, port and authentication key. Equals compares
 * all three fields, while EqualsIgnoreAuthenticationKey compares only host and port. CompareTo
 * orders endpoints by their host:port text so that instances can sit in a SortedSet.
 */
using System;
using System.Collections.Generic;

namespace dradaria.agent.framework.Communication.APC
{
    [Serializable()]
    public class ProbeRepositoryEndpoint : IComparable<ProbeRepositoryEndpoint>
    {
        #region private members
        private String host;
        private int port;
        private String authenticationKey;

        #endregion

        #region Properties
        public String Host
        {
            get { return host; }
            set { host = value; }
        }
        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        public string AuthenticationKey
        {
            get { return authenticationKey; }
            set { authenticationKey = value; }
        }
        #endregion

        public ProbeRepositoryEndpoint()
        {
        }
        public ProbeRepositoryEndpoint(String host, int port, String authenticationKey)
            : this()
        {
            this.host = host;
            this.port = port;
            this.authenticationKey = authenticationKey;                    
        }
        #region ToString

        public override string ToString()
        {
           // Produces text such as "repo1:10004". The key is left out, and CompareTo relies on
           // that.
           return String.Format("{0}:{1}", host, port);
        }
        #endregion

        #region Equals
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ProbeRepositoryEndpoint otherEndpoint = obj as ProbeRepositoryEndpoint;
            if (otherEndpoint == null)
            {
                return false;
            }

            // Strings compare by value with ==, so two null keys count as equal.
            if ((otherEndpoint.Host == this.Host) && 
                (otherEndpoint.Port == this.Port) && 
                (otherEndpoint.AuthenticationKey == this.AuthenticationKey))
            {
                return true;
            }

            return false;
        }
        #endregion

        public bool EqualsIgnoreAuthenticationKey(ProbeRepositoryEndpoint endpoint)
        {
            // A null argument returns false rather than throwing.
            if (endpoint == null)
            {
                return false;
            }
            if ((endpoint.Host == this.Host) &&
                (endpoint.Port == this.Port))
            {
                return true;
            }
            return false;
        }

        #region CompareTo
        // need by SortedSet
        public int CompareTo(ProbeRepositoryEndpoint other)
        {
            // Ordering is by string, not by number, so "h:9000" sorts after "h:10004" because '9'
            // follows '1'. Endpoints that differ only in key compare as 0, so a SortedSet keeps
            // just one of them. A null other throws when ToString is called on it.
            return this.ToString().CompareTo(other.ToString());
        }
        #endregion
    }
}
