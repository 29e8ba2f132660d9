/*
 * String constants for the patch vulnerability table: its table name and column names for CVE id,
 * patch KB, release id, title, CVSS scores and vector, update date and reference URLs, so every
 * query spells them alike.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class CveKeys
    {
        public const string TABLE_NAME = "patch_vulnerability";
        public const string FIELD_CVE_ID = "cveid";
        public const string FIELD_KB = "patchkb";
        public const string FIELD_RELEASE_ID = "releaseid";
        public const string FIELD_UPDATED_DATE = "updateddate";
        public const string FIELD_TITLE = "title";
        public const string FIELD_CVSS_BASE = "cvssbase";
        public const string FIELD_CVSS_TEMPORAL = "cvsstemporal";
        public const string FIELD_CVSS_VECTOR = "cvssvector";
        public const string FIELD_CVE_ID_URL = "cveidurl";
        public const string FIELD_RELEASE_ID_URL = "releaseidurl";
    }
}
