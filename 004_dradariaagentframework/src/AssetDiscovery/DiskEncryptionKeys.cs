/*
 * Names the diskencryption table with two columns, both in the key, using the member names
 * TableName, Fields and Keys instead of the upper-case names the other holders use.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class DiskEncryptionKeys
    {
        public const string TableName = "diskencryption";

        public const string Encryptable = "encryptable";

        public const string Reason = "reason";

        public static readonly string[] Fields = { Encryptable, Reason };

        public static readonly CimKey[] Keys = { new CimKey(Encryptable, true), new CimKey(Reason, true) };
    }
}
