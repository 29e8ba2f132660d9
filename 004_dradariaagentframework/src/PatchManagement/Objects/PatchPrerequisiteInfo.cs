/*
 * A PatchPrerequisite with an added count of install attempts.
 */
namespace dradaria.agent.framework.PatchManagement.Objects
{
    public class PatchPrerequisiteInfo : PatchPrerequisite
    {
        public int InstallAttempts { get; set; }
    }
}
