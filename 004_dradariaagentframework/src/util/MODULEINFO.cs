/*
 * Keeps the agent's lookup constants: service identifiers, plus pairs of a module DLL file name
 * and the fully qualified class name to use from it. Pairs are linked only by a shared name
 * prefix, such as ASSET_DISCO_MODULE with ASSET_DISCO_CLASSNAME.
 */
namespace dradaria.agent.framework.util
{
	/// <summary>
	/// Every member is static, so the public constructor yields an instance that carries no data.
	/// </summary>
	public class ModuleInfo
	{
		public ModuleInfo()
		{
		}

		//Service ID
		public static readonly string ASSET_DISCO_SERVICE_ID = "8000";
		/// <summary>
		/// Service IDs are strings, not numbers, so they compare as text. For example, "10000" and
		/// "10042" are simply different strings and are never parsed as numbers here.
		/// </summary>
		public static readonly string INTERFACE_DISCO_SERVICE_ID = "9000";
        public static readonly string TOPOLOGY_DISCO_SERVICE_ID = "8500";
		public static readonly string ACTION_TASK_SERVICE_ID = "7000";
		public static readonly string REMOTE_TASK_SERVICE_ID = "5000";
		public static readonly string ENDPOINT_SECURITY_TASK_SERVICE_ID = "4000";
		public static readonly string UPGRADE_TASK_SERVICE_ID = "10000";
        public static readonly string REMEDIATION_TASK_SERVICE_ID = "10042";

		//Module - Class Info
        public static readonly string ASSET_DISCO_MODULE = "NAAssetDiscovery.dll";
        /// <summary>
        /// A class name must match the namespace and type name exactly, including case, because it
        /// is a plain string.
        /// </summary>
        public static readonly string ASSET_DISCO_CLASSNAME = "dradaria.agent.module.asset.NAAssetDiscovery";

        public static readonly string ASSET_LOCAL_DISCO_MODULE = "NALocalAssetDiscovery.dll";
        public static readonly string ASSET_LOCAL_DISCO_CLASSNAME = "dradaria.agent.module.LocalAssetDiscoveryModule.NALocalAssetDiscovery";

        public static readonly string TOPOLOGY_DISCO_MODULE = "TopologyModule.dll";
        public static readonly string TOPOLOGY_DISCO_CLASSNAME = "dradaria.agent.module.TopologyModule.TopologyEngine";
		
		public static readonly string INTERFACE_DISCO_MODULE = "NAInterfaceDiscovery.dll";
		public static readonly string INTERFACE_DISCO_CLASSNAME = "dradaria.agent.module.intface.NAInterfaceDiscovery";
		
		public static readonly string ACTION_TASK_MODULE = "RemediationModule.dll";
		public static readonly string ACTION_TASK_CLASSNAME = "dradaria.agent.module.RemediationModule.Remediation";

		public static readonly string REMOTE_TASK_MODULE = "RemoteExecutionModule.dll";
		public static readonly string REMOTE_TASK_CLASSNAME = "dradaria.agent.module.RemoteExecutionModule.RemoteExecution";
							
		public static readonly string UPGRADE_TASK_MODULE = "UpgradeModule.dll";
		public static readonly string UPGRADE_TASK_CLASSNAME = "dradaria.agent.module.upgrade.Upgrade";

        public static readonly string WSUS_CLEANUP_MANAGEMENT_TASK_MODULE = "WSUSModule.dll";
        /// <summary>
        /// This is the only class name here that does not sit under a dradaria namespace.
        /// </summary>
        public static readonly string WSUS_CLEANUP_MANAGEMENT_TASK_CLASSNAME = "WSUSModule.WSUSCleanupTask";

        public static readonly string AV_DEFENDER_SCAN_MANAGEMENT_TASK_MODULE = "AVDefenderModule.dll";
        public static readonly string AV_DEFENDER_SCAN_MANAGEMENT_TASK_CLASSNAME = "dradaria.agent.AVDefenderModule.ScanManagementTask";

        /// <summary>
        /// This shares the AVDefenderModule namespace with the scan task, but it has no *_MODULE
        /// field of its own in this class.
        /// </summary>
        public static readonly string AV_DEFENDER_QUARANTINE_MANAGEMENT_TASK_CLASSNAME = "dradaria.agent.AVDefenderModule.QuarantineManagementTask";

    }
}
