using System;
using System.IO;
using System.Linq;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.xmpp
{
    /// <summary>
    /// Runs the AV support tool (Tools\BDSupportTool.exe beside the agent, an outside program) for
    /// FileSubmit's AVDefender log type. Its BDST_*.zip is the result; when the tool is absent or
    /// leaves no zip, the error goes to ERROR_FILE_NAME, which is sent in its place.
    /// </summary>
    public class AVDLogGatherer
    {
        public const string ERROR_FILE_NAME = "AV_Support_Tool.log";
        private const string SupportTool = "BDSupportTool.exe";

        public string CollectAVSupportToolLogs(AgentLog logger)
        {
            string outputDir = Utility.GetTempFolder();
            try
            {
                Directory.CreateDirectory(outputDir);
                string tool = Path.Combine(Path.GetDirectoryName(Utility.ApplianceBaseDirectory), "Tools", SupportTool);
                if (!File.Exists(tool))
                    throw new FileNotFoundException("The AV support tool is not installed: " + tool);
                ProcessLauncher.ProcessExecutionResult result = new FileSubmit().BDSupportLogs(tool, "\"" + outputDir + "\"", logger);
                string zip = Directory.GetFiles(outputDir, "BDST_*.zip").FirstOrDefault();
                if (zip == null)
                    throw new Exception("The AV support tool ended with " + result.ExitCode + " and left no BDST_*.zip");
                return zip;
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                    logger.ErrorFormat("CollectAVSupportToolLogs: {0}", e.Message);
                string errorFile = Path.Combine(outputDir, ERROR_FILE_NAME);
                File.WriteAllText(errorFile, e.Message);
                return errorFile;
            }
        }
    }
}
