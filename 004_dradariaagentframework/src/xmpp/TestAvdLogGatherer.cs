/*
 * A console entry point that runs AVDLogGatherer's AV support-tool log collection once, logging
 * under the FileSubmit logger category.
 */
using dradaria.agent.framework.util;
using dradaria.agent.framework.xmpp;
using dradaria.agent.framework;
using log4net;

namespace dradaria.agent.framework.xmpp
{
    public class TestAvdLogGatherer
    {
        static void Main(string[] args)
        {
            AgentLog AgentLog = new AgentLog(LogManager.GetLogger(typeof(FileSubmit)), null, null);
            AVDLogGatherer test = new AVDLogGatherer();
            test.CollectAVSupportToolLogs(AgentLog);

        }
    }
}
