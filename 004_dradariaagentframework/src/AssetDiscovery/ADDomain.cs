/*
 * Describes the domain table through its name, eight column strings, an ordered FIELDS list
 * holding all eight and a KEYS list built from four of them, for other code to build or read rows
 * with.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class ADDomain
    {
        public const string TABLE_NAME = "domain";
        public const string FIELD_DOMAINSID = "domainsid";
        public const string FIELD_DOMAINGUID = "domainguid";
        public const string FIELD_DOMAINNAME = "domainname";
        public const string FIELD_ISACTIVEDIRECTORY = "activedirectory";
        public const string FIELD_SERVERGUID = "serverguid";
        public const string FIELD_NETBIOSNAME = "netbiosname";
        public const string FIELD_PARENTDOMAINGUID = "parentdomainguid";
        public const string FIELD_ROOTDOMAINGUID = "rootdomainguid";
             

        public static readonly string[] FIELDS =         
        {
            FIELD_DOMAINSID,
            FIELD_DOMAINGUID,
            FIELD_DOMAINNAME,
            FIELD_ISACTIVEDIRECTORY,
            FIELD_SERVERGUID,
            FIELD_NETBIOSNAME,
            FIELD_PARENTDOMAINGUID,
            FIELD_ROOTDOMAINGUID
        };

        /// <summary>
        /// Four of the eight columns form the key set, each built with the flag set to true; the
        /// SID, server GUID, NetBIOS name and parent GUID columns stay outside it.
        /// </summary>
        public static readonly CimKey[] KEYS = 
        {
            new CimKey(FIELD_DOMAINNAME, true),
            new CimKey(FIELD_DOMAINGUID, true),
            new CimKey(FIELD_ROOTDOMAINGUID, true),
            new CimKey(FIELD_ISACTIVEDIRECTORY, true)
        };
    }
}
