using System;
using System.IO;

namespace NUSClientPublic
{
    /// <summary>
    /// Lightweight file logger for NUSClientPublic.
    /// Writes to the temp directory.
    /// Log file: NUSClientPublic.log
    /// Entries carry ISO-style timestamps.
    /// </summary>
    internal class NUSClientPublicLogger
    {
        private const string LOG_FILENAME = "NUSClientPublic.log";
        private const long MAX_LOG_SIZE = 3145728; // 3MB before rotation
        private const int MAX_LOG_FILES = 5; // Keep up to 5 rotated logs

        private readonly string _logPath;
        private readonly string _logDirectory;

        public NUSClientPublicLogger()
        {
            // Storage location: Temp folder
            _logDirectory = Path.GetTempPath();
            _logPath = Path.Combine(_logDirectory, LOG_FILENAME);
        }

        /// <summary>
        /// Log an info message
        /// </summary>
        public void Info(string message)
        {
            Log("INFO", message);
        }

        /// <summary>
        /// Log an error message
        /// </summary>
        public void Error(string message)
        {
            Log("ERROR", message);
        }

        /// <summary>
        /// Log formatted message with args
        /// </summary>
        public void InfoFormat(string format, params object[] args)
        {
            Log("INFO", string.Format(format, args));
        }

        /// <summary>
        /// Log formatted message with args
        /// </summary>
        public void ErrorFormat(string format, params object[] args)
        {
            Log("ERROR", string.Format(format, args));
        }

        /// <summary>
        /// Every failure, including rotation, is swallowed so that a logging call never throws to
        /// the caller.
        /// </summary>
        private void Log(string level, string message)
        {
            try
            {
                // Check if log rotation needed
                if (File.Exists(_logPath))
                {
                    var fi = new FileInfo(_logPath);
                    // The size is checked before writing, so the file can grow one entry past the
                    // limit before the next call rotates it.
                    if (fi.Length > MAX_LOG_SIZE)
                    {
                        RotateLogFiles();
                    }
                }

                // Write log entry: YYYY-MM-DD HH:mm:ss | LEVEL | Message
                using (var sw = new StreamWriter(_logPath, true))
                {
                    sw.WriteLine("{0} | {1} | {2}", 
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 
                        level, 
                        message);
                }
            }
            catch (Exception)
            {
                // Silently fail - logging should never crash the application
            }
        }

        /// <summary>
        /// Rotate log files: NUSClientPublic.log -> NUSClientPublic.log.1, etc.
        /// Delete oldest if we exceed MAX_LOG_FILES
        /// </summary>
        private void RotateLogFiles()
        {
            // Rotation runs oldest first so that no rename lands on a file that has not been moved
            // yet; failures on single files are ignored so the rest still rotate.
            try
            {
                // Delete oldest log file if it exists
                string oldestLog = Path.Combine(_logDirectory, LOG_FILENAME + "." + MAX_LOG_FILES);
                // With MAX_LOG_FILES at 5 this removes NUSClientPublic.log.5, freeing the slot
                // that .4 moves into.
                if (File.Exists(oldestLog))
                {
                    try { File.Delete(oldestLog); } catch (Exception) { }
                }

                // Rename existing rotated logs: .2 -> .3, .1 -> .2, etc.
                for (int i = MAX_LOG_FILES - 1; i >= 1; i--)
                {
                    string oldName = Path.Combine(_logDirectory, LOG_FILENAME + "." + i);
                    string newName = Path.Combine(_logDirectory, LOG_FILENAME + "." + (i + 1));
                    
                    if (File.Exists(oldName))
                    {
                        try
                        {
                            // File.Move throws if the target exists, so any leftover target is
                            // deleted first.
                            if (File.Exists(newName))
                                File.Delete(newName);
                            File.Move(oldName, newName);
                        }
                        catch (Exception) { }
                    }
                }

                // Rename current log to .1
                if (File.Exists(_logPath))
                {
                    string firstRotated = Path.Combine(_logDirectory, LOG_FILENAME + ".1");
                    try
                    {
                        if (File.Exists(firstRotated))
                            File.Delete(firstRotated);
                        File.Move(_logPath, firstRotated);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception)
            {
                // If rotation fails, just delete current log and continue
                try
                {
                    // Fallback only: the current log is dropped so that the next write starts a
                    // new file.
                    if (File.Exists(_logPath))
                        File.Delete(_logPath);
                }
                catch (Exception) { }
            }
        }
    }
}
