/*
 * IProcessFactory builds an IProcessWrapper from a ProcessStartInfo. ISshPipeHandler starts,
 * checks and stops an SSH helper process and manages SSH sessions. Each session is named by a
 * caller-chosen sessionId that Connect or ConnectWithKey receives and that later calls reuse.
 */
using System;

namespace dradaria.agent.framework.ssh
{
	public interface IProcessFactory
	{
		IProcessWrapper Create(System.Diagnostics.ProcessStartInfo startInfo);
	}

	public interface IProcessWrapper
	{
		int Id { get; }
		bool Start();
		bool HasExited { get; }
		bool WaitForExit(int milliseconds);
		void Kill();
	}

	public interface ISshPipeHandler
	{
		bool IsSshPipeHandlerRunning();
		bool StartSshPipeHandlerProcess();
		void StopSSHPipeHandlerProcess();
		void StopAllSshPipeHandlerProcessesByPath();
		bool ConnectWithKey(string sessionId, string username, string secret, string url);
		bool Connect(string sessionId, string username, string secret, string url);
		bool Disconnect(string sessionId);
		bool IsConnected(string sessionId);
		string RunCommand(string sessionId, string command, TimeSpan timeout, bool logCommand, bool requestPty);
		bool RemotePortForward(string sessionId, int serverPort, string targetHost, int targetPort);
		bool CopyFileToRemote(string sessionId, string localPath, string remotePath);
	}
}
