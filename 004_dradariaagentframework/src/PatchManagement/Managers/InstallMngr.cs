using System;
using System.Collections.Generic;
using System.Linq;
using dradaria.agent.framework.PatchManagement.Installers;
using dradaria.agent.framework.PatchManagement.Installers.WUAInstallerWrapper;
using dradaria.agent.framework.PatchManagement.Objects;
using log4net;

namespace dradaria.agent.framework.PatchManagement.Managers
{
    /// <summary>
    /// The patch-install manager. Every manager logs through its Logger (the patch log).
    /// </summary>
    public class InstallMngr : Mngr
    {
        private static readonly InstallMngr _instance = new InstallMngr();

        public static InstallMngr Instance { get { return _instance; } }

        /// <summary>
        /// Set before Mngr's constructor runs, so that constructor can log through the instance
        /// being built (Instance is still null then).
        /// </summary>
        public AgentLog Logger { get; } = new AgentLog(LogManager.GetLogger(typeof(InstallMngr)), null, null);

        /// <summary>
        /// An install of this process left the machine needing a reboot.
        /// </summary>
        public bool RebootRequired { get; set; }

        private InstallMngr()
        {
        }

        /// <summary>
        /// Installs the approvals due now (install, state Now): those Windows Update found (origin
        /// WUA) in one run of the update installer, a feature upgrade through
        /// AnniversaryUpdatesInstaller, any other with its own file through its installer (exe or
        /// DISM). Each one's state and error go back to the approval file.
        /// </summary>
        public void InstallApprovalsDueNow()
        {
            Approvals approvals = ApprovalsMngr.Instance.CurrentApprovals();
            List<Metric> due = approvals.InstallNowApprovals();
            Logger.InfoFormat("InstallMngr.InstallApprovalsDueNow => {0} approvals to install", due.Count);
            if (due.Count == 0)
            {
                return;
            }
            List<Metric> microsoft = due.Where(a => a.Origin == Metadata.MetadataOrigin.WUA).ToList();
            var results = new List<Metric>();
            if (microsoft.Count > 0)
            {
                try
                {
                    results.AddRange(new WUAInstallerWrapper(Logger).Install(microsoft));
                    // The installer gives back copies, in the order it was given them
                    for (int i = 0; i < microsoft.Count; i++)
                    {
                        approvals.ApprovalsList[approvals.ApprovalsList.IndexOf(microsoft[i])] = results[i];
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormat("InstallMngr.InstallApprovalsDueNow => Windows Update install failed. {0}", ex);
                    microsoft.ForEach(a => { a.Error = ex.Message; a.CurrentState = Metric.State.OnSchedule; });
                }
            }
            foreach (Metric approval in due.Except(microsoft))
            {
                bool rebootRequired = false;
                try
                {
                    if (approval.Origin == Metadata.MetadataOrigin.AnniversaryUpdates)
                    {
                        new AnniversaryUpdatesInstaller(Logger).Install(approval);
                    }
                    else
                    {
                        InstallerResolver.Resolve(approval, Logger).Install(approval, out rebootRequired);
                    }
                }
                catch (Exception ex)
                {
                    // A patch without exactly one file has no installer
                    approval.Error = ex.Message;
                    approval.CurrentState = Metric.State.OnSchedule;
                }
                approval.RebootRequired = rebootRequired;
                results.Add(approval);
            }
            if (results.Any(a => a.RebootRequired))
            {
                RebootRequired = true;
            }
            Logger.InfoFormat("InstallMngr.InstallApprovalsDueNow => Reboot required [{0}]{1}", RebootRequired, approvals);
            Approvals.SerializeToFile(approvals);
        }
    }
}
