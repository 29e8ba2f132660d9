/*
 * Declares the agent's requests to the management server: session setup and teardown, fetching
 * scan, remediation, remote-execution and management work, and submitting results, logs,
 * configuration, status and events. It also covers the connection tests. Results come back as
 * return values, arrays of IDs or out parameters. Session calls take a ServerProxyType, so each of
 * the three proxy kinds in IStatusMachine keeps its own session.
 */
using System;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.rpc
{
   	public interface IServerProxy
   	{
   		bool IsSessionIDValid(int sessionID);
		bool IsFullAssetDiscoRequired(string ip, string cimTableName);
		TaskListResult getTaskList(bool ChangedOnly);
		/// <summary>
		/// Failure is reported through three out values: IDs of malformed tasks, an AgentStatus and
		/// the server's message. The returned array alone does not show it. The T_DataWithState
		/// overload below has the same shape.
		/// </summary>
		int[] submitTask(T_Data[] data, out int[] malFormedTaskId,
			out AgentStatus errorStatus, out string ServerMsg);
		int[] submitAssetDiscoTask(T_AssetData[] assetResult, int applianceID, int jobId, bool jobCompleted, string errorMessage, bool bIsFullScan);
		/// <summary>
		/// Adds ScheduleType and an out flag telling whether the submission succeeded, which the
		/// shorter overload has no way to report.
		/// </summary>
		int[] submitAssetDiscoTask(T_AssetData[] assetResult, int applianceID, int jobId, bool jobCompleted,
			string errorMessage, bool bIsFullScan, String ScheduleType, out bool SuccessfulSubmission);
		int[] submitRemoteExectionTask(T_RemoteExecutionTaskResult[] resultArray, int jobId);
		T_Action[] getRemediationTaskList();

		void remediationActionReport(T_ActionReport[] resultArray, int jobId, bool jobCompleted, string errorMessage);

		void submitApplianceUpgradeStatus(T_UpgradeStatusInfo upgradeStatusInfo, int jobId, bool jobCompleted,
			string errorMessage);
		void SubmitUpgradeStatus(T_UpgradeStatusInfo upgradeStatusInfo, string jobId);
		RemoteExecutionTaskListResult getRemoteExecutionTaskList(bool isStartup, bool isXmpp);

		ManagementTaskListResult GetManagementTasks(bool isStartup);

		T_CheckConfig[] CheckConfig();

		T_Config[] GetConfig(string[] configTypes);

		T_Config[] GetConfig(string[] configTypes, T_Config[] InputParameters);

		string ComponentStatusUpdate(T_Config[] configUpdate);

		T_MMS_Module[] ListModules();

		AgentStatus Ping(ServerProxyType ProxyType);

		/// <summary>
		/// Returns an int, the type that IsSessionIDValid and SessionQuit take, and gives the
		/// attempt's AgentStatus as an out value.
		/// </summary>
		int SessionHello(ServerProxyType ProxyType, out AgentStatus agentStatus);

		void SessionQuit(int sessionID, ServerProxyType ProxyType);

		bool submitCheckerLog(byte[] contents);

		bool submitLog(String logType, byte[] contents);
		bool applianceSelfRegistration(T_ApplianceRegistration selfReg, out int applianceID, out int waitminutes, out string jwt, out string msg);

		AgentStatus TestServerEndPoints();
		bool testServerConnection(String serverUri);
		bool testProxyConnection();

		/// <summary>
		/// The array is passed by ref, so the implementation may replace the caller's array rather
		/// than only fill it.
		/// </summary>
		void getTaskStateStatusPriority(ref T_TasksStateStatusPriority[] cfgValue);
		int[] submitTask(T_DataWithState[] data, out int[] malFormedTaskId,
			out AgentStatus errorStatus, out string ServerMsg);
		void SendApplianceRestartedMessage();

		bool SubmitQuarantineInfo(T_QuarantinedItem[] T_Quarantined);

		bool GetTaskValidity(Int32 TaskID, String TaskType);

		void SubmitPatchMetatdata(string tableName, T_KeyValuePair[][] submission);

		bool SubmitApplianceActionUpdate(dradaria.agent.framework.serverproxy.T_ApplianceAction[] actionDetail);
		string SubmitApplianceActionUpdateRetString(dradaria.agent.framework.serverproxy.T_ApplianceAction[] actionDetail);

		void SubmitEventData(T_EventData[] dataArray, out Boolean dataSubmittedSuccessfully);
		void MspaEventRequest(MSPAStatus status);

		TaskDataDumper TaskDataDumper { get; }
	}
}
