using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// The support logs of the D2D backup product for FileSubmit's D2D log type. The product (not
    /// in this tree) leaves them in the agent's log\D2DSupportLogs folder, which FileSubmit empties
    /// after each retrieval; none when it is not installed.
    /// </summary>
    public static class GatherD2DLogs
    {
        public static List<string> Execute(string dir, AgentLog logger)
        {
            if (!Directory.Exists(dir))
            {
                if (logger.IsWarnEnabled)
                    logger.WarnFormat("GatherD2DLogs: no D2D support logs in {0}", dir);
                return new List<string>();
            }
            return Directory.GetFiles(dir).ToList();
        }
    }
}
