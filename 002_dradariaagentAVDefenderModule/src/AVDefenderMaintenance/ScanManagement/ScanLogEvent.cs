namespace dradaria.agent.AVDefenderMaintenance.ScanManagement
{
    /// <summary>
    /// The newer product's last scan session (JSON): the scan log it wrote, and when the scan
    /// started, in Unix seconds (a JSON number or string).
    /// </summary>
    public class ScanLogEvent
    {
        public string Logfilepath { get; set; }
        public string Starttime { get; set; }
    }
}
