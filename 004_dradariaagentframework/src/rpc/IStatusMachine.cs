/*
 * Holds the appliance and session IDs for each proxy kind, the agent status, and lock objects
 * shared by callers. ProcessError turns an exception into an AgentStatus for one kind, and
 * NewSessionIdReceived announces a new session ID along with its kind.
 */
using System;
using dradaria.agent.framework.util;
namespace dradaria.agent.framework.rpc
{
	public interface IStatusMachine
	{
		void ClearSessionId(ServerProxyType ProxyType);
		int GetApplianceId(ServerProxyType ProxyType);
		int GetSessionId(ServerProxyType ProxyType);
 		void NewSessionIdReceivedOverXMPP(int applianceID, int sessionID);

		/// <summary>
		/// Callers serialize work by locking this shared object, so each caller must use this
		/// property and not its own object.
		/// </summary>
		object ScanTaskSessionIDLock
		{
			get;
		}
		object AssetDiscoverySessionIDLock
		{
			get;
		}
		object InterfaceDiscoSessionIDLock
		{
			get;
		}
		object EvendDataSubmitLock
		{
			get;
		}
		object ApplianceUpgradeStatusSendLock
		{
			get;
		}
		object ApplianceActionUpdateLock	
		{
			get;
		}
		AgentStatus ProcessError(ServerProxyType ProxyType, Exception ex);
		AgentStatus Status
		{
			get; set;
		}
			AgentStatus2 Status2
		{
			get; set;
		}
		bool UninstallAgent	
		{
			get;
		}

		void Start();
		void Stop();

		event NewSessionIdReceivedEventHandler NewSessionIdReceived;
	}

	public delegate void NewSessionIdReceivedEventHandler(object sender, ServerProxyType ProxyType);
	/// <summary>
	/// Each member has a matching session-ID lock above, and the values are fixed at 0 to 2.
	/// </summary>
	public enum ServerProxyType
	{
		ScanTask = 0,
		AssestDisco = 1,
		InterfaceDisco = 2,
	}

	public delegate void StatusBackToNormalEventHandler();
}
