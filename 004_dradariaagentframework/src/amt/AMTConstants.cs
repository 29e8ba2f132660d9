/*
 * Maps INTEL_PT_STATUS codes to display text and checks whether a host accepts a TCP connection on
 * port 16992. ConvertStatusToString is a plain lookup. A few codes fetch localized text through
 * NLocalMsg by resource key, most return fixed upper-case English, and any value without a case
 * gets a localized prefix followed by the enum's own ToString. IsAMTEnabled does not use the enum:
 * it opens a new socket on each call, waits at most 30 seconds, and returns a boolean together
 * with readable text through an out parameter. Neither member keeps state between calls.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using dradaria.agent.framework.util;
using dradaria.corelib.text;


namespace dradaria.agent.framework.amt
{
    public static class AMTConstants
    {
        /// <summary>
        /// The values are not contiguous. There are gaps below 38, a second block starts at 0x800
        /// (2048), and the numbering jumps from 0x811 to 0x814. Because the backing type is int,
        /// casting any unlisted integer to this type is legal, and such a value falls to the
        /// default branch of ConvertStatusToString.
        /// </summary>
        public enum INTEL_PT_STATUS
        {
            PT_STATUS_SUCCESS = 0,
            PT_STATUS_INTERNAL_ERROR = 1,
            PT_STATUS_INVALID_PT_MODE = 3,
            PT_STATUS_INVALID_MESSAGE_LENGTH = 10,
            PT_STATUS_INVALID_NAME = 12,
            PT_STATUS_INVALID_BYTE_COUNT = 15,
            PT_STATUS_NOT_PERMITTED = 16,
            PT_STATUS_MAX_LIMIT_REACHED = 23,
            PT_STATUS_INVALID_AUTH_TYPE = 24,
            PT_STATUS_INVALID_DHCP_MODE = 26,
            PT_STATUS_INVALID_IP_ADDRESS = 27,
            PT_STATUS_INVALID_DOMAIN_NAME = 28,
            PT_STATUS_INVALID_PROVISIONING_STATE = 32,
            PT_STATUS_INVALID_TIME = 34,
            PT_STATUS_INVALID_INDEX = 35,
            PT_STATUS_INVALID_PARAMETER = 36,
            PT_STATUS_INVALID_NETMASK = 37,
            PT_STATUS_FLASH_WRITE_LIMIT_EXCEEDED = 38,
            /// <summary>
            /// 0x800 is 2048. The members after it count up by one from this base, 0x801 through
            /// 0x811, then jump to 0x814.
            /// </summary>
            PT_STATUS_NETWORK_IF_ERROR_BASE = 0x800,
            PT_STATUS_UNSUPPORTED_OEM_NUMBER = 0x801,// 1.?
            PT_STATUS_UNSUPPORTED_BOOT_OPTION = 0x802,
            PT_STATUS_INVALID_COMMAND = 0x803,
            PT_STATUS_INVALID_SPECIAL_COMMAND = 0x804,
            PT_STATUS_INVALID_HANDLE = 0x805,
            PT_STATUS_INVALID_PASSWORD = 0x806,
            PT_STATUS_INVALID_REALM = 0x807,
            PT_STATUS_STORAGE_ACL_ENTRY_IN_USE = 0x808,
            PT_STATUS_DATA_MISSING = 0x809,// 1.?
            PT_STATUS_DUPLICATE = 0x80a,// 1.1
            PT_STATUS_EVENTLOG_FROZEN = 0x80b,// 1.1
            PT_STATUS_PKI_MISSING_KEYS = 0x80c,// 1.2
            PT_STATUS_PKI_GENERATING_KEYS = 0x80d,// 1.2
            PT_STATUS_INVALID_KEY = 0x80e,// 1.2
            PT_STATUS_INVALID_CERT = 0x80f,// 1.2
            PT_STATUS_CERT_KEY_NOT_MATCH = 0x810,// 1.2
            PT_STATUS_MAX_KERB_DOMAIN_REACHED = 0x811,// 1.5
            /// <summary>
            /// This member has no case in ConvertStatusToString, so it is shown as the localized
            /// AG_ERR_AMT_434 text followed by "PT_STATUS_NOT_FOUND".
            /// </summary>
            PT_STATUS_NOT_FOUND = 0x814,// 9.1: code is 0x814 not 0x813. 
        }

        /// <summary>
        /// Returns text for a status code. Codes 0, 1, 3, 10, 0x803, 0x805 and 0x810 fetch
        /// localized strings through NLocalMsg.Get_Exception_String using fixed resource keys.
        /// Every other listed code returns a literal English string, so its wording does not follow
        /// the user's language. A new enum member without its own case here is reported through the
        /// default branch.
        /// </summary>
        public static string ConvertStatusToString(INTEL_PT_STATUS value)
        {
            string retVal;
            INTEL_PT_STATUS statusResult = value;

            switch (statusResult)
            {
                case INTEL_PT_STATUS.PT_STATUS_SUCCESS:
                    retVal = NLocalMsg.Get_Exception_String("AG_ERR_AMT_428");
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INTERNAL_ERROR:
                    retVal = NLocalMsg.Get_Exception_String("AG_ERR_AMT_429");
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_PT_MODE:
                    retVal = NLocalMsg.Get_Exception_String("AG_ERR_AMT_430");
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_MESSAGE_LENGTH:
                    retVal = NLocalMsg.Get_Exception_String("AG_ERR_AMT_431");
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_NAME:
                    retVal = "INVALID NAME";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_BYTE_COUNT:
                    retVal = "INVALID BYTE COUNT";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_NOT_PERMITTED:
                    retVal = "NOT PERMITTED";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_MAX_LIMIT_REACHED:
                    retVal = "MAX LIMIT REACHED";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_AUTH_TYPE:
                    retVal = "INVALID AUTH TYPE";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_DHCP_MODE:
                    retVal = "INVALID DHCP MODE";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_IP_ADDRESS:
                    retVal = "INVALID IP ADDRESS";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_DOMAIN_NAME:
                    retVal = "INVALID DOMAIN NAME";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_PROVISIONING_STATE:
                    retVal = "INVALID PROVISIONING STATE";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_TIME:
                    retVal = "INVALID TIME";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_INDEX:
                    retVal = "INVALID INDEX";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_PARAMETER:
                    retVal = "INVALID PARAMETER";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_NETMASK:
                    retVal = "NVALID NETMASK";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_FLASH_WRITE_LIMIT_EXCEEDED:
                    retVal = "FLASH WRITE LIMIT EXCEEDED";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_NETWORK_IF_ERROR_BASE:
                    retVal = "NETWORK IF ERROR BASE";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_UNSUPPORTED_OEM_NUMBER:
                    retVal = "UNSUPPORTED OEM NUMBER";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_UNSUPPORTED_BOOT_OPTION:
                    retVal = "UNSUPPORTED BOOT OPTION";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_COMMAND:
                    retVal = NLocalMsg.Get_Exception_String("AG_ERR_AMT_435");
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_SPECIAL_COMMAND:
                    retVal = "INVALID SPECIAL COMMAND";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_HANDLE:
                    retVal = NLocalMsg.Get_Exception_String("AG_ERR_AMT_432");
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_PASSWORD:
                    // Unlike its neighbours, this case returns the constant's full name with
                    // underscores rather than spaced words.
                    retVal = "PT_STATUS_INVALID_PASSWORD";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_INVALID_REALM:
                    retVal = "INVALID REALM";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_STORAGE_ACL_ENTRY_IN_USE:
                    retVal = "STORAGE ACL ENTRY IN USE";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_DATA_MISSING: // 1.?
                    retVal = "DATA MISSING";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_DUPLICATE: // 1.1 
                    retVal = "DUPLICATE";
                    break;
                case INTEL_PT_STATUS.PT_STATUS_EVENTLOG_FROZEN: // 1.1
                    retVal = "EVENTLOG FROZEN";
                    break;
                case AMTConstants.INTEL_PT_STATUS.PT_STATUS_PKI_MISSING_KEYS: // 1.2
                    retVal = "PKI MISSING KEYS";
                    break;
                case AMTConstants.INTEL_PT_STATUS.PT_STATUS_PKI_GENERATING_KEYS: // 1.2
                    retVal = "PKI GENERATING KEYS";
                    break;
                case AMTConstants.INTEL_PT_STATUS.PT_STATUS_INVALID_KEY: // 1.2
                    retVal = "INVALID KEY";
                    break;
                case AMTConstants.INTEL_PT_STATUS.PT_STATUS_INVALID_CERT: // 1.2
                    retVal = "INVALID CERT";
                    break;
                case AMTConstants.INTEL_PT_STATUS.PT_STATUS_CERT_KEY_NOT_MATCH: // 1.2
                    retVal = NLocalMsg.Get_Exception_String("AG_ERR_AMT_433");
                    break;
                case AMTConstants.INTEL_PT_STATUS.PT_STATUS_MAX_KERB_DOMAIN_REACHED: // 1.5
                    retVal = "MAX KERB DOMAIN REACHED";
                    break;
                default:
                    // This branch handles unlisted values. A defined member such as
                    // PT_STATUS_NOT_FOUND appends its name; an undefined value such as
                    // (INTEL_PT_STATUS)99 appends the digits "99".
                    retVal = NLocalMsg.Get_Exception_String("AG_ERR_AMT_434") + value.ToString();
                    break;
            }


            return retVal;
        }

        /// <summary>
        /// Reports whether a TCP connection to host on port 16992 completes within 30 seconds. The
        /// result is tcp.Connected read after the wait. The description out parameter is set on
        /// every path, with either the connection result or the full exception text, so callers can
        /// log it whatever the return value. Every exception, including the timeout raised below,
        /// is caught and turned into false, so the method does not throw.
        /// </summary>
        public static Boolean IsAMTEnabled(string host, out string description)
        {
            // The socket is created for IPv4 (InterNetwork). The using block disposes it on every
            // path, including the returns inside both try and catch.
            using (var tcp = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                bool connected = false;
                try
                {
                    
                    // BeginConnect is used instead of Connect so that the wait below can set a
                    // time limit. The outcome is then read from tcp.Connected, not from the async
                    // result.
                    IAsyncResult result = tcp.BeginConnect(host, 16992, null, null);

                    // WaitOne waits at most 30000 ms (30 seconds). True means only that the
                    // attempt finished, which includes a refused connection, so the port is judged
                    // open only by tcp.Connected below.
                    bool success = result.AsyncWaitHandle.WaitOne(30000, true);
                    if (!success)
                    {
                        // Throwing a TimedOut SocketException sends the timeout through the same
                        // catch as other failures, so the description carries the exception text.
                        throw new SocketException((int)SocketError.TimedOut);
                    }
                    
                    connected = tcp.Connected;
                    // For host "pc1" with a completed connection, this produces "TCPScan:
                    // Connection for pc1:16992 True".
                    description = "TCPScan: Connection for " + host + ":16992 " + connected.ToString();
                    return connected;
                }
                catch (Exception ex)
                {                   
                    // ex.ToString includes the exception type and stack trace, so this description
                    // can run to several lines.
                    description = "TCPScan: Connection for " + host + ":16992 Exception " + ex.ToString();
                    return false;
                }
            }
        }
    }
        
}
