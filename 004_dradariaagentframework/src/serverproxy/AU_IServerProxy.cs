namespace dradaria.agent.framework.serverproxy
{
	using System;
	using System.Xml.Serialization;
	using System.Web.Services.Protocols;
	using System.ComponentModel;
	using System.Web.Services;
	
	
	/// <remarks/>
	[System.SerializableAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace=@"http://mms3.nobj.branovik.com/")]
	public enum T_StatusEnum
	{
		
		/// <remarks/>
		FAILED,
		
		/// <remarks/>
		INPROGRESS,
	}

	/// <remarks/>
	[System.SerializableAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace=@"http://mms3.nobj.branovik.com/")]
	public enum JobStatusEnum
	{
		
		/// <remarks/>
		OK,
		
		/// <remarks/>
		INVALID,
	}

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void RenewTokenCompletedEventHandler(object sender, RenewTokenCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void AcquireTokenCompletedEventHandler(object sender, AcquireTokenCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void AssetDiscoJobResponseCompletedEventHandler(object sender, AssetDiscoJobResponseCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void AssetDiscoJobListCompletedEventHandler(object sender, AssetDiscoJobListCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void AssetDiscoJobCountCompletedEventHandler(object sender, AssetDiscoJobCountCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void AssetDiscoJobSubmitCompletedEventHandler(object sender, AssetDiscoJobSubmitCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void AssetDiscoSimplifiedInfoSubmitCompletedEventHandler(object sender, AssetDiscoSimplifiedInfoSubmitCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void AssetDiscoJobSubmitWithJobIDCompletedEventHandler(object sender, AssetDiscoJobSubmitWithJobIDCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void AsyncAssetDiscoJobSubmitWithJobIDCompletedEventHandler(object sender, AsyncAssetDiscoJobSubmitWithJobIDCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void CheckAssetJobOrTaskValidityCompletedEventHandler(object sender, CheckAssetJobOrTaskValidityCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void AssetDiscoveryDeletedJobListCompletedEventHandler(object sender, AssetDiscoveryDeletedJobListCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void TopologyJobSubmitCompletedEventHandler(object sender, TopologyJobSubmitCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ModuleListAllCompletedEventHandler(object sender, ModuleListAllCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ApplianceGetConfigCompletedEventHandler(object sender, ApplianceGetConfigCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ApplianceCheckConfigCompletedEventHandler(object sender, ApplianceCheckConfigCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ApplianceLogSubmitCompletedEventHandler(object sender, ApplianceLogSubmitCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void AppliancePingCompletedEventHandler(object sender, AppliancePingCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ApplianceRegistrationCompletedEventHandler(object sender, ApplianceRegistrationCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ApplianceRestartedCompletedEventHandler(object sender, ApplianceRestartedCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ApplianceUpgradeStatusSendCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void AgentInstallerCheckCompletedEventHandler(object sender, AgentInstallerCheckCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void AgentInstallerCheckCustomerCompletedEventHandler(object sender, AgentInstallerCheckCustomerCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ManagementTaskListCompletedEventHandler(object sender, ManagementTaskListCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ConfirmTokenReceivedCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void DiscoveryModuleCountCompletedEventHandler(object sender, DiscoveryModuleCountCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void DiscoveryModuleListCompletedEventHandler(object sender, DiscoveryModuleListCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void DiscoveryModuleUpdateCompletedEventHandler(object sender, DiscoveryModuleUpdateCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ActionModuleCountCompletedEventHandler(object sender, ActionModuleCountCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ActionModuleListCompletedEventHandler(object sender, ActionModuleListCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ActionModuleUpdateCompletedEventHandler(object sender, ActionModuleUpdateCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ScanModuleCountCompletedEventHandler(object sender, ScanModuleCountCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ScanModuleListCompletedEventHandler(object sender, ScanModuleListCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ScanModuleUpdateCompletedEventHandler(object sender, ScanModuleUpdateCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void TaskListCompletedEventHandler(object sender, TaskListCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void TaskListWithThresholdCompletedEventHandler(object sender, TaskListWithThresholdCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void TaskCountCompletedEventHandler(object sender, TaskCountCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void TaskSubmitWithStateCompletedEventHandler(object sender, TaskSubmitWithStateCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void TaskSubmitCompletedEventHandler(object sender, TaskSubmitCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void TaskAcknowledgeCompletedEventHandler(object sender, TaskAcknowledgeCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void GetTaskStateStatusPriorityCompletedEventHandler(object sender, GetTaskStateStatusPriorityCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void KeepAliveCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void SessionHelloCompletedEventHandler(object sender, SessionHelloCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void SessionQuitCompletedEventHandler(object sender, SessionQuitCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void GetAsyncRequestStatusCompletedEventHandler(object sender, GetAsyncRequestStatusCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void RemoteExecutionTaskListCompletedEventHandler(object sender, RemoteExecutionTaskListCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void RemoteExecutionTaskSubmitCompletedEventHandler(object sender, RemoteExecutionTaskSubmitCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void RemediationActionCountCompletedEventHandler(object sender, RemediationActionCountCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void RemediationActionListCompletedEventHandler(object sender, RemediationActionListCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void RemediationActionReportCompletedEventHandler(object sender, RemediationActionReportCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ComponentStatusUpdateCompletedEventHandler(object sender, ComponentStatusUpdateCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void MaintActionGetCompletedEventHandler(object sender, MaintActionGetCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void QuarantinedItemsSubmitCompletedEventHandler(object sender, QuarantinedItemsSubmitCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void PatchSubmitTableDataCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void ApplianceActionUpdateCompletedEventHandler(object sender, ApplianceActionUpdateCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void EventDataSubmitCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void MspaEventCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.9037.0")]
	public delegate void uploadPublicKeyForJwtValidationCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
