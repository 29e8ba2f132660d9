namespace dradaria.agent.framework.util
{
    public static class StringUtilities
    {
        /// <summary>
        /// Separates the entries of a list sent as one value; it differs from the "&lt;*&gt;" that
        /// separates an entry's own fields.
        /// </summary>
        private const string EntrySeparator = "<**>";

        /// <summary>
        /// The entries as one value, in order: {"a&lt;*&gt;b", "c"} gives "a&lt;*&gt;b&lt;**&gt;c";
        /// none gives "".
        /// </summary>
        public static string MergeStrings(string[] entries)
        {
            return string.Join(EntrySeparator, entries);
        }
    }
}
