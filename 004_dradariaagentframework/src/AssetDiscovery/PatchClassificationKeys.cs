/*
 * String constants naming the patch classification table and its guid and classification name
 * columns.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class PatchClassificationKeys
    {
        public const string TABLE_NAME = "patch_classification";
        public const string FIELD_GUID = "guid";
        public const string FIELD_CLASSIFICATION_NAME = "classificationname";
    }
}
