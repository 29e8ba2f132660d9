/*
 * Puts OS, file and process queries behind an interface so SSH code can be given a substitute for
 * the real calls. Several methods take an IAgentLog for logging.
 */
using System.Diagnostics;

namespace dradaria.agent.framework.ssh
{
    public interface ISshUtilWrapper
    {
        bool IsAgentDeployType();

        bool Is64BitOperatingSystem();

	    string GetBinFolder();

		bool IsFileInUseByProcess(string fileName, string destPath, IAgentLog logger);

		System.Diagnostics.Process GetProcessById(int pid);
		Process[] GetProcessesByName(string exeName);
		bool KillProcessAndWait(Process process, int milliseconds, IAgentLog logger);
		string GetProcessExecutablePath(Process process, IAgentLog logger);
		bool FileExists(string path);
		string[] ReadAllLines(string path);
		void WriteAllLines(string path, string[] contents);
		string GetFileVersion(string path);

		void LogDeviceFipsModeStatus(IAgentLog logger);
	}
}
