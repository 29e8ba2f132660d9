/*
 * Wraps a .NET Remoting proxy to a remote update service reached over a TCP client channel.
 * Submit, list and info calls go to the remote side unchanged, while a remote block download is
 * turned into a local file. The constructor registers or reuses a process-wide channel named
 * UpdateService, gets the proxy and raises its timeout, and every later call goes through that one
 * proxy. Download builds the target path, pulls the file block by block through
 * DownloadFileInBlocks and DownloadInternal, then compares a lowercase hex SHA-1 of the result
 * with the supplied checksum. Each outcome comes back as a DownloadStatus value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Security.Cryptography;
using System.Text;
using dradaria.agent.framework.Communication.APC;

namespace NUSClientPublic
{
    /// <summary>
    /// Contract implemented by UpdateService below. Download also hands back the final file path
    /// through its ref destination argument.
    /// </summary>
    public interface IUpdateService
    {
        void Hello();
        void Submit(string uuid, string url, string filename, string name, string sizeNeededInBytes, string kbs, string version, string architecture, string language, bool recache);
        List<string> ListAllUpdates();
        Dictionary<string, string> DownloadInfo(string uuid);
        DownloadStatus Download(string uuid, string location, string filename, long fileSize, string checksum, ref string destination);
    }

    /// <summary>
    /// Outcomes of Download. Complete (0) is the only success value, and codes 3 to 6 each map to
    /// one remote exception type caught in DownloadFileInBlocks.
    /// </summary>
    public enum DownloadStatus
    {
        Complete = 0,
        DestinationNotAvailable = 1,
        CannotDeleteExistingFile = 2,
        CachingRelocationInProgress = 3,
        NeededFileIsUpdating = 4,
        InvalidCacheLocation = 5,
        ProbeCacheLocationNotPresent = 6,
        Failed = 7,
        FailedCheckSum = 8
    }

    public class UpdateService : IUpdateService
    {
        /// <summary>
        /// Shared by all instances. Its Info and Error calls swallow their own failures, so logging
        /// here cannot interrupt a download.
        /// </summary>
        private static readonly NUSClientPublicLogger _log = new NUSClientPublicLogger();
        private const string UPDATE_SERVICE_CHANNEL = "UpdateService";
        /// <summary>
        /// Set once in the constructor. Each forwarding method checks it for null before making a
        /// remote call.
        /// </summary>
        private readonly NUSPublic.UpdateService _remoteService;

        public UpdateService(IPAddress ip, int port, string authenticationKey = "")
        {
            // The key is given to the sink before the provider is built, so a channel created
            // below uses a provider chain that includes this sink.
            var clientSink = new BranovikClientSink();
            clientSink.SetAuthenticationKey(authenticationKey);
            var provider = SinkHelper.SetupClientSink(clientSink);
            // Remoting allows only one registered channel per name in a process, so an existing
            // channel is reused. In that case the sink and provider built above are not attached
            // to any channel.
            IChannel channel = ChannelServices.GetChannel(UPDATE_SERVICE_CHANNEL);
            if (channel == null)
            {
                var clientProp = new System.Collections.Generic.Dictionary<string, object>();
                clientProp.Add("port", "1500");
                clientProp.Add("name", UPDATE_SERVICE_CHANNEL);
                // 600000 ms is ten minutes. The same value is written into the proxy's sink
                // properties further down.
                clientProp.Add("timeout", 600000);
                channel = new TcpClientChannel(clientProp, provider);
                ChannelServices.RegisterChannel(channel, false);
            }

            // GetObject only builds a proxy and does not contact the server, so an unreachable
            // server shows up on the first remote call, such as Hello.
            _remoteService = (NUSPublic.UpdateService)Activator.GetObject(typeof(NUSPublic.UpdateService), GetConnectionString(ip, port));

            if (_remoteService == null)
            {
                throw new ArgumentNullException("Could not get object of type " + typeof(NUSPublic.UpdateService));
            }

            try
            {
                // A failure to read or set the timeout is only logged with its stack trace, and
                // construction still succeeds.
                var p = ChannelServices.GetChannelSinkProperties(_remoteService);
                _log.Info("Current Timeout:" + p["timeout"]);
                p["timeout"] = 600000;
                _log.Info("Set Timeout:" + p["timeout"]);
            }
            catch (System.Exception e)
            {
                _log.Error("Set Timeout failed:" + e.StackTrace);
            }
        }

        public void Hello()
        {
            if (_remoteService == null)
            {
                throw new ArgumentNullException("Could not get object of type " + typeof(NUSPublic.UpdateService));
            }
            try
            {
                _remoteService.Hello();
            }
            catch (System.Exception e)
            {
                // On any failure the named channel is unregistered, so the next construction
                // registers a fresh one with its own sink. The exception is then rethrown to the
                // caller.
                IChannel channel = ChannelServices.GetChannel(UPDATE_SERVICE_CHANNEL);
                if (channel != null)
                {
                    ChannelServices.UnregisterChannel(channel);
                }
                throw e;
            }
        }

        public void Submit(string uuid, string url, string filename, string name, string sizeNeededInBytes, string kbs, string version, string architecture, string language, bool recache)
        {
            if (_remoteService == null)
            {
                throw new ArgumentNullException("Could not get object of type " + typeof(NUSPublic.UpdateService));
            }
            _remoteService.Submit(uuid, url, filename, name, sizeNeededInBytes, kbs, version, architecture, language, recache);
        }

        public List<string> ListAllUpdates()
        {
            if (_remoteService == null)
            {
                throw new ArgumentNullException("Could not get object of type " + typeof(NUSPublic.UpdateService));
            }
            return _remoteService.ListAllUpdates();
        }

        public Dictionary<string, string> DownloadInfo(string uuid)
        {
            if (_remoteService == null)
            {
                throw new ArgumentNullException("Could not get object of type " + typeof(NUSPublic.UpdateService));
            }
            return _remoteService.DownloadInfo(uuid);
        }

        public DownloadStatus Download(string uuid, string location, string filename, long fileSize, string checksum, ref string destination)
        {
            // destination must be an existing folder on entry; otherwise the method returns before
            // touching it.
            if (!Directory.Exists(destination))
            {
                _log.Error("DownloadFileInBlocks destination doesn't exist:" + destination);
                return DownloadStatus.DestinationNotAvailable;
            }

            // From here on destination holds folder\filename for every result, including failures.
            // For example, "C:\cache" with "a.msu" becomes "C:\cache\a.msu".
            destination = destination + "\\" + filename;
            // Each remote read is 262144 bytes. A 600000-byte file takes three reads of 262144,
            // 262144 and 75712 bytes.
            DownloadStatus Result = DownloadFileInBlocks(uuid, location, destination, 262144, fileSize);
            _log.Info("DownloadFileInBlocks Status:" + Result + " File location [" + location + "] destination [" + destination + "]");

            if (Result != DownloadStatus.Complete)
            {
                return Result;
            }

            // Guards the hashing step, which would otherwise only log an error and return an empty
            // string.
            if (File.Exists(destination) == false)
            {
                _log.Error("File download failed. Cannot do checksum. File location:[" + location + "] destination [" + destination + "]");
                return DownloadStatus.Failed;
            }

            String downloadedFileChecksum = GetSHA1HashFromFile(destination);
            // The comparison is ordinal and case-sensitive, so the expected checksum must be in
            // the same 40-character lowercase hex form that GetSHA1HashFromFile produces.
            if (string.CompareOrdinal(checksum, downloadedFileChecksum) != 0)
            {
                _log.Error("DownloadFileInBlocks SHA1 Checksum does not match:(downloadedFileChecksum,checksum)" + downloadedFileChecksum + "," + checksum);
                return DownloadStatus.FailedCheckSum;
            }

            _log.Info("Download completed successfully. ");
            return DownloadStatus.Complete;
        }

        private string GetConnectionString(IPAddress ip, int port)
        {
            return "tcp://" + ip + ":" + port.ToString(CultureInfo.InvariantCulture) + "/UpdateService";
        }

        /// <summary>
        /// Writes blocks in order at increasing offsets into a newly created file. Any exception
        /// stops the loop, sets a status and removes the partial file. A fileSize of 0 skips the
        /// loop and leaves an empty file marked Complete.
        /// </summary>
        private DownloadStatus DownloadFileInBlocks(string uuid, string location, string destination, int blockSize, long fileSize)
        {
            //Instead of overwriting file which requires deletion of file.
            if (File.Exists(destination))
            {
                try
                {
                    // If an existing file cannot be deleted, the method stops before any remote
                    // call is made.
                    File.Delete(destination);
                }
                catch (Exception )
                {
                   return DownloadStatus.CannotDeleteExistingFile;
                }
            }
            FileInfo fileInfo;
            try
            {
                // Constructing FileInfo validates the path. A malformed path is logged and
                // reported as Failed.
                fileInfo = new FileInfo(destination);
            }
            catch (Exception e)
            {
                _log.Error(String.Format("Could not initialize 'FileInfo' for file '{0}'. {1}", destination, e));
                return DownloadStatus.Failed;
            }

            DownloadStatus result = DownloadStatus.Complete;
            using (FileStream outputStream = new FileStream(fileInfo.FullName, FileMode.Create))
            {
                long position = 0;
                while (position < fileSize)
                {
                    // The last block is cut to the remaining byte count. The int cast cannot
                    // overflow because the minimum is never more than blockSize.
                    var nextBlockSize = (int)Math.Min(blockSize, fileSize - position); 
                    byte[] bytes;
                    try
                    {
                        bytes = DownloadInternal(uuid, location, position, nextBlockSize);
                    }
                    catch (NUSPublic.CachingRelocationException)
                    {
                        result = DownloadStatus.CachingRelocationInProgress;
                        break;
                    }
                    catch (NUSPublic.NeededFileIsUpdatingException)
                    {
                        result = DownloadStatus.NeededFileIsUpdating;
                        break;
                    }
                    catch (NUSPublic.InvalidLocationException)
                    {
                        result = DownloadStatus.InvalidCacheLocation;
                        break;
                    }
                    catch (NUSPublic.CachingLocationNotPresentException)
                    {
                        result = DownloadStatus.ProbeCacheLocationNotPresent;
                        break;
                    }
                    catch (Exception ex)
                    {
                        result = DownloadStatus.Failed;
                        _log.Error(String.Format("NUSClientPublic:UpdateService.DownloadFileInBlocks ({0}/{1}/{2}): {3}", fileSize, position, nextBlockSize, ex));
                        break;
                    }
                    // position advances by the requested size rather than by bytes.Length, so the
                    // server is expected to return exactly nextBlockSize bytes per call.
                    outputStream.Write(bytes, 0, bytes.Length);
                    position += nextBlockSize;
                }
                if (result == DownloadStatus.Complete)
                {
                    outputStream.Flush();
                }
                else
                {
                    try
                    {
                        // The stream is closed first so the partial file can be deleted; a
                        // failure to delete is only logged.
                        outputStream.Close();
                        File.Delete(destination);
                    }
                    catch (Exception ex)
                    {
                        _log.Error(String.Format("Could not delete downloaded temp file '{0}'. {1}", destination, ex));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// One remote read of size bytes starting at offset. Remote exceptions pass up unchanged to
        /// DownloadFileInBlocks, which maps them to statuses.
        /// </summary>
        private byte[] DownloadInternal(string uuid, string location, long offset, int size)
        {
            if (_remoteService == null)
            {
                throw new ArgumentNullException("Could not get object of type " + typeof(NUSPublic.UpdateService));
            }
            return _remoteService.Download(uuid, location, offset, size);
        }

        /// <summary>
        /// Hashes the whole file with SHA-1 and writes each of the 20 digest bytes as two lowercase
        /// hex digits, giving a 40-character string. On any error it logs the message and returns
        /// an empty string.
        /// </summary>
        private String GetSHA1HashFromFile(string filename)
        {
            String downloadedFileChecksum = null;
            try
            {
                FileStream file = new FileStream(filename, FileMode.Open);
                SHA1 mySHA1 = new SHA1CryptoServiceProvider();
                byte[] SHA1array = mySHA1.ComputeHash(file);
                file.Close();
                StringBuilder result = new StringBuilder();
                for (int i = 0; i < SHA1array.Length; i++)
                {
                    result.Append(string.Format("{0:x2}", SHA1array[i]));
                }

                downloadedFileChecksum = result.ToString();
                return downloadedFileChecksum;
            }
            catch (System.Exception ex)
            {
                _log.Error("GetSHA1HashFromFile => Error: " + ex.Message);
            }
            return "";
        }
    }
}
