using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using System.Collections.Generic;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Static members work on plain paths or on shares reached through a WNetConnection. Instance
    /// members report failure as false or null and log it. failedZipEntries and ZipLogger are
    /// per-instance state set by the zip methods, so one instance must not run two of them at once.
    /// </summary>
    public class FileIOHelper : IFileIOHelper
    {
        private IAgentLog    ZipLogger;
        /// <summary>
        /// Reset only by CompresstoStreamReactive. CompresstoStream adds to it through ZipError
        /// without clearing, so entries from earlier calls stay.
        /// </summary>
        private Dictionary<string, string> failedZipEntries = new Dictionary<string, string>();
        #region WNetConnection share helpers
        public static void Copy(WNetConnection conn, string source, string target)
        {
            Copy(conn, source, target, false);
        }


        /// <summary>
        /// Copy a file from a source to a target
        /// </summary>
        /// <param name="conn">The target connection to the file share</param>
        /// <param name="source">The source of the file to copy</param>
        /// <param name="target">The target file path</param>
        /// <param name="fileReadOnly">True to set the target file as read only, else false</param>
        public static void Copy(WNetConnection conn, string source, string target, bool fileReadOnly)
        {
            if (conn != null) {
                if (!conn.Connected) {
                    try {
                        // A failed connect is ignored. Lack of access then shows up as an
                        // exception from File.Copy.
                        conn.Connect();
                    } catch {
                        // ignore, may already be connected
                    }
                }

                // Turns a drive colon into its administrative share form, so "\\host\C:\dir\f"
                // becomes "\\host\C$\dir\f". Only target is rewritten; source is used as given.
                target = target.Replace(':', '$');
                // A read-only target left by an earlier call with fileReadOnly makes this
                // overwrite throw.
                File.Copy(source, target, true);
            } else {
                File.Copy(source, target, true);
            }

            if (fileReadOnly) {
                // SetAttributes replaces all attributes, so flags such as Archive are cleared
                // while ReadOnly is set.
                File.SetAttributes(target, FileAttributes.ReadOnly);
            }
        }     

        /// <summary>
        /// Copy a file from a source to a target
        /// </summary>
        /// <param name="conn">The target connection to the file share</param>
        /// <param name="source">The source of the file to copy</param>
        /// <param name="target">The target file path</param>
        /// <param name="fileReadOnly">True to set the target file as read only, else false</param>
        /// <remarks>
        ///     Copy file as it is, from source path to destination path
        /// </remarks>
        /// 
        public static void CopySimple(WNetConnection conn, string source, string target, bool fileReadOnly)
        {
            if (conn != null)
            {
                if (!conn.Connected)
                {
                    try
                    {
                        conn.Connect();
                    }
                    catch
                    {
                        // ignore, may already be connected
                    }
                }

                File.Copy(source, target, true);
            }
            else
            {
                File.Copy(source, target, true);
            }

            if (fileReadOnly)
            {
                File.SetAttributes(target, FileAttributes.ReadOnly);
            }
        }


        /// <summary>
        /// Same steps as CopySimple.
        /// </summary>
        public static void CopyGVResultsFile(WNetConnection conn, string source, string target, bool fileReadOnly)
        {
            if (conn != null)
            {
                if (!conn.Connected)
                {
                    try
                    {
                        conn.Connect();
                    }
                    catch
                    {
                        // ignore, may already be connected
                    }
                }

                System.IO.File.Copy(source, target, true);
            }
            else
            {
                File.Copy(source, target, true);
            }

            if (fileReadOnly)
            {
                File.SetAttributes(target, FileAttributes.ReadOnly);
            }
        }

        public static void CopyFromShare(WNetConnection conn, string source, string target)
        {
            CopyFromShare(conn, source, target, false);
        }


        /// <summary>
        /// Copy a file from a source to a target
        /// </summary>
        /// <param name="conn">The source connection to the file share</param>
        /// <param name="source">The source of the file to copy</param>
        /// <param name="target">The target file path</param>
        /// <param name="fileReadOnly">True to set the target file as read only, else false</param>
        public static void CopyFromShare(WNetConnection conn, string source, string target, bool fileReadOnly)
        {
            if (conn != null) {
                if (!conn.Connected) {
                    try {
                        conn.Connect();
                    } catch {
                        // ignore, may already be connected
                    }
                }

                // File.Copy with overwrite throws on a read-only target, which an earlier copy
                // with fileReadOnly may have left. Failures here are ignored and surface from the
                // copy instead.
                try
                {
                    // need to remove the ReadOnly attribute from previous copy
                    if (System.IO.File.Exists(target))
                    {
                        FileInfo fi = new FileInfo(target);
                        if(fi.Exists)
                            fi.IsReadOnly = false;
                    }
                }
                catch
                {

                }
               
                // Here the share is the source, so the colon is replaced in source and target
                // stays as given.
                File.Copy(source.Replace(':', '$'), target, true);


                //set ReadOnly attribute to false
                
                try
                {
                    // File.Copy carries the source attributes over, so the copy is made writable
                    // again. fileReadOnly below can still set it read-only.
                    FileInfo fi = new FileInfo(target);
                    fi.IsReadOnly = false;
                }
                catch { }
            } else {
                // Without a connection the read-only flag is not cleared, so a read-only target
                // makes this copy throw.
                File.Copy(source, target, true);
            }

            if (fileReadOnly) {
                File.SetAttributes(target, FileAttributes.ReadOnly);
            }
        }

        public static bool Delete(string target)
        {
            return Delete(null, target, null);
        }

        public static bool Delete(string target, IAgentLog Logger)
        {
            return Delete(null, target, Logger);
        }


        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="conn">The target connection to the file share</param>
        /// <param name="target">The target file to delete</param>
        /// <returns>True if successful, else false</returns>
        public static bool Delete(WNetConnection conn, string target)
        {
            return Delete(conn, target, null);
        }

        public static bool Delete(WNetConnection conn, string target, IAgentLog Logger)
        {
            if (conn != null) {
                // Unlike in the copy methods, a failed Connect is not caught; it propagates
                // instead of returning false.
                conn.Connect();
                target = target.Replace(':', '$');
            }
            bool retval = false;
            try {
                // Normal clears ReadOnly so read-only files can be deleted. This call throws for a
                // missing file, so a missing target returns false.
                File.SetAttributes(target, FileAttributes.Normal);
                File.Delete(target);
                retval = true;
            } catch (System.Exception e) {
                if (Logger != null && Logger.IsErrorEnabled) {
                    Logger.ErrorFormat(" *** ERROR *** Delete: Error deleting file {0}: {1}", target, e.Message);
                }
            }

            return retval;
        }

        /// <summary>
        /// Determine if a file exists or not
        /// </summary>
        /// <param name="conn">The target connection to the file share</param>
        /// <param name="target">The target file path</param>
        /// <returns>True if the file exists, else false</returns>
        public static bool FileExists(WNetConnection conn, string target)
        {
            if (conn != null) {
                conn.Connect();
                return File.Exists(target.Replace(':', '$'));
            } else {
                return File.Exists(target);
            }
        }


        /// <summary>
        /// Determine if a directory exists or not
        /// </summary>
        /// <param name="conn">The target connection to the file share</param>
        /// <param name="target">The target file path</param>
        /// <returns>True if the directory exists, else false</returns>
        public static bool DirectoryExists(WNetConnection conn, string target)
        {
            if (conn != null) {
                conn.Connect();
                return Directory.Exists(target.Replace(':', '$'));
            } else {
                return Directory.Exists(target);
            }
        }

        /// <summary>
        /// Non-recursive, so a non-empty or missing directory returns false. The path gets no colon
        /// rewriting.
        /// </summary>
        public static bool DeleteDirectory(WNetConnection conn, string path)
        {
            if (conn != null) {
                conn.Connect();
            }
            bool status = false;
            try {
                Directory.Delete(path);
                status = true;
            } catch (System.Exception) {
            }
            return status;
        }

        public bool DeleteDirectory(string path , bool recursive ,IAgentLog iAgentLog)
        {
            try
            {
                if (iAgentLog != null && iAgentLog.IsWarnEnabled)
                {
                    iAgentLog.WarnFormat("Deleting  directory: [ {0} ] Recursive: [ {1} ]",path ,recursive);
                }
                // With recursive false, a non-empty directory throws and false is returned.
                Directory.Delete(path, recursive);
                return true;
            }
            catch (System.Exception e)
            {
                if (iAgentLog != null && iAgentLog.IsErrorEnabled)
                {
                    iAgentLog.ErrorFormat(" *** ERROR *** Failed to delete directory. Error: {0}", e.Message);
                }
            }

            return false;
        }
        #endregion

      
        public bool DirectoryExists(string path, IAgentLog logger)
        {
            try
            {
                // A null or empty path returns false without touching the disk.
                if (string.IsNullOrEmpty(path))
                {
                    logger.Error("Failed to check if directory exists. Invalid input.");
                    return false;
                }
                // check if directory exists?
                return Directory.Exists(path);
            }
            catch (System.Exception e)
            {
                logger.ErrorFormat("Failed to execute. Error: {0}", e.StackTrace);
            }
            return false;
        }
       
        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="target">The target file to delete</param>
        /// <returns>True if successful, else false</returns>
        public bool DeleteFile(string target , IAgentLog Logger)
        {
            try
            {
                // A missing file returns false because SetAttributes throws before the delete.
                File.SetAttributes(target, FileAttributes.Normal);
                File.Delete(target);
                return true;
            }
            catch (System.Exception e)
            {
                if (Logger != null && Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat(" *** ERROR *** Delete: Error deleting file {0}: {1}", target, e.Message);
                }
            }
            
            return false;
        }

        /// <summary>
       /// Determine if a file exists or not
       /// </summary>
       /// <param name="path">The target file path</param>
       /// <returns>True if the file exists, else false</returns>
        public bool FileExists(string path, IAgentLog logger)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    logger.Error("Failed to check if file exists. Invalid input.");
                    return false;
                }
                return File.Exists(path);
            }
            catch (System.Exception e)
            {
                logger.ErrorFormat("Failed to execute. Error: {0}", e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Copies file to Destination location
        /// </summary>
        /// <param name="source">Source path of File</param>
        /// <param name="destination">Destination path of File</param>
        /// <param name="overwrite">If existing file have to overwritten to new one</param>
        /// <param name="logger">object of IAgentLog</param>
        public void FileCopy(string source, string destination, bool overwrite, IAgentLog logger)
        {
            try
            {
                if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(destination))
                {
                    logger.Error("Failed to copy file. Invalid input.");
                    return;
                }
                File.Copy(source, destination, overwrite);
            }
            catch (System.Exception e)
            {
                logger.ErrorFormat("Failed to execute. Error: {0}", e.StackTrace);
            }
        }

        /// <summary>
        /// Counts only files directly in directory, not files in subfolders. A failure returns 0,
        /// the same as an empty folder.
        /// </summary>
        public long GetDirectorySize(string directory, IAgentLog logger)
        {
            try
            {
                DirectoryInfo info = new DirectoryInfo(directory);
                FileInfo[] files = info.GetFiles("*");
                return files.Sum(file => file.Length);
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Failed to check directory size. Error: {0}", ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// creates file to given location and adds the data to it
        /// </summary>
        /// <param name="path">File path</param>
        /// <param name="data">data</param>
        /// <param name="logger">object of IAgentLog</param>
        public bool WriteAllText(string path, string data, IAgentLog logger)
        {
            try
            {
                // Empty data is rejected, so this cannot create an empty file.
                if (string.IsNullOrEmpty(path)  || string.IsNullOrEmpty(data))
                {
                    logger.Error("Failed to create and write to file. Invalid input.");
                    return false;
                }
                File.WriteAllText(path, data);
                // Success is judged by the file existing afterwards.
                return File.Exists(path);
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Failed to execute. Error: {0}", e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Creates a folder with restricted permissions
        /// </summary>
        /// <param name="path">directory path</param>
        /// <param name="logger">object of IAgentLog</param>
        public bool CreateProtectedFolder(string path, IAgentLog logger)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    logger.Error("Failed to create protected folder. Invalid input.");
                    return false;
                }
                return Utility.CreateFolderWithPermissions(path, logger);
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Failed to execute. Error: {0}", e.StackTrace);
            }
            return false;
        }

        /// <summary>
        ///  returns the array of FileInfo[] from folder(sorted)
        /// </summary>
        /// <param name="path">pathe</param>
        /// <param name="filter">filter</param>
        /// <param name="logger">object of IAgentLog</param>
        public FileInfo[] GetFilesFromDirSorted(string path, string filter, IAgentLog logger)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(filter))
                {
                    logger.Error("Failed to get files from directory. Invalid input.");
                    return null;
                }
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                if (dirInfo.Exists)
                {
                    FileInfo[] files = dirInfo.GetFiles(filter);
                    Array.Sort(files, new FileInfoComparator(true));
                    return files;                    
                }
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Failed to execute. Error: {0}", e.StackTrace);
            }
            return null;
        }
        
        /// <summary>
        /// Create a directory
        /// </summary>
        /// <param name="conn">The target connection to the file share</param>
        /// <param name="path">The target file path</param>
        /// <returns>True if the directory creation is successfull, else false</returns>
        public static bool CreateDiretory(WNetConnection conn, string path)
        {
            // An already existing directory still returns true, because CreateDirectory does not
            // fail for it.
            if (conn != null) {
                conn.Connect();
            }
            bool status = false;
            try {
                Directory.CreateDirectory(path);
                status = true;
            } catch (System.Exception) {
            }
            return status;
        }
      
        public static int FileSize(string path)
        {
            return 0;
        }

        public static string FileVersion(string path)
        {
            try {
                // Returns null when the version info cannot be read. FileVersion itself is null
                // for files without a version resource.
                System.Diagnostics.FileVersionInfo fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
                return fv.FileVersion;
            } catch {
                // ignore
            }
            return null;
        }

		#region "IsValidVersion"
		public static bool IsValidVersion(string version)
		{
			try
			{
				System.Version tmp = new System.Version(version);
			}
			catch
			{
				return false;
			}
			
			return true;
		}
		#endregion

        
       
        /// <summary>
        /// Extracts all entries of a zip archive into a folder, overwriting existing files
        /// </summary>
        /// <param name="ZipFilePath">path to the zip file</param>
        /// <param name="UnCompressedFilePath">target folder</param>
        public static void UnCompressZip(string ZipFilePath, string UnCompressedFilePath)
        {
            using (ZipFile zip = ZipFile.Read(ZipFilePath))
            {
                zip.ExtractAll(UnCompressedFilePath, ExtractExistingFileAction.OverwriteSilently);  
            }
        }
        /// <summary>
        /// Extracts all entries of a zip archive into a folder, overwriting existing files
        /// </summary>
        /// <param name="ZipFilePath">path to the zip file</param>
        /// <param name="UnCompressedFilePath">target folder</param>
        /// <returns>True if the extraction succeeded, else false</returns>
        public bool UnCompressZip(string ZipFilePath, string UnCompressedFilePath, IAgentLog logger)
        {
            bool status = true;
            try
            {
                using (ZipFile zip = ZipFile.Read(ZipFilePath))
                {
                    // listening to progress
                    zip.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(zip_ExtractProgress);
                    zip.ExtractAll(UnCompressedFilePath, ExtractExistingFileAction.OverwriteSilently);
                    // If ExtractAll throws, this line is skipped and the handler goes away with
                    // the disposed zip.
                    zip.ExtractProgress -= new EventHandler<ExtractProgressEventArgs>(zip_ExtractProgress);
                }
            }
            catch (Exception e)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("UnCompressZip exception: {0}", e.Message);
                }
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Convenience method that allows for decompression of single a single, password-protected file from within a zip archive
        /// </summary>
        /// <param name="zipFilePath">Path to the zip file</param>
        /// <param name="innerFileName">Name of the file that you want to decompress and return as a memory stream</param>
        /// <param name="password">Password for the protected file</param>
        /// <param name="logger">IAgentLog that can be used to output exceptions that occur while decompressing the files. Pass null to not log messages</param>
        /// <returns>The file from the zip archive as a memory stream, or null if it does not exist or if an error occurs during decompression</returns>
        public static MemoryStream UnCompressFileFromZipWithPassword(string zipFilePath, string innerFileName, string password, IAgentLog logger)
        {
            try
            {
                using (var zipArchive = ZipFile.Read(zipFilePath))
                {
                    // Set before extraction so that it applies to each entry read below.
                    zipArchive.Password = password;

                    foreach (var zipEntry in zipArchive)
                    {
                        // Exact, case-sensitive match against the entry path inside the archive.
                        if (zipEntry.FileName != innerFileName)
                            continue;

                        var memoryStream = new MemoryStream();
                        // The stream is returned without resetting Position, so callers must
                        // rewind before reading.
                        zipEntry.Extract(memoryStream);
                        return memoryStream;
                    }
                }

                // Reached only when no entry matched; an extraction error goes to the catch
                // instead.
                if (logger != null)
                    logger.ErrorFormat("File {0} not found in {1}", innerFileName, zipFilePath);
            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.ErrorFormat("Exception while decompressing {0} from password protected zip file {1}: {2}",
                        innerFileName, zipFilePath, e);
                }
            }

            return null;
        }

        /// <summary>
        /// It makes a backup of folder or a file which is required to be restored for recovery
        /// </summary>
        /// <param name="ZipFilePath">file path where to store backup</param>
        /// <param name="FileOrDirectory">file or forlder</param>
        /// <param name="logger">null if Logger not impletented</param>
        public bool CompressZipFileOrDirectory(string ZipFilePath, string FileOrDirectory, ref int Count, IAgentLog logger)
        {
            bool status = true;
            // Stays -1 when saving fails. After success it holds the number of archive entries,
            // folder entries included.
            Count = -1;
            try
            {
                using (ZipFile zip = new ZipFile(ZipFilePath))
                {
                    zip.SaveProgress += new EventHandler<SaveProgressEventArgs>(zip_SaveProgress);
                    zip.ParallelDeflateThreshold = -1;
                    zip.AddItem(FileOrDirectory);
                    zip.Save();

                    Count = zip.Count;
                    zip.SaveProgress -= new EventHandler<SaveProgressEventArgs>(zip_SaveProgress);
                }
            }
            catch (Exception e)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("CompressZipFileOrDirectory exception: {0}", e.Message);
                }
                status = false;
            }
            return status;
        }


        public MemoryStream CompressZipFileOrDirectoryToStream(string FileOrDirectory, ref int Count, IAgentLog logger)
        {
            Count = -1;

            MemoryStream outputStream = new MemoryStream();

            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.SaveProgress += new EventHandler<SaveProgressEventArgs>(zip_SaveProgress);
                    zip.ParallelDeflateThreshold = -1;
                    zip.AddItem(FileOrDirectory);
                    // Position stays where Save stopped, so a reader has to rewind first.
                    zip.Save(outputStream);

                    Count = zip.Count;
                    zip.SaveProgress -= new EventHandler<SaveProgressEventArgs>(zip_SaveProgress);
                }
            }
            catch (Exception e)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("CompressZipFileOrDirectoryToStream exception: {0}", e.Message);
                }
                // On failure the allocated stream is dropped and null is returned.
                return null;
            }
            return outputStream;
        }

        /// <summary>
        /// Failures are only logged, so the caller cannot tell whether stream received a complete
        /// archive. With a null logger, the logger of an earlier call stays in ZipLogger.
        /// </summary>
        public void CompresstoStream(List<string> FileOrDirectory, Stream stream, IAgentLog logger)
        {
            if (logger != null)
            {
                ZipLogger = logger; 
            }
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    #region Zip64 Setup
                    // Zip64 is used only when archive size or entry count requires it.
                    zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                    // -1 turns off parallel deflate in the library.
                    zip.ParallelDeflateThreshold = -1;
                    #endregion
                    zip.ZipError += ZipError;
                    foreach (var item in FileOrDirectory)
                    {
                        if (logger != null)
                            logger.DebugFormat("adding : {0}",item);
                        zip.AddItem(item);
                    }
                    zip.Save(stream);
                }
            }
            catch (Exception e)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("CompresstoStream exception: {0}", e.Message);
                }
            }
            
           
        }


        /// <summary>
        /// start compressing files into streams and return corr inforation as per param
        /// </summary>
        /// <param name="path">Machine Dir from where reading starts</param>
        /// <param name="targetList">List of Logs or configuration file</param>
        /// <param name="returnMessage">error will be returned if Could not able to read from stream</param>
        /// <param name="stream">streaming</param>
        /// <param name="logger">logger instance</param>
        /// <returns></returns>
        public Dictionary<string,string> CompresstoStreamReactive(string path, List<string> targetList, out string returnMessage, Stream stream, IAgentLog logger)
        {
            int zippedCount = 0;
            returnMessage = null;
            // A fresh dictionary is created per call. ZipError adds to this same object, so the
            // result also holds entries skipped while saving.
            failedZipEntries = new Dictionary<string, string>();

            ZipLogger = logger;

            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    #region Zip64 Setup
                    zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                    zip.ParallelDeflateThreshold = -1;
                    #endregion
                    zip.ZipError += ZipError;
                    foreach (var item in targetList)
                    {
                        // Path.Combine returns item itself when item is rooted, and it keeps ".."
                        // segments, so the target can land outside path. The check below catches
                        // both cases. For example, path "C:\logs" with item "..\x" resolves to
                        // "C:\x" and is reported as 403.
                        var currenttarget = System.IO.Path.Combine(path, item);
                        
                        if (!IsInsideFolder(path, currenttarget))
                        {
                            var failedEntry = string.Format("403 - {0} is not inside {1}.", item, path);
                            // Dictionary.Add throws on a duplicate key. Listing the same failing
                            // target twice therefore ends the call through the outer catch, with
                            // nothing written to stream.
                            failedZipEntries.Add(currenttarget, failedEntry);
                        }
                        else if (!System.IO.File.Exists(currenttarget) && !Directory.Exists(currenttarget))
                        {
                            var failedEntry = string.Format("404 - {0}\\{1} does not exist.", path, item);
                            failedZipEntries.Add(currenttarget, failedEntry);
                        }
                        else
                        {
                            if (logger != null)
                                logger.DebugFormat("adding Currenttarget: {0}", currenttarget);
                            // Folders keep their relative name inside the archive. Files go to the
                            // archive root under their file name only, so "sub\a.log" is stored as
                            // "a.log".
                            if (isFolder(currenttarget))
                                zip.AddItem(currenttarget,item);
                            else
                                zip.AddItem(currenttarget, "");
                        }
                    }
                    // The archive is built completely in memory before anything reaches stream, so
                    // a failed Save leaves stream untouched. The whole archive must fit in memory.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        zip.Save(ms);
                        ms.Position = 0; // set the offset to begining so that it reads the stream from scratch
                        ms.CopyTo(stream);
                    }
                    zippedCount = zip.Count;
                    if (logger != null)
                        logger.DebugFormat("number of files zipped: {0}", zippedCount);
                   
                }
            }
            catch (Exception e)
            {
                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("CompresstoStream exception: {0}", e.Message);
                }
                // Only a failure of the whole call sets returnMessage. Per-entry problems are in
                // the returned dictionary.
                returnMessage = e.Message;
            }

            return failedZipEntries;
        }

        private static bool IsInsideFolder(string basePath, string target)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // GetFullPath resolves "..", and trailing separators are trimmed so that "C:\logs\"
            // and "C:\logs" compare equal. An empty base means the current directory.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath).TrimEnd(separators);
            string targetFull = Path.GetFullPath(target).TrimEnd(separators);
            // The separator appended to baseFull stops "C:\logs2" from counting as inside
            // "C:\logs". The base folder itself counts as inside.
            return targetFull.Equals(baseFull, StringComparison.OrdinalIgnoreCase)
                || targetFull.StartsWith(baseFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs for each entry that fails while saving. Skip makes the library leave that entry out
        /// and continue with the rest. Dictionary.Add throws if the same file name fails twice
        /// without a reset.
        /// </summary>
        private void ZipError(object sender, ZipErrorEventArgs e)
        {
            if (ZipLogger != null && ZipLogger.IsErrorEnabled)
            {
                ZipLogger.ErrorFormat("CompresstoStream Entry Filename: {0}", e.FileName);
                ZipLogger.ErrorFormat("CompresstoStream Entry exception: {0}", e.Exception);
            }
            failedZipEntries.Add(e.FileName, e.Exception.Message);
            ZipEntry entry = e.CurrentEntry;
            entry.ZipErrorAction = ZipErrorAction.Skip;
        }

        /// <summary>
        /// Returns true or throws; it never returns false. With overwrite off, an existing file is
        /// kept and true is still returned. The parallel deflate setting is changed on the zip
        /// passed in by the caller.
        /// </summary>
        public static bool ExtractFileToDirectory(ZipFile zip, string FileName,string outputDirectory, bool overwiteEnabled ,AgentLog logger)
        {
            logger.DebugFormat("searching for file [{0}] in Zip",FileName);
            logger.DebugFormat("number of entries are {0}", zip.Entries.Count);
            zip.ParallelDeflateThreshold = -1;
            foreach (var item in zip)
            {
                // Case-insensitive, unlike the match in UnCompressFileFromZipWithPassword.
                if (item.FileName.Equals(FileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (overwiteEnabled)
                        item.Extract(outputDirectory, ExtractExistingFileAction.OverwriteSilently);
                    else
                        item.Extract(outputDirectory, ExtractExistingFileAction.DoNotOverwrite);
                    logger.DebugFormat("match Found [{0}] in Zip", FileName);
                    return true;
                }
               
            }
            throw new Exception("File not found");
        }
        

        /// <summary>
        /// Missing paths and errors count as not a folder, so such items are added as files.
        /// </summary>
        private bool isFolder(string name)
        {
            try
            {
                if (File.Exists(name) || Directory.Exists(name))
                {
                    FileAttributes attr = File.GetAttributes(name);
                    if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                        return true;
                    else
                        return false;
                }
            }
            catch (Exception)
            {
            }


            return false;
        }
        /// <summary>
        /// The handlers are empty; they are attached during a save or extract and detached
        /// afterwards.
        /// </summary>
        private void zip_SaveProgress(object sender, SaveProgressEventArgs spa)
        {
        }

        private void zip_ExtractProgress(object sender, ExtractProgressEventArgs epa)
        {
        }
    }
}
