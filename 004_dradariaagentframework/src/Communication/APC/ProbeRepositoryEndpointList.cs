/*
 * Keeps an ordered list of probe repository endpoints in which the first entry is the current
 * endpoint. Callers fill it with Add, or replace it wholesale with SetRange. SetRange compares
 * sets without regard to order and puts the current endpoint back at the front when a matching
 * entry survives the replacement. SetCurrentEndpoint promotes an endpoint to the front, and
 * GetNextEndpoint steps forward from a given endpoint so a caller can move through the list in
 * turn. Most members share one lock object; Count and the enumerators read the list without it. A
 * private nested class holds console tests with their own Main.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace dradaria.agent.framework.Communication.APC
{
    [Serializable]
    public class ProbeRepositoryEndpointList : IEnumerable<ProbeRepositoryEndpoint>
    {
        /// <summary>
        /// Adds an endpoint into the list to be used as a probe repository endpoint
        /// </summary>
        /// <param name="endpoint"></param>
        public void Add(ProbeRepositoryEndpoint endpoint)
        {
            // Appends at the end, so the first endpoint added stays current until
            // SetCurrentEndpoint or SetRange reorders the list.
            lock (endpointsLock)
            {
                endpoints.Add(endpoint);
            }
        }

        public int Count
        {
            get { return endpoints.Count; }
        }

        /// <summary>
        /// Copies both sequences into new lists before sorting, so neither the stored list nor the
        /// argument is reordered. List.Sort uses the default comparer, so ProbeRepositoryEndpoint
        /// must be comparable or Sort throws. Once sorted, equal sets line up index by index, which
        /// is what Test4 checks with Host1, Host2, Host3 against Host3, Host2, Host1.
        /// </summary>
        public bool EqualsIgnoreOrder(IEnumerable<ProbeRepositoryEndpoint> arrayOfEndpoints)
        {
            lock (endpointsLock)
            {
                List<ProbeRepositoryEndpoint> endpointsToCheck = new List<ProbeRepositoryEndpoint>();
                endpointsToCheck.AddRange(endpoints.ToArray());
                List<ProbeRepositoryEndpoint> otherEndpoints = new List<ProbeRepositoryEndpoint>();
                otherEndpoints.AddRange(arrayOfEndpoints);
                endpointsToCheck.Sort();
                otherEndpoints.Sort();

                // Different counts can never match, so this returns before the element walk;
                // duplicates count, so A, A, B never equals A, B.
                if (endpointsToCheck.Count != otherEndpoints.Count)
                {
                    return false;
                }

                for (int i = 0; i < endpointsToCheck.Count; i++)
                {
                    // Uses Equals, while SetCurrentEndpoint matches with
                    // EqualsIgnoreAuthenticationKey; whether the key takes part here depends on
                    // ProbeRepositoryEndpoint.Equals.
                    if (!endpointsToCheck[i].Equals(otherEndpoints[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Returns false and leaves the list untouched when the new set equals the old one ignoring
        /// order; otherwise it replaces the contents and returns true.
        /// </summary>
        public bool SetRange(IEnumerable<ProbeRepositoryEndpoint> arrayOfEndpoints)
        {
            lock (endpointsLock)
            {
                // Do nothing if the list of endpoints is already the same
                if (EqualsIgnoreOrder(arrayOfEndpoints))
                {
                    return false;
                }
                // Captured before Clear because CurrentEndpoint reads index 0, which the
                // replacement overwrites.
                ProbeRepositoryEndpoint currentEndpoint = CurrentEndpoint;
                endpoints.Clear();
                endpoints.AddRange(arrayOfEndpoints);
                // Maintian Current Endpoint
                if (currentEndpoint != null)
                {
                    // Moves the new list's matching instance, not the old one, to the front. For
                    // example, in Test5 the current endpoint is Host2 with key 2 and the new list
                    // is Host1, Host2 with key 3, Host3. If EqualsIgnoreAuthenticationKey matches
                    // the two Host2 entries, the list becomes Host2 (key 3), Host1, Host3. With no
                    // match, the new list keeps its given order and its first entry becomes
                    // current.
                    SetCurrentEndpoint(currentEndpoint);
                }
                return true;
            }
        }

        /// <summary>
        /// Does nothing for null or for an endpoint with no match. Otherwise the first entry for
        /// which EqualsIgnoreAuthenticationKey returns true moves to index 0, and the rest keep
        /// their relative order: A, B, C with B becomes B, A, C.
        /// </summary>
        public void SetCurrentEndpoint(ProbeRepositoryEndpoint endpoint)
        {
           lock (endpointsLock)
            {
                if (endpoint != null)
                {
                    ProbeRepositoryEndpoint endpointFound = null;
                    foreach (ProbeRepositoryEndpoint checkEndpoint in endpoints)
                    {
                        if (checkEndpoint.EqualsIgnoreAuthenticationKey(endpoint))
                        {
                            endpointFound = checkEndpoint;
                            break;
                        }
                    }
                    if (endpointFound != null)
                    {
                        endpoints.Remove(endpointFound);
                        endpoints.Insert(0, endpointFound);
                    }
                }
            }
        }

        /// <summary>
        /// An empty list yields null, and any exception while reading is also turned into null, so
        /// callers must handle a null result.
        /// </summary>
        public ProbeRepositoryEndpoint CurrentEndpoint
        {
            get
            {
                try
                {
                    lock (endpointsLock)
                    {
                        if (endpoints.Count > 0)
                        {
                            return (ProbeRepositoryEndpoint)endpoints[0];
                        }
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Get the next Endpoint to connect to
        /// </summary>
        /// <param name="previousEndpoint"></param>
        /// <returns>The next endpoint to try</returns>
        public ProbeRepositoryEndpoint GetNextEndpoint(ProbeRepositoryEndpoint previousEndpoint)
        {
            // Returns the entry right after the first one that Equals previousEndpoint. With A, B,
            // C: previous B gives C. Previous C gives null, because previousUsed is set but the
            // loop ends. Previous null, or one not in the list, gives the current endpoint A, so
            // the walk restarts from the front.
            ProbeRepositoryEndpoint foundEndpoint = null;
            bool previousUsed = false;
            lock (endpointsLock)
            {
                foreach (ProbeRepositoryEndpoint endpoint in endpoints)
                {
                    if (previousUsed)
                    {
                        foundEndpoint = endpoint;
                        break;
                    }
                    if (endpoint.Equals(previousEndpoint))
                    {
                        previousUsed = true;
                    }
                }
                if (!previousUsed)
                {
                    foundEndpoint = CurrentEndpoint;
                }
            }
            return foundEndpoint;
        }

        public ProbeRepositoryEndpoint[] ToArray()
        {
            lock (endpointsLock)
            {
                // Returns a copy taken under the lock, which callers can iterate while other
                // threads change the list.
                return endpoints.ToArray();
            }
        }

        #region IEnumerable<ProbeRepositoryEndpoint> Members
        
        /// <summary>
        /// Hands out the live list's enumerator. Changing the list with Add, SetRange or
        /// SetCurrentEndpoint during enumeration makes List&lt;T&gt;'s enumerator throw, so use
        /// ToArray when other threads may write.
        /// </summary>
        public IEnumerator<ProbeRepositoryEndpoint> GetEnumerator()
        {
            return endpoints.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return endpoints.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Writes a header line, one line per endpoint in current order with the current endpoint
        /// first, then a footer line; an empty list gives only the two framing lines.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine("ProbeRepositoryEndpointList - items:");
            lock (endpointsLock)
            {
                foreach (ProbeRepositoryEndpoint endpoint in endpoints)
                {
                    strBuilder.AppendLine(endpoint.ToString());
                }
            }
            strBuilder.AppendLine("ProbeRepositoryEndpointList - end of items.");
            return strBuilder.ToString();
        }
       
        /// <summary>
        /// Order matters: index 0 is the current endpoint, and GetNextEndpoint walks forward from a
        /// given entry.
        /// </summary>
        private List<ProbeRepositoryEndpoint> endpoints = new List<ProbeRepositoryEndpoint>();
        /// <summary>
        /// Guards endpoints. Monitor locks are re-entrant, which lets SetRange call
        /// EqualsIgnoreOrder and SetCurrentEndpoint, and GetNextEndpoint call CurrentEndpoint,
        /// while already holding it.
        /// </summary>
        private readonly object endpointsLock = new object();

        /// <summary>
        /// Console checks of the list's behaviour: each test builds a fresh list and prints the
        /// result rather than asserting it, and the nested static Main runs all five and then waits
        /// for Enter.
        /// </summary>
        private class Test
        {
            private static void Test1()
            {
                System.Console.WriteLine("Test1");
                ProbeRepositoryEndpointList endpointList = new ProbeRepositoryEndpointList();

                endpointList.Add(new ProbeRepositoryEndpoint("Host1", 1000, "Authentication Key 1"));
                endpointList.Add(new ProbeRepositoryEndpoint("Host2", 1000, "Authentication Key 3"));
                endpointList.Add(new ProbeRepositoryEndpoint("Host3", 1000, "Authentication Key 3"));

                ProbeRepositoryEndpoint endpoint = endpointList.CurrentEndpoint;
                System.Console.WriteLine(endpoint);
                System.Console.WriteLine();


            }

            private static void Test2()
            {
                System.Console.WriteLine("Test2");
                ProbeRepositoryEndpointList endpointList = new ProbeRepositoryEndpointList();

                endpointList.Add(new ProbeRepositoryEndpoint("Host1", 1000, "Authentication Key 1"));
                endpointList.Add(new ProbeRepositoryEndpoint("Host2", 1000, "Authentication Key 3"));
                endpointList.Add(new ProbeRepositoryEndpoint("Host3", 1000, "Authentication Key 3"));

                // Passes a new instance rather than the stored one, so the promotion depends on
                // EqualsIgnoreAuthenticationKey matching by value.
                endpointList.SetCurrentEndpoint(new ProbeRepositoryEndpoint("Host2", 1000, "Authentication Key 3"));

                ProbeRepositoryEndpoint endpoint = endpointList.CurrentEndpoint;
                System.Console.WriteLine(endpoint);
                System.Console.WriteLine();
            }

            private static void Test3()
            {
                System.Console.WriteLine("Test3");
                ProbeRepositoryEndpointList endpointList = new ProbeRepositoryEndpointList();
                List<ProbeRepositoryEndpoint> newList = new List<ProbeRepositoryEndpoint>();

                newList.Add(new ProbeRepositoryEndpoint("Host1", 1000, "Authentication Key 1"));
                newList.Add(new ProbeRepositoryEndpoint("Host2", 1000, "Authentication Key 3"));
                newList.Add(new ProbeRepositoryEndpoint("Host3", 1000, "Authentication Key 3"));
                endpointList.SetRange(newList.ToArray());
                System.Console.WriteLine(endpointList);
                System.Console.WriteLine();
            }

            private static void Test4()
            {
                System.Console.WriteLine("Test4");
                ProbeRepositoryEndpointList endpointList = new ProbeRepositoryEndpointList();

                endpointList.Add(new ProbeRepositoryEndpoint("Host1", 1000, "Authentication Key 1"));
                endpointList.Add(new ProbeRepositoryEndpoint("Host2", 1000, "Authentication Key 3"));
                endpointList.Add(new ProbeRepositoryEndpoint("Host3", 1000, "Authentication Key 3"));

                List<ProbeRepositoryEndpoint> endpointsList2 = new List<ProbeRepositoryEndpoint> ();

                endpointsList2.Add(new ProbeRepositoryEndpoint("Host3", 1000, "Authentication Key 3"));
                endpointsList2.Add(new ProbeRepositoryEndpoint("Host2", 1000, "Authentication Key 3"));
                endpointsList2.Add(new ProbeRepositoryEndpoint("Host1", 1000, "Authentication Key 1"));

                bool isEqual = endpointList.EqualsIgnoreOrder(endpointsList2.ToArray());
                System.Console.WriteLine(".EqualsIgnoreOrder returns " + isEqual.ToString());
                System.Console.WriteLine();
            }

            private static void Test5()
            {
                System.Console.WriteLine("Test5");
                ProbeRepositoryEndpointList endpointList = new ProbeRepositoryEndpointList();

                endpointList.Add(new ProbeRepositoryEndpoint("Host2", 1000, "Authentication Key 2"));
                endpointList.Add(new ProbeRepositoryEndpoint("Host4", 1000, "Authentication Key 4"));
                endpointList.Add(new ProbeRepositoryEndpoint("Host5", 1000, "Authentication Key 5"));

                List<ProbeRepositoryEndpoint> endpointsList2 = new List<ProbeRepositoryEndpoint>();

                endpointsList2.Add(new ProbeRepositoryEndpoint("Host1", 1000, "Authentication Key 1"));
                endpointsList2.Add(new ProbeRepositoryEndpoint("Host2", 1000, "Authentication Key 3"));
                endpointsList2.Add(new ProbeRepositoryEndpoint("Host3", 1000, "Authentication Key 3"));

                // Exercises SetRange when the current endpoint (Host2, key 2) differs from the new
                // Host2 entry only in its key.
                endpointList.SetRange(endpointsList2.ToArray());

                System.Console.WriteLine(endpointList.CurrentEndpoint);
                System.Console.WriteLine(endpointList);
                System.Console.WriteLine();
            }

            static void Main(string[] args)
            {
                Test1();
                Test2();
                Test3();
                Test4();
                Test5();

                System.Console.WriteLine("Done");
                System.Console.ReadLine();
            }
        }
	}
}
