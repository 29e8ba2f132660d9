/*
 * Keeps one persisted PatchDetectionError record: a list of error messages, a local timestamp and
 * a flag saying whether patches were found for the asset. Each public method reads the record
 * through the base provider's ReadConfiguration, changes it and writes it back with
 * SaveConfiguration. None of them throws; exceptions are caught and logged. The constructor first
 * deletes a stored file that has no Errors element, before any read. Cleaning always clears the
 * WuaError fields in DiscoveryConfig first, then either empties the error list or removes the
 * store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using dradaria.agent.framework.PatchManagement.Persistence;

namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// Error record as stored by the provider; a record whose Errors is null or empty counts as "no
    /// error" for GetFoundPatchesForAsset.
    /// </summary>
    public class PatchDetectionError
    {
        /// <summary>
        /// Set from DateTime.Now, so it is local machine time; callers choose whether later errors
        /// keep the first timestamp or move it forward.
        /// </summary>
        public DateTime ErrorTimeLocal { get; set; }
        /// <summary>
        /// May be null after CleanPatchDetectionErrors(true), which keeps the record but drops the
        /// list.
        /// </summary>
        public List<string> Errors { get; set; }        
        /// <summary>
        /// Only returned to callers while the record holds at least one error.
        /// </summary>
        public bool FoundPatchesForAsset { get; set; }

        /// <summary>
        /// Leaves every property at its default: Errors null, ErrorTimeLocal DateTime.MinValue,
        /// FoundPatchesForAsset false.
        /// </summary>
        public PatchDetectionError(){}
    }

    public class PatchDetectionErrorProvider : PersistenceProvider<PatchDetectionError>
    {
        public PatchDetectionErrorProvider(IAgentLog logger) : base(logger)
        {
            // Runs in the constructor so that an old-format file is removed before any method
            // reads it.
            BackwardCompatibilityCheck();
        }

        /// <summary>
        /// Appends one message to the stored list; with keepErrorDate true the timestamp of the
        /// first error stays, e.g. a record from 09:00 with a new error at 10:00 still shows 09:00,
        /// while false moves it to 10:00.
        /// </summary>
        public void AddPatchDetectionError(string error, bool keepErrorDate)
        {
            try
            {
                PatchDetectionError patchDetectionError = ReadConfiguration();

                if (patchDetectionError == null)
                {
                    // A new record starts with FoundPatchesForAsset false.
                    patchDetectionError = new PatchDetectionError
                    {
                        ErrorTimeLocal = DateTime.Now,
                        Errors = new List<string>()
                    };
                }
                else
                {
                    _logger.DebugFormat("AddPatchDetectionError => Found initial error from {0}.", patchDetectionError.ErrorTimeLocal);
                    if (!keepErrorDate)
                    {
                        _logger.Debug("AddPatchDetectionError =>     ...updating to current date");
                        patchDetectionError.ErrorTimeLocal = DateTime.Now;
                    }
                }

                // A record read back with no Errors list gets a new, empty list before the add.
                if (patchDetectionError.Errors == null)
                    patchDetectionError.Errors = new List<string>();
                // No duplicate check: the same message added twice is stored twice.
                patchDetectionError.Errors.Add(error);
                SaveConfiguration(patchDetectionError);
            }
            catch (Exception exception)
            {
                _logger.ErrorFormat("AddPatchDetectionError => Couldn't set error. {0}", exception.ToString());
            }
        }

        /// <summary>
        /// Replaces the whole error list instead of appending; a null or empty list returns before
        /// anything is read or saved, so it cannot be used to clear errors.
        /// </summary>
        public void SetPatchDetectionErrors(List<string> errors, bool keepErrorDate)
        {
            try
            {
                if (errors == null || !errors.Any())
                    return;

                PatchDetectionError patchDetectionError = ReadConfiguration();

                if (patchDetectionError == null)
                {
                    // Errors is left unset here because it is assigned from the argument below.
                    patchDetectionError = new PatchDetectionError
                    {
                        ErrorTimeLocal = DateTime.Now
                    };
                }
                else
                {
                    _logger.DebugFormat("SetPatchDetectionErrors => Found initial error from {0}.", patchDetectionError.ErrorTimeLocal);
                    if (!keepErrorDate)
                    {
                        _logger.Debug("SetPatchDetectionErrors =>     ...updating to current date");
                        patchDetectionError.ErrorTimeLocal = DateTime.Now;
                    }
                }

                // Stores the caller's list itself rather than a copy of its items.
                patchDetectionError.Errors = errors;
                SaveConfiguration(patchDetectionError);
            }
            catch (Exception exception)
            {
                _logger.ErrorFormat("SetPatchDetectionErrors => Couldn't set error. {0}", exception.ToString());
            }
        }

        /// <summary>
        /// Changes the flag only on an existing record; with no stored record the call does nothing
        /// and the value is not kept.
        /// </summary>
        public void SetFoundPatchesForAsset(bool val)
        {
            try
            {
                PatchDetectionError patchDetectionError = ReadConfiguration();

                if (patchDetectionError != null)
                {
                    patchDetectionError.FoundPatchesForAsset = val;
                    SaveConfiguration(patchDetectionError);
                }
            }
            catch (Exception exception)
            {
                _logger.ErrorFormat("SetFoundPatchesForAsset => Couldn't set patches count. {0}", exception.ToString());
            }
        }

        /// <summary>
        /// Returns the stored flag only when a record exists and has at least one error; no record,
        /// a null or empty list, or an exception all give true.
        /// </summary>
        public bool GetFoundPatchesForAsset()
        {
            try
            {
                PatchDetectionError patchDetectionError = ReadConfiguration();

                // if there is no error means, it doesn't need to notify anything
                if (patchDetectionError != null && patchDetectionError.Errors != null && patchDetectionError.Errors.Count > 0)
                {
                    return patchDetectionError.FoundPatchesForAsset;
                }
            }
            catch (Exception exception)
            {
                _logger.ErrorFormat("GetFoundPatchesForAsset => Couldn't get patches count. {0}", exception.ToString());
            }

            return true;
        }

        /// <summary>
        /// With keepErrorDate true the record and its timestamp survive but errors are dropped and
        /// the flag is reset to true; otherwise CleanStore removes the store entirely.
        /// </summary>
        public void CleanPatchDetectionErrors(bool keepErrorDate = false)
        {
            // obsolete codes
            CleanObsoletePatchDetectionErrorMessage();

            try
            {
                // note that since it is a hot fix, we only "modify" PatchDetectionError
                // and we don't create new file to keep backward compatibility
                if (keepErrorDate)
                {
                    PatchDetectionError patchDetectionError = ReadConfiguration();
                    if (patchDetectionError != null)
                    {
                        patchDetectionError.Errors = null;
                        // Together with the null Errors this makes GetFoundPatchesForAsset return
                        // true.
                        patchDetectionError.FoundPatchesForAsset = true;
                        SaveConfiguration(patchDetectionError);
                    }
                }
                else
                {
                    CleanStore();
                }
            }
            catch (Exception exception) 
            {
                _logger.DebugFormat("CleanPatchDetectionErrors => Couldn't clean existing error. {0}", exception.ToString());
            }
        }

        /// <summary>
        /// Treats a stored file with no PatchDetectionError/Errors element as an incompatible
        /// format and removes it through CleanStore.
        /// </summary>
        private void BackwardCompatibilityCheck()
        {
            try
            {
                if (File.Exists(StorePath))
                {
                    XDocument doc = XDocument.Load(StorePath);

                    // A file without an Errors element is what triggers the delete; an exception
                    // from the query is caught and logged, and the file stays.
                    var errorIndicator = doc.Root.XPathSelectElements("//PatchDetectionError/Errors");
                    if (!errorIndicator.Any())
                    {
                        _logger.Trace("BackwardCompatibilityCheck => Found incompatible version of file 'PatchDetectionError', deleting.");
                        CleanStore();
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.ErrorFormat("BackwardCompatibilityCheck => Error in backward compatibility check. {0}", exception.ToString());
            }            
        }

        /// <summary>
        /// Clears WuaError and WuaErrorUpdateTime in DiscoveryConfig and saves, but only when
        /// WuaError is not empty, so the save is skipped when there is nothing to clear.
        /// </summary>
        private void CleanObsoletePatchDetectionErrorMessage()
        {
            try
            {
                // clean obsolete errors
                if (!string.IsNullOrEmpty(DiscoveryConfig.Instance.WuaError))
                {
                    _logger.TraceFormat("CleanObsoletePatchDetectionErrorMessage => cleaning old patch detection error in DiscoveryConfig.");
                    DiscoveryConfig.Instance.WuaError = string.Empty;
                    DiscoveryConfig.Instance.WuaErrorUpdateTime = string.Empty;
                    DiscoveryConfig.Instance.Save();
                }
            }
            catch (Exception exception)
            {
                _logger.ErrorFormat("CleanObsoletePatchDetectionErrorMessage => Couldn't clean old patch detection error in DiscoveryConfig. {0}", exception.ToString());
            }
        }
    }
}
