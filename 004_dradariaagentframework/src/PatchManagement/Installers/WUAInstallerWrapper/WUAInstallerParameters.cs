/*
 * Serializable settings and approvals that WUAInstallerWrapper fills in and writes to XML before
 * the installer process runs.
 */
using System.Collections.Generic;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Installers.WUAInstallerWrapper
{
    [System.Serializable]
    public class WUAInstallerParameters
    {
        #region public properties

        public bool OnlyUseWsus { get; set; }

        public bool IsAllowedToGoDirect { get; set; }

        public bool IgnoreSucceededWithErrorsResultCode { get; set; }

        public List<Metric> Approvals { get; set; }

        #endregion
    }
}
