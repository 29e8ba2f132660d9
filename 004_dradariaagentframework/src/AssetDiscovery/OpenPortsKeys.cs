/*
 * Names the Open_Ports table and its ten column names as shared string constants, so code that
 * writes or reads open-port discovery rows uses the same spellings. FIELDS lists every column,
 * while KEYS wraps six of them in CimKey objects with a true flag. The adapter name, remote
 * address, remote port and addressing scheme columns are in FIELDS but not in KEYS.
 */
namespace dradaria.agent.framework.AssetDiscovery{
#region using




#endregion

/// <summary>
/// Table OpenPorts discovery Keys and fields
/// </summary>	
    public static class OpenPortsKeys{
		//! const variables
        public const string TABLE_NAME = "Open_Ports";

        //! fields
        public const string FIELD_ADAPTERNAME = "AdapterName";
        public const string FIELD_CONNECTIONSTATE = "ConnectionState";
        public const string FIELD_PROTOCOLTYPE = "ProtocolType";
        public const string FIELD_LOCALADDRESS = "LocalAddress";
        public const string FIELD_LOCALPORT = "LocalPort";
        public const string FIELD_REMOTEADDRESS = "RemoteAddress";
        public const string FIELD_REMOTEPORT = "RemotePort";
        public const string FIELD_PROCESSID = "ProcessID";
        public const string FIELD_PROCESSNAME = "ProcessName";
        /// <summary>
        /// Unlike the other column names this value is all lower case, so code that compares column
        /// names case-sensitively must use this constant rather than retype the name.
        /// </summary>
        public const string FIELD_ADDRESSINGSCHEME = "addressingscheme";

        /// <summary>
        /// Holds each FIELD_ constant exactly once, in declaration order.
        /// </summary>
        public static readonly string[] FIELDS = { FIELD_ADAPTERNAME, FIELD_CONNECTIONSTATE, FIELD_PROTOCOLTYPE, FIELD_LOCALADDRESS,
                            FIELD_LOCALPORT, FIELD_REMOTEADDRESS, FIELD_REMOTEPORT, FIELD_PROCESSID, FIELD_PROCESSNAME, FIELD_ADDRESSINGSCHEME
                            };

        public static readonly CimKey[] KEYS = {
            new CimKey(FIELD_CONNECTIONSTATE, true),
            new CimKey(FIELD_PROTOCOLTYPE, true),
            new CimKey(FIELD_LOCALADDRESS, true),
            new CimKey(FIELD_LOCALPORT, true),
            new CimKey(FIELD_PROCESSID, true),
            new CimKey(FIELD_PROCESSNAME, true)
           };
    }
}
