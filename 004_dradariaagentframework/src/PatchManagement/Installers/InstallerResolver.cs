/*
 * Picks the installer for a patch from the extension of its single file: .exe goes to
 * ExeInstaller, and anything else goes to DismInstaller. One instance per type is created by
 * reflection with the first caller's logger and cached in a static dictionary under a lock. Later
 * calls share that instance and its logger.
 */
namespace dradaria.agent.framework.PatchManagement.Installers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using dradaria.agent.framework.PatchManagement.Objects;

    internal class InstallerResolver
    {
        private static readonly Dictionary<Type, InstallerBase> _installers = new Dictionary<Type, InstallerBase>();
        private static readonly object _lockObj = new object();

        public static InstallerBase Resolve(Metric patch, IAgentLog logger)
        {
            // Exactly one file is required. Zero files, several files, or a null list are logged
            // and rejected with ArgumentException.
            if (patch.IndexedFileInfo == null || patch.IndexedFileInfo.Count != 1)
            {
                logger.ErrorFormat("InstallerResolver => 'IndexedFileInfo' check failed, cannot resolve file path for patch [{0}] {1}", patch.Guid, patch.Title);
                throw new ArgumentException("Cannot resolve file path");
            }
            string filePath = patch.IndexedFileInfo.First().ArchivePath;
            Type type;
            // The match ignores case: "PATCH.EXE" goes to ExeInstaller.
            if (!string.IsNullOrEmpty(filePath) && filePath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                type = typeof(ExeInstaller);
            }
            else
            {
                // A null or empty path also lands here, as does any path not ending in .exe.
                type = typeof(DismInstaller);
            }

            lock (_lockObj)
            {
                if (_installers.ContainsKey(type))
                {
                    return _installers[type];
                }

                // The chosen type needs a constructor that takes the logger, as ExeInstaller's
                // does.
                InstallerBase installer = (InstallerBase)Activator.CreateInstance(type, logger);
                _installers.Add(type, installer);
                return installer;
            }
        }        
    }
}
