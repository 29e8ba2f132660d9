using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// One update as the patch monitor and the asset side see it: from the Windows Update search
    /// or from a local install record (LocalUpdate). Saved with the update list (SyncComponents).
    /// </summary>
    [DataContract]
    public struct UpdateInfo
    {
        [DataMember] public string UpdateId;
        [DataMember] public string Title;
        [DataMember] public string Description;
        [DataMember] public string[] KbArticleIDs;
        [DataMember] public string[] MoreInfoUrLs;
        [DataMember] public Category Category;
        /// <summary>
        /// The classification name ("Security Updates"), which the patch monitor filters on.
        /// </summary>
        [DataMember] public string CategoryString;
        [DataMember] public UpdateStatus Status;
        [DataMember] public SearchSource SearchSource;
        [DataMember] public bool IsInstalled;
        [DataMember] public bool IsThirdParty;
        [DataMember] public DateTime ReleaseDate;
        /// <summary>
        /// When it was installed, or when its last install attempt was made.
        /// </summary>
        [DataMember] public DateTime? Date;

        /// <summary>
        /// The status in words: NotInstalled is "Not Installed".
        /// </summary>
        public string StatusString
        {
            get { return Regex.Replace(Status.ToString(), @"\B([A-Z])", " $1"); }
        }

        public string DateUtcString
        {
            get { return Date == null ? string.Empty : Date.Value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
        }
    }
}
