/*
 * Names the domaincontroller table and its six columns, all listed in FIELDS, with a two-column
 * KEYS set.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class ADDomainController
    {
        public const string TABLE_NAME = "domaincontroller";
        public const string FIELD_DOMAINGUID = "domainguid";
        public const string FIELD_DOMAINNAME = "domainname";
        public const string FIELD_SERVERGUID = "serverguid";
        public const string FIELD_DOMAINSID = "domainsid";
        public const string FIELD_FQDN = "fqdn";
        public const string FIELD_ISPRIMARY = "isprimary";

        public static readonly string[] FIELDS = 
        {
            FIELD_DOMAINGUID,
            FIELD_DOMAINNAME,
            FIELD_SERVERGUID,
            FIELD_DOMAINSID,
            FIELD_FQDN,
            FIELD_ISPRIMARY,
        };

        /// <summary>
        /// The key pairs fqdn with serverguid; domain name, GUID, SID and isprimary are stored but
        /// not part of it.
        /// </summary>
        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_FQDN, true),
            new CimKey(FIELD_SERVERGUID, true)
        };
    }
}
