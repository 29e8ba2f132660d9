using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Mono.Unix.Native;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// The probe's network share (Utility.GetProbeShareFolder), where the agents of its site find
    /// the agent installer. A file is put there as a hard link to the cached copy: Windows'
    /// CreateHardLink, elsewhere link(2) through Mono.Posix.
    /// </summary>
    public class NetShare
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateHardLink(string lpFileName, string lpExistingFileName, IntPtr lpSecurityAttributes);

        /// <summary>
        /// Links targetPath under linkPath, creating linkPath's folder; throws when the link fails
        /// (linkPath already exists, targetPath is missing or on another volume).
        /// </summary>
        public void CreateFileLink(AgentLog logger, string linkPath, string targetPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(linkPath));
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                if (!CreateHardLink(linkPath, targetPath, IntPtr.Zero))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            else
            {
                LinkOffWindows(linkPath, targetPath);
            }
            if (logger.IsInfoEnabled)
                logger.InfoFormat("CreateFileLink: {0} -> {1}", linkPath, targetPath);
        }

        /// <summary>
        /// Apart, so that Windows never loads Mono.Posix.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LinkOffWindows(string linkPath, string targetPath)
        {
            if (Syscall.link(targetPath, linkPath) != 0)
                throw new IOException("link " + targetPath + " " + linkPath + ": " + Stdlib.GetLastError());
        }
    }
}
