/*
 * Appends timestamped lines to one log file in the temp folder and deletes that file once it grows
 * past 3,145,728 bytes. Every failure is swallowed, so logging never throws to the caller.
 */
using System;
using System.IO;

namespace NUSClientPublic
{
    internal class Logger
    {
        public static readonly Logger Instance = new Logger();

        private Logger()
        {
        }

        public static void Log(string msg)
        {
            try
            {
                string LogFileFullPath = Path.Combine(Path.GetTempPath(), "NUSClientPublic.log");
                if (File.Exists(LogFileFullPath))
                {
                    var fi = new FileInfo(LogFileFullPath);
                    if (fi.Length > 3145728) // 3MB
                    {
                        // If the delete fails, the append below still goes to the oversized file.
                        try { File.Delete(LogFileFullPath); } catch (Exception) { }
                    }
                }
                using (var fs = new StreamWriter(LogFileFullPath, true))
                    fs.WriteLine("{0} | {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), msg);
            }
            catch (Exception) { }
        }
    }
}
