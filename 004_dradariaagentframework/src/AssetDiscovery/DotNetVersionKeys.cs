/*
 * Describes the DotNetVersion table, which holds one version value per row.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class DotNetVersionKeys
        {
        public const string TABLE_NAME = "DotNetVersion";

        public const string FIELD_DOT_NET_VERSION = "DotNetVersionValue";



        public static readonly string[] FIELDS = new string[]
        {
           FIELD_DOT_NET_VERSION
        };

        /// <summary>
        /// The key is the version value itself, so each distinct version string forms its own keyed
        /// row.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[]
        {
             new CimKey(FIELD_DOT_NET_VERSION, true)
        };

    }
    }
