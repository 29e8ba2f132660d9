namespace dradaria.agent.framework.PatchManagement.Managers
{
    /// <summary>
    /// The approvals manager.
    /// </summary>
    public class ApprovalsMngr : Mngr
    {
        private static readonly ApprovalsMngr _instance = new ApprovalsMngr();

        public static ApprovalsMngr Instance { get { return _instance; } }

        /// <summary>
        /// True while approved installs run at once rather than waiting for the install schedule
        /// (Approvals.AddOrUpdate then files a new install approval as Now, not OnSchedule).
        /// </summary>
        public bool InstallSchedule { get; set; }
    }
}
