/*
 * Names the two kinds of work: install and uninstall.
 */
namespace dradaria.agent.framework.Communication
{
    public enum WorkType
    {
        Install,
        Uninstall
    }
}
