/*
 * String constants naming the patch product table and its id, name and parent id columns.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class PatchProductKeys
    {
        public const string TABLE_NAME = "patch_product";
        public const string FILED_ID = "id";
        public const string FIELD_NAME = "name";
        public const string FIELD_PARENT_ID = "parentid";
    }
}
