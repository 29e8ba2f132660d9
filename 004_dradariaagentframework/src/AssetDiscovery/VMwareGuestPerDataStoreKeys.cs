/*
 * Names the vmware_guests_datastores table with guest, host, datastore and space columns.
 */
namespace dradaria.agent.framework.AssetDiscovery
{
    public static class VMwareGuestPerDatastoreKeys
    {
        public const string TABLE_NAME = "vmware_guests_datastores";

        /// <summary>
        /// Five columns in all; HostID and both space columns are stored with each row but are not
        /// in the key.
        /// </summary>
        public static readonly string[] VMWARE_GUESTPERDATASTORE_FIELDS = {
            GUESTID,
            HOSTID,
            DATASTORENAME,
            TOTALSPACE,
            USEDSPACE
        };

        /// <summary>
        /// Keyed by guest ID and datastore name, so one row per guest per datastore.
        /// </summary>
        public static readonly CimKey[] VMWARE_GUESTPERDATASTORE_KEYS = {
           new CimKey(GUESTID, true),
           new CimKey(DATASTORENAME, true)
        };

        public const string GUESTID = "GuestID";        
        public const string HOSTID = "HostID";
        public const string DATASTORENAME = "DatastoreName";
        public const string TOTALSPACE = "TotalSpace";
        public const string USEDSPACE = "UsedSpace";
    }
}
