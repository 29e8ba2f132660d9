/*
 * Names the vmware_datastores table with six columns and keys it on Name plus UUID.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class VMwareDatastoreKeys
    {
        public const string TABLE_NAME = "vmware_datastores";

        /// <summary>
        /// The trailing comma after UUID adds no element; the array has six entries.
        /// </summary>
        public static readonly string[] VMWARE_DATASTORE_FIELDS = {
            NAME,
            SIZE,
            FREESPACE,
            DIRECTORY_HSUPPORTED,
            THINPROV_SUPPORTED,
            UUID,
        };

        public static readonly CimKey[] VMWARE_DATASTORE_KEYS = {
            new CimKey(NAME, true),
            new CimKey(UUID, true)
        };

        public const string NAME = "Name";
        /// <summary>
        /// The SIZE constant maps to the column string VirtualDiskSize, so constant and column
        /// names differ.
        /// </summary>
        public const string SIZE = "VirtualDiskSize";
        public const string FREESPACE = "FreeSpace";
        public const string DIRECTORY_HSUPPORTED = "DirectoryHierarchySupported";
        public const string THINPROV_SUPPORTED = "PerFileThinProvisioningSupported";
        public const string UUID = "UUID";
    }
}
