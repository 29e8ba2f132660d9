/*
 * Manages the on-disk agent cache under the repository's quavotia folder, with one subfolder per
 * version holding the installer file. QuavoTiaCache asks it for file paths, for whether a file
 * exists and matches the expected size and SHA1 digest, and to delete or prune version folders.
 * Each computed path is checked to resolve inside its parent folder before use. Pruning keeps the
 * newest six folders named as four dot-separated integers in numeric order, and it leaves other
 * folders alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using dradaria.agent.framework.Communication.APC;
using dradaria.agent.framework.Communication.DataStructures;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.cache
{
    class QuavoTiaCacheManager
    {
        /// <summary>
        /// Upper bound on version folders kept by ClearOldCache.
        /// </summary>
        private const int MaxCachedAgents = 6;   
        private readonly AgentLog _logger;
        /// <summary>
        /// Set after the first successful lookup or creation; it stays null after a failure, so the
        /// next read tries again.
        /// </summary>
        private string _cacheFolder;

        public QuavoTiaCacheManager()
        {
            _logger = new AgentLog(log4net.LogManager.GetLogger(typeof(QuavoTiaCache)),
                                 null /*layout*/,
                                 null /*layout*/);
        }

        /// <summary>
        /// Finds or creates repository/quavotia on first use; null means it could not be created,
        /// and callers treat null as failure.
        /// </summary>
        public string CacheFolder
        {
            get
            {
                if (_cacheFolder == null)
                {
                    string repositoryFolder = Utility.GetRepositoryFolder();
                    string folderPath = Path.Combine(repositoryFolder, "quavotia");
                    if (Directory.Exists(folderPath))
                    {
                        _cacheFolder = folderPath;
                        return _cacheFolder;
                    }
                    try
                    {
                        Directory.CreateDirectory(folderPath);

                        _cacheFolder = folderPath;
                    }
                    catch (Exception e)
                    {
                        _cacheFolder = null;
                        if (_logger.IsErrorEnabled)
                        {
                            _logger.ErrorFormat("CacheFolder => Failed to create quavotia cache folder at location {0}", folderPath);
                            _logger.ErrorFormat("CacheFolder => {0}", e.ToString());
                        }
                    }
                }
                return _cacheFolder;
            }
        }

        /// <summary>
        /// Without verification, an existing file counts as cached. With it, the length must equal
        /// FileSize and the SHA1 must match Checksum ignoring case; length is compared first, so
        /// the hash is computed only for a file of the right size.
        /// </summary>
        public bool IsAgentCached(QuavoTiaVersion av)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("IsAgentCached: in. File:{0} ", av.FileName);
            }
            bool isCached = false;

            string path = GetCachedAgentPath(av, false);
            if (string.IsNullOrEmpty(path))
            {
                _logger.Error("IsAgentCached: filePath null");
            }
            else
            {
                _logger.DebugFormat("IsAgentCached: checking file: {0}", path);
                if (!File.Exists(path))
                {
                    _logger.Error("IsAgentCached: filePath does not exist");
                }
                else if (av.VerifySizeAndChecksum)
                {
                    FileInfo fi = new FileInfo(path);
                    if (fi.Length != av.FileSize)
                    {
                        _logger.ErrorFormat("IsAgentCached: File size mismatch. fi.Length:{0} want:{1}", fi.Length, av.FileSize);
                    }
                    else
                    {
                        string hash = SHA1Helper.ComputeFileChecksum(path, null);
                        if (string.Equals(hash, av.Checksum, StringComparison.OrdinalIgnoreCase))
                        {
                            _logger.InfoFormat("IsAgentCached: SHA1 Checksum matched , valid file ");
                            isCached = true;
                        }
                    }
                }
                else
                {
                    _logger.InfoFormat("IsAgentCached: DEC6 not checking size and checksum");
                    isCached = true;
                }
            }
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("IsAgentCached: out. ret:{0}", isCached);
            }
            return isCached;
        }
       
        /// <summary>
        /// Returns null if the version folder cannot be found or created, or if FileName resolves
        /// outside that folder, e.g. "..\x".
        /// </summary>
        public string GetCachedAgentPath(QuavoTiaVersion av, bool create)
        {
            string cachedAgentDir = GetCachedAgentDirectory(av, create);
            if (cachedAgentDir == null)
            {
                return null;
            }
            string agentPath = Path.Combine(cachedAgentDir, av.FileName);
            if (!IsInsideFolder(cachedAgentDir, agentPath))
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("GetCachedAgentPath => Invalid file name {0}", av.FileName);
                }
                return null;
            }
            return agentPath;
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Nothing happens unless more than six folders exist, and more than six of them have valid
        /// version names. After an ascending sort, index 0 is the oldest; with eight valid folders
        /// the two lowest versions are removed. A failed delete is logged but still dropped from
        /// the list, so the loop always ends.
        /// </summary>
        public void ClearOldCache()
        {
            List<string> allFolders;
            if (!GetAllCachedAgentDirectories(out allFolders))
            {
                return;
            }
            if (allFolders.Count <= MaxCachedAgents)
            {
                return;
            }
            List<string> validatedDirs;
            GetValidatedCachedAgentDirectories(ref allFolders, out validatedDirs);
            if (validatedDirs.Count <= MaxCachedAgents)
            {
                return;
            }
            validatedDirs.Sort(new VersionComparer());
            while (validatedDirs.Count > MaxCachedAgents)
            {
                if (!RemoveCachedAgent(validatedDirs[0]))
                {
                    if (_logger.IsErrorEnabled)
                    {
                        _logger.ErrorFormat("ClearOldCache => Failed to remove {0}", validatedDirs[0]);
                    }
                }
                validatedDirs.RemoveAt(0);
            }
        }

        /// <summary>
        /// dir is relative to CacheFolder, either a folder name from ClearOldCache or a version
        /// string from QuavoTiaCache. Returns false when dir escapes the folder, does not exist, or
        /// cannot be deleted recursively.
        /// </summary>
        public bool RemoveCachedAgent(string dir)
        {
            if (CacheFolder == null)
            {
                return false;
            }
            string fullPath = Path.Combine(CacheFolder, dir);
            if (!IsInsideFolder(CacheFolder, fullPath))
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("RemoveCachedAgent => Invalid directory {0}", dir);
                }
                return false;
            }
            if (!Directory.Exists(fullPath))
            {
                return false;
            }
            try
            {
                Directory.Delete(fullPath, true);
            }
            catch (Exception e)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("RemoveCachedAgent => Failed. {0}", e.ToString());
                }
                return false;
            }
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("RemoveCachedAgent => Removed agent {0}", fullPath);
            }
            return true;
        }

        /// <summary>
        /// Maps a version to CacheFolder/&lt;version&gt;. Without create, the path is returned
        /// whether or not it exists; with create, the folder is made and null is returned if that
        /// throws.
        /// </summary>
        internal string GetCachedAgentDirectory(QuavoTiaVersion av, bool create)
        {
            if (CacheFolder == null)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error("GetCachedAgentDirectory => Null CacheFolder");
                }
                return null;
            }

            string version = av.Version;
            // With no version on av, the server version from ProbeRepositoryConfig picks the
            // folder instead.
            if (string.IsNullOrEmpty(version)) {
                version = ProbeRepositoryConfig.Instance.ServerVersion;
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("GetCachedAgentDirectory: version null. Using server version:{0}", version);
                }
            }
            
            
            string agentCacheFolder = Path.Combine(CacheFolder, version);
            if (!IsInsideFolder(CacheFolder, agentCacheFolder))
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("GetCachedAgentDirectory => Invalid version {0}", version);
                }
                return null;
            }
            if (create)
            {
                if (Directory.Exists(agentCacheFolder))
                {
                    return agentCacheFolder;
                }
                try
                {
                    Directory.CreateDirectory(agentCacheFolder);
                }
                catch (Exception e)
                {
                    _logger.ErrorFormat("GetCachedAgentDirectory => Failed to create quavotia cache directory at location {0}", agentCacheFolder);
                    _logger.ErrorFormat("GetCachedAgentDirectory => {0}", e.ToString());
                    agentCacheFolder = null;
                }
            }
            return agentCacheFolder;
        }

        /// <summary>
        /// On failure dirs is an empty list rather than null, so callers can use it either way.
        /// </summary>
        internal bool GetAllCachedAgentDirectories(out List<string> dirs)
        {
            if (CacheFolder == null)
            {
                dirs = new List<string>();
                return false;
            }
            try
            {
                string[] di = Directory.GetDirectories(CacheFolder);
                dirs = new List<string>(di);
            }
            catch (Exception e)
            {
                if (_logger.IsErrorEnabled)
                {
                    _logger.ErrorFormat("GetAllCachedAgentDirectories => GetDirectories failed. {0}", e.ToString());
                }
                dirs = new List<string>();
                return false;
            }
            return true;
        }

        private void GetValidatedCachedAgentDirectories(ref List<string> allDirs, out List<string> validatedDirs)
        {
            validatedDirs = new List<string>();

            foreach(string dir in allDirs)
            {
                // Splits on both backslash and the platform separator, so the last entry is the
                // folder name on either platform.
                string[] temp = dir.Split(new char[] { '\\', Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                if (temp.Length > 0)
                {
                    if (IsValidDirectory(temp[temp.Length - 1]))
                    {
                        validatedDirs.Add(temp[temp.Length - 1]);
                    }
                    else
                    {
                        if (_logger.IsErrorEnabled)
                        {
                            _logger.ErrorFormat("GetValidatedCachedAgentDirectories => Invalid directory format {0}", dir);
                        }
                    }
                }
                else
                {
                    if (_logger.IsErrorEnabled)
                    {
                        _logger.ErrorFormat("GetValidatedCachedAgentDirectories => Invalid directory format {0}", dir);
                    }
                }
            }
        }

        private bool IsValidDirectory(string dir)
        {
            bool valid = true;
            string[] temp = dir.Split(new string[]{"."}, StringSplitOptions.RemoveEmptyEntries);
            if (temp.Length == 4)
            {
                foreach (string part in temp)
                {
                    try
                    {
                        Convert.ToInt32(part);
                    }
                    catch (Exception)
                    {
                        valid = false;
                    }
                }
            }
            else
            {
                valid = false;
            }
            return valid;
        }

        private class VersionComparer : IComparer<string>
        {
            private readonly AgentLog _logger;

            public VersionComparer()
            {
                _logger = new AgentLog(log4net.LogManager.GetLogger(typeof(QuavoTiaCache)),
                                    null /*layout*/,
                                    null /*layout*/);
            }

            public int Compare(string x, string y)
            {
                string[] _x = x.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                string[] _y = y.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                // A name with fewer than four parts compares equal to anything, leaving its
                // position to the sort.
                if (_x.Length < 4 || _y.Length < 4)
                {
                    if (_logger.IsErrorEnabled)
                    {
                        _logger.ErrorFormat("Compare => Invalid version strings x:{0} y:{1}", x, y);
                    }
                    return 0;
                }

                int c = CompareString(_x[0], _y[0]);
                if (c != 0)
                {
                    return c;
                }
                c = CompareString(_x[1], _y[1]);
                if (c != 0)
                {
                    return c;
                }
                c = CompareString(_x[2], _y[2]);
                if (c != 0)
                {
                    return c;
                }
                c = CompareString(_x[3], _y[3]);
                return c;
            }

            /// <summary>
            /// A part that does not parse as Int32 makes the pair compare equal.
            /// </summary>
            private int CompareString(string a, string b){

                int ai, bi;
                try
                {
                    ai = Convert.ToInt32(a);
                    bi = Convert.ToInt32(b);
                }
                catch (Exception)
                {
                    if (_logger.IsErrorEnabled)
                    {
                        _logger.ErrorFormat("CompareString => Failed to convert string to int a:{0} b:{1}", a, b);
                    }
                    return 0;
                }
                if (ai > bi)
                {
                    return 1;
                }
                if (ai < bi)
                {
                    return -1;
                }
                return 0;
            }
        }
    }
}
