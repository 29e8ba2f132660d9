using System;
using System.IO;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.PatchManagement.Utilities;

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
        /// (Approvals.AddOrUpdate then files a new install approval as Now, not OnSchedule). It
        /// starts as PatchConfig.xml's InstallSchedule.
        /// </summary>
        public bool InstallSchedule { get; set; } = ConfigUtil.GetPatchConfigValue<bool>("InstallSchedule");

        /// <summary>
        /// The approvals as stored in the approval file; none when there is no file yet or it
        /// cannot be read (logged).
        /// </summary>
        public Approvals CurrentApprovals()
        {
            using (TimedLock.Lock(ApprovalsPadlock))
            {
                try
                {
                    if (File.Exists(Approvals.PatchApprovalFile))
                    {
                        return Approvals.DeserializeFromFile();
                    }
                }
                catch (Exception ex)
                {
                    InstallMngr.Instance.Logger.ErrorFormat("ApprovalsMngr.CurrentApprovals => Failed to read {0}. {1}", Approvals.PatchApprovalFile, ex);
                }
                return new Approvals();
            }
        }
    }
}
