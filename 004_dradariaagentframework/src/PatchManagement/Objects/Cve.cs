/*
 * Plain holder for one CVE entry tied to a release and a KB. Every field, including the date and
 * the CVSS scores, is kept as an unparsed string.
 */
namespace dradaria.agent.framework.PatchManagement.Objects
{
    public class Cve
    {
        public string ReleaseId { get; set; }
        public string UpdatedDate { get; set; }
        public string Kb { get; set; }
        public string CveId { get; set; }
        public string Title { get; set; }
        public string CvssBase { get; set; }
        public string CvssTemporal { get; set; }
        public string CvssVector { get; set; }
        public string CveIdUrl { get; set; }
        public string ReleaseIdUrl { get; set; }
    }
}
