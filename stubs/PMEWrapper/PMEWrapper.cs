// Stand-in for PMEWrapper, the client of the Patch Management Engine (PME): the local patch service that keeps the
// patch database, a host. This one answers from a prerequisite file that holds what the engine's database would,
// PatchPrerequisites.xml in the patch-management folder:
// <WindowsUpdateAgents><PatchPrerequisiteInfo> (the elements of PatchPrerequisite) <InstallAttempts>n</InstallAttempts>
// </PatchPrerequisiteInfo> ... </WindowsUpdateAgents>. No file means no engine to connect to (PME501).
// Framework.csproj compiles this file into the framework: it answers in the framework's own types, so it cannot be an
// assembly the framework references.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.PMEWrapper
{
    public class PMEWrapper : IDisposable
    {
        private static readonly string PrerequisitesFile = Path.Combine(Utility.GetPatchManagementFolder(), "PatchPrerequisites.xml");

        /// <summary>
        /// The prerequisite released last; an empty one when the engine knows none.
        /// </summary>
        public PatchPrerequisiteInfo GetLatestPatchPrerequisiteInfo()
        {
            if (!File.Exists(PrerequisitesFile))
            {
                throw new Pme501CannotConnectToPmeException();
            }
            using (var reader = File.OpenText(PrerequisitesFile))
            {
                var serializer = XmlSerializerStore.Get(typeof(List<PatchPrerequisiteInfo>), new XmlRootAttribute("WindowsUpdateAgents"));
                var prerequisites = (List<PatchPrerequisiteInfo>)serializer.Deserialize(reader);
                return prerequisites.OrderByDescending(p => p.ReleaseDate).FirstOrDefault() ?? new PatchPrerequisiteInfo();
            }
        }

        public void Dispose()
        {
        }
    }
}
