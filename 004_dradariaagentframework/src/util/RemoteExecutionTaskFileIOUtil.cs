using System.IO;
using Ionic.Zip;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Files of a remote execution task's result: the element names of its &lt;TaskOutput&gt; file,
    /// and the output file cut to a size limit or zipped.
    /// </summary>
    public class RemoteExecutionTaskFileIOUtil
    {
        public readonly string TASK_ID = "TaskID";
        public readonly string STD_ERROR = "StdError";
        public readonly string STD_OUTPUT = "StdOutput";
        public readonly string START_TIME = "StartTime";
        public readonly string FINISH_TIME = "FinishTime";
        public readonly string EXIT_CODE = "ExitCode";

        private IAgentLog logger;

        public RemoteExecutionTaskFileIOUtil(IAgentLog logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// The file itself when it is within limit bytes or the limit is -1 (not set); else a copy
        /// of its first limit bytes, Limited_&lt;name&gt; beside it.
        /// </summary>
        public FileInfo CreateSmallerFile(FileInfo file, int limit)
        {
            if (limit < 0 || file.Length <= limit)
            {
                return file;
            }
            FileInfo smaller = new FileInfo(Path.Combine(file.DirectoryName, "Limited_" + file.Name));
            using (FileStream source = file.OpenRead())
            using (FileStream target = smaller.Create())
            {
                byte[] head = new byte[limit];
                target.Write(head, 0, source.Read(head, 0, limit));
            }
            if (logger != null && logger.IsDebugEnabled)
            {
                logger.DebugFormat("RemoteExecutionTaskFileIOUtil: {0} cut from {1} to {2} bytes", file.FullName, file.Length, limit);
            }
            smaller.Refresh();
            return smaller;
        }

        /// <summary>
        /// A zip archive, as bytes, of one entry named as the file and holding at most its first
        /// uncompressedLimit bytes.
        /// </summary>
        public byte[] CreateZipedOutputFileAsLimitedByteArray(string filePath, int uncompressedLimit)
        {
            FileInfo limited = CreateSmallerFile(new FileInfo(filePath), uncompressedLimit);
            using (ZipFile zip = new ZipFile())
            using (MemoryStream stream = new MemoryStream())
            {
                zip.AddEntry(Path.GetFileName(filePath), File.ReadAllBytes(limited.FullName));
                zip.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
