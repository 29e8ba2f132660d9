/*
 * Pre-installer record that reuses QuavoTiaVersion's fields and validation unchanged.
 */
namespace dradaria.agent.framework.cache
{
    class NAPreInstallerVersion : QuavoTiaVersion
    {
        public NAPreInstallerVersion() : base()
        {
        }
    }
}
