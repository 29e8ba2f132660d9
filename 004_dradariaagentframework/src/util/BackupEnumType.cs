
/*
 * Turns a backup-related value into a readable description, choosing among three lookup tables by
 * what the value's ToString text contains. The text decides everything: it must be a table prefix,
 * a double underscore and a member name, matched exactly and case-sensitively. Null and any
 * unmatched value both give an empty string.
 */
namespace dradaria.agent.framework.util
{
    public class BackupEnumType
    {
        /// <summary>
        /// For an enum value, ToString yields its member name; a value whose text is
        /// EBackupSetType__UNDEFINED goes to GetSetTypeDesc and returns Undefined.
        /// </summary>
        public static string GetDescription(object o)
        {
            // Null returns string.Empty before ToString is called, so an empty result means either
            // null or no match, and the caller cannot tell which.
            if (o == null) return string.Empty;

            // Prefix checks run in this order and the first match wins. Contains lets text
            // carrying the prefix anywhere reach that table, where only exact matches succeed.
            // ToString is called once per check, so up to three times here and once more inside
            // the table.
            if (o.ToString().Contains("EBackupDataType"))
            {
                return GetDataTypeDesc(o);
            }
            else if (o.ToString().Contains("EBackupSetType"))
            {
                return GetSetTypeDesc(o);
            }
            else if (o.ToString().Contains("ECompletionType"))
            {
                return GetCompletionTypeDesc(o);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Maps data-type text to its description; the UNDEFINED member maps to Undefined, as it
        /// does in the other two tables.
        /// </summary>
        private static string GetDataTypeDesc(object o)
        {
            // Matching is on the full text, so text such as EBackupDataType__Unknown passes the
            // dispatch but falls to default.
            switch (o.ToString())
            {
                case "EBackupDataType__UNDEFINED": return "Undefined";
                case "EBackupDataType__VMwareVIX": return "VMware VM backup via VDDK API";
                case "EBackupDataType__HyperV": return "Microsoft Hyper-V Server";
                case "EBackupDataType__Sybase": return "Sybase Database-Level Backup";
                case "EBackupDataType__Xensource": return "Xensource XVA-Level Backup";
                case "EBackupDataType__VMWare": return "VMWare VMDK-Level Backup";
                case "EBackupDataType__Sharepoint": return "Sharepoint Item-Level Backup";
                case "EBackupDataType__GroupwiseEmail": return "E-mail Level GroupWise Backup";
                case "EBackupDataType__LotusNotesEmail": return "E-mail Level Lotus Notes Backup";
                case "EBackupDataType__DB2": return "DB2 Backup";
                case "EBackupDataType__PostgreSQL": return "PostgreSQL Backup";
                case "EBackupDataType__MySQL": return "MySQL Backup";
                case "EBackupDataType__SystemI": return "AS/400 (System I) Backup";
                case "EBackupDataType__OutlookEmail": return "Outlook E-mail Level Backup";
                case "EBackupDataType__ExchangeEmail": return "E-mail Level Microsoft Exchange Backup";
                case "EBackupDataType__Permissions": return "Permissions-Only Backup";
                case "EBackupDataType__Oracle": return "Oracle (Either Windows or Unix) Backup";
                case "EBackupDataType__ExchangeServer": return "Microsoft Exchange Backup";
                case "EBackupDataType__SQLServer": return "Microsoft SQL Server";
                case "EBackupDataType__FileSystem": return "File-System Backup";
                // Unlisted members return an empty string, the same result as an unmatched prefix.
                default: return "";
            }
        }

        /// <summary>
        /// Maps set-type text; the table has five entries, UNDEFINED included.
        /// </summary>
        private static string GetSetTypeDesc(object o)
        {
            switch (o.ToString())
            {
                case "EBackupSetType__UNDEFINED": return "Undefined";
                case "EBackupSetType__LocalOnly": return "Backup set stored locally (licensed, without any restrictions)";
                case "EBackupSetType__SelfContained": return "Backup set stored locally only, with generation & size restrictions";
                case "EBackupSetType__Statistical": return "Backup set that only gathers statistics";
                case "EBackupSetType__OffSite": return "Off-site backup set, which sends data to a DS-system";
                // Any other set-type text yields an empty string.
                default: return "";
            }
        }

        /// <summary>
        /// Maps completion-type text to the reason an activity ended; a new enum member needs its
        /// own case here, or its description is empty.
        /// </summary>
        private static string GetCompletionTypeDesc(object o)
        {
            // As in the other tables, comparison is ordinal on the whole text, so a case
            // difference such as ecompletiontype__Yield already fails the dispatch and returns
            // empty.
            switch (o.ToString())
            {
                case "ECompletionType__UNDEFINED": return "Undefined";
                case "ECompletionType__DSClientQuit": return "DS-Client application quit";
                case "ECompletionType__SelfContainedLimit": return "Self-Contained storage limit reached";
                case "ECompletionType__VSSStartSnapshot": return "Failed to start snapshot creation for vss writer based sets";
                case "ECompletionType__MetadataUnavailable": return "The required metadata is not available";
                case "ECompletionType__ConnectSetSource": return "Failed to connect to backup set source";
                case "ECompletionType__SysAdminDisabled": return "Sysadmin is disabled";
                case "ECompletionType__NoInitialBuffer": return "Initial buffer was not configured";
                case "ECompletionType__Yield": return "Yield to another activity";
                case "ECompletionType__NoSpace": return "Not enough disk space in the Local Storage or DS-Client buffer";
                case "ECompletionType__NoCatalog": return "Could not open catalog database";
                case "ECompletionType__NoCatalogRoot": return "Could not find catroot directory";
                case "ECompletionType__OracleNotOpen": return "Oracle database not open - cannot backup";
                case "ECompletionType__OracleNotMounted": return "Oracle mounted or open - cannot restore the controlfile";
                case "ECompletionType__SystemRequestStop": return "DS-System requested the activity to stop";
                case "ECompletionType__NoLocalPath": return "Local storage path was not configured";
                case "ECompletionType__NoDBSpace": return "No database space";
                case "ECompletionType__SynchronisationFailed": return "Synchronization is not allowed";
                case "ECompletionType__UnexpectedStop": return "Activity completed without setting a completion code (e.g. HW failure, DS-Client kill)";
                case "ECompletionType__FatalError": return "A fatal error caused the activity to finish";
                case "ECompletionType__CustomerQuotaReached": return "The quota for this customer has been reached";
                case "ECompletionType__ClientQuotaReached": return "The quota for this DS-Client has been reached";
                case "ECompletionType__UpgradeTriggered": return "Activity triggered an auto-upgrade";
                case "ECompletionType__Locked": return "Backup set was locked by another activity";
                case "ECompletionType__UserStop": return "User-requested stop";
                case "ECompletionType__TimeLimit": return "Time-limit for the backup was reached";
                case "ECompletionType__Synchronisation": return "Synchronisation occurred";
                case "ECompletionType__Shutdown": return "Ds-client shutdown was triggered";
                case "ECompletionType__ShareUnavailable": return "Shared backup set not available anymore (DEPRECATED)";
                case "ECompletionType__StorageLimit": return "Storage limit reached (e.g. self-contained backup sets)";
                case "ECompletionType__NoResource": return "Cannot connect to source computer";
                case "ECompletionType__PrePostFailure": return "Pre-command failed and backup did not continue";
                case "ECompletionType__Exception": return "An exception was encountered";
                case "ECompletionType__TooManyErrors": return "Too many errors encountered";
                case "ECompletionType__Disconnected": return "Lost connection to DS-System";
                case "ECompletionType__NoConnection": return "Cannot connect to DS-System";
                case "ECompletionType__Succeeded": return "Normal completion or not yet completed";
                // Unknown completion text returns an empty string.
                default: return "";
            }
        }
    }
}
