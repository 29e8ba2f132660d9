/*
 * Names the windows_clockdrift table, whose single name column is both its only field and its key.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class WindowsClockDrift
    { 
        public const string TABLE_NAME = "windows_clockdrift";
        
        public const string FIELD_CLOCKDRIFTNAME = "name";
        
        public static readonly string[] FIELDS = 
        {
            FIELD_CLOCKDRIFTNAME
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_CLOCKDRIFTNAME, true)
        };
    }
}
