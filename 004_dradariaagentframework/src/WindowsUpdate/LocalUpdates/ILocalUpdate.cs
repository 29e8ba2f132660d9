using System.Collections.Generic;

namespace dradaria.agent.framework.WindowsUpdate.LocalUpdates
{
    /// <summary>
    /// Adds the updates the machine records as installed to a list from the Windows Update search.
    /// </summary>
    public interface ILocalUpdate
    {
        void GetInstalledUpdates(ref List<UpdateInfo> uisWua);
    }
}
