/*
 * Describes the OperatingSystem table's nineteen columns, from reported OS name and version
 * through licensing, boot time and install date. It declares no key columns and adds one value
 * constant, VALUE_OTHER_OPERATING_SYSTEM, which is a value rather than a column name.
 */
using System;

namespace dradaria.agent.framework.AssetDiscovery
{
    public static class OperatingSystemKeys
    {
        public const string TABLE_NAME = "OperatingSystem";

        public const string FIELD_REPORTED_OS = "ReportedOS";
        public const string FIELD_CSD_VERSION = "CSDVersion";
        public const string FIELD_SERVICE_PACK_MAJOR = "ServicePackMajor";
        public const string FIELD_SERVICE_PACK_MINOR = "ServicePackMinor";
        public const string FIELD_SERIAL_NUMBER = "SerialNumber";
        public const string FIELD_VERSION = "Version";
        public const string FIELD_OS_TYPE = "OSType";
        public const string FIELD_OS_ARCHITECTURE =  "OSArchitecture";
        public const string FIELD_OPERATING_SYSTEM_SKU = "OperatingSystemSKU";
        public const string FIELD_OS_PRODUCT_SUITE = "OSProductSuite";
        public const string FIELD_OTHER_TYPE_DESCRIPTION = "OtherTypeDescription";
        public const string FIELD_SUITE_MASK = "SuiteMask";
        public const string FIELD_LAST_BOOT_UP_TIME = "LastBootUpTime";
        public const string FIELD_TIME_SYSTEM_UP = "TimeSystemUp";
        public const string FIELD_LICENSE_KEY = "LicenseKey";
        public const string FIELD_LICENSE_TYPE = "LicenseType";
        public const string FIELD_PUBLISHER = "Publisher";
        public const string FIELD_WPRODUCT_TYPE = "WProductType";
        public const string FIELD_INSTALL_DATE = "InstallDate";

        
        /// <summary>
        /// All nineteen declared columns appear here. The last three are reordered so that
        /// FIELD_INSTALL_DATE comes before FIELD_PUBLISHER and FIELD_WPRODUCT_TYPE.
        /// </summary>
        public static readonly string[] FIELDS = new string[]
        {
            FIELD_REPORTED_OS,
            FIELD_CSD_VERSION,
            FIELD_SERVICE_PACK_MAJOR,
            FIELD_SERVICE_PACK_MINOR,
            FIELD_SERIAL_NUMBER,
            FIELD_VERSION,
            FIELD_OS_TYPE,
            FIELD_OS_ARCHITECTURE,
            FIELD_OPERATING_SYSTEM_SKU,
            FIELD_OS_PRODUCT_SUITE,
            FIELD_OTHER_TYPE_DESCRIPTION,
            FIELD_SUITE_MASK,
            FIELD_LAST_BOOT_UP_TIME,
            FIELD_TIME_SYSTEM_UP,
            FIELD_LICENSE_KEY,
            FIELD_LICENSE_TYPE,
            FIELD_INSTALL_DATE,
            FIELD_PUBLISHER,
            FIELD_WPRODUCT_TYPE
        };

        //No Key is needed for Operating system as we currently expect one row back
        public static readonly CimKey[] KEYS = new CimKey[]
        {
        };

        /// <summary>
        /// This constant is a value, not a column name, and it does not appear in FIELDS.
        /// </summary>
        public const string VALUE_OTHER_OPERATING_SYSTEM = "Other Operating System";

    }
}
