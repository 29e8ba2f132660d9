/*
 * Exception reporting that the agent could not reach the patch management engine, carrying a fixed
 * troubleshooting message.
 */
namespace dradaria.agent.framework.PatchManagement.PMEWrapper
{
    public class Pme501CannotConnectToPmeException : PmeException
    {
        /// <summary>
        /// Returns the same code that prefixes the message, so the two always match.
        /// </summary>
        public override string PmeCode { get { return "PME501"; } }

        public Pme501CannotConnectToPmeException()
            : base("[PME501] Cannot connect to Patch Management Engine (PME) on the N-central Agent. Please check your firewall and AV configurations to ensure they are not blocking the PME installer, an N-central services or communication with the RPC server. If the issue persists, contact Examplesoft Technical Support.") 
            {
            }
    }
}
