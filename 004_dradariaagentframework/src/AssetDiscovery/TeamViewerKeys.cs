/*
 * Names the teamviewer table with version and id columns; the key is version, not id.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class TeamViewerKeys
    {
        public const string TABLE_NAME = "teamviewer";

        public static readonly string[] FIELDS = {
            VERSION,
            ID
        };
        
        public static readonly CimKey[] KEYS = { new CimKey(VERSION, true) };

        public const string VERSION = "version";
        public const string ID = "id";
    }
}
