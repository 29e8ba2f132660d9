/*
 * Plain data holders for printer information. PrinterData describes one printer and its driver,
 * with a list of UserAccount entries, and PrintJob describes one queued job with its page and size
 * progress. They carry no logic; whatever fills them decides what the numeric status and size
 * values mean.
 */
using System.Management;
using System.Collections.Generic;

namespace dradaria.agent.framework.util
{
    public class PrintJob
    {
        public int JobNumber { get; set; }
        public string DocumentName { get; set; }
        public List<string> Status { get; set; }
        public string Owner { get; set; }
        public int PagesTotal { get; set; }
        public int SizeTotal { get; set; }
        public int PagesPrinted { get; set; }
        public int SizePrinted { get; set; }
        public string TimeSubmitted { get; set; }
    }

    public class UserAccount
    {
        public string UserName { get; set; }
        public bool DefaultStatus { get; set; }
    }

    public class PrinterData
    {
        public string Name { get; set; }
        public string Model { get; set; }
        public string Manufacture { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public bool IsDefault { get; set; }
        public bool IsLocal { get; set; }
        public string Port { get; set; }
        public string ServerPath { get; set; }
        public int ExtendedStatus { get; set; }
        public int Status { get; set; }
        public string DriverName { get; set; }
        public string DriverInstallDate { get; set; }
        public string DriverVersion { get; set; }
        public int NumberOfPrintJobs { get; set; }
        public bool WorkOffline { get; set; }
        /// <summary>
        /// Each UserAccount pairs an account name with its own DefaultStatus flag, kept apart from
        /// the printer-wide IsDefault.
        /// </summary>
        public List<UserAccount> UserAccounts { get; set; }
    }
}
