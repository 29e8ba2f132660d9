/*
 * Holds the agent's error and result texts as static read-only strings. Most error texts are
 * looked up through NLocalMsg.Get_Exception_String by a resource key, always with the
 * ERROR_DETAIL_LOG_RSRC category cast to int. Some of them get a literal "101 " prefix in front of
 * the looked-up text. All values are fixed when the class is first initialized. ReturnString, by
 * contrast, holds plain English literals that are not looked up at all.
 */
using dradaria.corelib.text;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Each field runs its lookup once, in declaration order, when the type is first initialized,
    /// and keeps whatever text came back at that moment. If any Get_Exception_String call throws
    /// during that step, the failure surfaces as a TypeInitializationException, and every later
    /// access to ErrorCode fails the same way.
    /// </summary>
    public static class ErrorCode
    {
         /// <summary>
         /// Built as "101 " plus the text for key AG_ERR_VERIT_012. VERITAS_INVALID_SEARCHSTRING
         /// below looks up that same key without the prefix, so the two strings differ only by the
         /// leading "101 ".
         /// </summary>
         public static readonly string INVALID_PARAM = "101 " + NLocalMsg.Get_Exception_String("AG_ERR_VERIT_012", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
        /// <summary>
        /// Unlike its neighbours, this is only a code followed by a colon and a space, with no
        /// looked-up text. Any detail has to be joined on wherever it is used.
        /// </summary>
        public static readonly string SYSTEM_ERROR = "200: ";
        /// <summary>
        /// The entries from here through DNS_OTHER_ERROR use keys AG_ERR_500SE_001 to _007 in
        /// sequence, and none of them carries a numeric prefix.
        /// </summary>
        public static readonly string RESPONSE_VALIDATE_STRING = NLocalMsg.Get_Exception_String("AG_ERR_500SE_001", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
        public static readonly string DNS_FORMAT_ERROR = NLocalMsg.Get_Exception_String("AG_ERR_500SE_002", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
        public static readonly string DNS_NAME_ERROR = NLocalMsg.Get_Exception_String("AG_ERR_500SE_003", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
        public static readonly string DNS_NOT_IMPLEMENTED_ERROR = NLocalMsg.Get_Exception_String("AG_ERR_500SE_004", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
        public static readonly string DNS_REFUSED_ERROR = NLocalMsg.Get_Exception_String("AG_ERR_500SE_005", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
        public static readonly string DNS_SERVER_ERROR = NLocalMsg.Get_Exception_String("AG_ERR_500SE_006", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
        public static readonly string DNS_OTHER_ERROR = NLocalMsg.Get_Exception_String("AG_ERR_500SE_007", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);

		/// <summary>
		/// This block through VERITAS_JOB_GUID all start with "101 ". The keys come from the
		/// AG_ERR_INV and AG_ERR_ODBC groups. That includes the three VERITAS_* entries, which use
		/// ODBC keys 010 to 012.
		/// </summary>
		public static readonly string ODBC_Timeout = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_INV_017", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string TargetURI = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_INV_019", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string ODBC_Driver = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_ODBC_002", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string ODBC_Port = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_ODBC_003", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string ODBC_DBName = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_ODBC_004", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string ODBC_DBUsername = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_ODBC_005", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string ODBC_Query = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_ODBC_006", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string ODBC_ColNanme = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_ODBC_007", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string ODBC_Regex = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_ODBC_008", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string ODBC_DBInstance = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_ODBC_009", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_WarnList = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_ODBC_010", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_FailList = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_ODBC_011", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_JOB_GUID = "101 " +NLocalMsg.Get_Exception_String("AG_ERR_ODBC_012", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		/// <summary>
		/// From here to the end of the class, no entry has a prefix. The keys run AG_ERR_VERIT_009
		/// through _036 in order, with one key per field.
		/// </summary>
		public static readonly string VERITAS_INVALID_DIR = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_009", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_SUFFIX = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_010", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_PREFIX = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_011", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_SEARCHSTRING = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_012", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_OFFSET = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_013", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_JOBSTATUSLISTFAILED = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_014", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_JOBSTATUSLISTWARNING = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_015", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_STATUSSPEC = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_016", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_STATTTIMESPEC = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_017", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_ENDTIMESPEC = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_018", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_DATAAMOUNTSPEC = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_019", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_DIRECTORY_NOT_FOUND = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_020", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_FILE_NOT_FOUND = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_021", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_PROCESSED_LINE_ERROR = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_022", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_JOB_END_TIME_ERROR = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_023", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_JOB_START_TIME_ERROR = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_024", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_JOB_STATUS_ERROR = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_025", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_TIMEFORMAT_ERROR = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_026", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_OFFSET_ERROR = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_027", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_JOB_START_TIME_LESS = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_028", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_TARGET_URI = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_029", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_DRIVERNAME = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_030", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_INSTANCE = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_031", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_DBNAME= NLocalMsg.Get_Exception_String("AG_ERR_VERIT_032", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_DBPORT = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_033", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_DBACCOUNT = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_034", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_DBPASSWD = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_035", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
		public static readonly string VERITAS_INVALID_JOB_TYPES = NLocalMsg.Get_Exception_String("AG_ERR_VERIT_036", (int)LogCategoryEnum.ERROR_DETAIL_LOG_RSRC);
	}



	/// <summary>
	/// Result texts used on success paths, kept as literals rather than resource lookups, so they
	/// stay the same whatever the localized resources hold.
	/// </summary>
	public static class ReturnString
	{
		public static readonly string ODBC_ConnectionSuccessful = "Connect/Authenticate OK";
		public static readonly string VERITAS_FILE_IS = "Logfile is ";
		/// <summary>
		/// The trailing colon and space leave room for the searched string to follow. The three
		/// entries after this one end the same way.
		/// </summary>
		public static readonly string VERITAS_SEARCH_FOUND = "The logfile contains the specfied string: ";
		public static readonly string VERITAS_SEARCH_NOT_FOUND = "The logfile does not contatin the specified string: ";
		public static readonly string VERITAS_JOBSTATUS_FOUND = "The logfile contains the job status specified: ";
	}
}
