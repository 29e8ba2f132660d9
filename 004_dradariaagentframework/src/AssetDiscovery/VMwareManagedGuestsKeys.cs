/*
 * Names the vmware_managed_guests table with eighteen guest columns and keys rows on the Uuid
 * column alone.
 */
using System;

namespace dradaria.agent.framework.AssetDiscovery
{
    public static class VMwareManagedGuestsKeys
    {
        public const string TABLE_NAME = "vmware_managed_guests";

        /// <summary>
        /// Array order differs from declaration order: IP, name, OS and host name come first, then
        /// the space columns, the two UUIDs, host UUID, counts, MACs and flags, so code reading by
        /// index must follow this array, not the constants.
        /// </summary>
        public static readonly string[] VMWARE_GUESTS_FIELDS = {
            IP,
            NAME,
            OS,
            HOSTNAME,
            PROVISIONEDSPACE,
            USEDSPACE,
            INSTANCE_UUID,
            UUID,
            HOSTUUID,
            NUMCPU,
            MEMORY,
            NUMNICS,
            NUMDISKS,
            MACS,
            TEMPLATE,
            ANNOTATION,
            TOOLSINSTALLED,
            TOOLSRUNNING
        };

        /// <summary>
        /// Only Uuid is in the key; InstanceUuid and HostUuid are plain columns.
        /// </summary>
        public static readonly CimKey[] VMWARE_GUESTS_KEYS = {
           new CimKey(UUID, true)
        };
        
        public const string INSTANCE_UUID = "InstanceUuid";
        public const string UUID = "Uuid";
        public const string IP = "IpAddress";
        /// <summary>
        /// NAME maps to GuestName and IP to IpAddress, so constant and column names differ.
        /// </summary>
        public const string NAME = "GuestName";
        public const string HOSTNAME = "HostName";
        public const string HOSTUUID = "HostUuid";
        public const string OS = "OperatingSystem";

        public const string NUMCPU    = "NumberProcessors";
        public const string MEMORY  = "AllocatedMemory";
        public const string PROVISIONEDSPACE   = "ProvisionedSpace";
        public const string USEDSPACE     = "UsedSpace";
        public const string NUMNICS = "NumberVirtualNics";
        public const string NUMDISKS = "NumberVirtualDisks";
        public const string MACS = "MacAddresses";
        public const string TEMPLATE = "IsTemplate";
        public const string ANNOTATION = "Annotation";
        public const string TOOLSINSTALLED = "ToolsInstalledStatus";
        public const string TOOLSRUNNING = "ToolsRunningStatus";
    }
}
