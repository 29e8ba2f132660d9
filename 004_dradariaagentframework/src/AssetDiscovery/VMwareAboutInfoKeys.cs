/*
 * Names the vmware_aboutinfo table and six columns, exposed through VMWARE_ABOUTINFO_FIELDS and an
 * empty VMWARE_ABOUTINFO_KEYS rather than the FIELDS and KEYS names used elsewhere.
 */
using System;

namespace dradaria.agent.framework.AssetDiscovery
{
    public static class VMwareAboutInfoKeys
    {
        public const string TABLE_NAME = "vmware_aboutinfo";

        /// <summary>
        /// LICENSE comes before HOSTID here, the reverse of their declaration order below.
        /// </summary>
        public static readonly string[] VMWARE_ABOUTINFO_FIELDS = {
            FULLNAME,
            PUBLISHER,
            OSTYPE,
            VERSION,
            LICENSE,
            HOSTID
        };

        public static readonly CimKey[] VMWARE_ABOUTINFO_KEYS = {
        };

        public const string FULLNAME = "FullName";
        public const string PUBLISHER = "Publisher";
        public const string OSTYPE= "OSType";
        public const string VERSION = "Version";
        public const string HOSTID= "HostID";
        public const string LICENSE = "LicenseKey";
    }
}
