/*
 * Maps Windows Installer result codes, named by the MsiExecErrorCodes constants, to readable text.
 * A static constructor fills one Hashtable once, and GetErrorMessage only reads it.
 * GetErrorMessage returns the stored text, or an empty string for any code not in the table. Each
 * text begins with the symbolic name of the code followed by its description, so the returned
 * string can be logged as it is. Success outcomes such as ERROR_SUCCESS and the reboot results are
 * in the table too, so a non-empty message does not by itself mean a failure.
 */
using System.Collections;

namespace dradaria.agent.framework.PatchManagement.Installers.ErrorCodes
{
    /// <summary>
    /// There is no instance state, and every caller shares the single table below. To cover a new
    /// code, add one more indexer entry in the static constructor. No other member needs to change,
    /// because GetErrorMessage looks codes up by key and has no per-code logic.
    /// </summary>
    public static class MsiExecErrorCodesHelper
    {
        /// <summary>
        /// A non-generic Hashtable with object keys and values: the keys are the MsiExecErrorCodes
        /// constants stored as boxed objects, and the values are strings. Lookups compare keys with
        /// object equality, so a boxed int matches only a key that was also stored as a boxed int
        /// of the same value. Because the field is readonly, the reference cannot be replaced after
        /// the static constructor. The table's contents are written only there, so later calls only
        /// read it.
        /// </summary>
        private static readonly Hashtable table;

        /// <summary>
        /// Runs once, before the first use of GetErrorMessage. The runtime makes any other thread
        /// that touches the type wait until it finishes, so no caller can see a half-filled table.
        /// An exception thrown here would leave the type unusable for the rest of the process, and
        /// every later call would raise TypeInitializationException.
        /// </summary>
        static MsiExecErrorCodesHelper()
        {
            // Entries are set through the indexer rather than Add. If two constants share a value,
            // the later entry replaces the earlier one instead of throwing a duplicate-key
            // exception, and GetErrorMessage returns the text of whichever appears lower in this
            // list. Texts split across lines with + are constant concatenations, so the compiler
            // joins each one into a single string.
            table = new Hashtable
            {
                [MsiExecErrorCodes.ERROR_SUCCESS] = "ERROR_SUCCESS The action completed successfully.",
                [MsiExecErrorCodes.ERROR_INVALID_DATA] = "ERROR_INVALID_DATA The data is invalid.",
                [MsiExecErrorCodes.ERROR_INVALID_PARAMETER] = "ERROR_INVALID_PARAMETER One of the parameters was invalid.",
                [MsiExecErrorCodes.ERROR_CALL_NOT_IMPLEMENTED] = "ERROR_CALL_NOT_IMPLEMENTED This value is returned when a " +
                    "custom action attempts to call a function that cannot be called from custom actions. The function returns the " +
                    "value ERROR_CALL_NOT_IMPLEMENTED. Available beginning with Windows Installer version 3.0.",
                [MsiExecErrorCodes.ERROR_APPHELP_BLOCK] = "ERROR_APPHELP_BLOCK If Windows Installer determines a product may be incompatible " +
                    "with the current operating system, it displays a dialog box informing the user and asking whether to try to install " +
                    "anyway. This error code is returned if the user chooses not to try the installation.",
                [MsiExecErrorCodes.ERROR_INSTALL_SERVICE_FAILURE] = "ERROR_INSTALL_SERVICE_FAILURE The Windows Installer service could " +
                    "not be accessed. Contact your support personnel to verify that the Windows Installer service is properly registered.",
                [MsiExecErrorCodes.ERROR_INSTALL_USEREXIT] = "ERROR_INSTALL_USEREXIT The user cancels installation.",
                [MsiExecErrorCodes.ERROR_INSTALL_FAILURE] = "ERROR_INSTALL_FAILURE A fatal error occurred during installation.",
                [MsiExecErrorCodes.ERROR_INSTALL_SUSPEND] = "ERROR_INSTALL_SUSPEND Installation suspended, incomplete.",
                [MsiExecErrorCodes.ERROR_UNKNOWN_PRODUCT] = "ERROR_UNKNOWN_PRODUCT This action is only valid for products that are currently installed.",
                [MsiExecErrorCodes.ERROR_UNKNOWN_FEATURE] = "ERROR_UNKNOWN_FEATURE The feature identifier is not registered.",
                [MsiExecErrorCodes.ERROR_UNKNOWN_COMPONENT] = "ERROR_UNKNOWN_COMPONENT The component identifier is not registered.",
                [MsiExecErrorCodes.ERROR_UNKNOWN_PROPERTY] = "ERROR_UNKNOWN_PROPERTY This is an unknown property.",
                [MsiExecErrorCodes.ERROR_INVALID_HANDLE_STATE] = "ERROR_INVALID_HANDLE_STATE The handle is in an invalid state.",
                [MsiExecErrorCodes.ERROR_BAD_CONFIGURATION] = "ERROR_BAD_CONFIGURATION The configuration data for this product " +
                    "is corrupt. Contact your support personnel.",
                [MsiExecErrorCodes.ERROR_INDEX_ABSENT] = "ERROR_INDEX_ABSENT The component qualifier not present.",
                [MsiExecErrorCodes.ERROR_INSTALL_SOURCE_ABSENT] = "ERROR_INSTALL_SOURCE_ABSENT The installation source for this " +
                    "product is not available. Verify that the source exists and that you can access it.",
                [MsiExecErrorCodes.ERROR_INSTALL_PACKAGE_VERSION] = "ERROR_INSTALL_PACKAGE_VERSION This installation package cannot " +
                    "be installed by the Windows Installer service. You must install a Windows service pack that contains a newer version " +
                    "of the Windows Installer service.",
                [MsiExecErrorCodes.ERROR_PRODUCT_UNINSTALLED] = "ERROR_PRODUCT_UNINSTALLED The product is uninstalled.",
                [MsiExecErrorCodes.ERROR_BAD_QUERY_SYNTAX] = "ERROR_BAD_QUERY_SYNTAX The SQL query syntax is invalid or unsupported.",
                [MsiExecErrorCodes.ERROR_INVALID_FIELD] = "ERROR_INVALID_FIELD The record field does not exist.",
                [MsiExecErrorCodes.ERROR_INSTALL_ALREADY_RUNNING] = "ERROR_INSTALL_ALREADY_RUNNING Another installation is " +
                    "already in progress. Complete that installation before proceeding with this install. " +
                    "For information about the mutex, see _MSIExecute Mutex.",
                [MsiExecErrorCodes.ERROR_INSTALL_PACKAGE_OPEN_FAILED] = "ERROR_INSTALL_PACKAGE_OPEN_FAILED This installation package could not be opened. " +
                    "Verify that the package exists and is accessible, " +
                    "or contact the application vendor to verify that this is a valid Windows Installer package.",
                [MsiExecErrorCodes.ERROR_INSTALL_PACKAGE_INVALID] = "ERROR_INSTALL_PACKAGE_INVALID This installation package could not be opened. " +
                    "Contact the application vendor to verify that this is a valid Windows Installer package.",
                [MsiExecErrorCodes.ERROR_INSTALL_UI_FAILURE] = "ERROR_INSTALL_UI_FAILURE There was an error starting the Windows Installer " +
                    "service user interface. Contact your support personnel.",
                [MsiExecErrorCodes.ERROR_INSTALL_LOG_FAILURE] = "ERROR_INSTALL_LOG_FAILURE There was an error opening installation log file. " +
                    "Verify that the specified log file location exists and is writable.",
                [MsiExecErrorCodes.ERROR_INSTALL_LANGUAGE_UNSUPPORTED] = "ERROR_INSTALL_LANGUAGE_UNSUPPORTED This language of this installation " +
                    "package is not supported by your system.",
                [MsiExecErrorCodes.ERROR_INSTALL_TRANSFORM_FAILURE] = "ERROR_INSTALL_TRANSFORM_FAILURE There was an error applying transforms. " +
                    "Verify that the specified transform paths are valid.",
                [MsiExecErrorCodes.ERROR_INSTALL_PACKAGE_REJECTED] = "ERROR_INSTALL_PACKAGE_REJECTED This installation is forbidden by system policy. " +
                    "Contact your system administrator.",
                [MsiExecErrorCodes.ERROR_FUNCTION_NOT_CALLED] = "ERROR_FUNCTION_NOT_CALLED The function could not be executed.",
                [MsiExecErrorCodes.ERROR_FUNCTION_FAILED] = "ERROR_FUNCTION_FAILED The function failed during execution.",
                [MsiExecErrorCodes.ERROR_INVALID_TABLE] = "ERROR_INVALID_TABLE An invalid or unknown table was specified.",
                [MsiExecErrorCodes.ERROR_DATATYPE_MISMATCH] = "ERROR_DATATYPE_MISMATCH The data supplied is the wrong type.",
                [MsiExecErrorCodes.ERROR_UNSUPPORTED_TYPE] = "ERROR_UNSUPPORTED_TYPE Data of this type is not supported.",
                [MsiExecErrorCodes.ERROR_CREATE_FAILED] = "ERROR_CREATE_FAILED The Windows Installer service failed to start. " +
                    "Contact your support personnel.",
                [MsiExecErrorCodes.ERROR_INSTALL_TEMP_UNWRITABLE] = "ERROR_INSTALL_TEMP_UNWRITABLE The Temp folder is either " +
                    "full or inaccessible. Verify that the Temp folder exists and that you can write to it.",
                [MsiExecErrorCodes.ERROR_INSTALL_PLATFORM_UNSUPPORTED] = "ERROR_INSTALL_PLATFORM_UNSUPPORTED This installation package is " +
                    "not supported on this platform. Contact your application vendor.",
                [MsiExecErrorCodes.ERROR_INSTALL_NOTUSED] = "ERROR_INSTALL_NOTUSED Component is not used on this machine.",
                [MsiExecErrorCodes.ERROR_PATCH_PACKAGE_OPEN_FAILED] = "ERROR_PATCH_PACKAGE_OPEN_FAILED This patch package could not be opened. " +
                    "Verify that the patch package exists and is accessible, or contact the application vendor to verify that this is a valid " +
                    "Windows Installer patch package.",
                [MsiExecErrorCodes.ERROR_PATCH_PACKAGE_INVALID] = "ERROR_PATCH_PACKAGE_INVALID This patch package could not be opened. " +
                    "Contact the application vendor to verify that this is a valid Windows Installer patch package.",
                [MsiExecErrorCodes.ERROR_PATCH_PACKAGE_UNSUPPORTED] = "ERROR_PATCH_PACKAGE_UNSUPPORTED This patch package cannot be processed " +
                    "by the Windows Installer service. You must install a Windows service pack that contains a newer version of the " +
                    "Windows Installer service.",
                [MsiExecErrorCodes.ERROR_PRODUCT_VERSION] = "ERROR_PRODUCT_VERSION Another version of this product is already installed. " +
                    "Installation of this version cannot continue. To configure or remove the existing version of this product, use Add/Remove Programs " +
                    "in Control Panel.",
                [MsiExecErrorCodes.ERROR_INVALID_COMMAND_LINE] = "ERROR_INVALID_COMMAND_LINE Invalid command line argument. Consult the Windows Installer SDK for detailed " +
                    "command-line help.",
                [MsiExecErrorCodes.ERROR_INSTALL_REMOTE_DISALLOWED] = "ERROR_INSTALL_REMOTE_DISALLOWED The current user is not permitted to perform installations from a client " +
                    "session of a server running the Terminal Server role service.",
                [MsiExecErrorCodes.ERROR_SUCCESS_REBOOT_INITIATED] = "ERROR_SUCCESS_REBOOT_INITIATED The installer has initiated a restart. This message is indicative of a success.",
                [MsiExecErrorCodes.ERROR_PATCH_TARGET_NOT_FOUND] = "ERROR_PATCH_TARGET_NOT_FOUND The installer cannot install the upgrade patch because the program being upgraded may be missing or the upgrade patch " +
                    "updates a different version of the program. Verify that the program to be upgraded exists on your computer and that you have the correct upgrade patch.",
                [MsiExecErrorCodes.ERROR_PATCH_PACKAGE_REJECTED] = "ERROR_PATCH_PACKAGE_REJECTED The patch package is not permitted by system policy.",
                [MsiExecErrorCodes.ERROR_INSTALL_TRANSFORM_REJECTED] = "ERROR_INSTALL_TRANSFORM_REJECTED One or more customizations are not permitted by system policy.",
                [MsiExecErrorCodes.ERROR_INSTALL_REMOTE_PROHIBITED] = "ERROR_INSTALL_REMOTE_PROHIBITED Windows Installer does not permit installation from a Remote Desktop Connection.",
                [MsiExecErrorCodes.ERROR_PATCH_REMOVAL_UNSUPPORTED] = "ERROR_PATCH_REMOVAL_UNSUPPORTED The patch package is not a removable patch package. Available beginning with Windows Installer version 3.0.",
                [MsiExecErrorCodes.ERROR_UNKNOWN_PATCH] = "ERROR_UNKNOWN_PATCH The patch is not applied to this product. Available beginning with Windows Installer version 3.0.",
                [MsiExecErrorCodes.ERROR_PATCH_NO_SEQUENCE] = "ERROR_PATCH_NO_SEQUENCE No valid sequence could be found for the set of patches. Available beginning with Windows Installer version 3.0.",
                [MsiExecErrorCodes.ERROR_PATCH_REMOVAL_DISALLOWED] = "ERROR_PATCH_REMOVAL_DISALLOWED Patch removal was disallowed by policy. Available beginning with Windows Installer version 3.0.",
                [MsiExecErrorCodes.ERROR_INVALID_PATCH_XML] = "ERROR_INVALID_PATCH_XML The XML patch data is invalid. Available beginning with Windows Installer version 3.0.",
                [MsiExecErrorCodes.ERROR_PATCH_MANAGED_ADVERTISED_PRODUCT] = "ERROR_PATCH_MANAGED_ADVERTISED_PRODUCT Administrative user failed to apply patch for a per-user managed or a per-machine application " +
                    "that is in advertise state. Available beginning with Windows Installer version 3.0.",
                [MsiExecErrorCodes.ERROR_INSTALL_SERVICE_SAFEBOOT] = "ERROR_INSTALL_SERVICE_SAFEBOOT Windows Installer is not accessible when the computer is in Safe Mode. Exit Safe Mode and try again or try using System Restore " +
                    "to return your computer to a previous state. Available beginning with Windows Installer version 4.0.",
                [MsiExecErrorCodes.ERROR_ROLLBACK_DISABLED] = "ERROR_ROLLBACK_DISABLED Could not perform a multiple-package transaction because rollback has been disabled. Multiple-Package Installations cannot " +
                    "run if rollback is disabled. Available beginning with Windows Installer version 4.5.",
                [MsiExecErrorCodes.ERROR_INSTALL_REJECTED] = "ERROR_INSTALL_REJECTED The app that you are trying to run is not supported on this version of Windows. A Windows Installer package, patch, or transform that " +
                    "has not been signed by Microsoft cannot be installed on an ARM computer.",
                [MsiExecErrorCodes.ERROR_SUCCESS_REBOOT_REQUIRED] = "ERROR_SUCCESS_REBOOT_REQUIRED A restart is required to complete the install. This message ERROR_SUCCESS_REBOOT_REQUIRED" +
                    "ERROR_SUCCESS_REBOOT_REQUIREDERROR_SUCCESS_REBOOT_REQUIREDERROR_SUCCESS_REBOOT_REQUIRED" +
                    "successERROR_SUCCESS_REBOOT_REQUIREDERROR_SUCCESS_REBOOT_REQUIREDERROR_SUCCESS_REBOOT_REQUIREDERROR_SUCCESS_REBOOT_REQUIREDERROR_SUCCESS_REBOOT_REQUIRED" +
                    "ERROR_SUCCESS_REBOOT_REQUIREDERROR_SUCCESS_REBOOT_REQUIREDERROR_SUCCESS_REBOOT_REQUIREDERROR_SUCCESS_REBOOT_REQUIREDERROR_SUCCESS_REBOOT_REQUIRED" +
                    "is run."
            };
        }

        /// <summary>
        /// Returns the text stored for errorCode, or string.Empty when the code is not in the
        /// table; an unknown code never gives null and never throws. Callers can test the result
        /// with string.IsNullOrEmpty to decide whether to fall back to showing the raw number.
        /// Example: a listed code returns a string that starts with its name, such as
        /// "ERROR_INSTALL_FAILURE A fatal error occurred during installation.", while an unlisted
        /// code returns "".
        /// </summary>
        public static string GetErrorMessage(int errorCode)
        {
            // The int argument is boxed for the lookup, so only keys stored as int with the same
            // value match. The ContainsKey check sends a missing code to the empty-string return.
            // Without it, the Hashtable indexer would give null and the cast would pass that null
            // on.
            if (table.ContainsKey(errorCode))
            {
                // The cast holds for any stored entry, because each value put into the table in
                // the static constructor is a string literal.
                return (string)table[errorCode];
            }

            // Fallback for any code without an entry, including negative numbers.
            return string.Empty;
        }
    }
}
