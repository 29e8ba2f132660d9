using System;

namespace dradaria.corelib.text
{
    /// <summary>
    /// Localized message lookup by id (AG_ERR_*). The message tables are not part of this tree, so
    /// a lookup gives back its id. It never throws: ErrorCode calls it from static initializers.
    /// </summary>
    public static class NLocalMsg
    {
        public static string Get_Exception_String(string id, int category)
        {
            return id;
        }

        public static string Get_Exception_String(string key)
        {
            return key;
        }

        /// <summary>
        /// Each part is an id or plain text; the parts are joined with spaces.
        /// </summary>
        public static string Get_Exception_String(string[] parts)
        {
            return parts == null ? String.Empty : String.Join(" ", parts);
        }

        /// <summary>
        /// A log message object passes through unchanged.
        /// </summary>
        public static object Convert_String(object obj)
        {
            return obj;
        }
    }
}
