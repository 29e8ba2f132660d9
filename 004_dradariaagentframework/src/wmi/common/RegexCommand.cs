using System.Text.RegularExpressions;
using System.Management;

using dradaria.agent.framework.util;

namespace dradaria.agent.framework.wmi.common
{
    /// <summary>
    /// RegexCommand contains method to test a regular expression
    /// </summary>
    public sealed class RegexCommand
    {
        /// <summary>
        /// Searches the source data using a regular expression
        /// </summary>
        /// <param name="sourceData"></param>
        /// <param name="regex"></param>
        /// <param name="ignoreCase"></param>
        /// <returns>True if successful; False otherwise</returns>
        public static bool Search(string sourceData, string regex, bool ignoreCase)
        {
            // A null source is a non-match; a null or malformed pattern still throws from the
            // Regex constructor.
            if (sourceData == null)
            {
                return false;
            }

            Regex instance = null;
            if (ignoreCase)
            {
                // A new Regex is built for each call, so nothing is cached between searches.
                instance = new Regex(regex, RegexOptions.IgnoreCase);
            }
            else
            {
                instance = new Regex(regex);
            }

            return instance.IsMatch(sourceData);
        }
    }
}
