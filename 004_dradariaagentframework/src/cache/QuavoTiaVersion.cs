/*
 * Describes one cached agent installer: version, download location, file name, expected size and
 * SHA1 checksum, plus a flag saying whether size and checksum are checked. IsValid always needs a
 * download URI and a file name; version, checksum and a positive size are needed only when
 * VerifySizeAndChecksum is set.
 */
using log4net;

namespace dradaria.agent.framework.cache
{
    public class QuavoTiaVersion
    {
        private string _version;
        private string _downloadUri;
        private string _fileName;
        private string _checksum;
        private long _fileSize;
        
        public string Version { get{ return _version;} set{ _version = value;} } 
        public string DownloadUri { get { return _downloadUri;}set{ _downloadUri = value; } }
        public string FileName { get { return _fileName;} set{ _fileName = value;} }
        public string Checksum { get {return _checksum; } set {_checksum = value; } } 
        public long FileSize { get {return _fileSize;} set{ _fileSize = value;} }        
        /// <summary>
        /// Defaults to false, which relaxes IsValid and lets QuavoTiaCacheManager accept any
        /// existing file as cached.
        /// </summary>
        public bool VerifySizeAndChecksum { get; set; }

        public bool IsValid()
        {
            bool versionNoGood = false;
            bool fileSizeNoGood = false;
            bool checksumNoGood = false;
            bool downloadUriNoGood = string.IsNullOrEmpty(DownloadUri);
            bool fileNameNoGood = string.IsNullOrEmpty(FileName);
            if (VerifySizeAndChecksum)
            {
                versionNoGood = string.IsNullOrEmpty(Version);
                checksumNoGood = string.IsNullOrEmpty(Checksum);
                fileSizeNoGood = FileSize <= 0;
            }
            return (!versionNoGood && !downloadUriNoGood && !checksumNoGood && !fileNameNoGood && !fileSizeNoGood);
        }   
    }
}
