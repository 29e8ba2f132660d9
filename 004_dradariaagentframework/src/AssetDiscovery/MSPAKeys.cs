/*
 * Names the mspa table with uuid, secretkey and version columns, keyed on uuid alone, so secret
 * key and version are not part of the key.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class MSPAKeys
    {
        public const string TABLE_NAME = "mspa";
        public const string UUID = "uuid";
        public const string SECRET_KEY = "secretkey";
        public const string VERSION = "version";

        public static readonly string[] FIELDS = 
        {
            UUID,
            SECRET_KEY ,
            VERSION
        };

        public static readonly CimKey[] KEYS = 
        {
            new CimKey(UUID, true)
        };
    }
}
