using System;
using System.IO;
using Newtonsoft.Json;

namespace dradaria.agent.AVDefenderMaintenance.ScanManagement
{
    /// <summary>
    /// The counts of one scan and the milliseconds it took.
    /// </summary>
    public class ShortSummary
    {
        public int deleted;
        public int disinfected;
        public int infected;
        public int scanned;
        public int suspicious;
        public double TimeTaken;
    }

    /// <summary>
    /// Sums up a scan log of the newer product. The engine writes one JSON object a line for each
    /// object scanned, names matched ignoring case:
    /// {"Time": Unix seconds, "Path": "...", "Status": "clean|infected|suspicious", "Action": "none|disinfected|deleted"}
    /// </summary>
    public class ScanLogProcessor : IDisposable
    {
        private class ScanLogEntry
        {
            public double? Time { get; set; }
            public string Path { get; set; }
            public string Status { get; set; }
            public string Action { get; set; }
        }

        private StreamReader reader;

        /// <summary>
        /// Every object counts as scanned; infected and suspicious come from its status, disinfected
        /// and deleted from the action taken. The time taken runs from the first entry's time to
        /// the last one's. Each object found not clean (each object when listAll) is added to log
        /// as a line "path: status, action". A missing log or a line that is not an entry throws.
        /// </summary>
        public ShortSummary GetScanResults(string logPath, ref string log, bool listAll)
        {
            reader = new StreamReader(logPath);
            ShortSummary summary = new ShortSummary();
            double first = double.MaxValue, last = double.MinValue;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                ScanLogEntry entry = JsonConvert.DeserializeObject<ScanLogEntry>(line);
                summary.scanned++;
                bool clean = true;
                if ("infected".Equals(entry.Status, StringComparison.OrdinalIgnoreCase))
                {
                    summary.infected++;
                    clean = false;
                }
                else if ("suspicious".Equals(entry.Status, StringComparison.OrdinalIgnoreCase))
                {
                    summary.suspicious++;
                    clean = false;
                }
                if ("disinfected".Equals(entry.Action, StringComparison.OrdinalIgnoreCase))
                {
                    summary.disinfected++;
                }
                else if ("deleted".Equals(entry.Action, StringComparison.OrdinalIgnoreCase))
                {
                    summary.deleted++;
                }
                if (entry.Time.HasValue)
                {
                    first = Math.Min(first, entry.Time.Value);
                    last = Math.Max(last, entry.Time.Value);
                }
                if (listAll || !clean)
                {
                    log += string.Format("{0}: {1}, {2}{3}", entry.Path, entry.Status, entry.Action, Environment.NewLine);
                }
            }
            if (last >= first)
            {
                summary.TimeTaken = (last - first) * 1000;
            }
            return summary;
        }

        public void Dispose()
        {
            if (reader != null)
            {
                reader.Dispose();
            }
        }
    }
}
