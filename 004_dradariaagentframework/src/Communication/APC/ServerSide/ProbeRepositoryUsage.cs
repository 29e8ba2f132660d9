/*
 * Tracks when each file in the repository folder was last downloaded, and uses that record to
 * choose which files to drop when the folder grows too large. The singleton loads the stored
 * lists, discards them if they no longer pair up, and scans the folder for untracked files.
 * AddItem, UpdateItem and RemoveItem change the lists under one lock and save after each change.
 * GetExceedingItems returns the least recently downloaded paths whose removal would bring the
 * total under a byte limit. No file is deleted here.
 */
using System;
using System.Collections.Generic;
using dradaria.agent.framework.Configuration;
using dradaria.agent.framework.util;
using System.IO;

namespace dradaria.agent.framework.Communication.APC.ServerSide
{
    [ConfigurationFile("RepositoryUsage.xml", "../Repository")]
    public class ProbeRepositoryUsage : ConfigurationFile
    {
        public static ProbeRepositoryUsage Instance { get => instance; }

        /// <summary>
        /// FilePath[i] and LastDownloaded[i] describe the same file, so every add or remove must
        /// change both lists at the same index.
        /// </summary>
        [ConfigurationItem]
        private List<string> FilePath = new List<string>();
        [ConfigurationItem]
        private List<DateTime> LastDownloaded = new List<DateTime>();

        /// <summary>
        /// Compared case-insensitively against the bare file name, so these names are skipped in
        /// any folder.
        /// </summary>
        private readonly string[] excludeList = { "RepositoryUsage.xml", "AV1Protection.xml" };

        private static readonly ProbeRepositoryUsage instance = new ProbeRepositoryUsage();

        private object repositoryUsageLock = new object();

        /// <summary>
        /// DateTime.MinValue makes the first WalkRepository call scan.
        /// </summary>
        private DateTime LastWalked = DateTime.MinValue;
        
        private ProbeRepositoryUsage()
        {
            Load();
            // Breaking the pairing rule resets both lists to empty, and the walk that follows
            // re-adds every file in the folder with MinValue.
            if(FilePath == null || LastDownloaded == null || FilePath.Count != LastDownloaded.Count)
            {
                FilePath = new List<string>();
                LastDownloaded = new List<DateTime>();
            }
            WalkRepository();
        }
        private bool IsExcludedFile(string fileName)
        {
            bool result = false;
            foreach(string excluded in excludeList)
            {
                // For example, "repositoryusage.XML" counts as excluded; the loop stops at the
                // first match.
                result = String.Compare(fileName, excluded, true) == 0;
                if (result)
                {
                    break;
                }
            }
            return result;
        }

        private void WalkRepository()
        {
            try
            {           
                // Scans at most once an hour; a clock that has moved back before LastWalked also
                // triggers a scan.
                if (DateTime.Now > LastWalked.AddHours(1) || DateTime.Now < LastWalked)
                {
                    bool dirty = false;
                    string[] files = Directory.GetFiles(Utility.GetRepositoryFolder());
                    foreach (string path in files)
                    {
                        string file = Path.GetFileName(path);
                        if (!IsExcludedFile(file))
                        {
                            // Walked paths go through SanitizePath, while the item methods compare
                            // the caller's string as given. List.Contains is exact and
                            // case-sensitive, so both forms must agree or the same file is tracked
                            // twice.
                            string fullPath = Utility.SanitizePath(path);
                            if (!FilePath.Contains(fullPath))
                            {
                                FilePath.Add(fullPath);
                                // MinValue marks a file with no known download, which makes it
                                // among the first candidates in GetExceedingItems.
                                LastDownloaded.Add(DateTime.MinValue);
                                dirty = true;
                            }
                        }
                    }
                    if (dirty)
                    {
                        Save();
                    }
                    // Set only after a complete scan. Any exception skips this line and is
                    // swallowed, so the next call scans again.
                    LastWalked = DateTime.Now;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// This is only used to add a file that has not been downloaded yet.
        /// </summary>
        /// <param name="repositoryPath"></param>
        public void AddItem(string repositoryPath)
        {
            // Records the file with the current time only if it is not tracked yet; an existing
            // entry keeps its time and nothing is saved.
            lock (repositoryUsageLock)
            {
                string file = Path.GetFileName(repositoryPath);
                if(!IsExcludedFile(file))
                {
                    WalkRepository();
                    if (!FilePath.Contains(repositoryPath))
                    {
                        FilePath.Add(repositoryPath);
                        LastDownloaded.Add(DateTime.Now);
                        Save();
                    }
                }
            }
        }
        /// <summary>
        /// Use this whenever an item has been downloaded.
        /// If the item is found in the list it will set the download date to the current time.
        /// If not the item will be added to the list and the download date will be set to the current time.
        /// </summary>
        /// <param name="repositoryPath">The repository path to the item downloaded.</param>
        public void UpdateItem(string repositoryPath)
        {            
            lock (repositoryUsageLock)
            {
                string file = Path.GetFileName(repositoryPath);
                if (!IsExcludedFile(file))
                {
                    WalkRepository();
                    if (FilePath.Contains(repositoryPath))
                    {
                        int index = FilePath.IndexOf(repositoryPath);
                        LastDownloaded[index] = DateTime.Now;
                    }
                    else
                    {
                        FilePath.Add(repositoryPath);
                        LastDownloaded.Add(DateTime.Now);
                    }
                    // Saves on every call, including when only the time changed.
                    Save();
                }
            }
        }

        public void RemoveItem(string repositoryPath)
        {
            // Does not walk the folder first, and an untracked path is ignored without saving.
            lock (repositoryUsageLock)
            {
                string file = Path.GetFileName(repositoryPath);
                if (!IsExcludedFile(file))
                {                
                    if (FilePath.Contains(repositoryPath))
                    {
                        int index = FilePath.IndexOf(repositoryPath);
                        // Removes the same index from both lists to keep the pairs aligned.
                        FilePath.RemoveAt(index);
                        LastDownloaded.RemoveAt(index);
                        Save();
                    }
                }
            }
        }
               
        public string[] GetExceedingItems(long maxBytes)
        {
            // Returns paths in order of oldest download whose sizes add up to at least the excess
            // over maxBytes, or an empty array when the tracked files already fit.
            lock (repositoryUsageLock)
            {                
                WalkRepository();
                long currentBytes = 0;
                foreach(string path in FilePath)
                {
                    try 
                    {
                        // Missing files, and size lookups that throw, add nothing to the total.
                        if (File.Exists(path))
                        {
                            FileInfo info = new FileInfo(path);
                            currentBytes += info.Length;
                        }
                    }
                    catch
                    {

                    }
                }
                List<string> deleteList = new List<string>();
                long spaceToRemove = currentBytes - maxBytes;
                if (spaceToRemove > 0)
                {
                    long spaceRemoved = 0;
                    int oldestIndex;
                    // Each pass picks the oldest entry not yet chosen, and >= sends ties to the
                    // later index. For example, with maxBytes 100, A at 60 bytes with MinValue, B
                    // at 50 and C at 40 downloaded later: the total is 150 and the excess 50. A
                    // alone covers 60, so the result is [A].
                    do
                    {
                        DateTime oldestTime = DateTime.MaxValue;
                        oldestIndex = -1;
                        for (int i = 0; i < LastDownloaded.Count; i++)
                        {
                            if (oldestTime >= LastDownloaded[i] && !deleteList.Contains(FilePath[i]))
                            {
                                oldestTime = LastDownloaded[i];
                                oldestIndex = i;
                            }
                        }
                        try
                        {
                            if (oldestIndex != -1 && !deleteList.Contains(FilePath[oldestIndex]))
                            {
                                FileInfo info = new FileInfo(FilePath[oldestIndex]);
                                spaceRemoved += info.Length;
                                deleteList.Add(FilePath[oldestIndex]);
                            }
                        }
                        catch
                        {
                            // A file whose size cannot be read is dropped from both lists in
                            // memory, and the loop moves on to the next oldest.
                            FilePath.RemoveAt(oldestIndex);
                            LastDownloaded.RemoveAt(oldestIndex);
                        }
                    }
                    while (spaceRemoved < spaceToRemove && oldestIndex != -1);
                }
                return deleteList.ToArray();
            }
        }
    }
}
