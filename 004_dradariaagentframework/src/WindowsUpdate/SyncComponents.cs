/*
 * Keeps the asset module and the patch module in step on Windows Update scan results. Sync
 * compares the caller's UpdateResult with the last one saved as Patches.branovik in the
 * application base directory. If they match, nothing happens; otherwise it overwrites the file and
 * passes the change on. From the asset module this sets DiscoveryConfig flags for the patch
 * module; from the patch module it submits the result through AssetDataSubmission. Both hand-offs
 * are skipped when the other side is already a waiting client. Two results match when their Url
 * (ignoring case) and update count agree and every current update has a stored partner. A partner
 * has the same UpdateId and status, or, for updates without an id, the same KB list and status.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace dradaria.agent.framework.WindowsUpdate
{
    public class SyncComponents
    {
        private const string SerializedUpdatesFilename = "Patches.branovik";

        private readonly AgentLog _logger;
        private readonly AssetDataSubmission _ads;

        public SyncComponents()
        {
            _logger = AgentLog.GetLogger(AgentLog.LoggerType.WindowsUpdate);
            _ads = new AssetDataSubmission();
        }

        public void Sync(WindowsUpdateClient client, ref UpdateResult updateResult, bool waitingClient)
        {
            // Only these two clients take part; any other returns without reading or writing the
            // file.
            if (client != WindowsUpdateClient.AssetModule && client != WindowsUpdateClient.PatchModule)
            {
                return;
            }
            UpdateResult serializedUpdates = GetSerializedUpdates();
            if (IsSameUpdates(ref updateResult, ref serializedUpdates))
            {
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug("SC::SyncUpdates => Asset and Patch module have same updates. No need to sync updates");
                }
                return;
            }
            // The file is rewritten before the waitingClient checks, so the next comparison sees
            // this result even when no notification is sent.
            SerializeUpdates(ref updateResult);
            if (client == WindowsUpdateClient.AssetModule)
            {
                if (waitingClient)
                {
                    if (_logger.IsDebugEnabled)
                    {
                        _logger.Debug("SC::SyncUpdates => PatchModule is already a waiting client. Sync not triggered.");
                    }
                }
                else
                {
                    if (_logger.IsDebugEnabled)
                    {
                        _logger.Debug("SC::SyncUpdates => Notifying Patch module to get new updates");
                    }

                    // Raises DiscoFoundNewPatchInfo and lowers ServiceFoundNewPatchInfo, then
                    // persists both.
                    DiscoveryConfig.Instance.DiscoFoundNewPatchInfo = true;
                    DiscoveryConfig.Instance.ServiceFoundNewPatchInfo = false;
                    DiscoveryConfig.Instance.Save();
                }

                return;
            }
            if (client == WindowsUpdateClient.PatchModule)
            {
                if (waitingClient)
                {
                    if (_logger.IsDebugEnabled)
                    {
                        _logger.Debug("SC::SyncUpdates => Asset is already a waiting client. Sync not triggered.");
                    }

                    return;
                }
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug("SC::SyncUpdates => Updating Asset with new updates");
                }

                // Submits the full result with AssetSubmission.All.
                _ads.Submit(ref updateResult, AssetSubmission.All);
            }
        }

        /// <summary>
        /// Returns default(UpdateResult) when the file is missing or cannot be read; both cases are
        /// only logged.
        /// </summary>
        public UpdateResult GetSerializedUpdates()
        {
            string path = ApplicationPath + SerializedUpdatesFilename;
            UpdateResult updateResult = default(UpdateResult);
            try
            {
                if (File.Exists(path))
                {
                    Stream stream = File.Open(path, FileMode.Open);
                    DataContractSerializer serializer = new DataContractSerializer(typeof(UpdateResult));
                    updateResult = (UpdateResult)serializer.ReadObject(stream);
                    stream.Close();
                }
                else if (_logger.IsWarnEnabled)
                {
                    _logger.WarnFormat("SC::DeSerializeObject => File not found: {0}", path);
                }
            }
            catch (Exception exc)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("SC::DeSerializeObject => File read error: {0}", exc);
                }
            }
            return updateResult;
        }

        private string ApplicationPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        private void SerializeUpdates(ref UpdateResult updateResult)
        {
            try
            {
                // FileMode.Create replaces any earlier content with the current result.
                Stream stream = File.Open(ApplicationPath + SerializedUpdatesFilename, FileMode.Create);
                DataContractSerializer serializer = new DataContractSerializer(typeof(UpdateResult));
                serializer.WriteObject(stream, updateResult);
                stream.Close();
            }
            catch (Exception exc)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("SC::SerializeObject => Exception: {0}", exc);
                }
            }
        }

        /// <summary>
        /// Any exception during comparison counts as "same", so Sync then neither rewrites the file
        /// nor notifies.
        /// </summary>
        private bool IsSameUpdates(ref UpdateResult serializedUpdatesA, ref UpdateResult serializedUpdatesB)
        {
            try
            {
                return IsSameUpdatesHelper(ref serializedUpdatesA, ref serializedUpdatesB);
            }
            catch (Exception exc)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("SC::IsSameUpdates => {0}", exc);
                }
                return true;
            }
        }

        /// <summary>
        /// A null Updates array or Url on either side counts as different, which forces a rewrite
        /// and a sync.
        /// </summary>
        private bool IsSameUpdatesHelper(ref UpdateResult serializedUpdatesA, ref UpdateResult serializedUpdatesB)
        {
            if (serializedUpdatesA.Updates == null || serializedUpdatesB.Updates == null)
            {
                return false;
            }
            if (serializedUpdatesA.Updates.Length != serializedUpdatesB.Updates.Length)
            {
                return false;
            }
            if (serializedUpdatesA.Url == null || serializedUpdatesB.Url == null)
            {
                return false;
            }
            if (!string.Equals(serializedUpdatesA.Url, serializedUpdatesB.Url,
                StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // Matching runs only from A to B; with equal counts, A=[X, X] and B=[X, Y] still
            // match, because both X entries find the one X in B.
            foreach (UpdateInfo updateInfo in serializedUpdatesA.Updates)
            {
                bool isSameUpdate = updateInfo.UpdateId == null ?
                    IsSameUpdateHelperKB(updateInfo, ref serializedUpdatesB) :
                    IsSameUpdateHelperUpdateID(updateInfo, ref serializedUpdatesB);

                if (!isSameUpdate)
                {
                    // The first KB id is logged only when the update has one, so the index is
                    // within range.
                    if (updateInfo.KbArticleIDs.Length > 0 && _logger.IsWarnEnabled)
                    {
                        _logger.WarnFormat("SC::IsSameUpdateHelper => New info found for KB {0}", updateInfo.KbArticleIDs[0]);
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Counts as a match only when an entry in B has the same UpdateId and an equal
        /// StatusString; entries in B without an id are skipped. For example, the same id with
        /// "Installed" against "NotInstalled" gives false.
        /// </summary>
        private bool IsSameUpdateHelperUpdateID(UpdateInfo updateInfoA, ref UpdateResult serializedUpdatesB)
        {
            foreach (UpdateInfo updateInfo in serializedUpdatesB.Updates)
            {
                if (updateInfo.UpdateId != null)
                {
                    if (updateInfoA.UpdateId.Equals(updateInfo.UpdateId))
                    {
                        if (updateInfoA.StatusString.Equals(updateInfo.StatusString))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Considers only entries in B without an UpdateId whose KB arrays have the same length. It
        /// then requires every KB at the same position to be equal and the status to match. When
        /// both KB arrays are empty the loop never runs and equals stays true, so any id-less entry
        /// with no KBs matches whatever its status.
        /// </summary>
        private bool IsSameUpdateHelperKB(UpdateInfo updateInfoA, ref UpdateResult serializedUpdatesB)
        {
            foreach (UpdateInfo updateInfo in serializedUpdatesB.Updates)
            {
                if (updateInfo.UpdateId == null)
                {
                    if (updateInfoA.KbArticleIDs.Length == updateInfo.KbArticleIDs.Length)
                    {
                        bool equals = true;
                        for (int i = 0; i < updateInfoA.KbArticleIDs.Length; i++)
                        {
                            if (!string.Equals(updateInfoA.KbArticleIDs[i], updateInfo.KbArticleIDs[i]) ||
                                (!updateInfoA.StatusString.Equals(updateInfo.StatusString)))
                            {
                                equals = false;
                            }
                        }
                        if (equals)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
