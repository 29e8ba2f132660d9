/*
 * Carries scanner settings and moves them as one Base64 string: the object is written as compact
 * JSON, encoded as UTF-8 and then as Base64, and the reverse path restores it.
 */
using System;
using System.Text;
using dradaria.agent.framework.PatchManagement.Managers;
using dradaria.agent.framework.PatchManagement.Utilities;
using dradaria.agent.framework.util;
using Newtonsoft.Json;

namespace dradaria.agent.framework.PatchManagement.Searchers.WUAScannerWrapper
{
    [Serializable]
    public class WUAScannerParameters
    {
        /// <summary>
        /// Defaults to 30 minutes whenever the value is never set or is absent from deserialized
        /// JSON.
        /// </summary>
        private int _searchTimeoutInMinutes = 30;

        public int SearchTimeoutInMinutes
        {
            get { return _searchTimeoutInMinutes; }
            set { _searchTimeoutInMinutes = value; }
        }

        public string SearchCriteria
        {
            get { return _searchCriteria; }
            set { _searchCriteria = value; }
        }

        /// <summary>
        /// These three flags have no initializer and so start as false.
        /// </summary>
        public bool IsPmDisabled { get; set; }
        public bool OnlyUseWsus { get; set; }
        public bool IgnoreHistory { get; set; }

        /// <summary>
        /// The four OR clauses cover every combination of the two flags, so by default the query
        /// matches installed and uninstalled updates alike.
        /// </summary>
        private string _searchCriteria =
            "IsInstalled=0 AND AutoSelectOnWebSites=0 or IsInstalled=0 AND AutoSelectOnWebSites=1 or IsInstalled=1 AND AutoSelectOnWebSites=0 or IsInstalled=1 AND AutoSelectOnWebSites=1";

        /// <summary>
        /// Defaults to true, unlike the flags above; IncludeFileInfo below does the same.
        /// </summary>
        private bool _includePotentiallySupersededUpdates = true;

        public bool IncludePotentiallySupersededUpdates
        {
            get { return _includePotentiallySupersededUpdates; }
            set { _includePotentiallySupersededUpdates = value; }
        }

        private bool _includeFileInfo = true;

        public bool IncludeFileInfo
        {
            get { return _includeFileInfo; }
            set { _includeFileInfo = value; }
        }
    }

    public class WUAScannerParametersProvider
    {
        public static string SerializeToBase64(WUAScannerParameters parameters)
        {
            string str = JsonConvert.SerializeObject(parameters, Formatting.None);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
        }

        /// <summary>
        /// Throws FormatException on invalid Base64. JSON properties that are missing keep the
        /// field defaults, because Json.NET creates the object first and then sets only the
        /// properties it finds.
        /// </summary>
        public static WUAScannerParameters DeserializeFromBase64(string str)
        {
            string json = Encoding.UTF8.GetString(Convert.FromBase64String(str));
            return JsonConvert.DeserializeObject<WUAScannerParameters>(json);
        }
    }
}
