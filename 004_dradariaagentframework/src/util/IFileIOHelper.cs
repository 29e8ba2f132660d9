/*
 * Wraps directory, file and zip operations. Each takes an IAgentLog, and most return a bool so
 * callers branch on the result.
 */
using System.Collections.Generic;

namespace dradaria.agent.framework.util
{
	using System.IO;

	public interface IFileIOHelper
	{
		bool DeleteDirectory(string path, bool recursive, IAgentLog iAgentLog);
		bool DirectoryExists(string path, IAgentLog logger);
		bool UnCompressZip(string ZipFilePath, string UnCompressedFilePath, IAgentLog logger);
		/// <summary>
		/// Count is passed by ref, so the callee can update the caller's counter.
		/// </summary>
		bool CompressZipFileOrDirectory(string ZipFilePath, string FileOrDirectory, ref int Count, IAgentLog logger);
		MemoryStream CompressZipFileOrDirectoryToStream(string FileOrDirectory, ref int Count, IAgentLog logger);
		void CompresstoStream(List<string> FileOrDirectory, Stream stream, IAgentLog logger);
		/// <summary>
		/// Takes a root path and a target list, writes to the caller's stream, and returns a string
		/// map plus an out message.
		/// </summary>
		Dictionary<string, string> CompresstoStreamReactive(string path, List<string> targetList, out string returnMessage, Stream stream, IAgentLog logger);
		bool DeleteFile(string target, IAgentLog Logger);

		bool FileExists(string target, IAgentLog Logger);	

		bool WriteAllText(string path, string data, IAgentLog Logger);	

		FileInfo[] GetFilesFromDirSorted(string path, string filter, IAgentLog logger);
		bool CreateProtectedFolder(string path, IAgentLog logger);
		void FileCopy(string source, string destination, bool overwrite, IAgentLog logger);
		long GetDirectorySize(string directory, IAgentLog logger);
	}
}
