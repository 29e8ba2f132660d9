using System;
using System.IO;

namespace dradaria.agent.framework.ssh
{
    /// <summary>
    /// Where the SSH session handler and its OpenSSL libraries are. The agent ships them in the
    /// "ssh" folder of its binaries' folder; CacheSSHToolsFiles copies them to the "ssh" folder
    /// beside the binaries' folder, and the handler runs from that copy, with the OpenSSL
    /// libraries beside it.
    /// </summary>
    public class SshUtil : ISshUtil
    {
        public const string SSHSessionHandlerName = "SshSessionHandler.exe";
        private const string SSHFolderName = "ssh";

        private readonly IAgentLog _logger;
        private readonly ISshUtilWrapper _sshUtilWrapper = new SshUtilWrapper();

        public SshUtil(IAgentLog logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Copies every file of the binaries' ssh folder into the handler's folder.
        /// </summary>
        public void CacheSSHToolsFiles()
        {
            string source = Path.Combine(_sshUtilWrapper.GetBinFolder(), SSHFolderName);
            if (!Directory.Exists(source))
            {
                if (_logger != null)
                    _logger.WarnFormat("CacheSSHToolsFiles: no SSH tools in {0}", source);
                return;
            }
            string destination = GetSSHSessionHandlerFolderPath();
            Directory.CreateDirectory(destination);
            foreach (string file in Directory.GetFiles(source))
            {
                CopyFile(source, destination, Path.GetFileName(file));
            }
            if (_logger != null)
                _logger.InfoFormat("CacheSSHToolsFiles: SSH session handler version {0}", _sshUtilWrapper.GetFileVersion(GetSSHSessionHandlerPath()));
        }

        public string GetSSHSessionHandlerFolderPath()
        {
            return Path.Combine(Path.GetDirectoryName(_sshUtilWrapper.GetBinFolder()), SSHFolderName);
        }

        public string GetSSHSessionHandlerPath()
        {
            return Path.Combine(GetSSHSessionHandlerFolderPath(), SSHSessionHandlerName);
        }

        public string GetOpenSSLBinFolder()
        {
            return GetSSHSessionHandlerFolderPath();
        }

        /// <summary>
        /// The OpenSSL 3 crypto library the handler loads, named as this platform names it.
        /// </summary>
        public string GetOpensslOverrideDllName()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return "libcrypto.so.3";
            return _sshUtilWrapper.Is64BitOperatingSystem() ? "libcrypto-3-x64.dll" : "libcrypto-3.dll";
        }

        /// <summary>
        /// A file that a running process was started from is left as it is: it cannot be
        /// replaced while it runs.
        /// </summary>
        public void CopyFile(string fromDir, string toDir, string fileName)
        {
            if (_sshUtilWrapper.IsFileInUseByProcess(fileName, toDir, _logger))
            {
                if (_logger != null)
                    _logger.InfoFormat("CopyFile: {0} is in use in {1}, kept", fileName, toDir);
                return;
            }
            File.Copy(Path.Combine(fromDir, fileName), Path.Combine(toDir, fileName), true);
        }
    }
}
