/*
 * Client and server sides of TCP remoting. Both allow or disallow ports with a timeout and can be
 * disposed. The server registers service types under object names, and the client creates proxies
 * for an object name at a given host and port.
 */
using dradaria.agent.framework.Communication.APC;

namespace dradaria.agent.framework.util
{
	public interface ITcpRemotingClient
	{
		void AllowBranovikChannel(int port, int timeout, out BranovikClientSink sink);
		void AllowPort(int port, int timeout);
		void DisallowPort(int port);
		void Dispose();
		bool Disposed { get; }
		int[] GetAllowedPorts();
		bool IsPortAllowed(int port);
		T CreateTcpRemotingObject<T>(string host, int port, string objectName);		
	}

	public interface ITcpRemotingServer
	{
		void AllowBranovikChannel(int port, int timeout, out BranovikServerSink sink);
		void AllowPort(int port, int timeout);
		void DisallowPort(int port);
		void Dispose();
		bool Disposed { get; }
		int[] GetAllowedPorts();
		string[] GetRegisteredObjectNames();
		System.Type[] GetRegisteredServiceTypes(string objectName);
		bool IsPortAllowed(int port);
		void RegisterServiceType(string objectName, System.Type serviceType);
		void UnregisterServiceType(string objectName, System.Type serviceType);				
	}
}
