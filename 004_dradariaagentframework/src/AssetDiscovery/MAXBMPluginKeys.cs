/*
 * Names the MAXBMPlugins table, whose one column, pluginname, is both its only field and its only
 * key.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class MAXBMPluginKeys
    {
        public const string TABLE_NAME = "MAXBMPlugins";
        public const string MAXBM_PLUGINNAME = "pluginname";
        public static readonly string[] FIELDS = {
            MAXBM_PLUGINNAME,
        };
        public static readonly CimKey[] KEYS = {
            new CimKey(MAXBM_PLUGINNAME, true),
        };
    }
}
