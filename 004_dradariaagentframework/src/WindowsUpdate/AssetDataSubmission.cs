namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// What of the update list goes to the asset side.
    /// </summary>
    public enum AssetSubmission
    {
        All
    }

    /// <summary>
    /// Hands the patch module's update list to the asset side. The list is the one SyncComponents
    /// has just saved (Patches.branovik); the asset side is told that the service, not discovery,
    /// found new patch info, the counterpart of the DiscoFoundNewPatchInfo flag that tells the
    /// patch module.
    /// </summary>
    public class AssetDataSubmission
    {
        private readonly AgentLog _logger = AgentLog.GetLogger(AgentLog.LoggerType.WindowsUpdate);

        public void Submit(ref UpdateResult updateResult, AssetSubmission submission)
        {
            _logger.DebugFormat("ADS::Submit => {0} of {1} updates for the asset side", submission, updateResult.Updates.Length);
            DiscoveryConfig.Instance.ServiceFoundNewPatchInfo = true;
            DiscoveryConfig.Instance.DiscoFoundNewPatchInfo = false;
            DiscoveryConfig.Instance.Save();
        }
    }
}
