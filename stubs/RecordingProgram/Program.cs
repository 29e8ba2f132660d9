// Stand-in for the programs the patch installers start (dism.exe, wusa.exe, spuninst.exe, setupprep.exe, a patch's
// own exe): copy it under the name of the program it replaces. Each run appends its command line to <its path>.log
// and ends with the exit code written in <its path>.exitcode (0 without that file). On Linux a parent sees only the
// low 8 bits of an exit code (3010 arrives as 194).
using System;
using System.IO;
using System.Reflection;

namespace RecordingProgram
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string self = Assembly.GetEntryAssembly().Location;
            File.AppendAllText(self + ".log", self + " " + string.Join(" ", args) + Environment.NewLine);
            string exitCode = self + ".exitcode";
            return File.Exists(exitCode) ? int.Parse(File.ReadAllText(exitCode).Trim()) : 0;
        }
    }
}
