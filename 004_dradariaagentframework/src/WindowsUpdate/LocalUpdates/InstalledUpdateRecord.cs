using System.Text.RegularExpressions;

namespace dradaria.agent.framework.WindowsUpdate.LocalUpdates
{
    /// <summary>
    /// One installed update as a local source (WMI, the registry) records it.
    /// </summary>
    public class InstalledUpdateRecord
    {
        public string Kb { get; set; }
        public string Name { get; set; }
        public string InstalledDate { get; set; }
        public string ReleaseType { get; set; }
        public string Url { get; set; }
        public string Origin { get; set; }
        public int CurrentState { get; set; }
        public int Visibility { get; set; }

        /// <summary>
        /// A KB of the form KB and digits.
        /// </summary>
        public bool IsValidKb()
        {
            return Kb != null && Regex.IsMatch(Kb, @"^KB\d+$");
        }

        public bool IsValidName()
        {
            return !string.IsNullOrEmpty(Name);
        }

        /// <summary>
        /// Takes the KB number out of a longer name, in any case: "Package_for_kb4012212~31bf"
        /// gives KB4012212; a name without one is left as it is.
        /// </summary>
        public void AutoCorrectKb()
        {
            Match kb = Regex.Match(Kb ?? string.Empty, @"KB(\d+)", RegexOptions.IgnoreCase);
            if (kb.Success)
            {
                Kb = "KB" + kb.Groups[1].Value;
            }
        }
    }
}
