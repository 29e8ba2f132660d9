namespace dradaria.agent.framework.PatchManagement.Installers.ErrorCodes
{
    /// <summary>
    /// Windows Installer (msiexec) exit codes. Constants rather than an enum: MsiExecErrorCodesHelper
    /// keys its table by the boxed int.
    /// </summary>
    public static class MsiExecErrorCodes
    {
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_INVALID_DATA = 13;
        public const int ERROR_INVALID_PARAMETER = 87;
        public const int ERROR_CALL_NOT_IMPLEMENTED = 120;
        public const int ERROR_APPHELP_BLOCK = 1259;
        public const int ERROR_INSTALL_SERVICE_FAILURE = 1601;
        public const int ERROR_INSTALL_USEREXIT = 1602;
        public const int ERROR_INSTALL_FAILURE = 1603;
        public const int ERROR_INSTALL_SUSPEND = 1604;
        public const int ERROR_UNKNOWN_PRODUCT = 1605;
        public const int ERROR_UNKNOWN_FEATURE = 1606;
        public const int ERROR_UNKNOWN_COMPONENT = 1607;
        public const int ERROR_UNKNOWN_PROPERTY = 1608;
        public const int ERROR_INVALID_HANDLE_STATE = 1609;
        public const int ERROR_BAD_CONFIGURATION = 1610;
        public const int ERROR_INDEX_ABSENT = 1611;
        public const int ERROR_INSTALL_SOURCE_ABSENT = 1612;
        public const int ERROR_INSTALL_PACKAGE_VERSION = 1613;
        public const int ERROR_PRODUCT_UNINSTALLED = 1614;
        public const int ERROR_BAD_QUERY_SYNTAX = 1615;
        public const int ERROR_INVALID_FIELD = 1616;
        public const int ERROR_INSTALL_ALREADY_RUNNING = 1618;
        public const int ERROR_INSTALL_PACKAGE_OPEN_FAILED = 1619;
        public const int ERROR_INSTALL_PACKAGE_INVALID = 1620;
        public const int ERROR_INSTALL_UI_FAILURE = 1621;
        public const int ERROR_INSTALL_LOG_FAILURE = 1622;
        public const int ERROR_INSTALL_LANGUAGE_UNSUPPORTED = 1623;
        public const int ERROR_INSTALL_TRANSFORM_FAILURE = 1624;
        public const int ERROR_INSTALL_PACKAGE_REJECTED = 1625;
        public const int ERROR_FUNCTION_NOT_CALLED = 1626;
        public const int ERROR_FUNCTION_FAILED = 1627;
        public const int ERROR_INVALID_TABLE = 1628;
        public const int ERROR_DATATYPE_MISMATCH = 1629;
        public const int ERROR_UNSUPPORTED_TYPE = 1630;
        public const int ERROR_CREATE_FAILED = 1631;
        public const int ERROR_INSTALL_TEMP_UNWRITABLE = 1632;
        public const int ERROR_INSTALL_PLATFORM_UNSUPPORTED = 1633;
        public const int ERROR_INSTALL_NOTUSED = 1634;
        public const int ERROR_PATCH_PACKAGE_OPEN_FAILED = 1635;
        public const int ERROR_PATCH_PACKAGE_INVALID = 1636;
        public const int ERROR_PATCH_PACKAGE_UNSUPPORTED = 1637;
        public const int ERROR_PRODUCT_VERSION = 1638;
        public const int ERROR_INVALID_COMMAND_LINE = 1639;
        public const int ERROR_INSTALL_REMOTE_DISALLOWED = 1640;
        public const int ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        public const int ERROR_PATCH_TARGET_NOT_FOUND = 1642;
        public const int ERROR_PATCH_PACKAGE_REJECTED = 1643;
        public const int ERROR_INSTALL_TRANSFORM_REJECTED = 1644;
        public const int ERROR_INSTALL_REMOTE_PROHIBITED = 1645;
        public const int ERROR_PATCH_REMOVAL_UNSUPPORTED = 1646;
        public const int ERROR_UNKNOWN_PATCH = 1647;
        public const int ERROR_PATCH_NO_SEQUENCE = 1648;
        public const int ERROR_PATCH_REMOVAL_DISALLOWED = 1649;
        public const int ERROR_INVALID_PATCH_XML = 1650;
        public const int ERROR_PATCH_MANAGED_ADVERTISED_PRODUCT = 1651;
        public const int ERROR_INSTALL_SERVICE_SAFEBOOT = 1652;
        public const int ERROR_ROLLBACK_DISABLED = 1653;
        public const int ERROR_INSTALL_REJECTED = 1654;
        public const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;
    }
}
