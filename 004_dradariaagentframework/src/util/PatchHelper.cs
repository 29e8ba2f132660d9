namespace dradaria.agent.framework.util
{
    public class PatchHelper
    {
        /// <summary>
        /// True on Windows 10 and later, where Windows Update no longer writes WindowsUpdate.log
        /// (it is generated from event traces on request).
        /// </summary>
        public bool Windows10UpdateLog(IAgentLog logger)
        {
            return Utility.IsWin10AndAbove(logger);
        }
    }
}
