/*
 * Outcome read back after the installer process runs: the approvals with their states, an error
 * message, and whether memory ran out.
 */
using System.Collections.Generic;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Installers.WUAInstallerWrapper
{
    public class WUAInstallerResult
    {
        #region public properties

        public List<Metric> Approvals { get; set; }

        public string Error { get; set; }

        public bool OomExceptionOccured { get; set; }

        #endregion
    }
}
