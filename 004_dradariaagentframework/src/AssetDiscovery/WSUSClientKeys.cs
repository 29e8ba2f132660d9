/*
 * Names the wsus_client table through CLIENT_CONFIG_TABLE_NAME, with guid and connectiontimestamp
 * columns keyed on guid.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public class WSUSClientKeys
    {
        public const string CLIENT_CONFIG_TABLE_NAME = "wsus_client";

        public static readonly string[] SUS_CLIENT_FIELDS = {
            SUS_CLIENT_ID,
            SUS_CLIENT_SIG
        };

        public static readonly CimKey[] SUS_CLIENT_KEYS = {
            new CimKey(SUS_CLIENT_ID, true)
        };

        public const string SUS_CLIENT_ID = "guid";
        /// <summary>
        /// SUS_CLIENT_SIG maps to the column connectiontimestamp.
        /// </summary>
        public const string SUS_CLIENT_SIG = "connectiontimestamp";
    }
}
