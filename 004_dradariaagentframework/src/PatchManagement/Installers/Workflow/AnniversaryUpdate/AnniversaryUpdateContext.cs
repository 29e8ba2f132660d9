/*
 * Holds the paths and flags that the Anniversary Update phases share through one context instance.
 * The patch constructor requires exactly one indexed file entry and uses its archive path as the
 * ESD file, with that file's folder as the run directory. Both constructors leave the other path
 * properties null, and the parameterless one also leaves PatchGuid, EsdFile and RunDir null and
 * the resume flag false.
 */
using System;
using System.IO;
using dradaria.agent.framework.PatchManagement.Interfaces;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Installers.Workflow.AnniversaryUpdate
{
    public class AnniversaryUpdateContext : IInstallerContext
    {
        private readonly IAgentLog _logger;

        /// <summary>
        /// The patch must be non-null. For example, an EsdFile of C:\dl\x.esd gives a RunDir of
        /// C:\dl. A bare x.esd has an empty directory name, so RunDir falls back to the process's
        /// current directory.
        /// </summary>
        public AnniversaryUpdateContext(Metric patch, IAgentLog logger, bool isInstallationResumed)
        {
            _logger = logger;
            IsInstallationResumed = isInstallationResumed;
            PatchGuid = patch.Guid;
            EsdFile = GetEsdFileLocation(patch);
            RunDir = Path.GetDirectoryName(EsdFile);

            if (string.IsNullOrEmpty(RunDir))
            {
                RunDir = Environment.CurrentDirectory;
            }

        }

        public AnniversaryUpdateContext() {}

        public bool IsInstallationResumed { get; set; }

        public string PatchGuid { get; set; }

        public string EsdFile { get; set; }

        public string DismExecutable { get; set; }
        
        public string RunDir { get; set; }

        public string WimFile { get; set; }
        
        public string MountDir { get; set; }
        
        public string InstallDir { get; set; }

        public string SourcesDir { get; set; }

        public string NewEsdFile { get; set; }

        public string SetupPrepExecutable { get; set; }


        private string GetEsdFileLocation(Metric patch)
        {
            // Zero or several entries are both rejected. The count is logged and an
            // ArgumentException is thrown, so construction fails instead of guessing which file is
            // the ESD.
            if (patch.IndexedFileInfo.Count != 1)
            {
                _logger.ErrorFormat("Unexpected number of IndexedFileInfos({0}) in anniversary updates approval.",
                    patch.IndexedFileInfo.Count);
                throw new ArgumentException("Argument 'patch' contains unexpected number of IndexedFileInfos");
            }
                
            var indexedFileInfo = patch.IndexedFileInfo[0];
            // A null entry or an empty archive path is also rejected, which guarantees that
            // EsdFile is a non-empty string after construction.
            if (indexedFileInfo == null || string.IsNullOrEmpty(indexedFileInfo.ArchivePath))
            {
                _logger.Error("Could not load archive path.");
                throw new ArgumentException(
                    "Could not load indexedFileInfo.ArchivePath from argument 'patch'"
                    );
            }

            return indexedFileInfo.ArchivePath;
        }
    }
}
