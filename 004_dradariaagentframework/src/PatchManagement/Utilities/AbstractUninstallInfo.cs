/*
 * Shared base for the uninstall strategies. Subclasses supply the event-log provider name, the
 * reboot and already-installed exit codes, and the process to start. The base answers the
 * exit-code questions by set membership. It reads the Setup event log, newest first, for a recent
 * message from that provider that names the KB.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;
using System.Threading;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Utilities
{
    public abstract class AbstractUninstallInfo : IUninstallInfo
    {
        protected IAgentLog _logger;

        protected abstract string EventLogProviderName { get; }
        protected abstract IEnumerable<int> RebootExitCodes { get; }
        protected abstract IEnumerable<int> ExistingInstallationExitCodes { get; }
        public abstract System.Diagnostics.ProcessStartInfo GetProcessStartInfo(Metric metric);

        protected AbstractUninstallInfo(IAgentLog logger)
        {
            _logger = logger;
        }

        public bool CheckExitCodeForRestart(int exitCode)
        {
            return RebootExitCodes.Contains(exitCode);
        }

        public bool CheckExitCodeForExistingInstallation(int exitCode)
        {
            return ExistingInstallationExitCodes.Contains(exitCode);
        }

        public virtual string ReadEventLogMessage(Metric metric)
        {
            try
            {
                // ReverseDirection makes ReadEvent return the newest records first.
                var queryPatchSetup = new EventLogQuery("SetUp", PathType.LogName) { ReverseDirection = true };
                var readerPatchSetup = new EventLogReader(queryPatchSetup);

                var tempCulture = Thread.CurrentThread.CurrentCulture;
                // The thread culture stays en-US while descriptions are formatted and is put back
                // before the message is returned.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                // search 5 events for exit codes
                int limit = 5;

                string message = string.Empty;
                var eventRecord = readerPatchSetup.ReadEvent();
                while (eventRecord != null)
                {
                    // Every record counts against the limit whatever its provider. Example: a
                    // matching message in the third record is returned, while five records without
                    // a match end the loop with an empty message.
                    limit--;
                    if (string.CompareOrdinal(eventRecord.ProviderName, EventLogProviderName) == 0)
                    {
                        // format event description
                        message = eventRecord.FormatDescription();
                        if (message != null && message.Contains(metric.Kbid))
                        {
                            break;
                        }
                    }

                    if (limit == 0)
                    {
                        message = string.Empty;
                        break;
                    }
                    eventRecord = readerPatchSetup.ReadEvent();
                }
                Thread.CurrentThread.CurrentCulture = tempCulture;
                return message;
            }
            catch (Exception ex)
            {
                // Any failure to query or read the log gives an empty message.
                _logger.ErrorFormat("Reading last EventLog message failed. Provider: {0}, KB{1}. {2}", EventLogProviderName, metric.Kbid, ex.ToString());
                return string.Empty;
            }
        }
    }
}
