/*
 * Describes the patch_needed table, whose single patchguid column is also its key.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class CimPatchNeeded
    {
        public const string TABLE_NAME = "patch_needed";
        public const string FIELD_PATCH_GUID = "patchguid";

        public static readonly string[] FIELDS = new string[]
        {
            FIELD_PATCH_GUID
        };

        /// <summary>
        /// The single column is passed with true as the table's whole key.
        /// </summary>
        public static readonly CimKey[] KEYS = new CimKey[] { new CimKey(FIELD_PATCH_GUID, true) };
    }
}
