/*
 * Produces ProcessWrapper instances from start info, so process creation goes through an
 * injectable interface.
 */
using System.Diagnostics;

namespace dradaria.agent.framework.ssh
{
    public class ProcessFactory : IProcessFactory
    {
        public IProcessWrapper Create(ProcessStartInfo startInfo)
        {
            return new ProcessWrapper(startInfo);
        }
    }
}
