/*
 * Thin pass-through over System.Diagnostics.Process so start, wait, kill and status calls can go
 * through an interface; the process is built from the given start info but not launched until
 * Start.
 */
using System.Diagnostics;

namespace dradaria.agent.framework.ssh
{
    public class ProcessWrapper : IProcessWrapper
    {
        private readonly Process _process;

        public ProcessWrapper(ProcessStartInfo startInfo)
        {
            _process = new Process { StartInfo = startInfo };
        }

        public int Id => _process.Id;

        public bool HasExited => _process.HasExited;

        public bool Start() => _process.Start();

        public bool WaitForExit(int milliseconds) => _process.WaitForExit(milliseconds);

        public void Kill() => _process.Kill();
    }
}
