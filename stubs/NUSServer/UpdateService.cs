// Stands in for the NUS update-cache server's remoting contract (assembly NUSPublic): the object
// that the client reaches at tcp://<ip>:<port>/UpdateService, and the exceptions it throws. It
// serves the updates cached in the folder the host program is given, one subfolder per update id
// holding the update's one file, and appends each Submit to submitted.txt in that folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace NUSPublic
{
    public class UpdateService : MarshalByRefObject
    {
        internal static string Folder;

        public void Hello()
        {
        }

        /// <summary>
        /// Records the request as one tab-separated line; fetching the update from url into the
        /// cache is the real server's work.
        /// </summary>
        public void Submit(string uuid, string url, string filename, string name, string sizeNeededInBytes, string kbs, string version, string architecture, string language, bool recache)
        {
            File.AppendAllText(Path.Combine(CacheFolder(), "submitted.txt"), string.Join("\t", uuid, url, filename, name, sizeNeededInBytes, kbs, version, architecture, language, recache) + Environment.NewLine);
        }

        public List<string> ListAllUpdates()
        {
            return Directory.GetDirectories(CacheFolder()).Select(Path.GetFileName).ToList();
        }

        /// <summary>
        /// The values Download takes: location, filename, fileSize and checksum (SHA-1, lowercase hex).
        /// </summary>
        public Dictionary<string, string> DownloadInfo(string uuid)
        {
            FileInfo file = CachedFile(uuid);
            byte[] hash;
            using (SHA1 sha1 = SHA1.Create())
            using (FileStream stream = file.OpenRead())
                hash = sha1.ComputeHash(stream);
            return new Dictionary<string, string>
            {
                { "location", file.FullName },
                { "filename", file.Name },
                { "fileSize", file.Length.ToString(CultureInfo.InvariantCulture) },
                { "checksum", string.Concat(hash.Select(b => b.ToString("x2"))) },
            };
        }

        /// <summary>
        /// The bytes of the update's file from offset, at most size of them.
        /// </summary>
        public byte[] Download(string uuid, string location, long offset, int size)
        {
            FileInfo file = CachedFile(uuid);
            if (location != file.FullName)
                throw new InvalidLocationException("Update " + uuid + " is not cached at " + location);
            using (FileStream stream = file.OpenRead())
            {
                stream.Position = offset;
                byte[] block = new byte[Math.Max(0, Math.Min(size, stream.Length - offset))];
                int read = 0;
                while (read < block.Length)
                    read += stream.Read(block, read, block.Length - read);
                return block;
            }
        }

        private static string CacheFolder()
        {
            if (!Directory.Exists(Folder))
                throw new CachingLocationNotPresentException("The cache folder " + Folder + " is not present");
            return Folder;
        }

        private FileInfo CachedFile(string uuid)
        {
            if (!ListAllUpdates().Contains(uuid))
                throw new InvalidLocationException("No cached update " + uuid);
            string[] files = Directory.GetFiles(Path.Combine(Folder, uuid));
            if (files.Length != 1)
                throw new InvalidLocationException("Update " + uuid + " has " + files.Length + " files in the cache");
            return new FileInfo(files[0]);
        }
    }

    [Serializable]
    public class CachingRelocationException : Exception
    {
        public CachingRelocationException(string message) : base(message) { }
        protected CachingRelocationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class NeededFileIsUpdatingException : Exception
    {
        public NeededFileIsUpdatingException(string message) : base(message) { }
        protected NeededFileIsUpdatingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InvalidLocationException : Exception
    {
        public InvalidLocationException(string message) : base(message) { }
        protected InvalidLocationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CachingLocationNotPresentException : Exception
    {
        public CachingLocationNotPresentException(string message) : base(message) { }
        protected CachingLocationNotPresentException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
