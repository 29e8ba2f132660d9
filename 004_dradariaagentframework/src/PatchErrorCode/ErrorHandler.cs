using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace PatchErrorCode
{
    /// <summary>
    /// Readable texts for Windows Update Agent errors (WuaErrorCodes).
    /// </summary>
    public static class ErrorHandler
    {
        /// <summary>
        /// A COMException by its error code, any other exception by the code its message names.
        /// </summary>
        public static string ErrorLookup(Exception ex)
        {
            var comException = ex as COMException;
            if (comException == null)
            {
                return ErrorLookup(ex.Message);
            }
            string text;
            return WuaErrorCodes.Codes.TryGetValue(comException.ErrorCode, out text) ? text : ex.Message;
        }

        /// <summary>
        /// The text of the code the message names; the message itself when it names no known code.
        /// </summary>
        public static string ErrorLookup(string message)
        {
            var code = ExtractCOMException(message);
            string text;
            return code.Length > 0 && WuaErrorCodes.Codes.TryGetValue(unchecked((int)Convert.ToUInt32(code, 16)), out text) ? text : message;
        }

        /// <summary>
        /// The HRESULT a message names ("... HRESULT: 0x8024402C ..."), as "0x8024402C"; empty if none.
        /// </summary>
        public static string ExtractCOMException(string message)
        {
            var match = Regex.Match(message, @"0x([0-9A-Fa-f]{8})");
            return match.Success ? "0x" + match.Groups[1].Value.ToUpperInvariant() : string.Empty;
        }
    }
}
