/*
 * An action enum paired with a feature-type enum.
 */
namespace dradaria.agent.framework.util
{
	public enum MaintenanceDataAction
	{
		Install,
		Reboot,
		Upgrade,
		Update,
		Download,
		Detect,
		PmeInstallReinstall,
		Execute,
		AllActions
	}

	public enum MaintenanceDataType
	{
		IntegratedBackup,
		NET4Install,
		PatchManagement,
		EndpointSecurity_AVDefender,
		/// <summary>
		/// AllFeatures is 4 and not the last value, so later types such as Ecosystem at 8 lie above
		/// it.
		/// </summary>
		AllFeatures,
		MspBackupManager,
		NetPath,
		Executioner,
		Ecosystem
	}
}
