/*
 * Keeps a marker file recording which feature update is being installed and when the flag was set,
 * so that state lasts beyond a single call. SetFlag writes the id with the current local time,
 * ReadFlag returns it (or null), and ClearFlag deletes the file. ClearFlag can be told to delete
 * only once a given number of hours has passed since the stored time. All three methods take one
 * static lock, so calls from different instances in the same process do not interleave their
 * reads, writes and deletes. Every error is logged and swallowed.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.MetadataProviders
{
    class FeatureUpdateInstallationFlagProvider
    {
        /// <summary>
        /// Static, so it is shared by every instance. It orders calls only within this process, not
        /// across other processes that touch the same file.
        /// </summary>
        private static readonly object _lockObj = new object();
        private static readonly string FilePath = Path.Combine(Utility.GetPatchManagementFolder(), "FeatureUpdateInstallationFlag.xml");
        private readonly IAgentLog _logger;

        public FeatureUpdateInstallationFlagProvider(IAgentLog logger)
        {
            this._logger = logger;
        }

        public void SetFlag(string guid)
        {
            lock (_lockObj)
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(FeatureUpdateInstallationFlag));

                    // StreamWriter overwrites any existing flag, so only the id from the latest
                    // SetFlag call is kept.
                    using (TextWriter writer = new StreamWriter(FilePath))
                    {
                        FeatureUpdateInstallationFlag data = new FeatureUpdateInstallationFlag();
                        data.FeatureUpdateId = guid;
                        // Local time, which ClearFlag compares against DateTime.Now.
                        data.DateTimeLocal = DateTime.Now;
                        serializer.Serialize(writer, data);
                        _logger.TraceFormat("FeatureUpdateInstallationFlagProvider.SetFlag => successfully set flag for Feature Update [{0}]. Timestamp: {1}",
                            data.FeatureUpdateId, data.DateTimeLocal);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"FeatureUpdateInstallationFlagProvider.SetFlag => Could not write file {FilePath}", ex);
                }
            }
        }

        public void ClearFlag(int? timeoutHour = null)
        {
            lock (_lockObj)
            {
                try 
                {
                    if (!File.Exists(FilePath))
                    {
                        _logger.DebugFormat("FeatureUpdateInstallationFlagProvider.ClearFlag => file [{0}] doesn't exist, nothing to delete", FilePath);
                        return;
                    }

                    if (timeoutHour.HasValue)
                    {
                        // ReadFlag takes the same lock again, which works because C# lock is
                        // reentrant for the thread that already holds it. If the file cannot be
                        // parsed, ReadFlag returns null and the next line throws. The catch then
                        // logs the error and the file is left in place.
                        var flag = this.ReadFlag();
                        DateTime timeoutDt = flag.DateTimeLocal.AddHours(timeoutHour.Value);
                        // The comparison is strict. Example: a flag set at 10:00 with timeoutHour
                        // 6 gives a timeout of 16:00, so at 15:59 the file is kept and at 16:00 or
                        // later it is deleted.
                        if (DateTime.Now < timeoutDt)
                        {
                            _logger.DebugFormat("FeatureUpdateInstallationFlagProvider.ClearFlag => timeout not reached ({0}), do not delete file", timeoutDt);
                            return;
                        }
                    }

                    File.Delete(FilePath);
                    _logger.TraceFormat("FeatureUpdateInstallationFlagProvider.ClearFlag => deleted file [{0}]", FilePath);
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormat("FeatureUpdateInstallationFlagProvider.ClearFlag => couldn't delete file [{0}]. {1}", FilePath, ex.ToString());
                }

            }
        }

        public FeatureUpdateInstallationFlag ReadFlag()
        {
            lock (_lockObj)
            {
                try
                {
                    if (!File.Exists(FilePath))
                    {
                        return null;
                    }

                    string fileAsString = File.ReadAllText(FilePath);
                    using (var reader = new StringReader(fileAsString))
                    {
                        var serializer = new XmlSerializer(typeof(FeatureUpdateInstallationFlag));
                        return serializer.Deserialize(reader) as FeatureUpdateInstallationFlag;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"FeatureUpdateInstallationFlagProvider.ReadFlag => Could not read file {FilePath}", ex);
                }

                return null;
            }
        }
    }
}
